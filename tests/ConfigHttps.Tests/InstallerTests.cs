/*
 * Runs InstallUtil.exe, which puts /Key=Value arguments into ConfigHttps.Installer's Context and
 * runs the install or uninstall phases, then checks what lands in TargetDir. An install must
 * delete setup.tmp and write RunConfigHttps.bat with a ConfigHttps.exe command built from either
 * the public property names or the P_ setup names. A missing value must fail before the batch file
 * exists, and uninstall must remove the log and the batch file.
 */
using System.IO;
using Xunit;

namespace ConfigHttps.Tests
{
    /// <summary>ConfigHttps.Installer as the InstallUtil stand-in in stubs/ drives it.</summary>
    public class InstallerTests
    {
        private static string Install(Tool tool, params string[] parameters)
        {
            // Created empty so the assertion below shows that installing deletes it.
            File.WriteAllText(Path.Combine(tool.Root, "setup.tmp"), "");
            tool.Start("InstallUtil.exe", "", parameters);
            Assert.False(File.Exists(Path.Combine(tool.Root, "setup.tmp")));
            // Trim drops the trailing line break so the whole command can be compared exactly.
            return File.ReadAllText(Path.Combine(tool.Root, "RunConfigHttps.bat")).Trim();
        }

        private static string Options(Tool tool, string directory)
        {
            return "\"" + tool.Root + "/ConfigHttps.exe\" --V1Directory:\"" + directory + "\" --NisURL:\"http://nis.test\" --ProxyURL:\"http://proxy.test\" "
                + "--DbLoginServerName:\"login.test\" --DbLoginServerPort:\"32001\" ";
        }

        /// <summary>
        /// An empty HttpType gives HTTP with no TrustedCertificate option. Otherwise the type keeps
        /// its case, and TrustedCertificate is true for any casing of true and false when empty.
        /// </summary>
        [Theory]
        [InlineData("", "true", "--HttpType:\"HTTP\"")]
        [InlineData("https", "TRUE", "--HttpType:\"https\" --TrustedCertificate:true")]
        [InlineData("HTTPS", "", "--HttpType:\"HTTPS\" --TrustedCertificate:false")]
        public void TheBatchFileGetsThePublicProperties(string httpType, string trusted, string tail)
        {
            Tool tool = new Tool();
            string bat = Install(tool, "/UILevel=3", "/V1Directory=" + tool.Products + "/50%\"", "/NisURL=http://nis.test", "/ProxyURL=http://proxy.test",
                "/DbLoginServerName=login.test", "/DbLoginServerPort=32001", "/HttpType=" + httpType, "/TrustedCertificate=" + trusted, "/TargetDir=" + tool.Root);
            // The directory given as Products/50%" comes out as Products/50%%: the percent sign is
            // doubled and the quote is dropped.
            Assert.Equal(Options(tool, tool.Products + "/50%%") + tail, bat);
        }

        /// <summary>
        /// P_SslCert 1 selects HTTPS, and then P_SslSelf 1 gives TrustedCertificate false while 0
        /// gives true; P_SslCert 0 gives HTTP with no trust option.
        /// </summary>
        [Theory]
        [InlineData("1", "1", "--HttpType:\"HTTPS\" --TrustedCertificate:false")]
        [InlineData("1", "0", "--HttpType:\"HTTPS\" --TrustedCertificate:true")]
        [InlineData("0", "1", "--HttpType:\"HTTP\"")]
        public void TheBatchFileGetsTheSetupProperties(string sslCert, string sslSelf, string tail)
        {
            Tool tool = new Tool();
            string bat = Install(tool, "/UILevel=5", "/P_V1Dir=" + tool.Products + "\\", "/P_NisUrl=http://nis.test", "/P_ProxyUrl=http://proxy.test",
                "/P_DbLoginServerName=login.test", "/P_DbLoginServerPort=32001", "/P_SslCert=" + sslCert, "/P_SslSelf=" + sslSelf, "/TargetDir=" + tool.Root);
            // The trailing backslash of P_V1Dir is doubled in the batch file.
            Assert.Equal(Options(tool, tool.Products + "\\\\") + tail, bat);
        }

        [Fact]
        public void AMissingValueStopsTheInstallBeforeTheBatchFile()
        {
            Tool tool = new Tool();
            // P_NisUrl is absent; the host prints the exception message and returns 1.
            tool.Start("InstallUtil.exe", "", "/UILevel=4", "/P_V1Dir=" + tool.Products, "/TargetDir=" + tool.Root);
            Assert.Equal(1, tool.ExitCode);
            Assert.Contains("The NIS Url is mandatory.", tool.Output);
            Assert.False(File.Exists(Path.Combine(tool.Root, "RunConfigHttps.bat")));
        }

        [Fact]
        public void UninstallRemovesTheLogAndTheBatchFile()
        {
            Tool tool = new Tool();
            File.WriteAllText(Path.Combine(tool.Root, "UtilityLogs.txt"), "");
            File.WriteAllText(Path.Combine(tool.Root, "RunConfigHttps.bat"), "");
            tool.Start("InstallUtil.exe", "", "/u", "/TargetDir=" + tool.Root);
            Assert.Equal(0, tool.ExitCode);
            // GetFiles looks only at the top level of Root, so the copied Products and registry
            // folders do not count.
            Assert.Empty(Directory.GetFiles(tool.Root));
        }
    }
}
