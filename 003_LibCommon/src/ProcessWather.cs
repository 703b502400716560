/*
 * Keeps an external executable running. Init builds the exe path beside this assembly and looks
 * for a running instance under either of two process names. It then either kills that instance or
 * adopts it, and otherwise starts a fresh one. Each launch made here subscribes to Exited, so an
 * exit leads to a delayed relaunch until ShutDown unsubscribes and kills. Start fires after every
 * successful launch, including relaunches, and every outcome is logged under the name given to
 * Init, so Init must be called before ShutDown.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace Lib.Common
{
    public class ProcessWather
    {
        private string _logName;
        private Process _process;
        private string _processName1;
        private string _processName2;
        private string _relativePath;
        private string _exePath;


        /// <summary>
        /// Resolved once when the type is first used; every exe path is built relative to this
        /// folder.
        /// </summary>
        private static readonly string AssemblyPath = GetAssemblyPath();

        public event EventHandler Start;


        public void OnStart()
        {
            // Copying the delegate to a local keeps the null check and the call on the same
            // handler list, even if a handler is removed in between.
            var ev = Start;
            if (ev != null) ev(this, EventArgs.Empty);
        }

        /// <param name="processName1">相对路径的执行文件的名字，不包含扩展名</param>
        /// <param name="relativePath">exe文件的相对路径</param>
        /// <param name="isReStart">如果进程已经存在，是否杀掉进程重新启动一个新进程。</param>       
        public void Init(string logName, string processName1, string processName2 = null, string relativePath = null, bool isReStart = true)
        {
            _processName1 = processName1 ?? "";
            _processName2 = processName2 ?? "";
            _relativePath = relativePath ?? "";

            // Parts are joined without a separator, so a non-empty relativePath needs its own
            // trailing backslash: relativePath "tools\\" and processName1 "worker" give <assembly
            // folder>\tools\worker.exe.
            _exePath = AssemblyPath + "\\" + _relativePath + _processName1 + ".exe";

            _logName = logName;

            Log("Init, _exePath:" + _exePath);

            // processName2 is only looked up when nothing matches processName1, and only the first
            // match is used; any further instances are left alone.
            Process[] processes = Process.GetProcessesByName(_processName1);
            if (processes.Length == 0)
                processes = Process.GetProcessesByName(_processName2);

            if (processes.Length > 0)
            {
                _process = processes[0];
                if (isReStart)
                {
                    Log(string.Format("{0}.exe already running. going to kill and restart.", _processName1));
                    // The killed instance was never subscribed to Exited, so killing it does not
                    // trigger process_Exited; DoStart below then replaces _process.
                    Kill(_process);
                    Log(string.Format("Kill ok."));
                }
                else
                {
                    Log(string.Format("{0}.exe already running. need not restart.", _processName1));
                    // The adopted process has no Exited handler, so nothing relaunches it when it
                    // exits, though ShutDown will still kill it.
                    return;
                }
            }

            if (!DoStart())
            {
                //start fail
                return;
            }
            Log(string.Format("Start ok."));

        }

        private void Kill(Process process)
        {
            if (process != null)
            {
                try
                {
                    process.Kill();
                    process.Dispose();
                    Log("Kill ok.");
                }
                catch (Exception ex)
                {
                    Log("Kill failed.", ex);
                }
            }
            else
            {
                Log("Kill failed, process is not found.");
            }
        }

        public void ShutDown()
        {
            // Unsubscribing before the kill stops process_Exited from relaunching the process
            // ShutDown is ending.
            if (_process != null)
                _process.Exited -= process_Exited;
            Kill(_process);
        }

        private bool DoStart()
        {
            try
            {
                _process = Process.Start(_exePath);
                if (_process == null)
                    throw new Exception("_process is null.");

                // Exited is only raised when EnableRaisingEvents is true; without the next line
                // the auto-restart in process_Exited would never run.
                _process.Exited += process_Exited;
                _process.EnableRaisingEvents = true;

                // Raised only after the exit handler is wired, so handlers see a fully set-up
                // process.
                OnStart();

                return true;
            }
            catch (Exception ex)
            {
                Log("Start failed.", ex);
                return false;
            }
        }



        /// <summary>
        /// This runs on a worker thread; it blocks that thread for 2 s before restarting. It
        /// restarts on every exit except one caused by ShutDown's kill.
        /// </summary>
        private void process_Exited(object sender, EventArgs e)
        {
            Log(string.Format("shutdown, 2 seconds later will restart."));
            System.Threading.Thread.Sleep(2000);

            if (!DoStart())
            {
                //start fail
                return;
            }
            Log(string.Format("restarted."));
        }

        private void Log(string message, Exception ex = null)
        {
            Lib.AppLog.Logger.Error(_logName, message, ex);
        }

        private static string GetAssemblyPath()
        {
            string path = Assembly.GetExecutingAssembly().CodeBase;
            path = path.Substring(8, path.Length - 8);  // Remove "file:///"

            return Path.GetDirectoryName(path);
        }


    }
}
