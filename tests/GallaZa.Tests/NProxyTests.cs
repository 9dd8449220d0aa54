/*
 * Runs NProxy's accounting calls against a one-shot loopback listener, comparing the exact bytes
 * each call sends and the ids parsed from the reply. The request shape checked is a total-length
 * byte, two header bytes, then fields each prefixed by their byte length. It also checks that
 * every status of the three proxy enums has a description.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using GallaZa.Util;
using Xunit;

namespace GallaZa.Tests
{
    public class NProxyTests
    {
        // Accepts one connection on loopback, reads one length-prefixed request, answers reply.
        private static Task<byte[]> Serve(TcpListener listener, byte[] reply)
        {
            return Task.Run(() =>
            {
                using (var client = listener.AcceptTcpClient())
                using (var stream = client.GetStream())
                {
                    // The first byte counts the bytes that follow it.
                    int length = stream.ReadByte();
                    var body = new byte[length];
                    int read = 0;
                    // Loops because one Read may return fewer bytes than asked for.
                    while (read < length)
                    {
                        read += stream.Read(body, read, length - read);
                    }
                    stream.Write(reply, 0, reply.Length);
                    // The length byte is put back in front so tests compare the full request as
                    // sent.
                    return new[] { (byte)length }.Concat(body).ToArray();
                }
            });
        }

        private static byte[] Field(string text)
        {
            // One length byte, then the ASCII bytes; the byte cast limits this helper to texts of
            // up to 255 characters.
            return new[] { (byte)text.Length }.Concat(Encoding.ASCII.GetBytes(text)).ToArray();
        }

        [Fact]
        public async Task AccountingStartSendsTheRequestAndReturnsBothIds()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                int port = ((IPEndPoint)listener.LocalEndpoint).Port;
                // The reply holds two length-prefixed fields, which AccountingStart returns in
                // order.
                var served = Serve(listener, Field("acs").Concat(Field("sess")).ToArray());

                string[] ids = NProxy.AccountingStart("127.0.0.1", port, "bob", "pw12", "");

                Assert.Equal(new[] { "acs", "sess" }, ids);
                // Fields are 4 + 5 + 1 = 10 bytes; adding header bytes 2 and 1 gives the leading
                // 12, and the empty third argument is a lone zero byte.
                var expected = new byte[] { 12, 2, 1 }.Concat(Field("bob")).Concat(Field("pw12")).Concat(Field("")).ToArray();
                Assert.Equal(expected, await served);
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public async Task AccountingStartGivesNullWhenRefusedOrUnreachable()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            try
            {
                // A reply of one zero byte counts as a refusal and gives null.
                var served = Serve(listener, new byte[] { 0 });
                Assert.Null(NProxy.AccountingStart("127.0.0.1", port, "bob", "pw12", "x"));
                // Awaiting ensures the request reached the listener before it is stopped.
                await served;
            }
            finally
            {
                listener.Stop();
            }
            // With the listener stopped nothing answers on the port, and the call still returns
            // null rather than throwing.
            Assert.Null(NProxy.AccountingStart("127.0.0.1", port, "bob", "pw12", "x"));
        }

        [Fact]
        public async Task AccountingUpdateAndStopSendTheSessionIdWithTheirOpcodes()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                int port = ((IPEndPoint)listener.LocalEndpoint).Port;
                // bob, sess and x make 4 + 5 + 2 = 11 field bytes, so with the two header bytes
                // the leading length is 13.
                var body = Field("bob").Concat(Field("sess")).Concat(Field("x")).ToArray();

                // An empty reply: these calls are checked only for what they send.
                var served = Serve(listener, new byte[0]);
                NProxy.AccountingUpdate("127.0.0.1", port, "bob", "sess", "x");
                // Update uses header bytes 2, 2 and Stop uses 2, 3, against 2, 1 for Start.
                Assert.Equal(new byte[] { 13, 2, 2 }.Concat(body).ToArray(), await served);

                served = Serve(listener, new byte[0]);
                NProxy.AccountingStop("127.0.0.1", port, "bob", "sess", "x");
                Assert.Equal(new byte[] { 13, 2, 3 }.Concat(body).ToArray(), await served);

                // Each length counts the encoded bytes, not the characters.
                byte[] name = Encoding.Default.GetBytes("鲍勃");
                served = Serve(listener, new byte[0]);
                NProxy.AccountingUpdate("127.0.0.1", port, "鲍勃", "sess", "x");
                // For a name of n encoded bytes the total is 2 + 1 + n + 5 + 2 = n + 10, with n
                // taken from Encoding.Default, the encoding this test expects NProxy to use.
                Assert.Equal(new byte[] { (byte)(name.Length + 10), 2, 2, (byte)name.Length }.Concat(name).Concat(Field("sess")).Concat(Field("x")).ToArray(), await served);
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void EveryStatusOfTheThreeProxiesHasItsDescription()
        {
            // Enum.GetValues yields every member, so any status whose description comes back null
            // or empty fails here.
            foreach (NProxyStatus status in Enum.GetValues(typeof(NProxyStatus)))
            {
                Assert.False(string.IsNullOrEmpty(NProxy.GetStatusDescription(status)));
            }
            foreach (NProxyStatus2 status in Enum.GetValues(typeof(NProxyStatus2)))
            {
                Assert.False(string.IsNullOrEmpty(NProxy2.GetStatusDescription(status)));
            }
            foreach (NProxyStatus3 status in Enum.GetValues(typeof(NProxyStatus3)))
            {
                Assert.False(string.IsNullOrEmpty(NProxy3.GetStatusDescription(status)));
            }
        }
    }
}
