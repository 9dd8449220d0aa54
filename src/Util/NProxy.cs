/*
 * Starts and stops a tunnel that hands a route list to a TAP module and sends traffic through a
 * local Shadowsocks proxy, with a TCP accounting exchange against the same server. Start runs in a
 * fixed order: an accounting start request must return a session ID before the accounting timer,
 * the Shadowsocks controller and the TAP tunnel are started, and each stage reports progress
 * through StatusEventHandler. The credentials and session ID kept in the instance fields are
 * reused by the periodic update tick and by the stop message Stop sends. Each accounting message
 * goes over a fresh socket as a one-byte total length followed by length-prefixed fields.
 */
using Hardcodet.Wpf.TaskbarNotification;
using PeaRoxy.Windows.Network.TAP;
using PeaRoxy.Windows.Network.WinAPI;
using Shadowsocks.Controller;
using Shadowsocks.Model;
using System;
using System.Linq;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Threading;

namespace GallaZa.Util
{
    /*
     * TAP模式的代理类，使用shadowsocks-csharp项目作为本地代理
     */
    public class NProxy
    {
        //socks版本
        private const int SOCKS_VER = 5;

        //socks支持的验证方法数量
        private const int AUTH_METH_SUPPORT = 2;
        //用户名、密码验证方法
        private const int USER_PASS_AUTH = 2;
        //不需要验证
        private const int NOAUTH = 0x00;

        //CONNECT命令
        private const int CMD_CONNECT = 0x01;

        //IPv4地址类型
        private const int SOCKS_ADDR_TYPE_IPV4 = 1;
        //IPv6地址类型
        private const int SOCKS_ADDR_TYPE_IPV6 = 4;
        //域名地址类型
        private const int SOCKS_ADDR_TYPE_DOMAIN_NAME = 3;

        //验证方法不支持
        private const int AUTH_METHOD_NOT_SUPPORTED = 0xff;

        //socks命令是否成功
        private const int SOCKS_CMD_SUCCESS = 0x00;

        //nb验证V1
        private const int AUTH_VERSION_V1 = 1;
        //nb验证V2
        private const int AUTH_VERSION_V2 = 2;

        //nb开始记账
        private const int ACCOUNTING_START = 1;
        //nb更新记账
        private const int ACCOUNTING_UPDATE = 2;
        //nb停止记账
        private const int ACCOUNTING_STOP = 3;

        //记账的用户名
        private string acctUserName;
        //记账的密码
        private string acctPassword;
        //记账的sessionId
        private string acctSessionId;
        //记账的其他信息
        private string acctOtherInfo;

        //记账的远程服务地址
        private string acctAddress;
        //记账的远程服务端口
        private int acctPort;

        //记账的本地监听地址
        private string acctLocalAddress = "127.0.0.1";
        //记账的本地监听端口
        private int acctLocalPort;

        //shadowsocks控制器
        private ShadowsocksController shadowsocks = null;

        /// <summary>
        /// Static, so one timer is shared by every NProxy instance; it is created on the first
        /// successful Start and restarted by later ones, and its tick handler reads the fields of
        /// the instance that created it.
        /// </summary>
        private static DispatcherTimer accountingTimer = null;

        /// <summary>
        /// Public delegate field raised with each NProxyStatus stage in the order Start and Stop
        /// reach it; the null-conditional invokes make a subscriber optional.
        /// </summary>
        public EventHandler<StatusEventArgs> StatusEventHandler;

        /////////////////////////////////////////////////////////////////////////////////////////////////////////

        public string IfMac;


        /////////////////////////////////////////////////////////////////////////////////////////////////////////
       
