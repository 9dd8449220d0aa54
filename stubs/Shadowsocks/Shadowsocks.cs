// Stand-in for the shadowsocks local proxy library (not served by any package registry here):
// it keeps the server settings and listens on the local port, but relays nothing.
using System.Net;
using System.Net.Sockets;

namespace Shadowsocks.Model
{
    public class Server
    {
        public string server;
        public int server_port;
        public string method;
        public string password;
        public string[] authInfo;

        public Server(string server, int serverPort, string method, string password)
        {
            this.server = server;
            this.server_port = serverPort;
            this.method = method;
            this.password = password;
        }

        public void setAuthInfo(string username, string sessionId, string otherInfo)
        {
            authInfo = new string[] { username, sessionId, otherInfo };
        }
    }
}

namespace Shadowsocks.Controller
{
    using Shadowsocks.Model;

    public class ShadowsocksController
    {
        private TcpListener listener;

        /// <summary>
        /// Listens on 127.0.0.1 at localPort, or at any free port when it is 0.
        /// </summary>
        public bool Start(Server config, int localPort)
        {
            Stop();
            try
            {
                listener = new TcpListener(IPAddress.Loopback, localPort);
                listener.Start();
                return true;
            }
            catch (SocketException)
            {
                listener = null;
                return false;
            }
        }

        public int GetLocalPort()
        {
            return listener == null ? 0 : ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        public void Stop()
        {
            if (listener != null)
            {
                listener.Stop();
                listener = null;
            }
        }
    }
}
