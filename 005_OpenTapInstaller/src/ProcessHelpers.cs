/*
 * Runs one child process at a time, streams its output line by line to a callback, and can stop it
 * with Ctrl-C followed by a kill. Exec keeps the child in the static RunningProcess for the whole
 * run; that is how Abort finds it, and it is why a second Exec before the first returns throws.
 * Standard error arrives asynchronously through ErrorDataReceived, flagged true, while standard
 * output is read on the calling thread by ReadLines, flagged false, so the callback can run on two
 * threads.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace OpenTap.Installer
{
    public static class ProcessHelpers
    {
        /// <summary>
        /// Set for the whole of one Exec call and cleared in its finally block; non-null means a
        /// child is running.
        /// </summary>
        private static Process RunningProcess = null;

        internal const int CTRL_C_EVENT = 0;
        [DllImport("kernel32.dll")]
        internal static extern bool GenerateConsoleCtrlEvent(uint dwCtrlEvent, uint dwProcessGroupId);
        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool AttachConsole(uint dwProcessId);
        [DllImport("kernel32.dll", SetLastError = true, ExactSpelling = true)]
        internal static extern bool FreeConsole();
        [DllImport("kernel32.dll")]
        static extern bool SetConsoleCtrlHandler(ConsoleCtrlDelegate HandlerRoutine, bool Add);
        delegate Boolean ConsoleCtrlDelegate(uint CtrlType);

        public static int Exec(string path, string args, Action<bool,string> logCallback, string workingDir = null, bool createNoWindow = true)
        {
            if (RunningProcess != null) throw new Exception("Cannot run two processes simultaneously.");

            var exitcode = 0;
            var startInfo = new ProcessStartInfo(path, args)
            {
                WindowStyle = ProcessWindowStyle.Hidden,
                CreateNoWindow = createNoWindow,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };

            if (workingDir != null)
                startInfo.WorkingDirectory = workingDir;

            // These variables go only to the child, so OpenTAP tools started here print no update
            // notice and no colour codes into the captured lines.
            startInfo.EnvironmentVariables["OPENTAP_NO_UPDATE_MESSAGE"] = "true";
            startInfo.EnvironmentVariables["OPENTAP_COLOR"] = "never";

            try
            {
                RunningProcess = Process.Start(startInfo);
                // At the end of the error stream the event fires with null Data, so callbacks must
                // accept a null line.
                RunningProcess.ErrorDataReceived += (s, e) => logCallback(true, e.Data);
                RunningProcess.BeginErrorReadLine();
                // Blocks until standard output is exhausted and the child has exited, so
                // WaitForExit afterwards returns almost at once.
                ReadLines(RunningProcess, s => logCallback(false, s));

                RunningProcess.WaitForExit();
                exitcode = RunningProcess.ExitCode;
            }
            finally
            {
                // Clearing in finally lets the next Exec run even when starting or reading the
                // process threw.
                RunningProcess?.Dispose();
                RunningProcess = null;
            }

            return exitcode;
        }

        public static bool Abort()
        {
            try
            {
                // With no running child there is nothing to stop, which counts as success.
                if (RunningProcess == null) return true;
                // This does not require the console window to be visible.
                if (AttachConsole((uint)RunningProcess.Id))
                {
                    // Disable Ctrl-C handling for our program
                    SetConsoleCtrlHandler(null, true);
                    // SetConsoleCtrlHandler(null, true) above makes this process ignore Ctrl-C, so
                    // the event sent to process group 0, every process on the attached console,
                    // stops only the child.
                    try
                    {
                        // Sending Ctrl-C to the entire process group, we'll only have the child process in the group.
                        if (!GenerateConsoleCtrlEvent(CTRL_C_EVENT, 0))
                        {
                            // Returning here still runs the finally block, so the console is
                            // released on this path too.
                            return false;
                        }
                        // Give the process a second to exit.
                        RunningProcess.WaitForExit(1000);
                        // A child that ignores Ctrl-C for the one-second wait is killed.
                        if (RunningProcess.HasExited == false)
                        {
                            RunningProcess.Kill();
                        }
                    }
                    finally
                    {
                        // Must always do this:
                        FreeConsole();
                        SetConsoleCtrlHandler(null, false);
                    }
                    return true;
                }
            }
            catch { }

            return false;
        }

        /// <summary>
        /// Splits standard output into lines, keeping each terminator and treating "\r\n" as one,
        /// and passes each line to callback as it completes. For example, a read of "ab\r\ncd"
        /// emits "ab\r\n"; "cd" is kept for the next read; and text left without a terminator at
        /// the end is emitted as is.
        /// </summary>
        static void ReadLines(Process p, Action<string> callback)
        {
            var builder = new StringBuilder(80);
            var buf = new char[256];
            int ptr = 0;
            int n;
            int i;
            // Keeps polling while the child runs even if a read returns nothing, sleeping 20 ms
            // between empty reads; it stops only after the child has exited and a read returns no
            // characters.
            while ((n = p.StandardOutput.Read(buf,0,256))  > 0 || p.HasExited == false)
            {
                if (n <= 0)
                {
                    Thread.Sleep(20);
                }
                for(i = 0; i < n; i++)
                {
                    char c = buf[i];
                    if(c == '\r' || c == '\n')
                    {
                        builder.Append(buf, ptr, i - ptr);
                        builder.Append(c);
                        ptr = i + 1;
                        
                        if(c == '\r')
                        {
                            // A '\r' at the end of the buffer needs one more read to see whether a
                            // '\n' follows. This refills buf, so ptr is reset to its start and i to
                            // one before it, so the loop's next step examines the new data's first
                            // character.
                            if(ptr >= n)
                            {
                                n = p.StandardOutput.Read(buf, 0, 256);
                                ptr = 0;
                                i = -1;
                            }
                            // In "ab\r\ncd", at i = 2 ptr becomes 3 and buf[3] is '\n', so the
                            // '\n' joins the line and i moves to 3 so the loop skips it.
                            if(ptr < n && buf[ptr] == '\n')
                            {
                                builder.Append('\n');
                                ptr += 1;
                                i += 1;
                            }
                        }
                        callback(builder.ToString());
                        builder = new StringBuilder(80);
                    }
                }
                // The unterminated tail from ptr to n is carried into builder for the next read; i
                // is reused here as its length.
                i = n - ptr;
                builder.Append(buf, ptr, i);
                ptr = 0;
            }
            if(builder.Length > 0)
            {
                callback(builder.ToString());
            }
        }
    }
}
