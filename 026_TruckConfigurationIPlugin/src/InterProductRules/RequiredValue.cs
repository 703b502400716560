using System;

namespace Truck.Configuration.IPlugin.InterProductRules
{
    /// <summary>
    /// A rule a plugin sets on another product: the product of type ProductType must have the
    /// parameter ParameterID set to Value.
    /// </summary>
    [Serializable]
    public class RequiredValue
    {
        public RequiredValue(string productType, string parameterID, string value)
        {
            ProductType = productType;
            ParameterID = parameterID;
            Value = value;
        }

        public string ProductType { get; private set; }

        public string ParameterID { get; private set; }

        public string Value { get; private set; }
    }
}
