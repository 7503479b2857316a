using System.Runtime.InteropServices;
using System.Threading;
using System.Security.Permissions;
using System.Diagnostics;

using Microsoft.Win32.SafeHandles;
using System;

namespace Rennonex.Common
{
    public static class ConsoleProcessHelper
    {
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool AttachConsole(uint dwProcessId);

        [DllImport("kernel32.dll", SetLastError = true, ExactSpelling = true)]
        private static extern bool FreeConsole();

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool GenerateConsoleCtrlEvent(CtrlTypes dwCtrlEvent, uint dwProcessGroupId);

        /// <summary>
        /// Values follow the Windows console control event codes; 3 and 4 are unused, so the later
        /// two start again at 5.
        /// </summary>
        private enum CtrlTypes : int
        {
            CtrlCEvent = 0,
            CtrlBreakEvent,
            CtrlCloseEvent,
            CtrlLogoffEvent = 5,
            CtrlShutdownEvent
        }

        [DllImport("Kernel32", SetLastError = true)]
        private static extern bool SetConsoleCtrlHandler(HandlerRoutine handler, bool add);

        private delegate bool HandlerRoutine(CtrlTypes ctrlType);

        // Sends a Console Control-C to a process, then waits for it to exit.
        public static void StopProcess(Process proc)
        {
            if (proc == null) return;
            try
            {
                // Reading Id throws InvalidOperationException for a process that was never
                // started, which the catch below ignores.
                int procId = proc.Id;

                // A process can be attached to only one console at a time, so any current console
                // is released first.
                FreeConsole();

                // If attaching fails, no Ctrl-C is sent, but the method still waits for exit.
                if (AttachConsole((uint)procId))
                {
                    // Disable the Control-C handling of the current process so that
                    //  the event sent below does not terminate this program.
                    SetConsoleCtrlHandler(null, true);

                    // Process group 0 reaches every process on the attached console, this one
                    // included, which is why its handling is switched off first.
                    try
                    {
                        // Send Ctrl-C to the attached console
                        GenerateConsoleCtrlEvent(CtrlTypes.CtrlCEvent, 0);

                        // Allow time for the consoled process to handle CTRL-C
                        System.Threading.Thread.Sleep(2000);

                        // Detach the current program from the attached console
                        FreeConsole();
                    }
                    finally
                    {
                        // Since we disabled our own Control-C handling, we
                        //  re-enable it after we detach from the attached console.
                        SetConsoleCtrlHandler(null, false);
                    }
                }

                // There is no timeout, so a process that ignores Ctrl-C keeps this call from
                // returning.
                proc.WaitForExit();
                proc.Close();
            }
            catch (System.InvalidOperationException)
            {

            }

        }

    }
}
