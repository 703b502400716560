/*
 * Three enums: five apply states, an internal message classification, and two apply operation
 * kinds.
 */
namespace Truck.Controls.Configuration.RightPanel
{
    public enum ApplyState
    {
        Applying,
        Rebooting,
        Finished,
        Failed,
        CompletedWithError
    }

    internal enum MessageType
    {
        Info,
        Error,
        PluginError
    }

    public enum OperationType
    {
        ApplyDeviceName,
        ApplyIP
    }
}