        /// <summary>
        /// 启动代理
        /// </summary>
        /// <param name="serverAddress">服务器地址</param>
        /// <param name="serverPort">服务器端口</param>
        /// <param name="ssLocalPort">shadowsocks本地监听的端口</param>
        /// <param name="apps">代理的应用程序</param>
        /// <param name="proxyIps">代理的IP地址段</param>
        /// <param name="username">认证的用户名</param>
        /// <param name="password">认证的密码</param>
        /// <param name="otherInfo">认证的附加信息</param>
        /// <returns>表示启动是否成功</returns>
        public bool Start(
            string serverAddress, 
            int serverPort,
            int ssLocalPort,
           
            string apps, 
            Route[] proxyIps,
            string username,
            string password,
            string otherInfo
        )
        {
            
            // The accounting server is the same address and port that are later given to
            // Shadowsocks.
            acctAddress = serverAddress;
            
            acctPort = serverPort;

            StatusEventHandler?.Invoke(this, new StatusEventArgs(NProxyStatus.SS_LOCAL_START_ING));

            // The TAP module is used through its type name, so these settings are shared by every
            // tunnel started in this process.
            TapTunnelModule.Debug = App.Debug;
            TapTunnelModule.ProxyIps = proxyIps;

            StatusEventHandler?.Invoke(this, new StatusEventArgs(NProxyStatus.AUTH_ING));


            // Authentication comes before anything is started, so a failed login returns false
            // after AUTH_FAILED with the timer, Shadowsocks and the tunnel untouched.
            string[] result = AccountingStart(acctAddress, acctPort
                , username,
                password,
                otherInfo);
            // AccountingStart returns null on any socket error or zero-length field, otherwise two
            // strings; both must be non-blank. result[0], the first string the server returns, is
            // kept as the session ID, while result[1] is only checked.
            if (result != null && !String.IsNullOrWhiteSpace(result[0]) && !String.IsNullOrWhiteSpace(result[1]))
            {
                acctUserName = username;
                acctPassword = password;
                acctSessionId = result[0];
                acctOtherInfo = otherInfo;

                // Holds the requested port; the port Shadowsocks actually binds is read back
                // further down and used for the tunnel.
                acctLocalPort = ssLocalPort;

                StatusEventHandler?.Invoke(this, new StatusEventArgs(NProxyStatus.AUTH_SUCCESSED));
            }
            else
            {
                StatusEventHandler?.Invoke(this, new StatusEventArgs(NProxyStatus.AUTH_FAILED));
                return false;
            }

            // Handed to the TAP module as username, session ID and extra info, in that order.
            TapTunnelModule.AuthInfo = new string[] { acctUserName, acctSessionId, acctOtherInfo };

            // Created only once, so the Tick lambda stays bound to this instance's fields; the
            // three-minute interval sets how often AccountingUpdate is sent while running.
            if (accountingTimer == null)
            {
                // Ticks run on the WPF application dispatcher, so Application.Current must exist
                // when Start is first called.
                accountingTimer = new DispatcherTimer(DispatcherPriority.Background, Application.Current.Dispatcher);
                accountingTimer.Tick += (s, arg) => AccountingUpdate(acctAddress, acctPort, acctUserName, acctSessionId, acctOtherInfo);
                accountingTimer.Interval = new TimeSpan(0, 3, 0);
            }
            // Started before the later stages, so it keeps running if one of them fails; Stop
            // stops it and sends the accounting stop.
            accountingTimer.Start();



            // The controller is reused across Start calls on the same instance.
            if (shadowsocks == null)
            {
                shadowsocks = new ShadowsocksController();
            }

            // The Shadowsocks server gets the same address and port as accounting, a fixed cipher
            // and password, and the authenticated username, session ID and extra info.
            Server config = new Server(serverAddress, serverPort, "aes-256-cfb", "YOUR_SHADOWSOCKS_PASSWORD");
            config.setAuthInfo(username, result[0], otherInfo);
            bool r = shadowsocks.Start(config, ssLocalPort);
            // The tunnel is pointed at the port the controller reports, not the requested one; a
            // reported port of 0 counts as failure just like a false return.
            ssLocalPort = shadowsocks.GetLocalPort();
            if (r == false || ssLocalPort == 0)
            {
                StatusEventHandler?.Invoke(this, new StatusEventArgs(NProxyStatus.SS_LOCAL_START_FAILED));
                return false;
            }
            
            TapTunnelModule.LocalSocksProxyPort = ssLocalPort;

            StatusEventHandler?.Invoke(this, new StatusEventArgs(NProxyStatus.SS_LOCAL_START_SUCCESSED));

            StatusEventHandler?.Invoke(this, new StatusEventArgs(NProxyStatus.TUNNEL_START_ING));

            // Returning false here leaves the accounting timer and Shadowsocks running; Stop shuts
            // them down.
            if(!TapTunnelModule.StartTunnel())
            {
                Console.WriteLine("启动tap模块失败");
                StatusEventHandler?.Invoke(this, new StatusEventArgs(NProxyStatus.TUNNEL_START_FAILED));
                return false;
            }
            
            // The TAP adapter's MAC is kept so the interface can be matched with
            // VpnDialHelper.GetConnectedInterface, which strips colons before comparing.
            IfMac = TapTunnelModule.net.MACAddress;
           
            

            StatusEventHandler?.Invoke(this, new StatusEventArgs(NProxyStatus.TUNNEL_START_SUCCESSED));
            StatusEventHandler?.Invoke(this, new StatusEventArgs(NProxyStatus.STARTED));
            
            return true;
        }

