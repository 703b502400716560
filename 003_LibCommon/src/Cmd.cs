using System.Diagnostics;

namespace Lib.Common
{
    public static class Cmd
    {
        /// <summary>
        /// Starts the file with the arguments through the shell, so an exe that asks for
        /// administrator rights gets its elevation prompt, and does not wait for it to end.
        /// </summary>
        public static void RunFile(string file, string args)
        {
            Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = true });
        }
    }
}
