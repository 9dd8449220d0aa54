/*
 * Exercises the VPN dial helper, the local-proxy cleanup and the crypto class against real files
 * and processes: a temporary phonebook, a fake rasdial script placed first on PATH, and a copied
 * sleep binary. The process tests use /bin/sleep, chmod and ':' as the PATH separator, so they
 * need a Unix-like system.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using GallaZa.Util;
using Xunit;

namespace GallaZa.Tests
{
    public class HelperTests
    {
        [Fact]
        public void CreateVpnWritesThePhonebookEntryAndReplacesKeysOnTheNextWrite()
        {
            string path = Path.GetTempFileName();
            try
            {
                // An unrelated section with its own PhoneNumber checks that writes touch only the
                // named section.
                File.WriteAllLines(path, new[] { "[other]", "PhoneNumber=keep" });

                VpnDialHelper.CreateVpn("rennevio", VpnDialHelper.RasVpnStrategy.PptpOnly, path, "vpn1.example.org");
                var lines = File.ReadAllLines(path);
                Assert.Contains("[rennevio]", lines);
                Assert.Contains("MEDIA=rastapi", lines);
                Assert.Contains("PhoneNumber=vpn1.example.org", lines);
                // PptpOnly is written as 1 here and L2tpOnly as 3 below.
                Assert.Contains("VpnStrategy=1", lines);

                // A second call on the same entry must replace keys in place: one header, one
                // VpnStrategy, and the other section's PhoneNumber still kept.
                VpnDialHelper.CreateVpn("rennevio", VpnDialHelper.RasVpnStrategy.L2tpOnly, path, "vpn2.example.org");
                lines = File.ReadAllLines(path);
                Assert.Equal(new[] { "PhoneNumber=keep", "PhoneNumber=vpn2.example.org" }, lines.Where(l => l.StartsWith("PhoneNumber=")));
                Assert.Equal(new[] { "VpnStrategy=3" }, lines.Where(l => l.StartsWith("VpnStrategy=")));
                Assert.Equal(1, lines.Count(l => l == "[rennevio]"));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void ConnectAndDisconnectHandRasdialOutputToTheHandler()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // The script echoes its arguments as one line, so each assertion sees what the helper
            // passed to rasdial.
            File.WriteAllText(Path.Combine(folder, "rasdial"), "#!/bin/sh\necho \"$@\"\n");
            Process.Start("chmod", "+x " + Path.Combine(folder, "rasdial")).WaitForExit();
            string path = Environment.GetEnvironmentVariable("PATH");
            // Putting the fresh folder first makes this script be found before any real rasdial;
            // PATH is restored and the folder deleted in finally.
            Environment.SetEnvironmentVariable("PATH", folder + ":" + path);
            var lines = new BlockingCollection<string>();
            DataReceivedEventHandler handler = (s, e) => { if (e.Data != null) lines.Add(e.Data); };
            try
            {
                VpnDialHelper.ConnectVpn("rennevio", "bob", "pw 12", "/tmp/pb", handler, null);
                // Output reaches the handler asynchronously, so the test waits up to 5 seconds for
                // each line.
                Assert.True(lines.TryTake(out string line, 5000));
                // echo joins arguments with single spaces, so "pw 12" reads the same whether it
                // was passed as one argument or two.
                Assert.Equal("rennevio bob pw 12 /phonebook:/tmp/pb", line);

                VpnDialHelper.DisconnectVpn("rennevio", handler, null);
                Assert.True(lines.TryTake(out line, 5000));
                Assert.Equal("rennevio /disconnect", line);
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void CleanAllSSLocalEndsAStaleLocalProxy()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // The sleep binary is copied under the name wowspeeder-local; the test expects
            // CleanAllSSLocal to end a process started from it.
            string stale = Path.Combine(folder, "wowspeeder-local");
            File.Copy("/bin/sleep", stale);
            File.SetAttributes(stale, FileAttributes.Normal);
            Process.Start("chmod", "+x " + stale).WaitForExit();
            var process = Process.Start(new ProcessStartInfo(stale, "60") { UseShellExecute = false });
            try
            {
                SSLocal.CleanAllSSLocal();
                // Passes only if the process exits within one second of the cleanup; otherwise
                // finally kills it so it does not run for its full 60 seconds.
                Assert.True(process.WaitForExit(1000));
            }
            finally
            {
                if (!process.HasExited) process.Kill();
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void CryptoEncryptsAndDecryptsWithTheGivenIvAndKey()
        {
            // The first argument is the IV and the second the key, as the later construction with
            // GetIV shows.
            var crypto = new _54NBCrypto("0123456789ABCDEF", "abcdefghijklmnop");

            string hex = crypto.Encrypt("hello", "abcdefghijklmnop");

            Assert.Equal("82E2EF3DDCDB23434B4E402D9E9C4B41", hex);
            string again = crypto.Encrypt("hello", "abcdefghijklmnop");
            // The first result matches a fixed value for this IV and key, but a second call
            // differs, so Encrypt changes some state between calls; decrypting the second result
            // needs the IV from GetIV.
            Assert.NotEqual(hex, again);
            // Results are compared after trimming trailing '\0' padding.
            Assert.Equal("hello", new _54NBCrypto(crypto.GetIV(), "abcdefghijklmnop").Decrypt(again).TrimEnd('\0'));
            Assert.Equal("hello", new _54NBCrypto("0123456789ABCDEF", "abcdefghijklmnop").Decrypt(hex).TrimEnd('\0'));
            // Text that is not hex gives null rather than throwing.
            Assert.Null(crypto.Decrypt("not hex at all!!"));
        }
    }
}
