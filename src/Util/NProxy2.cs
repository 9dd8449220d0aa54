/*
 * Starts the external ppsocks.exe tunnel helper on a freshly installed TAP adapter and reports
 * each stage through StatusEventHandler. Start installs the adapter, launches the helper with
 * quoted arguments, then polls the working directory for a PPSYES.tmp or PPSNO.tmp file. The first
 * comma-separated field of that file is a result code, and 1003, 1007 and 1009 count as success.
 * The helper Process is kept in a field so IsRunning and Stop can act on it later.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using PeaRoxy.CommonLibrary;
using PeaRoxy.Windows;
using PeaRoxy.Windows.Network;
using PeaRoxy.Windows.Network.TAP;
using PeaRoxy.Windows.Network.WinAPI;

namespace GallaZa.Util
{
    public class StatusEventArgs2 : EventArgs
    {
        NProxyStatus2 status;

        public StatusEventArgs2(
            NProxyStatus2 status)
        {
            this.status = status;
        }

        public NProxyStatus2 Status { get { return this.status; } }
    }

    public class NProxy2
    {
        const string RESULT_FILE_YES = "PPSYES.tmp";
        const string RESULT_FILE_NO = "PPSNO.tmp";

        /// <summary>
        /// A public field raised synchronously on the calling thread; the null-conditional invoke
        /// lets Start and Stop run with no subscriber.
        /// </summary>
        public EventHandler<StatusEventArgs2> StatusEventHandler = null;

        string acctUserName = null;
        string acctPassword = null;

        Process ppsocks = null;

        /// <summary>
        /// On success the statuses arrive in the order TUNNEL_START_ING, TAP_INSTALL_SUCCESSED,
        /// TUNNEL_START_SUCCESSED, STARTED. A false return follows either TAP_INSTALL_FAILED or
        /// TUNNEL_START_FAILED.
        /// </summary>
        public bool Start(string server, string socks, string username, string password, Route[] proxyIps, bool openvpn)
        {
            //set the status
            StatusEventHandler?.Invoke(this, new StatusEventArgs2(NProxyStatus2.TUNNEL_START_ING));

            // install ndis
            NetworkAdapter adapter = TapAdapter.InstallAnAdapter();
            if (adapter == null)
            {
                StatusEventHandler?.Invoke(this, new StatusEventArgs2(NProxyStatus2.TAP_INSTALL_FAILED));
                return false;
            }

            //call the UI handler
            StatusEventHandler?.Invoke(this, new StatusEventArgs2(NProxyStatus2.TAP_INSTALL_SUCCESSED));

            //Start!
            string[] args = { "-c", QuoteArgument(server), "-username", QuoteArgument(username), "-password", QuoteArgument(password), "-socks", QuoteArgument(socks), "-tun2socks=" + openvpn.ToString(), "-mutex=false", "-verbose" };

            this.ppsocks = PeaRoxy.Windows.Common.CreateProcess("ppsocks.exe", String.Join(" ", args), false, true, false, false, true);

            //wait to know the result
            string result = "";
            // Up to five checks, each after a 5-second sleep, so a reply takes at least 5 seconds
            // and the wait ends after about 25. If no file is found, result stays empty and the
            // start fails.
            for (int i = 0; i < 5; i++)
            {
                System.Threading.Thread.Sleep(5000);
                try
                {
                    // A missing success file makes ReadAllText throw, which sends control to the
                    // check for the failure file.
                    String[] data = File.ReadAllText(RESULT_FILE_YES).Split(',');
                    string handshakeInfo = data[1];
                    result = data[0];
                    File.Delete(RESULT_FILE_YES);
                }
                catch
                {
                    try
                    {
                        // The failure file's second field is written to the log before the file is
                        // deleted, and the loop stops at once.
                        String[] data = File.ReadAllText(RESULT_FILE_NO).Split(',');
                        result = data[0];
                        Output.WriteLine(data[1]);
                        File.Delete(RESULT_FILE_NO);
                        break;
                    }
                    catch { } //File not exists
                    continue; //Continue waiting
                }
                break; //The result found
            }
            if (result != null && (result == "1003" || result == "1009" || result == "1007"))
            {
                StatusEventHandler?.Invoke(this, new StatusEventArgs2(NProxyStatus2.TUNNEL_START_SUCCESSED));
            }
            else
            {
                StatusEventHandler?.Invoke(this, new StatusEventArgs2(NProxyStatus2.TUNNEL_START_FAILED));
                return false;
            }

            //call the UI handler
            StatusEventHandler?.Invoke(this, new StatusEventArgs2(NProxyStatus2.STARTED));

            return true;
        }
        
        public bool IsRunning()
        {
            return ppsocks != null && !ppsocks.HasExited;
        }

        public void Stop()
        {
            if (ppsocks != null && !ppsocks.HasExited)
            {
                this.ppsocks.Kill();
                this.ppsocks.WaitForExit();
                StatusEventHandler?.Invoke(this, new StatusEventArgs2(NProxyStatus2.STOPPED));
            }
        }

        public static void RemoveTap()
        {
            TapAdapter.RemoveAllAdapters();
        }

        public static string GetStatusDescription(NProxyStatus2 status)
        {
            // The status must be a single named member carrying a Description attribute; otherwise
            // GetMember or the [0] index throws.
            var r = typeof(NProxyStatus2).GetMember(status.ToString())[0].GetCustomAttributes(typeof(DescriptionAttribute), false)[0] as DescriptionAttribute;
            return r.Description;
        }

        // quote a value so it stays a single command line argument
        private static string QuoteArgument(string value)
        {
            if (string.IsNullOrEmpty(value))
                return "\"\"";
            // Backslashes right before a quote are doubled and the quote is escaped, so a\"b
            // becomes a\\\"b. Trailing backslashes are then doubled so they cannot escape the
            // closing quote, turning C:\dir\ into "C:\dir\\".
            string escaped = Regex.Replace(value, @"(\\*)""", @"$1$1\""");
            escaped = Regex.Replace(escaped, @"(\\+)$", @"$1$1");
            return "\"" + escaped + "\"";
        }
    }
}