        /// <summary>
        /// 检测代理是否已启动
        /// </summary>
        /// <returns></returns>
        public bool IsRunning()
        {
            
            // Running state comes only from the TAP module, not from Shadowsocks or the timer.
            return TapTunnelModule.IsRunning();
        }

        /// <summary>
        /// 停止代理
        /// </summary>
        public void Stop()
        {
            // STOPPED is raised only if the tunnel was running, but the rest of the teardown runs
            // regardless, so Stop can follow a failed Start.
            if (IsRunning())
            {
                StatusEventHandler?.Invoke(this, new StatusEventArgs(NProxyStatus.STOPPED));
            }
            if (accountingTimer != null)
            {
                accountingTimer.Stop();
                // Uses the fields from this instance's last successful Start; any error, including
                // null fields, is caught and logged inside AccountingStop.
                AccountingStop(acctAddress, acctPort, acctUserName, acctSessionId, acctOtherInfo);
            }
            if (shadowsocks != null)
            {
                shadowsocks.Stop();
            }
            // The tunnel is stopped last, after accounting and Shadowsocks.
            TapTunnelModule.StopTunnel();
        }

        /// <summary>
        /// 如果启动的时候不停止tap设备下线，需要调用该方法将其移除
        /// </summary>
        public static void RemoveTap()
        {
            // Static and independent of any instance state, so it can run when no NProxy is
            // running.
            PeaRoxy.Windows.Network.TAP.TapAdapter.RemoveAllAdapters();
        }

        /// <summary>
        /// 获取状态描述
        /// </summary>
        /// <param name="status"></param>
        /// <returns></returns>
        public static string GetStatusDescription(NProxyStatus status)
        {
            // Looks up the enum member by name and returns its first Description attribute; every
            // NProxyStatus value must carry one, otherwise the [0] index throws.
            return ((System.ComponentModel.DescriptionAttribute)typeof(NProxyStatus).GetMember(status.ToString())[0].
                GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false)[0]).Description;
        }

