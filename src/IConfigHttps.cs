using System.IO;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Win32;
using Mono.Options;
using System.Windows.Forms;

namespace ConfigHttps
{
    /// <summary>
    /// Steps for switching installed products to secure connections. Each registry setter writes
    /// into a RegistryKey supplied by its caller rather than opening one itself.
    /// </summary>
    internal interface IConfigHttps
    {
        //path of certificate
        string getPathOfCertificate();
        //path of .exe.config file
        void getPathOfSourceFolder();

        //set protocol for this directory
        void setProtocolForThisDirectory(DirectoryInfo directory);

        /// <summary>
        /// Password for the certificate file; installCertificate takes it alongside the certificate
        /// path.
        /// </summary>
        string getCertificatePassword();

        //set the thumbprint
        void setThumbPrintForThisDirectory(DirectoryInfo directory);

        //set protocol for all products in console for ubiquity or for visual for desktop
        void setProtocolForAllProducts();

        //set the path of configfile from this directory
        void setConfigFilePathFromThisDirectory(DirectoryInfo directory);

        //sets registry key for nis server url
        void setRegistryValueForNisServer(RegistryKey key, string nisUrl);

        //sets key for proxyserver
        void setRegistryValueForHttpProxyServerUrl(RegistryKey key, string proxyServerUrl);

        //registry key for disbaling certificate verification
        void setRegistryValueForDisableCertificateVerification(RegistryKey key);

        //registry key for installing trusted certificate
        void setRegistryValueForIsTrustedCertificate(RegistryKey key);

        //registry key for disabling db login certificate verification
        void setRegistryValueForDisableCertificateVerificationDbLogin(RegistryKey key);

        //set registry value for dbloginservername
        void setRegistryValueForDbLoginServerName(RegistryKey key);

        //set the registry value for dbloginserverport
        void setRegistryValueForDbLoginServerPort(RegistryKey key);

        //sets all the registry values
        void setRegistryValues();

        //install certificate at the personal and root store
        void installCertificate(string certificatePath, string certificatePasswd);

        //installs certiciate at the personal store
        void installCertificateAtPersonalStore(X509Certificate2 certificate);

        //install certificate at the root store
        void installCertificateAtRootStore(X509Certificate2 certificate);

        //used for getting user options
        void mainMenu();

        //gets the choice of the certificate. Wether it is self signed or trusted
        int getChoiceForTypeOfCertificate();

        //gets the nis server url
        void getNisServerUrl();

        //gets the proxy server url
        void getProxyServerUrl();

        /// <summary>
        /// These return nothing, like getNisServerUrl and getProxyServerUrl, so the values they
        /// read stay with the implementing class. setRegistryValueForDbLoginServerName and
        /// setRegistryValueForDbLoginServerPort take only a key, so they can only write what these
        /// stored.
        /// </summary>
        void getDbLoginServerName();
        void getDbLoginServerPort();

    }
}
