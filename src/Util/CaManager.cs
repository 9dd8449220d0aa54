/*
 * Imports a certificate file into the local machine's trusted root store, opening the store
 * read-write and closing it afterward.
 */
using System.Security.Cryptography.X509Certificates;

namespace GallaZa.Util
{
    class CaManager
    {
        public static void addCa(string caPath)
        {
            X509Store x509 = new X509Store(StoreName.Root, StoreLocation.LocalMachine);
            x509.Open(OpenFlags.ReadWrite);
            x509.Add(new X509Certificate2(caPath));

            x509.Close();
        }
    }
}
