// Stands in for SharpShell's COMServerAssociationAttribute and AssociationType: the file types a
// shell extension server is registered for.
using System;

namespace SharpShell.Attributes
{
    public enum AssociationType
    {
        /// <summary>
        /// The server is registered on the class (ProgID) that the extension maps to.
        /// </summary>
        ClassOfExtension
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class COMServerAssociationAttribute : Attribute
    {
        public COMServerAssociationAttribute(AssociationType associationType, params string[] associations)
        {
            AssociationType = associationType;
            Associations = associations;
        }

        public AssociationType AssociationType { get; private set; }

        public string[] Associations { get; private set; }
    }
}
