/*
 * Switches a set of installed client applications between HTTP and HTTPS. It writes settings into
 * HKLM registry keys and into the .config file of each product folder, and can install a
 * certificate first. The constructor parses command-line options with Mono.Options. When HttpType
 * is given, it checks the required values and runs straight through; otherwise an interactive
 * console menu gathers the same values. Both paths fill the same private fields, then call
 * setRegistryValues and setProtocolForAllProducts, and finish in completedAndExit, which logs and
 * ends the process.
 */
using System;
using System.IO;
using System.Xml;
using Microsoft.Win32;
using System.Security.Cryptography.X509Certificates;
using System.Collections.Generic;
using System.Reflection;
using Mono.Options;

namespace ConfigHttps
{

    /// <summary>
    /// All work starts in the constructor. Most paths end the process through Environment.Exit.
    /// Only leaving the interactive menu with choice 3 returns control to the caller.
    /// </summary>
    public class ConfigHttps : IConfigHttps
    {

        //Variables
        private string currentFilePath = "";
        /// <summary>
        /// Folder that holds the product subfolders named in productDirectories. Every config path
        /// touched is built under it.
        /// </summary>
        private string sourceFolderPath = "";
        private string nisServerUrl =  "";
        private string httpProxyServerUrl = "";
        private string dbLoginServerName = "";
        /// <summary>
        /// Used when no port option is given. The raw option text lands in loginServerPort and is
        /// converted into this field by the constructor.
        /// </summary>
        private int dbLoginServerPort = 32000;
        private string loginServerPort = "";
        private Dictionary<string, string> textData = new Dictionary<string, string>();
        private string certificatePath = "";
        private string certificatePasswd = "";
        /// <summary>
        /// Stays null unless a certificate file was loaded. setProtocolForAllProducts checks for
        /// null to decide whether config files get a thumbprint at all.
        /// </summary>
        private string certificateThumbPrint;
        /// <summary>
        /// Raw option text, compared case-insensitively against "HTTP" and "HTTPS" after parsing.
        /// Empty means no HttpType option, which selects the interactive menu.
        /// </summary>
        private string optionHTTPType = "";
        private string optionTrustedCertificate = "";

        //XPATH's
        private const string XPATHPROTOCOL = "/configuration/appSettings/add[@key='protocol']";
        /// <summary>
        /// Precondition for setThumbPrintForThisDirectory: this element must exist and carry a
        /// findValue attribute.
        /// </summary>
        private const string XPATHCERTIFICATE = "/configuration/system.serviceModel/behaviors/endpointBehaviors/behavior/clientCredentials/clientCertificate";

        //REGISTRY KEY Path
        private const string NISSERVERKEYPATH = "SOFTWARE\\WOW6432Node\\Version One\\DbCapture\\Settings";
        private const string DISABLECERTIFICATEVERIFICATIONKEYPATH = "SOFTWARE\\WOW6432Node\\Version One\\DbCapture\\Settings";
        /// <summary>
        /// Several of these constants hold the same path, so setRegistryValues opens the same key
        /// once per setting.
        /// </summary>
        private const string HTTPPROXYSERVERKEYPATH = "SOFTWARE\\WOW6432Node\\Version One\\DbLogin";
        private const string ISTRUSTEDCERTIFICATEKEYPATH = "SOFTWARE\\WOW6432Node\\Version One\\DbLogin";
        private const string DISABLECERTIFICATEVERIFICATIONDBLOGINKEYPATH = "SOFTWARE\\WOW6432Node\\Version One\\DbLogin";
        private const string DBLOGINSERVERKEYPATH = "SOFTWARE\\WOW6432Node\\Version One\\DbLogin";

        /// <summary>
        /// Subfolder names looked for under sourceFolderPath. checkIfProductDirectoriesExist
        /// compares them case-sensitively. When writing configs, folders that are absent are simply
        /// skipped.
        /// </summary>
        private string[] productDirectories = new string[]{ "DbCapture Admin","DbCapture Client", "DbLogin Admin Console" , "DbScanner"};
        //Status
        private Boolean isHttps = false;
        /// <summary>
        /// Only matters together with isHttps. Both registry writers that read it treat HTTP as
        /// untrusted whatever this holds.
        /// </summary>
        private Boolean isTrustedCertificate = false;

