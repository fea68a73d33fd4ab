/*
 * Runs ConfigHttps.exe with command-line options only and checks the registry values, the protocol
 * and thumbprint in every product config, and the log. Each test starts from a new Tool, whose
 * constructor copies the product folders and registry afresh and deletes the shared log. RunWith
 * calls chained on one Tool therefore see the result of the earlier run on that copy.
 */
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace ConfigHttps.Tests
{
    public class CommandLineTests
    {
        [Fact]
        public void HttpWritesTheRegistryAndEveryConfig()
        {
            // From HTTPS back to HTTP; a certificate path is not read in HTTP mode.
            Tool tool = new Tool().RunWith("HTTPS").RunWith("http", "--CertificatePath:missing.pfx");
            Assert.Equal(0, tool.ExitCode);
            Assert.Equal("http://nis.test", tool.Registry("dbcapture/settings", "NisServer"));
            Assert.Equal("True", tool.Registry("dbcapture/settings", "DisableCertificateVerification"));
            Assert.Equal("http://proxy.test", tool.Registry("dblogin", "HttpProxyServerURL"));
            // HTTP mode stores the trust flag as 0 and turns certificate verification off in both
            // keys.
            Assert.Equal("0", tool.Registry("dblogin", "IstrustedCertificate"));
            Assert.Equal("True", tool.Registry("dblogin", "DisableCertificateVerification"));
            Assert.Equal("login.test", tool.Registry("dblogin", "ServerName"));
            Assert.Equal("32001", tool.Registry("dblogin", "ServerPort"));
            Assert.Equal(new[] { "http", "http", "http", "http" }, tool.Configs(Tool.Protocol));
            Assert.All(tool.Configs(Tool.Thumbprint), value => Assert.Equal("", value));
            Assert.DoesNotContain("[!]", tool.LogText);
            Assert.EndsWith("[+] configuration completed successfully", tool.LogText.Trim());
        }

        [Fact]
        public void HttpsWritesHttpsUrlsAndTrustsOnlyWhenAsked()
        {
            // The mixed-case value shows that TrustedCertificate is matched without regard to
            // case.
            Tool tool = new Tool().RunWith("HTTPS", "--TrustedCertificate:tRuE");
            Assert.Equal("https://nis.test", tool.Registry("dbcapture/settings", "NisServer"));
            Assert.Equal("https://proxy.test", tool.Registry("dblogin", "HttpProxyServerURL"));
            Assert.Equal("1", tool.Registry("dblogin", "IstrustedCertificate"));
            Assert.Equal("False", tool.Registry("dbcapture/settings", "DisableCertificateVerification"));
            Assert.Equal("False", tool.Registry("dblogin", "DisableCertificateVerification"));
            Assert.Equal(new[] { "https", "https", "https", "https" }, tool.Configs(Tool.Protocol));
            Assert.All(tool.Configs(Tool.Thumbprint), value => Assert.Equal("", value));
            Assert.Contains("[+] configuration completed successfully", tool.LogText);
            // A second HTTPS run on the same copy without TrustedCertificate sets the flag back to
            // 0 and verification off again, so neither value carries over from the run before.
            Assert.Equal("0", tool.RunWith("HTTPS").Registry("dblogin", "IstrustedCertificate"));
            Assert.Equal("True", tool.Registry("dblogin", "DisableCertificateVerification"));
        }

        [Fact]
        public void ErrorsAreLoggedAndTheRunEndsWithErrors()
        {
            // Run rather than RunWith, so V1Directory and the other options that RunWith adds are
            // absent.
            AssertError(new Tool().Run("--HttpType:HTTP", "--NisURL:http://nis.test"), "JALVERIA client directory is mandatory.");
            AssertError(new Tool().RunWith("FTP"), "Invalid HTTP config type");
            // The port holds a letter O, so parsing it throws and the exception's type name
            // reaches the log.
            AssertError(new Tool().RunWith("HTTP", "--DbLoginServerPort:32O00"), "FormatException");

            // A product folder without its config is not given another product's config.
            Tool tool = new Tool();
            File.Delete(Path.Combine(tool.Products, "DbScanner", "DbScanner.exe.config"));
            AssertError(tool.RunWith("HTTP"), "No Config File Found");
        }

        private static void AssertError(Tool tool, string reason)
        {
            // Regex.Escape keeps the dots in the reasons literal; the pattern needs the error
            // marker followed somewhere later by the reason.
            Assert.Matches(@"\[!\] .*" + Regex.Escape(reason), tool.LogText);
            // Trim drops the trailing line break so the run must end with exactly this line.
            Assert.EndsWith("[!] configuration completed with errors", tool.LogText.Trim());
        }

        [Fact]
        public void HelpPrintsTheOptionsAndChangesNothing()
        {
            Tool tool = new Tool().RunWith("HTTPS", "--help");
            Assert.Equal(0, tool.ExitCode);
            Assert.Contains("--CertificatePassword=VALUE", tool.Output);
            // The Tool constructor deleted the log, so its absence shows that help wrote nothing.
            Assert.False(File.Exists(Tool.Log));
            Assert.Null(tool.Registry("dblogin", "ServerName"));
            Assert.Equal(new[] { "http", "http", "http", "http" }, tool.Configs(Tool.Protocol));
        }
    }
}
