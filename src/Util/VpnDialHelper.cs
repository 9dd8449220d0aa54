/*
 * Creates, dials and hangs up Windows RAS VPN entries. CreateVpn writes an entry section into a
 * phonebook file through IniFile; ConnectVpn and DisconnectVpn run rasdial without a window, with
 * quoted and escaped arguments, and can pass its output lines and exit to caller handlers. The
 * GetConnectedInterface overloads find a network interface by MAC address or by name and type.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Net.NetworkInformation;
using Hardcodet.Wpf.TaskbarNotification;

namespace GallaZa.Util
{
    class VpnDialHelper
    {
        /// <summary>
        /// Values are written as integers into the entry's VpnStrategy key, so their numbers must
        /// stay as they are.
        /// </summary>
        public enum RasVpnStrategy
        {
            /// <summary>
            /// 默认Type(Automatic, Pptp, L2tp, Sstp, IKEv2)
            /// </summary>
            Default = 0,
            /// <summary>
            /// 仅 Pptp
            /// </summary>
            PptpOnly = 1,
            /// <summary>
            /// 仅尝试 Pptp
            /// </summary>
            PptpFirst = 2,
            /// <summary>
            /// 仅 L2tp
            /// </summary>
            L2tpOnly = 3,
            /// <summary>
            /// 仅尝试 L2tp
            /// </summary>
            L2tpFirst = 4,
            /// <summary>
            /// 仅 Sstp
            /// </summary>
            SstpOnly = 5,
            /// <summary>
            /// 仅尝试 Sstp
            /// </summary>
            SstpFirst = 6,
            /// <summary>
            /// 仅 IKEv2
            /// </summary>
            IkeV2Only = 7,
            /// <summary>
            /// 仅尝试 IkeV2
            /// </summary>
            IkeV2First = 8
        }

        public static void CreateVpn(string name, RasVpnStrategy strategy, string phoneBookPath, string address)
        {
            // All keys below go into the section named after the entry.
            IniFile iniFile = new IniFile(phoneBookPath);

            iniFile.IniWriteValue(name, "MEDIA", "rastapi");
            iniFile.IniWriteValue(name, "Port", "VPN2-0");
            iniFile.IniWriteValue(name, "DEVICE", "vpn");
            iniFile.IniWriteValue(name, "IpDnsAddress", "0.0.0.0");
            iniFile.IniWriteValue(name, "IpDns2Address", "0.0.0.0");
            iniFile.IniWriteValue(name, "IpPrioritizeRemote", "0");
            iniFile.IniWriteValue(name, "Ipv6PrioritizeRemote", "0");
            // The server address is stored as the entry's PhoneNumber.
            iniFile.IniWriteValue(name, "PhoneNumber", address);

            // Only IkeV2Only runs the IPsec preparation; every strategy is written as VpnStrategy.
            if (strategy == RasVpnStrategy.IkeV2Only)
            {
                VpnCheck.IpsecCheck();


            }
            // The enum is written as its number, e.g. IkeV2Only becomes "7".
            iniFile.IniWriteValue(name, "VpnStrategy", ((int)strategy).ToString());

        }

        public static void ConnectVpn(string name, string id, string password,string phoneBookPath)
        {
            
            // Without handlers the process is started and not waited on.
            ConnectVpn(name, id, password, phoneBookPath, null, null);
        }

        public static void ConnectVpn(string name, string id, string password, string phoneBookPath, DataReceivedEventHandler process_OutputDataReceived, EventHandler process_Exited)
        {
           
            // Produces "name" "user"  "password" /phonebook:"path"; each value is escaped so
            // embedded quotes and trailing backslashes stay inside their quotes.
            string argumentsFormat = "\"{0}\" \"{1}\"  \"{2}\" /phonebook:\"{3}\"";

            Process p = new Process();
            p.StartInfo.FileName = "rasdial";
            p.StartInfo.Arguments = string.Format(argumentsFormat, EscapeArgument(name), EscapeArgument(id), EscapeArgument(password), EscapeArgument(phoneBookPath));

            p.StartInfo.CreateNoWindow = true;
            p.StartInfo.UseShellExecute = false;
            // Output is redirected even when no handler is given; in that case it is never read.
            p.StartInfo.RedirectStandardOutput = true;
            if (process_Exited != null)
            {
                // Exited is raised only when EnableRaisingEvents is set, and it is set before
                // Start.
                p.EnableRaisingEvents = true;

                p.Exited += process_Exited;
            }
            p.Start();
            if (process_OutputDataReceived != null)
            {
                // The handler is attached before BeginOutputReadLine starts the asynchronous
                // reads, so it receives every line.
                p.OutputDataReceived += process_OutputDataReceived;
                p.BeginOutputReadLine();
            }

        }

        public static void DisconnectVpn(string name)
        {
            DisconnectVpn(name, null, null);
        }

        public static void DisconnectVpn(string name, DataReceivedEventHandler process_OutputDataReceived, EventHandler process_Exited)
        {
            // Produces "name" /disconnect; no phonebook is passed.
            string argumentsFormat = "\"{0}\" /disconnect ";

            Process p = new Process();
            p.StartInfo.FileName = "rasdial";
            p.StartInfo.Arguments = string.Format(argumentsFormat, EscapeArgument(name));

            p.StartInfo.CreateNoWindow = true;
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.RedirectStandardOutput = true;
            if (process_Exited != null)
            {
                p.EnableRaisingEvents = true;

                p.Exited += process_Exited;
            }
            p.Start();
            if (process_OutputDataReceived != null)
            {
                p.OutputDataReceived += process_OutputDataReceived;
                p.BeginOutputReadLine();
            }
        }

        /// <summary>
        /// 转义放在双引号内的命令行参数
        /// </summary>
        private static string EscapeArgument(string value)
        {
            if (value == null) return string.Empty;
            // Escapes each quote and doubles the backslashes right before it: a"b becomes a\"b,
            // and a\"b becomes a\\\"b.
            string escaped = Regex.Replace(value, @"(\\*)""", @"$1$1\""");
            // Trailing backslashes are doubled so they don't escape the closing quote the format
            // string adds; e.g. C:\dir\ becomes C:\dir\\.
            return Regex.Replace(escaped, @"(\\+)$", @"$1$1");
        }

        public  static NetworkInterface GetConnectedInterface( string macAddress)
        {
            NetworkInterface[] adapters = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface adapter in adapters)
            {
                // PhysicalAddress.ToString gives hex digits with no separators, so colons are
                // removed from the input and case is ignored; e.g. 00:FF:AB:12:34:56 matches
                // 00FFAB123456. The first match is returned, otherwise null.
                if (string.Equals(adapter.GetPhysicalAddress().ToString(), macAddress.Replace(":", ""), StringComparison.CurrentCultureIgnoreCase))
                {
                    // 此时就是我们想要的网卡
                    return adapter;
                }
            }

           return null;
        }

        public static NetworkInterface GetConnectedInterface(string vpnName, NetworkInterfaceType ifType)
        {
            NetworkInterface[] adapters = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface adapter in adapters)
            {
                // 在此处对网卡进行判断是否为要判断的vpn
                if (adapter.NetworkInterfaceType == ifType)
                {
                    // The name comparison is ordinal and case-sensitive, unlike the MAC overload.
                    if (string.Equals(adapter.Name, vpnName))
                    {
                        // 此时就是我们想要的网卡
                        return adapter;
                    }
                }
            }

            

            return null;
        }
    }
}