        /// <summary>
        /// 开始记账
        /// </summary>
        /// <param name="socksAddr">记账服务器的ip地址</param>
        /// <param name="socksPort">记账服务器的端口地址</param>
        /// <param name="username">记账的用户名</param>
        /// <param name="password">记账的密码</param>
        /// <param name="otherInfo">记账的附加信息</param>
        /// <returns>返回记账的sessionId</returns>
        public static string[] AccountingStart(string socksAddr, int socksPort, string username, string password, string otherInfo)
        {
            // Each accounting call uses its own IPv4 TCP connection with 5-second send and receive
            // timeouts, closed in the finally block.
            Socket sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            sock.ReceiveTimeout = 5000;
            sock.SendTimeout = 5000;
            try
            {
                sock.Connect(socksAddr, socksPort);

                /*nb认证要求如下：
                (VERSION:1 BYTE)+(ORIGIN:1 BYTE)+(USERNAME_LENGTH:1 BYTE)+(USERNAME)+(PASSWORD_LENGTH:1 BYTE)+(PASSWORD)+(OTHER_INFO_LENGTH:1 BYTE)+(OTHER_INFO)
                 * 返回的对应格式如下：
                 * ACS_ID_LENGTH:1BYTE)+(ACS_ID)+(SESSION_ID_LENGTH:1BYTE)+(SESSION_ID)
                 *
                 */
                byte[] nbAccountingStartReq =
                    (new byte[] { AUTH_VERSION_V2 })
                    .Concat((new byte[] { ACCOUNTING_START }))
                    .Concat((new byte[] { (byte)System.Text.Encoding.Default.GetByteCount(username) }))
                    .Concat(System.Text.Encoding.Default.GetBytes(username))
                    .Concat(new byte[] { (byte)System.Text.Encoding.Default.GetByteCount(password) })
                    .Concat(System.Text.Encoding.Default.GetBytes(password))
                    .Concat(new byte[] { (byte)System.Text.Encoding.Default.GetByteCount(otherInfo) })
                    .Concat(System.Text.Encoding.Default.GetBytes(otherInfo))
                    .ToArray();
                // Framing is one byte holding the body length, then the body, with text in the
                // system default code page. Lengths are cast to byte, so values above 255 wrap;
                // e.g. a 3-byte username, 4-byte password and empty extra info give a body of
                // 2+1+3+1+4+1+0 = 12 bytes, sent as 0x0C.
                sock.Send(new byte[] { (byte)nbAccountingStartReq.Length });
                sock.Send(nbAccountingStartReq);

                //首先接收ACS_ID的长度
                byte[] acsIdLength = new byte[1];
                // With a one-byte buffer this reads just the length byte; a timeout throws and
                // ends in the catch, which returns null.
                sock.Receive(acsIdLength);
                // A zero length ends the reply and makes the method return null, which Start
                // treats as failed authentication.
                if (acsIdLength[0] == 0)
                {
                    //如果长度为0，则后续没有内容
                    return null;
                }

                byte[] acsId = new byte[acsIdLength[0]];
                // A single Receive may return fewer bytes than the buffer holds; any unfilled
                // bytes stay zero.
                sock.Receive(acsId);

                //首先接收seesionId的长度
                acsIdLength[0] = 0;
                // The same one-byte buffer is reused for the session ID length.
                sock.Receive(acsIdLength);
                if (acsIdLength[0] == 0)
                {
                    //如果长度为0，则后续没有内容
                    return null;
                }

                byte[] sessionId = new byte[acsIdLength[0]];
                sock.Receive(sessionId);

                // Returns the two fields in the order received, both decoded with the default code
                // page.
                return new string[] { System.Text.Encoding.Default.GetString(acsId), System.Text.Encoding.Default.GetString(sessionId) };
            }
            catch (Exception e)
            {
                // Any failure, including a refused or timed-out connection, yields null instead of
                // an exception.
                Console.WriteLine("AccountingStart Exception:" + e.Message);
                return null;
            }
            finally
            {
                sock.Close();
            }
        }

