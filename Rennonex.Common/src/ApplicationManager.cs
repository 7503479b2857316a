using System.Diagnostics;
using Rennonex.Common;

namespace Rennonex.Common
{
    /// <summary>
    /// All commands run through cmd.exe with no window and no shell execution, so the caller gets
    /// the text back but never sees a console.
    /// </summary>
    public static class ApplicationManager
    {
        public static MeasurementClient MeasurementClient;

        /// <summary>
        /// Executes a command through the command processor and returns its output.
        /// </summary>
        /// <param name="cmd">The command to execute.</param>
        /// <returns>Results of the execution.</returns>
        public static string ExecuteCommand(string cmd)
        {
            // The /c switch makes the command processor run the command and then terminate.
            cmd = "/c " + cmd;

            // Create the ProcessInfo object, but set the file name as Command Prompt/cmd.exe.
            var processInfo = new ProcessStartInfo("cmd.exe", cmd);

            // We don't need Windows to execute command processor tool to interact with the OS shell.
            processInfo.UseShellExecute = false;

            // We don't need a new command prompt window to show up as a result of executing this command.
            processInfo.CreateNoWindow = true;

            // Redirect the error stream of the executed command.
            processInfo.RedirectStandardError = true;

            // This specifying that we need to read the output window results of the executed command.
            processInfo.RedirectStandardOutput = true;

            // Create the process and start executing.
            using var process = Process.Start(processInfo);

            // The error stream is drained in the background, so a command that writes a lot of
            // error text cannot fill its pipe and block.
            process.BeginErrorReadLine();

            // Read the output of the command.
            var results = process.StandardOutput.ReadToEnd();

            // Wait for the command processor to exit.
            process.WaitForExit();

            // Output is read to the end before waiting, so a command that fills the pipe cannot
            // block the wait. Only standard output is returned; error text is discarded.
            return results;
        }
    }
}
