/*
 * Holds one shared default SynchronizationContext for internal use.
 */
using System.Threading;

namespace Truck.Unity.Configuration.Lib
{
    internal static class ProgressStatics
    {
        internal static readonly SynchronizationContext DefaultContext = new SynchronizationContext();
    }
}
