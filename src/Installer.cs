/*
 * Custom installer actions for the configuration tool. Before installation they check that five
 * connection parameters are present, reading either plain names or P_ names depending on UILevel.
 * After installation they turn those parameters into command-line options for ConfigHttps.exe,
 * write them into RunConfigHttps.bat in TargetDir and delete any *.tmp files there. Commit then
 * starts that batch file, and Uninstall removes it along with UtilityLogs.txt.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace ConfigHttps
{
    [RunInstaller(true)]
    public partial class Installer : System.Configuration.Install.Installer
    {
        public Installer()
        {
            InitializeComponent();
            // The handlers are attached here so they run around base.Install for each install.
            this.AfterInstall += new InstallEventHandler(AfterInstallEventHandler);
            this.BeforeInstall += new InstallEventHandler(BeforeInstallEventHandler);
        }

        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);
        }

        private void BeforeInstallEventHandler(object sender, InstallEventArgs e)
        {
            // A missing UILevel converts to 0. At or below 3 the plain names are checked and each
            // error also shows a message box; above 3 the P_ names are checked with no box.
            int uiLevel = Convert.ToInt32(this.Context.Parameters["UILevel"]);
            if (uiLevel <= 3)
            {
                if (GetContextParameter("V1Directory", this.Context).Length == 0)
                {
                    MessageBox.Show("JALVERIA client directory is mandatory.");
                    // Throwing InstallException fails the install before any files are configured.
                    throw new InstallException("JALVERIA client directory is mandatory.");
                }

                if (GetContextParameter("NisURL", this.Context).Length == 0)
                {
                    MessageBox.Show("The NIS Url is mandatory.");
                    throw new InstallException("The NIS Url is mandatory.");
                }

                if (GetContextParameter("ProxyURL", this.Context).Length == 0)
                {
                    MessageBox.Show("The Proxy Url is mandatory.");
                    throw new InstallException("The Proxy Url is mandatory.");
                }

                if (GetContextParameter("DbLoginServerName", this.Context).Length == 0)
                {
                    MessageBox.Show("The DbLogin server name is mandatory.");
                    throw new InstallException("The DbLogin server name is mandatory.");
                }

                if (GetContextParameter("DbLoginServerPort", this.Context).Length == 0)
                {
                    MessageBox.Show("The DbLogin server port is mandatory.");
                    throw new InstallException("The DbLogin server port is mandatory.");
                }
            }
            else
            {
                if (GetContextParameter("P_V1Dir", this.Context).Length == 0)
                {
                    throw new InstallException("JALVERIA client directory is mandatory.");
                }

                if (GetContextParameter("P_NisUrl", this.Context).Length == 0)
                {
                    throw new InstallException("The NIS Url is mandatory.");
                }

                if (GetContextParameter("P_ProxyUrl", this.Context).Length == 0)
                {
                    throw new InstallException("The Proxy Url is mandatory.");
                }

                if (GetContextParameter("P_DbLoginServerName", this.Context).Length == 0)
                {
                    throw new InstallException("The DbLogin server name is mandatory.");
                }

                if (GetContextParameter("P_DbLoginServerPort", this.Context).Length == 0)
                {
                    throw new InstallException("The DbLogin server port is mandatory.");
                }
            }
        }

        private void AfterInstallEventHandler(object sender, InstallEventArgs e)
        {
            int uiLevel = Convert.ToInt32(this.Context.Parameters["UILevel"]);

            string commandLineParameters = "";
            string targetDirectory = GetContextParameter("TargetDir", this.Context);

            if (uiLevel <= 3)
            {
                // Only the HTTPS branch below adds this value to the command line.
                string optionTrustedCertificate = "";

                commandLineParameters = commandLineParameters + "--V1Directory:\"" + EscapeBatchValue(GetContextParameter("V1Directory", this.Context)) + "\" ";
                commandLineParameters = commandLineParameters + "--NisURL:\"" + EscapeBatchValue(GetContextParameter("NisURL", this.Context)) + "\" ";
                commandLineParameters = commandLineParameters + "--ProxyURL:\"" + EscapeBatchValue(GetContextParameter("ProxyURL", this.Context)) + "\" ";
                commandLineParameters = commandLineParameters + "--DbLoginServerName:\"" + EscapeBatchValue(GetContextParameter("DbLoginServerName", this.Context)) + "\" ";
                commandLineParameters = commandLineParameters + "--DbLoginServerPort:\"" + EscapeBatchValue(GetContextParameter("DbLoginServerPort", this.Context)) + "\" ";

                // Only "true" in any letter case yields "true"; empty or any other text yields
                // "false".
                if (GetContextParameter("TrustedCertificate", this.Context).Length == 0)
                {
                    optionTrustedCertificate = "false";
                }
                else if (GetContextParameter("TrustedCertificate", this.Context).ToUpper() == "TRUE")
                {
                    optionTrustedCertificate = "true";
                }
                else
                {
                    optionTrustedCertificate = "false";
                }

                // A missing HttpType becomes HTTP. TrustedCertificate is passed only for HTTPS,
                // the only case in which ConfigHttps uses it.
                if (GetContextParameter("HttpType", this.Context).Length == 0)
                {
                    commandLineParameters += "--HttpType:\"HTTP\" ";
                }
                else
                {
                    commandLineParameters = commandLineParameters + "--HttpType:\"" + EscapeBatchValue(GetContextParameter("HttpType", this.Context)) + "\" ";
                    if (GetContextParameter("HttpType", this.Context).ToUpper() == "HTTPS" )
                    {
                        // Left unquoted because the value is always "true" or "false".
                        commandLineParameters = commandLineParameters + "--TrustedCertificate:" + optionTrustedCertificate + " ";
                    }
                }
            }
            else
            {
                // P_SslCert "1" selects HTTPS, and anything else HTTP. P_SslSelf "1" marks the
                // certificate self-signed, so it is passed as untrusted.
                string option_SSL = GetContextParameter("P_SslCert", this.Context);
                string isSelfSigned = GetContextParameter("P_SslSelf", this.Context);
                string optionTrustedCertificate = "true";
                if(option_SSL == "1")
                {
                    option_SSL = "HTTPS";
                }
                else
                {
                    option_SSL = "HTTP";
                }

                // Neither branch adds certificate path or password options, so ConfigHttps
                // installs no certificate when run from this batch file.
                commandLineParameters = commandLineParameters + "--V1Directory:\"" + EscapeBatchValue(GetContextParameter("P_V1Dir", this.Context)) + "\" ";
                commandLineParameters = commandLineParameters + "--NisURL:\"" + EscapeBatchValue(GetContextParameter("P_NisUrl", this.Context)) + "\" ";
                commandLineParameters = commandLineParameters + "--ProxyURL:\"" + EscapeBatchValue(GetContextParameter("P_ProxyUrl", this.Context)) + "\" ";
                commandLineParameters = commandLineParameters + "--DbLoginServerName:\"" + EscapeBatchValue(GetContextParameter("P_DbLoginServerName", this.Context)) + "\" ";
                commandLineParameters = commandLineParameters + "--DbLoginServerPort:\"" + EscapeBatchValue(GetContextParameter("P_DbLoginServerPort", this.Context)) + "\" ";
                commandLineParameters = commandLineParameters + "--HttpType:\"" + option_SSL + "\" ";

                if (option_SSL == "HTTPS")
                {
                    if (isSelfSigned == "1")
                    {
                        optionTrustedCertificate = "false";
                    }
                    else
                    {
                        optionTrustedCertificate = "true";
                    }
                    commandLineParameters = commandLineParameters + "--TrustedCertificate:" + optionTrustedCertificate + " ";
                }
            }

            // false overwrites any existing file. The single line written reads like
            // "C:\App\ConfigHttps.exe" --V1Directory:"C:\Prog" ... --HttpType:"HTTPS"
            // --TrustedCertificate:false.
            StreamWriter resultFile = new StreamWriter(Path.Combine(targetDirectory, "RunConfigHttps.bat"), false);
            resultFile.WriteLine("\"" + EscapeBatchValue(Path.Combine(targetDirectory, "ConfigHttps.exe")) + "\" " + commandLineParameters);
            resultFile.Flush();
            resultFile.Close();

            // Deletes every *.tmp in TargetDir.
            string[] tempFiles = Directory.GetFiles(targetDirectory, "*.tmp");
            foreach(string tempFile in tempFiles)
            {
                File.Delete(tempFile);
            }
        }

        /// <summary>
        /// Quotes are removed so a value cannot close the quotes around it. "%" is doubled so cmd
        /// does not expand it, e.g. "50%" becomes "50%%". Trailing backslashes are doubled so the
        /// closing quote is not read as an escaped one, e.g. "C:\Dir\" becomes "C:\Dir\\".
        /// </summary>
        private static string EscapeBatchValue(string value)
        {
            string escaped = value.Replace("\"", "").Replace("%", "%%");
            // The number of trailing backslashes is the length removed by TrimEnd; for example, a
            // value ending in two backslashes loses 2 and gets 2 more appended.
            return escaped + new string('\\', escaped.Length - escaped.TrimEnd('\\').Length);
        }

        /// <summary>
        /// Returns "" for a missing parameter so callers can test Length without a null check.
        /// </summary>
        public string GetContextParameter(string key, InstallContext installContext)
        {
            if (this.Context.Parameters[key] == null)
            {
                return "";
            }
            else
            {
                return this.Context.Parameters[key];
            }
        }

        public override void Commit(IDictionary savedState)
        {
            base.Commit(savedState);

            // Starts the batch file written in AfterInstall without waiting for it to finish.
            Process.Start(Path.Combine(GetContextParameter("TargetDir", this.Context), "RunConfigHttps.bat"));
        }

        public override void Uninstall(IDictionary savedState)
        {
            base.Uninstall(savedState);

            string targetDirectory = GetContextParameter("TargetDir", this.Context);

            // Removes only the two files this code and ConfigHttps create; other files in
            // TargetDir are left.
            if (Directory.Exists(targetDirectory))
            {
                if (File.Exists(Path.Combine(targetDirectory, "UtilityLogs.txt")))
                {
                    File.Delete(Path.Combine(targetDirectory, "UtilityLogs.txt"));
                }

                if (File.Exists(Path.Combine(targetDirectory, "RunConfigHttps.bat")))
                {
                    File.Delete(Path.Combine(targetDirectory, "RunConfigHttps.bat"));
                }
            }
        }
    }
}