        private const string NISSERVERKEYNAME = "NisServer";
        private const string DISABLECERTIFICATEVERIFICATIONKEYNAME = "DisableCertificateVerification";
        private const string HTTPPROXYSERVERKEYNAME = "HttpProxyServerURL";
        /// <summary>
        /// Written to the registry exactly as spelled here.
        /// </summary>
        private const string ISTRUSTEDCERTIFICATEKEYNAME = "IstrustedCertificate";
        private const string DBLOGINSERVERNAMEKEYNAME = "ServerName";
        private const string DBLOGINSERVERPORTKEYNAME = "ServerPort";

        private bool optionHelp = false;
        /// <summary>
        /// Set only by the constructor's outer handler. completedAndExit reads it to pick the final
        /// log line.
        /// </summary>
        private bool runtimeError = false;

        public ConfigHttps(string[] args)
        {
            try
            {
                // Each name ending in "=" takes a value, given as --HttpType:HTTPS or
                // --HttpType=HTTPS. The callbacks only store raw text; conversion and checks
                // happen after Parse.
                var p = new OptionSet()
                {
                    {"HttpType=", "Options are HTTP or HTTPS", n => this.optionHTTPType = n},
                    {"V1Directory=", "Path to JALVERIA directory e.g. C:\\Program Files (x86)\\JALVERIA", n => this.sourceFolderPath = n},
                    {"NisURL=", "NIS URL", n => this.nisServerUrl = n},
                    {"ProxyURL=", "Proxy URL", n => this.httpProxyServerUrl = n},
                    {"DbLoginServerName=", "DbLogin Server Name e.g. localhost or 192.168.2.1 or BRD-XYZ123-X", n => this.dbLoginServerName = n},
                    {"DbLoginServerPort=", "DbLogin Server Port ranging between 1025 to 65535 , e.g. 32000", n => this.loginServerPort = n},
                    {"TrustedCertificate=", "Trusted certificate (true or false). Default is not trusted. Only required for HTTPS setup. Determines if the certificate is self signed or not.", n => optionTrustedCertificate = n},
                    {"CertificatePath=", "Path name and file name of the certificate e.g. c:\\temp\\HTTP.pfx. Only required for HTTPS setup. ", n => this.certificatePath = n},
                    {"CertificatePassword=", "Password of the certificate. Only required for HTTPS setup. Many certificates might be don't have a password so in that scenario do not pass.", n => this.certificatePasswd = n},
                    {"h|help", "Show help", n => this.optionHelp = n != null}
                };

                try
                {
                    // Arguments that match no option come back from Parse and are ignored here.
                    p.Parse(args);

                    if (optionHelp)
                    {
                        p.WriteOptionDescriptions(Console.Out);
                        Environment.Exit(0);
                    }

                    // Only "true" in any letter case marks the certificate trusted. The empty
                    // default and any other text leave it untrusted.
                    if (optionTrustedCertificate.ToUpper() == "TRUE")
                    {
                        this.isTrustedCertificate = true;
                    }
                    else
                    {
                        this.isTrustedCertificate = false;
                    }

                    if (loginServerPort != "" & loginServerPort != null)
                    {
                        // Non-numeric text makes Convert.ToInt32 throw a FormatException. That is
                        // not an OptionException, so it reaches the outer handler unwrapped.
                        dbLoginServerPort = Convert.ToInt32(loginServerPort.Trim());
                    }
                }
                catch (OptionException e)
                {
                    throw new Exception("Error processing command line options - " + e.Message);
                }

                // Non-interactive mode is chosen just by HttpType being present. All five
                // connection values must then be supplied, while the certificate options stay
                // optional.
                if (this.optionHTTPType != "")
                {
                    if (this.sourceFolderPath.Length == 0)
                    {
                        throw new Exception("JALVERIA client directory is mandatory.");
                    }

                    if (this.nisServerUrl.Length == 0)
                    {
                        throw new Exception("The NIS Url is mandatory.");
                    }

                    if (this.httpProxyServerUrl.Length == 0)
                    {
                        throw new Exception("The Proxy Url is mandatory.");
                    }

                    if (this.dbLoginServerName.Trim().Length == 0)
                    {
                        throw new Exception("The DbLogin server name is mandatory.");
                    }

                    if (this.loginServerPort.Trim().Length == 0)
                    {
                        throw new Exception("The DbLogin server port is mandatory.");
                    }

                    if (this.optionHTTPType.ToUpper() == "HTTP")
                    {
                        this.isHttps = false;

                        setRegistryValues();
                        setProtocolForAllProducts();
                        completedAndExit();
                    }
                    else if (this.optionHTTPType.ToUpper() == "HTTPS")
                    {
                        this.isHttps = true;

                        // Without CertificatePath no certificate is loaded. certificateThumbPrint
                        // then stays null, and the config thumbprints are left as they are.
                        if (this.certificatePath != "")
                        {
                            // Runs before the registry and config writes so the thumbprint is
                            // already stored when setProtocolForAllProducts runs.
                            installCertificate(certificatePath, certificatePasswd);
                        }
                        setRegistryValues();
                        setProtocolForAllProducts();
                        completedAndExit();
                    }
                    else
                    {
                        throw new Exception("Invalid HTTP config type");
                    }
                }
                else
                {
                    mainMenu();
                }
            }
            catch (Exception e)
            {
                // The whole exception text, including its stack trace, goes to both the console
                // and the log file before the process exits.
                Log("[!] " + e);
                runtimeError = true;
                completedAndExit();
            }
        }

