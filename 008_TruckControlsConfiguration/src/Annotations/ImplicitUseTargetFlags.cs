/*
 * Combinable bit flags for implicit-use targets; WithMembers is 3, covering the item itself and
 * its members.
 */
using System;

namespace Truck.Controls.Configuration.Annotations
{
    [Flags]
    public enum ImplicitUseTargetFlags
    {
        Default = Itself,
        Itself = 1,
        Members = 2,
        // ReSharper disable once InconsistentNaming
        WithMembers = Itself | Members
    }
}
