/*
 * Runs ConfigHttps.exe in HTTPS mode with a certificate file and password, then checks the
 * LocalMachine Personal and Root stores, the log and each product config. A good file must land in
 * both stores, with its thumbprint written to every config. A wrong password or a missing file
 * must leave the registry and configs as Tool copied them. The certificate stores outlive each
 * Tool's temp copy, so the first test removes what it added.
 */
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Xunit;

namespace ConfigHttps.Tests
{
    public class CertificateTests
    {
        private static readonly string Pfx = Path.Combine(Tool.Bin, "test.pfx");

        [Fact]
        public void HttpsInstallsTheCertificateAndWritesItsThumbprint()
        {
            // Loaded before the try so the finally block can pass this same certificate to Remove;
            // the test also reads its thumbprint from it.
            X509Certificate2 certificate = new X509Certificate2(Pfx, "secret");
            try
            {
                Tool tool = new Tool().RunWith("HTTPS", "--CertificatePath:" + Pfx, "--CertificatePassword:secret");
                Assert.Contains("[+] certificate collected", tool.LogText);
                Assert.Contains("[+] certificate installed successfully at Personal Store", tool.LogText);
                Assert.Contains("[+] certificate installed successfully at Trusted Root Certificate Authorities", tool.LogText);
                Assert.Contains("[+] configuration completed successfully", tool.LogText);
                foreach (StoreName name in new[] { StoreName.My, StoreName.Root })
                {
                    X509Store store = new X509Store(name, StoreLocation.LocalMachine);
                    store.Open(OpenFlags.ReadOnly);
                    Assert.NotEmpty(store.Certificates.Find(X509FindType.FindByThumbprint, certificate.Thumbprint, false));
                    store.Close();
                }
                Assert.Equal(new[] { "https", "https", "https", "https" }, tool.Configs(Tool.Protocol));
                // Thumbprint gives uppercase hex, so every config is expected to hold the
                // lowercase form.
                Assert.All(tool.Configs(Tool.Thumbprint), value => Assert.Equal(certificate.Thumbprint.ToLower(), value));
            }
            finally
            {
                foreach (StoreName name in new[] { StoreName.My, StoreName.Root })
                {
                    X509Store store = new X509Store(name, StoreLocation.LocalMachine);
                    store.Open(OpenFlags.ReadWrite);
                    store.Remove(certificate);
                    store.Close();
                }
            }
        }

        [Theory]
        [InlineData("test.pfx", "wrong")]
        [InlineData("missing.pfx", "secret")]
        public void ABadCertificateChangesNothing(string file, string password)
        {
            // The first case has the right file and a wrong password, the second the right
            // password and no file; both must fail before anything is written.
            Tool tool = new Tool().RunWith("HTTPS", "--CertificatePath:" + Path.Combine(Tool.Bin, file), "--CertificatePassword:" + password);
            Assert.Contains("[!] configuration completed with errors", tool.LogText);
            Assert.Null(tool.Registry("dbcapture/settings", "NisServer"));
            Assert.Null(tool.Registry("dblogin", "ServerName"));
            Assert.Equal(new[] { "http", "http", "http", "http" }, tool.Configs(Tool.Protocol));
        }
    }
}
