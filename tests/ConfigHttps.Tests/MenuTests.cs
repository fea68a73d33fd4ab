/*
 * Drives the interactive menu of ConfigHttps.exe, run with no arguments, by writing a whole
 * session to standard input at once. The tests check three things: invalid answers are reported
 * and asked again, accepted answers reach the registry and configs, and an invalid menu choice
 * followed by 3 leaves everything unchanged.
 */
using System.IO;
using Xunit;

namespace ConfigHttps.Tests
{
    /// <summary>Each run gets all its input, ending in 3.</summary>
    public class MenuTests
    {
        private static Tool RunMenu(Tool tool, params string[] lines)
        {
            // Choice 3 and one more empty line follow the given answers; Tool.Start closes input
            // once all of it is written.
            return tool.Start("ConfigHttps.exe", string.Join("\n", lines) + "\n3\n\n");
        }

        [Fact]
        public void HttpAsksAgainUntilEachAnswerIsValid()
        {
            Tool tool = new Tool();
            // Traced: 1 picks HTTP. Then come a missing folder, Root (which exists but draws the
            // product folder message) and finally Products. After that: a blank NIS URL then a
            // real one, the proxy URL, a space-only server name then a real one, and for the port
            // a word, 1024 (below the range), then 32002.
            RunMenu(tool, "1", Path.Combine(tool.Root, "none"), tool.Root, tool.Products, "", "http://nis.test", "http://proxy.test",
                " ", "login.test", "port", "1024", "32002");
            Assert.Equal(0, tool.ExitCode);
            Assert.Contains("Folder does not exists", tool.Output);
            Assert.Contains("Product Folder(s) does not exist", tool.Output);
            Assert.Contains("[!] Nis server url cannot be blank", tool.Output);
            Assert.Contains("[!] DbLogin server name cannot be blank", tool.Output);
            Assert.Contains("[!] please enter a valid port number.", tool.Output);
            Assert.Contains("[!] DbLogin server port must be between 1025 to 65535", tool.Output);
            Assert.Equal("http://nis.test", tool.Registry("dbcapture/settings", "NisServer"));
            Assert.Equal("login.test", tool.Registry("dblogin", "ServerName"));
            Assert.Equal("32002", tool.Registry("dblogin", "ServerPort"));
            Assert.Equal("0", tool.Registry("dblogin", "IstrustedCertificate"));
            Assert.Equal(new[] { "http", "http", "http", "http" }, tool.Configs(Tool.Protocol));
            Assert.Contains("[+] configuration completed successfully", tool.LogText);
        }

        [Fact]
        public void HttpsAsksForTheTypeOfCertificate()
        {
            Tool tool = new Tool();
            // 2 picks HTTPS. After the port, 7 is not a listed certificate choice and is asked
            // again, and 2 is the choice the assertions show to mark the certificate trusted.
            RunMenu(tool, "2", tool.Products, "http://nis.test", "http://proxy.test", "login.test", "32002", "7", "2");
            Assert.Contains("Please enter your choice from available options", tool.Output);
            Assert.Equal("https://nis.test", tool.Registry("dbcapture/settings", "NisServer"));
            Assert.Equal("1", tool.Registry("dblogin", "IstrustedCertificate"));
            Assert.Equal(new[] { "https", "https", "https", "https" }, tool.Configs(Tool.Protocol));
            Assert.Contains("[+] configuration completed successfully", tool.LogText);
        }

        [Fact]
        public void ThreeLeavesTheMenuAndChangesNothing()
        {
            Tool tool = RunMenu(new Tool(), "9");
            Assert.Equal(0, tool.ExitCode);
            Assert.Contains("Please enter your choice from available options", tool.Output);
            // No log means no configuration run was started.
            Assert.False(File.Exists(Tool.Log));
            Assert.Null(tool.Registry("dblogin", "ServerName"));
        }
    }
}
