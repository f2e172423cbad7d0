/*
 * Defines the delegate used for the library's result events. Loads the client certificate
 * J2534TBAuth_CLIENT.pfx once per process from the folder of the library's assembly, using an
 * empty password and an exportable key, into a shared static field.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace J2534TBAuth_CLIENT
{
    public delegate void GenericAction(object sender, ReturnResultEventArgs e);

    public static class ServiceInit
    {
        public const string CertFileName = "J2534TBAuth_CLIENT.pfx";
        public static X509Certificate2 cert = null;

        // Loads the client certificate that ships beside the library, once.
        public static void SetupService()
        {
            if (cert != null)
                return;
            String path = Path.Combine(Path.GetDirectoryName(new Uri(typeof(ServiceInit).Assembly.CodeBase).LocalPath), CertFileName);
            cert = new X509Certificate2(path, String.Empty, X509KeyStorageFlags.Exportable);
        }
    }
}