        #region Console App Methods

        /// <summary>
        /// Appends to UtilityLogs.txt beside the running assembly, prefixing each line with the
        /// local time. The file is opened, flushed and closed on every call, so lines are on disk
        /// before the Environment.Exit that usually follows.
        /// </summary>
        private void Log(string message)
        {
            string logFilePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "UtilityLogs.txt");
            Console.WriteLine(message);
            StreamWriter logFile = new StreamWriter(logFilePath, true);
            logFile.WriteLine(System.DateTime.Now + " : " + message);
            logFile.Flush();
            logFile.Close();
        }

        /// <summary>
        /// Loops until choice 3. Choices 1 and 2 prompt for every value, then write settings and
        /// exit the process, so the loop only repeats after invalid input or an exception.
        /// </summary>
        public void mainMenu()
        {
            int choice = 0;
            do
            {
                Console.WriteLine("For Http press 1");
                Console.WriteLine("For Https press 2");
                Console.WriteLine("To Exit the Application press 3");
                Console.Write("Choice:");
                try
                {
                    // Non-numeric or out-of-range input throws and is caught below, which
                    // redisplays the menu. End of input counts as 3 and leaves the menu.
                    choice = Convert.ToInt16(Console.ReadLine() ?? "3");
                    Console.WriteLine("\n");
                    if (choice == 1)
                    {
                        isHttps = false;
                        getPathOfSourceFolder();
                        Console.WriteLine();
                        getNisServerUrl();
                        Console.WriteLine();
                        getProxyServerUrl();
                        Console.WriteLine();
                        getDbLoginServerName();
                        Console.WriteLine();
                        getDbLoginServerPort();

                        setRegistryValues();
                        setProtocolForAllProducts();
                        completedAndExit();
                    }
                    else if (choice == 2)
                    {
                        isHttps = true;
                        getPathOfSourceFolder();
                        Console.WriteLine();
                        getNisServerUrl();
                        Console.WriteLine();
                        getProxyServerUrl();
                        Console.WriteLine();
                        getDbLoginServerName();
                        Console.WriteLine();
                        getDbLoginServerPort();
                        Console.WriteLine();

                        // This path never asks for a certificate file. certificateThumbPrint
                        // therefore stays null, and the config thumbprints are left unchanged.
                        int typeOfCertificate = getChoiceForTypeOfCertificate();
                        // 1 is the self-signed option, so untrusted; 2 is trusted.
                        if (typeOfCertificate == 1)
                        {
                            isTrustedCertificate = false;
                        }
                        else
                        {
                            isTrustedCertificate = true;
                        }
                        Console.WriteLine();

                        setRegistryValues();
                        setProtocolForAllProducts();
                        completedAndExit();
                    }
                    else if (choice != 3)
                    {
                        Console.WriteLine("Please enter your choice from available options");
                        Console.WriteLine("\n");
                    }
                }
                catch (Exception)
                {
                    Console.WriteLine();
                    Console.WriteLine("Getting an unknown error. Please contact to administrator.");
                }
            } while (choice != 3);
        }