        /// <summary>
        /// 更新记账信息
        /// </summary>
        /// <param name="socksAddr">记账服务器的ip地址</param>
        /// <param name="socksPort">记账服务器的端口地址</param>
        /// <param name="username">记账的用户名</param>
        /// <param name="sessionId">记账的sessionId</param>
        /// <param name="otherInfo">记账的附加信息</param>
        public static void AccountingUpdate(string socksAddr, int socksPort, string username, string sessionId, string otherInfo)
        {
            // Same framing as AccountingStart with type byte ACCOUNTING_UPDATE and the session ID
            // in place of the password; no reply is read.
            Socket sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            sock.ReceiveTimeout = 5000;
            sock.SendTimeout = 5000;
            try
            {
                sock.Connect(socksAddr, socksPort);

                /*nb认证要求如下：
                (VERSION:1 BYTE)+(ORIGIN:1 BYTE)+(USERNAME_LENGTH:1 BYTE)+(USERNAME)+(SESSION_ID_LENGTH:1 BYTE)+(SESSION_ID)+(OTHER_INFO_LENGTH:1 BYTE)+(OTHER_INFO)
                 * 返回的对应格式如下：
                 * ACS_ID_LENGTH:1BYTE)+(ACS_ID)+(SESSION_ID_LENGTH:1BYTE)+(SESSION_ID)
                 *
                 */
                byte[] nbAccountingUpdateReq =
                    (new byte[] { AUTH_VERSION_V2 })
                    .Concat((new byte[] { ACCOUNTING_UPDATE }))
                    .Concat((new byte[] { (byte)System.Text.Encoding.Default.GetByteCount(username) }))
                    .Concat(System.Text.Encoding.Default.GetBytes(username))
                    .Concat(new byte[] { (byte)System.Text.Encoding.Default.GetByteCount(sessionId) })
                    .Concat(System.Text.Encoding.Default.GetBytes(sessionId))
                    .Concat(new byte[] { (byte)System.Text.Encoding.Default.GetByteCount(otherInfo) })
                    .Concat(System.Text.Encoding.Default.GetBytes(otherInfo))
                    .ToArray();
                // The socket is closed right after sending, and errors are only logged, so a
                // failed update does not stop the timer.
                sock.Send(new byte[] { (byte)nbAccountingUpdateReq.Length });
                sock.Send(nbAccountingUpdateReq);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            finally
            {
                sock.Close();
            }
        }

        /// <summary>
        /// 停止记账
        /// </summary>
        /// <param name="socksAddr">记账服务器的ip地址</param>
        /// <param name="socksPort">记账服务器的端口地址</param>
        /// <param name="username">记账的用户名</param>
        /// <param name="sessionId">记账的sessionId</param>
        /// <param name="otherInfo">记账的附加信息</param>
        public static void AccountingStop(string socksAddr, int socksPort, string username, string sessionId, string otherInfo)
        {
            // Identical to AccountingUpdate apart from the ACCOUNTING_STOP type byte; again no
            // reply is read and errors are only logged.
            Socket sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            sock.ReceiveTimeout = 5000;
            sock.SendTimeout = 5000;
            try
            {
                sock.Connect(socksAddr, socksPort);

                /*nb认证要求如下：
                (VERSION:1 BYTE)+(ORIGIN:1 BYTE)+(USERNAME_LENGTH:1 BYTE)+(USERNAME)+(SESSION_ID_LENGTH:1 BYTE)+(SESSION_ID)+(OTHER_INFO_LENGTH:1 BYTE)+(OTHER_INFO)
                 * 返回的对应格式如下：
                 * ACS_ID_LENGTH:1BYTE)+(ACS_ID)+(SESSION_ID_LENGTH:1BYTE)+(SESSION_ID)
                 *
                 */
                byte[] nbAccountingStopReq =
                    (new byte[] { AUTH_VERSION_V2 })
                    .Concat((new byte[] { ACCOUNTING_STOP }))
                    .Concat((new byte[] { (byte)System.Text.Encoding.Default.GetByteCount(username) }))
                    .Concat(System.Text.Encoding.Default.GetBytes(username))
                    .Concat(new byte[] { (byte)System.Text.Encoding.Default.GetByteCount(sessionId) })
                    .Concat(System.Text.Encoding.Default.GetBytes(sessionId))
                    .Concat(new byte[] { (byte)System.Text.Encoding.Default.GetByteCount(otherInfo) })
                    .Concat(System.Text.Encoding.Default.GetBytes(otherInfo))
                    .ToArray();
                sock.Send(new byte[] { (byte)nbAccountingStopReq.Length });
                sock.Send(nbAccountingStopReq);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            finally
            {
                sock.Close();
            }
        }
    }
}
