using System.Management;
using Microsoft.Win32;

namespace GallaZa.Util
{
    /// <summary>
    /// Sets a network adapter, found by its GUID, to DHCP and restarts it.
    /// </summary>
    class IpSetByRegedit
    {
        /// <summary>
        /// Sets EnableDHCP=1 on the adapter's TCP/IP key; false when that key is not there.
        /// </summary>
        public static bool EnableDHCP(string guid)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\Tcpip\Parameters\Interfaces\" + guid, true))
            {
                if (key == null)
                {
                    return false;
                }
                key.SetValue("EnableDHCP", 1, RegistryValueKind.DWord);
                return true;
            }
        }

        public static void DisableAdapter(string guid)
        {
            InvokeAdapterMethod(guid, "Disable");
        }

        public static void EnableAdapter(string guid)
        {
            InvokeAdapterMethod(guid, "Enable");
        }

        private static void InvokeAdapterMethod(string guid, string method)
        {
            var query = new SelectQuery("Win32_NetworkAdapter", "GUID='" + guid + "'");
            using (var searcher = new ManagementObjectSearcher(query))
            {
                foreach (ManagementObject adapter in searcher.Get())
                {
                    adapter.InvokeMethod(method, null);
                }
            }
        }
    }
}
