/*
 * Sets the log verbosity sent to the native library as an int. Numbering starts at 1, so Critical
 * is 1, Standard is 2 and Debug is 3.
 */
namespace Torbetor.Discovery.Server
{
    public enum LogLevel
    {
        Critical = 1,
        Standard,
        Debug
    }
}
