namespace Lib.Common
{
    /// <summary>
    /// 硬件类型. Each name is the WMI class queried for it.
    /// </summary>
    public enum HardwareType
    {
        Win32_Processor,
        Win32_ComputerSystem,
        Win32_OperatingSystem,
        Win32_DisplayConfiguration,
    }
}
