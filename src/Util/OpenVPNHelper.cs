/*
 * Builds a temporary OpenVPN config and credentials file, installs a TAP adapter and runs
 * openvpn.exe with that config. Start adds remote, auth-user-pass, socks-proxy and one route line
 * per Route to the base config from resources. It may toggle the adapter, launches the process,
 * waits 8 seconds and reports whether the process is still alive. All state is static, so Stop and
 * IsRunning act on the last launched process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Threading;
using PeaRoxy.CommonLibrary;
using PeaRoxy.Windows;
using PeaRoxy.Windows.Network;
using PeaRoxy.Windows.Network.TAP;
using PeaRoxy.Windows.Network.WinAPI;

namespace GallaZa.Util
{
    class OpenVPNHelper
    {
        public static String MAC_ADDRESS;
        private static String PSD_PATH;
        private static String OVPN_PATH;

        private static Process process;

        public static String FMT_ROUTE_ADD = "route {0} {1} vpn_gateway " + Environment.NewLine;

        public static bool Start(string remoteIp, int remotePort, string username, string password
            , string socksIp, int socksPort, Route[] proxyIps)
        {
            // GetTempPath ends with a separator, so each path names a file directly in the temp
            // folder, called by 32 hex digits with no extension.
            OVPN_PATH = Path.GetTempPath() + Guid.NewGuid().ToString().Replace("-", string.Empty);
            PSD_PATH = Path.GetTempPath() + Guid.NewGuid().ToString().Replace("-", string.Empty);

            // Username and password go on separate lines, and the same file serves as both the
            // auth-user-pass file and the socks-proxy authfile below.
            File.WriteAllText(PSD_PATH, username + Environment.NewLine + password);

            String ovpnStr = Properties.Resources.OpenVPNFixConfig; 
            ovpnStr += Environment.NewLine;
            ovpnStr += String.Format("remote {0} {1}", remoteIp, remotePort) + Environment.NewLine;
            // Backslashes are doubled because OpenVPN treats a backslash inside a quoted config
            // value as an escape.
            ovpnStr += String.Format("auth-user-pass \"{0}\"", PSD_PATH.Replace("\\", "\\\\")) + Environment.NewLine;
            ovpnStr += String.Format("socks-proxy {0} {1} \"{2}\"", socksIp, socksPort, PSD_PATH.Replace("\\", "\\\\")) + Environment.NewLine;

            foreach (Route r in proxyIps)
            {
                ovpnStr += String.Format(FMT_ROUTE_ADD, r.Destination, r.Prefix);
            }

            File.WriteAllText(OVPN_PATH, ovpnStr);

            if (App.Debug)
            {
                Output.WriteLine("config path:" + OVPN_PATH);
            }

            NetworkAdapter adapter = TapAdapter.InstallAnAdapter();
            if (adapter == null)
            {
                Output.WriteLine("tap adapter install failed");
                return false;
            }

            Output.WriteLine("tap adapter install successed");

            MAC_ADDRESS = adapter.MACAddress;

            // ip set by regedit
            if (IpSetByRegedit.EnableDHCP(adapter.GUID) && Environment.OSVersion.Version.CompareTo(new Version("6.0")) >= 0)
            {
                // Win2000 and XP cann't Enable and Disable adapter [cause from official]
                IpSetByRegedit.DisableAdapter(adapter.GUID);
                // The toggle runs only when EnableDHCP returned true on version 6.0 or later.
                // EnableDHCP itself runs on every version, because it is the left operand of &&.
                IpSetByRegedit.EnableAdapter(adapter.GUID);
            }

            process = PeaRoxy.Windows.Common.CreateProcess("OpenVPN\\openvpn.exe", "\"" + OVPN_PATH + "\"", !App.Debug, true, false, false, true);

            // wait for connect...
            Thread.Sleep(8000);

            if (!App.Debug)
            {
                try
                {
                    File.Delete(PSD_PATH);
                    File.Delete(OVPN_PATH);
                }catch { }
            }

            if (!IsRunning())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Kills without waiting. Before any Start, process is null and the resulting exception is
        /// swallowed.
        /// </summary>
        public static void Stop()
        {
            try
            {
                if (!process.HasExited)
                {
                    process.Kill();
                }
            }catch { }
        }

        public static bool IsRunning()
        {
            try
            {
                return !process.HasExited;
            }
            catch
            {
                return false;
            }
        }
    }
}
