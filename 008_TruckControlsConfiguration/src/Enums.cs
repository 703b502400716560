/*
 * ErrorMessageScene gives each scene a distinct single bit from 0x2 upward, with Nothing as zero;
 * Nictype has three members numbered 0 to 2.
 */
namespace Truck.Controls.Configuration
{
    public enum ErrorMessageScene
    {
        Nothing = 0x00000000,
        Warrning = 0x00000002,
        MinorError = 0x00000004,

        MajorError = 0x00000008,

        SystemicError = 0x00000010,

        CriticalError = 0x00000020,
        NewConfigurationError = 0x00000040,
        EditConfigurationError = 0x00000080,
        AutoAssignError = 0x00000100,
        ManualAssignError = 0x00000200,
        ApplyAllError = 0x00000400

    }

    public enum Nictype
    {
        PClan,
        Ethernet,
        Xnet
    }
}
