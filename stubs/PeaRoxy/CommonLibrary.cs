// Stand-in for PeaRoxy's common library (not served by any package registry here): the log
// output and the MD5 helper the client calls.
using System;
using System.Security.Cryptography;
using System.Text;

namespace PeaRoxy.CommonLibrary
{
    public static class Output
    {
        public static void WriteLine(string message)
        {
            Console.WriteLine(message);
        }
    }

    public static class Common
    {
        /// <summary>
        /// MD5 of the UTF-8 bytes of text, as lowercase hex.
        /// </summary>
        public static string Md5(string text)
        {
            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text));
                return BitConverter.ToString(hash).Replace("-", string.Empty).ToLowerInvariant();
            }
        }
    }
}
