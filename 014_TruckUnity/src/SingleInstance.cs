/*
 * Detects a second copy of the application either by a named mutex held for the life of the
 * process or by looking for other processes with the same name.
 */
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace Truck.Unity
{
    public static class SingleInstance
    {
        private static Mutex mutex;

        public static bool CreateMutex()
        {
            var assembly = Assembly.GetEntryAssembly();
            return CreateMutex(assembly.FullName);
        }

        public static bool CreateMutex(string name)
        {
            bool createNew;
            // The mutex is requested as initially owned; createNew is false when a mutex with this
            // name already exists, meaning some other holder created it.
            mutex = new Mutex(true, name, out createNew);
            return createNew;
        }

        public static void ReleaseMutex()
        {
            if (mutex == null) return;
            mutex.Close();
            mutex.Dispose();
        }

        public static bool IsAppAlreadyRunning()
        {
            var current = Process.GetCurrentProcess();
            return Process.GetProcessesByName(current.ProcessName).Any(p => p.Id != current.Id);
        }
    }
}
