/*
 * Collects the client's fixed settings (helper file names, resource and temp paths, service
 * endpoints, keys, local test file paths and a version code). GetDeviceId reads a processor ID
 * through WMI to identify this machine.
 */
using System.Management;

namespace GallaZa.Common
{
    class Constant
    {
        public const string ENTRY_NAME = "rennevio";
        public const string TEST_SERVER = "127.0.0.1";
        public const string NETSH_SCRIPT_ADD_FILENAME = "routes_add";
        public const string NETSH_SCRIPT_DEL_FILENAME = "routes_del";

        /// <summary>
        /// The leading backslash makes these two paths suffixes, so concatenating them onto a
        /// directory path needs no separator of its own.
        /// </summary>
        public const string CERTIFICATE_PATH = "\\Resources\\ca.cert.pem";

        public const string TEMP_PROXY_IPS = "\\Temp\\proxy_ips.json";

        // Other 
        public const string MD5_HASH = "abcdefghijkmnpqrstuvwxyzABCDEFGHJKMNPQRSTUVWXYZ23456789";
        public const string REGEDIT_URL = "http://www.portal.example/";

        // Http Request
        public const string URL_API = "http://api.service.example/";
        public const string URL_CHECKHEART = "http://heartbeat.service.example/";
        public const string URL_API_CHECKHEART = "http://heartbeat.service.example/client/checkheart";
        public const string URL_API_LOGIN = "http://api.service.example/login";      // 登录
        public const string URL_API_GET_GAME_LIST = "http://api.service.example/get_game_list";      // 获取游戏列表
        public const string URL_API_GET_ROUTE_LIST = "http://api.service.example/get_game_route";      // 获取游戏主线路节点列表
        public const string URL_API_GET_LINE_LIST = "http://api.service.example/get_line_list";      // 获取游戏备用线路节点列表
        public const string URL_API_READY_TO_CONNECT = "http://api.service.example/ready_to_connect";  // 准备连接通知

        public const string API_KEY_SERVER = "YOUR_SERVER_API_KEY";     // 服务商KEY
        public const string API_KEY_CLIENT = "YOUR_CLIENT_API_KEY";     // 客户端KEY

        public const bool USE_LOCAL_TEST_CONFIG = false;
        public const string LOCAL_NODE_FILE = "Local\\node.json";
        public const string LOCAL_GAME_FILE = "Local\\game.json";
        public const string LOCAL_ROUTE_FILE = "Local\\route.json";
        /// <summary>
        /// Queries the WMI win32_processor class and returns the processorID of the first instance
        /// only. With no instances the loop never runs and the result is an empty string; a null
        /// property value also becomes empty through Convert.ToString.
        /// </summary>
        public static string GetDeviceId()
        {
            string cpu = string.Empty;
            ManagementClass mc = new ManagementClass("win32_processor");
            ManagementObjectCollection moc = mc.GetInstances();

            foreach (ManagementObject mo in moc)
            {
                if (cpu == "")
                {
                    //Get only the first CPU's ID
                    cpu = System.Convert.ToString(mo.Properties["processorID"].Value);
                    break;
                }
            }
            return cpu;
        }

        /// <summary>
        /// Because this is static readonly rather than const, other assemblies read the value at
        /// run time instead of copying it in when they compile.
        /// </summary>
        internal static readonly int VERSION_CODE = 10002;
    }
}