        /// <summary>
        /// Asks again until the entered text names an existing file, storing it in certificatePath.
        /// End of input throws EndOfStreamException instead.
        /// </summary>
        public string getPathOfCertificate()
        {
            while (true)
            {
                Console.WriteLine("Enter the path where the certificate is including it's name and extension");
                Console.WriteLine("example : D:\\ParentFolder\\ChildFolder\\TestCertificateFile.pfx");
                Console.Write("please enter the path:");
                certificatePath = Console.ReadLine() ?? throw new EndOfStreamException();
                if (File.Exists(certificatePath))
                {
                    break;
                }
                Console.WriteLine("File does not exists");
            }
            return certificatePath;
        }

        /// <summary>
        /// Returns null when the console input has ended.
        /// </summary>
        public string getCertificatePassword()
        {
            Console.Write("please enter password of certificate:");
            return Console.ReadLine();
        }

        /// <summary>
        /// Accepts a folder only if it exists and holds at least one of productDirectories as a
        /// direct subfolder; otherwise it prompts again. End of input throws EndOfStreamException.
        /// </summary>
        public void getPathOfSourceFolder()
        {
            while (true)
            {
                Console.Write("Enter the path of folder where application(s) are installed:");
                sourceFolderPath = Console.ReadLine() ?? throw new EndOfStreamException();
                if (!Directory.Exists(sourceFolderPath))
                {
                    Console.WriteLine("Folder does not exists");
                }
                else
                {
                    if (checkIfProductDirectoriesExist(sourceFolderPath))
                    {
                        break;
                    }
                    Console.WriteLine("Product Folder(s) does not exist");
                }
            }
        }

        /// <summary>
        /// The exit code is 0 in both cases; only the log line tells success from error.
        /// </summary>
        private void completedAndExit()
        {
            if (runtimeError)
            {
                Log("[!] configuration completed with errors");
            }
            else
            {
                Log("[+] configuration completed successfully");
            }
            Environment.Exit(0);
        }

        /// <summary>
        /// A number other than 1 or 2 prompts again. Non-numeric text, a number too large for
        /// Int16, or end of input is rethrown as a new exception, which mainMenu catches and
        /// answers by showing its menu again.
        /// </summary>
        public int getChoiceForTypeOfCertificate()
        {
            int choice = 0;
            int selectedChoice;
            while (true)
            {
                Console.WriteLine("Please select Type of Certificate");
                Console.WriteLine("For Self Signed Certificate press 1");
                Console.WriteLine("For Trusted Certificate press 2");
                Console.Write("Choice:");
                try
                {
                    choice = Convert.ToInt16(Console.ReadLine() ?? throw new EndOfStreamException());
                    Console.WriteLine("\n");
                    if (choice == 1)
                    {
                        selectedChoice = choice;
                        break;
                    }
                    if (choice == 2)
                    {
                        selectedChoice = choice;
                        break;
                    }
                    Console.WriteLine("Please enter your choice from available options");
                    Console.WriteLine("\n");
                }
                catch (Exception)
                {
                    throw new Exception("please enter a valid choice");
                }
            }
            return selectedChoice;
        }

