/*
 * Runs one wowspeeder-local helper at a time and keeps its handle in a static field. StartSSLocal
 * kills every process of that name, pauses 5 seconds if any were found, then launches a new one.
 * StopSSLocal kills the tracked process and waits for it to exit.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using PeaRoxy.CommonLibrary;
using PeaRoxy.Windows;

namespace GallaZa.Util
{
    static public class SSLocal
    {
        /// <summary>
        /// Kills every wowspeeder-local process, including ones this app did not start.
        /// </summary>
        static public void CleanAllSSLocal()
        {
            bool somethingToDo = false;
            foreach (Process s in Process.GetProcesses().Where(p => p.ProcessName == "wowspeeder-local"))
            {
                try
                {
                    // The flag is set before Kill, so the pause below happens even when every kill
                    // attempt failed.
                    somethingToDo = true;
                    s.Kill();
                    s.WaitForExit();
                }
                catch (Exception) { }
            }
            if (somethingToDo)
            {
                System.Threading.Thread.Sleep(5000);
            }
        }

        static private Process ssLocalProcess;

        static public bool IsSSLocalRunning()
        {
            return ssLocalProcess != null && !ssLocalProcess.HasExited;
        }

        static public bool StartSSLocal(String serverAddress, int serverPort, int localPort, bool debug = false)
        {
            CleanAllSSLocal();

            ssLocalProcess = PeaRoxy.Windows.Common.CreateProcess("wowspeeder-local.exe",
                String.Format("-s {0} -p {1} -l {2} -d {3}", QuoteArgument(serverAddress), serverPort, localPort, debug), !debug, true, false, false, true);
            // Returns true whenever CreateProcess returns without throwing; IsSSLocalRunning tells
            // whether the process is still alive.
            return true;
        }

        static public bool StopSSLocal()
        {
            if (IsSSLocalRunning())
            {
                ssLocalProcess.Kill();
                ssLocalProcess.WaitForExit();
                return true;
            }
            return false;
        }

        // quote a value so it stays a single command line argument
        static private string QuoteArgument(string value)
        {
            if (string.IsNullOrEmpty(value))
                return "\"\"";
            string escaped = Regex.Replace(value, @"(\\*)""", @"$1$1\""");
            escaped = Regex.Replace(escaped, @"(\\+)$", @"$1$1");
            return "\"" + escaped + "\"";
        }
    }
}
