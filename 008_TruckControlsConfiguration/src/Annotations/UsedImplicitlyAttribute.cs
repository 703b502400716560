using System;

namespace Truck.Controls.Configuration.Annotations
{
    /// <summary>
    /// Marks a symbol that is used without a visible reference (bindings, reflection), so code
    /// analysis does not report it as unused.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class UsedImplicitlyAttribute : Attribute
    {
    }
}