        /// <summary>
        /// Accepts any non-empty text without format checks. The example printed depends on
        /// isHttps, so callers set isHttps first, as mainMenu does.
        /// </summary>
        public void getNisServerUrl()
        {
            string url = "";
            while (true)
            {
                Console.WriteLine("Enter the Nis server Url");
                if (isHttps)
                {
                    Console.WriteLine("example : https://127.0.0.1:80 or https://mydomain");
                }
                else
                {
                    Console.WriteLine("example : http://127.0.0.1:80 or http://mydomain");
                }
                Console.Write("please enter the url:");
                url = Console.ReadLine() ?? throw new EndOfStreamException();
                if (url != "" && url != null)
                {
                    nisServerUrl = url;
                    return;
                }
                Console.WriteLine();
                Console.WriteLine("[!] Nis server url cannot be blank");
                Console.WriteLine();
            }
        }

        /// <summary>
        /// Same rules as getNisServerUrl, storing into httpProxyServerUrl.
        /// </summary>
        public void getProxyServerUrl()
        {
            string url = "";
            while (true)
            {
                Console.WriteLine("Enter the Proxy server Url");
                if (isHttps)
                {
                    Console.WriteLine("example : https://127.0.0.1:80 or https://mydomain");
                }
                else
                {
                    Console.WriteLine("example : http://127.0.0.1:80 or http://mydomain");
                }
                Console.Write("please enter the url:");
                url = Console.ReadLine() ?? throw new EndOfStreamException();
                if (url != "" && url != null)
                {
                    httpProxyServerUrl = url;
                    return;
                }
                Console.WriteLine();
                Console.WriteLine("[!] Proxy server url cannot be blank");
                Console.WriteLine();
            }
        }

        /// <summary>
        /// Input is trimmed before the blank check, so a line of spaces is rejected and surrounding
        /// spaces never reach the registry.
        /// </summary>
        public void getDbLoginServerName()
        {
            string serverName = "";
            while (true)
            {
                Console.WriteLine("Enter the DbLogin Server Name e.g. localhost or 192.168.2.1 or BRD-XYZ123-X");
                Console.Write("please enter the server name:");
                serverName = Console.ReadLine();
                serverName = serverName.Trim();
                if (serverName != "" && serverName != null)
                {
                    dbLoginServerName = serverName;
                    return;
                }
                Console.WriteLine();
                Console.WriteLine("[!] DbLogin server name cannot be blank");
                Console.WriteLine();
            }
        }

