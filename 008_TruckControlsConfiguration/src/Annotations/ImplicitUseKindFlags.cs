/*
 * Combinable bit flags for kinds of implicit use; Default is 7, the first three flags together.
 */
using System;

namespace Truck.Controls.Configuration.Annotations
{
    [Flags]
    public enum ImplicitUseKindFlags
    {
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
        Access = 1,
        Assign = 2,
        InstantiatedWithFixedConstructorSignature = 4,
        InstantiatedNoFixedConstructorSignature = 8,
    }
}
