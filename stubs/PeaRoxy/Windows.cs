// Stand-in for PeaRoxy's Windows library (not served by any package registry here): process
// start, machine id and network types the client calls. The TAP driver is a device, so
// TapAdapter and TapTunnelModule are plain stand-ins that never touch a real adapter.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using PeaRoxy.Windows.Network;
using PeaRoxy.Windows.Network.WinAPI;

namespace PeaRoxy.Windows
{
    public static class Common
    {
        /// <summary>
        /// Starts file with args. A relative file is taken from the application's folder when
        /// fromAppFolder is set; the output is copied to Output when redirectOutput is set.
        /// </summary>
        public static Process CreateProcess(string file, string args, bool hidden, bool fromAppFolder,
            bool redirectOutput, bool waitForExit, bool appFolderAsWorkingDirectory)
        {
            string appFolder = AppDomain.CurrentDomain.BaseDirectory;
            var info = new ProcessStartInfo(fromAppFolder ? Path.Combine(appFolder, file) : file, args ?? string.Empty)
            {
                UseShellExecute = false,
                CreateNoWindow = hidden,
                WindowStyle = hidden ? ProcessWindowStyle.Hidden : ProcessWindowStyle.Normal,
                RedirectStandardOutput = redirectOutput,
                RedirectStandardError = redirectOutput
            };
            if (appFolderAsWorkingDirectory)
            {
                info.WorkingDirectory = appFolder;
            }
            var process = new Process { StartInfo = info };
            if (redirectOutput)
            {
                DataReceivedEventHandler copy = (s, e) => { if (e.Data != null) CommonLibrary.Output.WriteLine(e.Data); };
                process.OutputDataReceived += copy;
                process.ErrorDataReceived += copy;
            }
            process.Start();
            if (redirectOutput)
            {
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
            }
            if (waitForExit)
            {
                process.WaitForExit();
            }
            return process;
        }
    }

    public static class FingerPrint
    {
        /// <summary>
        /// A stable id of this machine, shaped as a GUID with dashes.
        /// </summary>
        public static string Value()
        {
            string source = string.Join("|", Environment.MachineName, Environment.OSVersion.VersionString,
                Environment.ProcessorCount, Environment.SystemDirectory);
            using (var md5 = MD5.Create())
            {
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(source))).ToString().ToUpperInvariant();
            }
        }
    }
}

namespace PeaRoxy.Windows.Network
{
    public class NetworkAdapter
    {
        public string GUID { get; set; }

        public string MACAddress { get; set; }
    }
}

namespace PeaRoxy.Windows.Network.WinAPI
{
    /// <summary>
    /// A network to route through the tunnel: its address and its netmask.
    /// </summary>
    public class Route
    {
        public string Destination { get; set; }

        public string Prefix { get; set; }
    }
}

namespace PeaRoxy.Windows.Network.TAP
{
    public static class TapAdapter
    {
        private static readonly List<NetworkAdapter> adapters = new List<NetworkAdapter>();

        /// <summary>
        /// Hands out a new virtual adapter record; no driver is installed.
        /// </summary>
        public static NetworkAdapter InstallAnAdapter()
        {
            var id = Guid.NewGuid();
            var bytes = id.ToByteArray();
            var adapter = new NetworkAdapter
            {
                GUID = id.ToString("B").ToUpperInvariant(),
                MACAddress = string.Format("00:FF:{0:X2}:{1:X2}:{2:X2}:{3:X2}", bytes[0], bytes[1], bytes[2], bytes[3])
            };
            lock (adapters)
            {
                adapters.Add(adapter);
            }
            return adapter;
        }

        public static void RemoveAllAdapters()
        {
            lock (adapters)
            {
                adapters.Clear();
            }
        }
    }

    public static class TapTunnelModule
    {
        private static bool running;

        public static bool Debug;
        public static Route[] ProxyIps;
        public static string[] AuthInfo;
        public static int LocalSocksProxyPort;
        public static NetworkAdapter net;

        public static bool StartTunnel()
        {
            net = TapAdapter.InstallAnAdapter();
            running = true;
            return true;
        }

        public static void StopTunnel()
        {
            running = false;
        }

        public static bool IsRunning()
        {
            return running;
        }
    }
}
