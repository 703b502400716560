/*
 * Looks up Windows services by name and starts or stops them, then polls once per second for up to
 * StartStopDelaySec tries until the expected status appears. The waits return silently whether or
 * not that status was reached, so callers must check it themselves.
 */
using System.ServiceProcess;
using System.Threading;

namespace Lib.Common
{
    public static class ServiceManager
    {
        const int StartStopDelaySec = 60;

        /// <summary>
        /// Compares ServiceName exactly and case-sensitively over the full list of installed
        /// services.
        /// </summary>
        public static bool ServiceIsExist(string serviceName)
        {
            ServiceController[] services = ServiceController.GetServices();

            foreach (ServiceController s in services)
            {
                if (s.ServiceName == serviceName)
                {
                    return true;
                }
            }
            return false;
        }

        public static bool ServiceIsRunning(string serviceName)
        {
            ServiceController[] services = ServiceController.GetServices();

            foreach (ServiceController s in services)
            {
                if (s.ServiceName == serviceName && s.Status == ServiceControllerStatus.Running)
                {
                    return true;
                }
            }
            return false;
        }

        public static void StopService(string serviceName)
        {
            ServiceController ctrl = new ServiceController(serviceName);
            // Only a running service is stopped; stopped, paused or pending services are left
            // alone.
            if (ctrl.Status == ServiceControllerStatus.Running)
            {
                ctrl.Stop();

                for (int i = 0; i < StartStopDelaySec; i++)
                {
                    ctrl.Refresh();
                    Thread.Sleep(1000);
                    if (ctrl.Status == ServiceControllerStatus.Stopped)
                    {
                        break;
                    }
                }
            }
        }

        public static void StartService(string serviceName)
        {
            ServiceController ctrl = new ServiceController(serviceName);

            // Skips a service that is already running or starting; in any other state it issues
            // Start and waits up to about 60 seconds.
            if (ctrl.Status != ServiceControllerStatus.Running && ctrl.Status != ServiceControllerStatus.StartPending)
            {
                ctrl.Start();
                for (int i = 0; i < StartStopDelaySec; i++)
                {
                    ctrl.Refresh();
                    Thread.Sleep(1000);
                    if (ctrl.Status == ServiceControllerStatus.Running)
                    {
                        break;
                    }
                }
            }
        }
    }
}