        /// <summary>
        /// Accepts 1025 to 65535 inclusive; for example, 1024 is rejected and 32000 accepted.
        /// Non-numeric text prompts again, while overflow or end of input propagates to the caller.
        /// </summary>
        public void getDbLoginServerPort()
        {
            int port = 0;
            Console.WriteLine("DbLogin Server Port ranging between 1025 to 65535 , e.g. 32000");
            while (true)
            {
                Console.Write("please enter the port number:");
                try
                {
                    port = Convert.ToInt32(Console.ReadLine() ?? throw new EndOfStreamException());
                    if (port > 1024 && port <= 65535)
                    {
                        dbLoginServerPort = port;
                        break;
                    }
                    Console.WriteLine();
                    Console.WriteLine("[!] DbLogin server port must be between 1025 to 65535");
                    Console.WriteLine();
                }
                catch (FormatException e)
                {
                    if (e.Message.Contains("Input string was not in a correct format"))
                    {
                        Console.WriteLine("[!] please enter a valid port number.");
                    }
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

        #endregion

        #region Config File Methods

        /// <summary>
        /// Relies on setConfigFilePathFromThisDirectory to pick the file. It sets the protocol
        /// entry to "https" or "http" from isHttps and saves the file back to the same path.
        /// </summary>
        public void setProtocolForThisDirectory(DirectoryInfo directory)
        {
            setConfigFilePathFromThisDirectory(directory);
            XmlDocument configDocument = new XmlDocument();
            configDocument.Load(currentFilePath);
            XmlNode protocolNode = configDocument.SelectSingleNode(XPATHPROTOCOL);
            if (isHttps)
            {
                protocolNode.Attributes["value"].Value = "https";
            }
            else
            {
                protocolNode.Attributes["value"].Value = "http";
            }
            configDocument.Save(currentFilePath);
        }

        /// <summary>
        /// For HTTPS it writes the stored thumbprint into findValue, but leaves the attribute
        /// untouched when the thumbprint is empty. For HTTP it clears the attribute.
        /// </summary>
        public void setThumbPrintForThisDirectory(DirectoryInfo directory)
        {
            setConfigFilePathFromThisDirectory(directory);
            XmlDocument configDocument = new XmlDocument();
            configDocument.Load(currentFilePath);
            XmlNode certificateNode = configDocument.SelectSingleNode(XPATHCERTIFICATE);
            if (isHttps)
            {
                if (certificateThumbPrint != "")
                {
                    certificateNode.Attributes["findValue"].Value = certificateThumbPrint;
                }
            }
            else
            {
                certificateNode.Attributes["findValue"].Value = "";
            }
            configDocument.Save(currentFilePath);
        }

        /// <summary>
        /// A missing product folder is skipped. A present folder without a matching config throws
        /// and stops the loop, so folders already handled keep their changes.
        /// </summary>
        public void setProtocolForAllProducts()
        {
            foreach (string productDirectory in productDirectories)
            {
                string productPath = Path.Combine(sourceFolderPath, productDirectory);
                if (Directory.Exists(productPath))
                {
                    DirectoryInfo directory = new DirectoryInfo(productPath);
                    setProtocolForThisDirectory(directory);
                    // Set only after a certificate was installed from the command line.
                    if (certificateThumbPrint != null)
                    {
                        setThumbPrintForThisDirectory(directory);
                    }
                }
            }
        }

        /// <summary>
        /// Chooses the *.config whose first five characters begin the folder name. For example,
        /// "DbLogin.exe.config" gives "DbLog", which matches "DbLogin Admin Console". If several
        /// match, the last one listed wins. If none matches, it throws as when there is no config.
        /// </summary>
        public void setConfigFilePathFromThisDirectory(DirectoryInfo directory)
        {
            // Cleared first so a path left over from an earlier folder is never taken for a match
            // in this one.
            currentFilePath = "";
            FileInfo[] configFiles = directory.GetFiles("*.config");
            if (configFiles != null && configFiles.Length != 0)
            {
                foreach (FileInfo configFile in configFiles)
                {
                    // The prefix is the first five characters, even past the stem; for example,
                    // "App.config" gives "App.c". StartsWith here is case-sensitive.
                    string prefix = configFile.Name.Substring(0, 5);
                    if (directory.Name.StartsWith(prefix))
                    {
                        currentFilePath = configFile.FullName;
                    }
                }
                if (currentFilePath != "")
                {
                    return;
                }
            }
            throw new Exception("No Config File Found");
        }

        #endregion

        #region Registry Methods

        public void setRegistryValueForNisServer(RegistryKey key, string nisUrl)
        {
            if (isHttps && !nisUrl.Contains("https"))
            {
                nisUrl = nisUrl.Replace("http", "https");
            }
            if (key != null)
            {
                key.SetValue(NISSERVERKEYNAME, nisUrl);
                Log("[+] updated NIS server registry");
            }
        }

        /// <summary>
        /// Same rewrite rule as setRegistryValueForNisServer, writing to the proxy value name.
        /// </summary>
        public void setRegistryValueForHttpProxyServerUrl(RegistryKey key, string proxyServerUrl)
        {
            if (isHttps && !proxyServerUrl.Contains("https"))
            {
                proxyServerUrl = proxyServerUrl.Replace("http", "https");
            }
            if (key != null)
            {
                key.SetValue(HTTPPROXYSERVERKEYNAME, proxyServerUrl);
                Log("[+] updated proxy server registry");
            }
        }

        /// <summary>
        /// The same value name is also written under the DbLogin key. SetValue stores a bool as the
        /// string "True" or "False". Verification stays on only for HTTPS with a trusted certificate.
        /// </summary>
        public void setRegistryValueForDisableCertificateVerification(RegistryKey key)
        {
            if (key != null)
            {
                key.SetValue(DISABLECERTIFICATEVERIFICATIONKEYNAME, !(isHttps && isTrustedCertificate));
                Log("[+] created registry for disable certificate verification");
            }
        }

        /// <summary>
        /// Writes the strings "1" or "0". HTTP always gets "0", whatever the trusted flag holds.
        /// </summary>
        public void setRegistryValueForIsTrustedCertificate(RegistryKey key)
        {
            if (key != null)
            {
                if (isHttps)
                {
                    if (isTrustedCertificate)
                    {
                        key.SetValue(ISTRUSTEDCERTIFICATEKEYNAME, "1");
                    }
                    else
                    {
                        key.SetValue(ISTRUSTEDCERTIFICATEKEYNAME, "0");
                    }
                }
                else
                {
                    key.SetValue(ISTRUSTEDCERTIFICATEKEYNAME, "0");
                }
                Log("[+] updated registry for trusted certificate");
            }
        }

        /// <summary>
        /// Computes the flag like setRegistryValueForDisableCertificateVerification. For example,
        /// HTTPS with a self-signed certificate writes True, and HTTP always writes True.
        /// </summary>
        public void setRegistryValueForDisableCertificateVerificationDbLogin(RegistryKey key)
        {
            if (key != null)
            {
                key.SetValue(DISABLECERTIFICATEVERIFICATIONKEYNAME, !(isHttps && isTrustedCertificate));
                Log("[+] created registry for disable certificate verification");
            }
        }

        public void setRegistryValueForDbLoginServerName(RegistryKey key)
        {
            if (key != null)
            {
                key.SetValue(DBLOGINSERVERNAMEKEYNAME, dbLoginServerName);
                Log("[+] created registry for DbLogin Server name");
            }
        }

        public void setRegistryValueForDbLoginServerPort(RegistryKey key)
        {
            if (key != null)
            {
                // Stored as a string such as "32000", not as a numeric registry value.
                key.SetValue(DBLOGINSERVERPORTKEYNAME, dbLoginServerPort + "");
                Log("[+] created registry for DbLogin Server port");
            }
        }

        /// <summary>
        /// OpenSubKey with writable true returns null for a missing path, which the writers treat
        /// as "skip". Without rights to write under HKLM it throws instead, and the constructor's
        /// handler logs the error.
        /// </summary>
        public void setRegistryValues()
        {
            RegistryKey nisServerKey = Registry.LocalMachine.OpenSubKey(NISSERVERKEYPATH, true);
            setRegistryValueForNisServer(nisServerKey, nisServerUrl);
            RegistryKey httpProxyServerKey = Registry.LocalMachine.OpenSubKey(HTTPPROXYSERVERKEYPATH, true);
            setRegistryValueForHttpProxyServerUrl(httpProxyServerKey, httpProxyServerUrl);
            RegistryKey isTrustedCertificateKey = Registry.LocalMachine.OpenSubKey(ISTRUSTEDCERTIFICATEKEYPATH, true);
            setRegistryValueForIsTrustedCertificate(isTrustedCertificateKey);
            RegistryKey disableCertificateVerificationKey = Registry.LocalMachine.OpenSubKey(DISABLECERTIFICATEVERIFICATIONKEYPATH, true);
            setRegistryValueForDisableCertificateVerification(disableCertificateVerificationKey);
            RegistryKey disableCertificateVerificationDbLoginKey = Registry.LocalMachine.OpenSubKey(DISABLECERTIFICATEVERIFICATIONDBLOGINKEYPATH, true);
            setRegistryValueForDisableCertificateVerificationDbLogin(disableCertificateVerificationDbLoginKey);
            RegistryKey dbLoginServerKey = Registry.LocalMachine.OpenSubKey(DBLOGINSERVERKEYPATH, true);
            setRegistryValueForDbLoginServerName(dbLoginServerKey);
            // Server name and port share one key.
            setRegistryValueForDbLoginServerPort(dbLoginServerKey);
        }

        #endregion

        #region Certificate Methods

        /// <summary>
        /// Loads the certificate file with its password and stores its thumbprint. It then adds the
        /// certificate to the LocalMachine Personal and Trusted Root stores, skipping a store that
        /// already holds it.
        /// </summary>
        public void installCertificate(string certPath, string certificatePasswd)
        {
            try
            {
                X509Certificate2 certificate = new X509Certificate2(certPath, certificatePasswd);
                Log("[+] certificate collected");
                setThumbPrint(certificate.Thumbprint);
                installCertificateAtPersonalStore(certificate);
                installCertificateAtRootStore(certificate);
            }
            catch (System.Security.Cryptography.CryptographicException e)
            {
                // A CryptographicException whose message lacks this password text is reported as a
                // path problem.
                if (e.Message.Contains("The specified network password is not correct"))
                {
                    throw new Exception("The specified certificate password is not correct");
                }
                throw new Exception("Cannot find Certificate at this path:'" + certificatePath + ". Please enter the path with certificate file name and extension");
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Finds by thumbprint with validOnly set to true. A certificate in the store that fails
        /// validation therefore counts as absent. On a hit it also stores the thumbprint.
        /// </summary>
        public bool certificateExists(string thumbPrint, StoreName storeName, StoreLocation storeLocation)
        {
            bool exists = false;
            X509Store store = new X509Store(storeName, storeLocation);
            string storeDisplayName = getStoreName(storeName);
            store.Open(OpenFlags.ReadOnly);
            X509Certificate2Collection foundCertificates = store.Certificates.Find(X509FindType.FindByThumbprint, thumbPrint, true);
            if (foundCertificates != null && foundCertificates.Count > 0)
            {
                Log("[+] Certificate already exist at " + storeDisplayName);
                setThumbPrint(thumbPrint);
                exists = true;
            }
            else
            {
                exists = false;
            }
            store.Close();
            return exists;
        }

        /// <summary>
        /// The store is opened for writing only when the read-only lookup finds nothing.
        /// </summary>
        public void installCertificateAtPersonalStore(X509Certificate2 certificate)
        {
            X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            if (!certificateExists(certificate.Thumbprint, StoreName.My, StoreLocation.LocalMachine))
            {
                store.Open(OpenFlags.ReadWrite);
                store.Add(certificate);
                store.Close();
                Log("[+] certificate installed successfully at " + getStoreName(StoreName.My));
            }
        }

        public void installCertificateAtRootStore(X509Certificate2 certificate)
        {
            X509Store store = new X509Store(StoreName.Root, StoreLocation.LocalMachine);
            if (!certificateExists(certificate.Thumbprint, StoreName.Root, StoreLocation.LocalMachine))
            {
                store.Open(OpenFlags.ReadWrite);
                store.Add(certificate);
                store.Close();
                Log("[+] certificate installed successfully at " + getStoreName(StoreName.Root));
            }
        }

        /// <summary>
        /// Display names used only in log lines; any other store reads as "Store".
        /// </summary>
        public string getStoreName(StoreName storeName)
        {
            if (storeName == StoreName.My)
            {
                return "Personal Store";
            }
            if (storeName == StoreName.Root)
            {
                return "Trusted Root Certificate Authorities";
            }
            return "Store";
        }

        /// <summary>
        /// The thumbprint is lower-cased before it reaches the config files; for example, "AB12"
        /// becomes "ab12".
        /// </summary>
        public void setThumbPrint(string thumbPrint)
        {
            if (thumbPrint != null || thumbPrint != "")
            {
                certificateThumbPrint = thumbPrint.ToLower();
                return;
            }
            throw new Exception("Problem in setting thumbprint");
        }

        #endregion

        /// <summary>
        /// Returns true when at least one subfolder name exactly equals a product name. foundCount
        /// is only compared with zero.
        /// </summary>
        public bool checkIfProductDirectoriesExist(string dirPath)
        {
            bool exists = false;
            int foundCount = 0;
            DirectoryInfo sourceDirectory = new DirectoryInfo(dirPath);
            foreach (DirectoryInfo subDirectory in sourceDirectory.GetDirectories())
            {
                foreach (string productDirectory in productDirectories)
                {
                    if (productDirectory.Equals(subDirectory.Name))
                    {
                        foundCount++;
                    }
                }
            }
            if (foundCount > 0)
            {
                exists = true;
            }
            return exists;
        }
    }
}
