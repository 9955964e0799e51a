/*
 * Runs a command with its arguments as a process, waits for it to end and passes on what it
 * printed. The arguments are one string, split as a command line: a quoted part stays one
 * argument.
 */
using System;
using System.Diagnostics;

namespace JaltaVan.Shared
{
    public class RuntimeProcessRunner
    {
        private readonly string command;
        private readonly string arguments;

        public RuntimeProcessRunner(string command, string arguments)
        {
            this.command = command;
            this.arguments = arguments;
        }

        public void Execute()
        {
            ProcessStartInfo info = new ProcessStartInfo(command, arguments);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            using (Process process = Process.Start(info))
            {
                Console.Write(process.StandardOutput.ReadToEnd());
                process.WaitForExit();
            }
        }
    }
}
