using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Xunit;

// The log beside ConfigHttps.exe and the certificate stores are shared by all runs.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ConfigHttps.Tests
{
    /// <summary>
    /// A temp copy of stubs/ (the install folder and the registry), and the programs run on it
    /// as child processes, as a user would run them.
    /// </summary>
    public class Tool
    {
        public static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        public static readonly string Log = Path.Combine(Bin, "UtilityLogs.txt");
        public readonly string Root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        public string Output;
        public int ExitCode;

        public Tool()
        {
            string stubs = Bin;
            while (!Directory.Exists(Path.Combine(stubs, "stubs")))
            {
                stubs = Path.GetDirectoryName(stubs.TrimEnd('/'));
            }
            stubs = Path.Combine(stubs, "stubs");
            foreach (string file in new[] { "Products", "registry" }.SelectMany(part => Directory.GetFiles(Path.Combine(stubs, part), "*", SearchOption.AllDirectories)))
            {
                string copy = Root + file.Substring(stubs.Length);
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            File.Delete(Log);
        }

        public string Products => Path.Combine(Root, "Products");

        public string LogText => File.Exists(Log) ? File.ReadAllText(Log) : "";

        /// <summary>Runs ConfigHttps.exe with these options and no input.</summary>
        public Tool Run(params string[] args) => Start("ConfigHttps.exe", "", args);

        /// <summary>The five options that every command-line run needs, then these.</summary>
        public Tool RunWith(string httpType, params string[] more) => Run(new[] { "--HttpType:" + httpType, "--V1Directory:" + Products,
            "--NisURL:http://nis.test", "--ProxyURL:http://proxy.test", "--DbLoginServerName:login.test", "--DbLoginServerPort:32001" }.Concat(more).ToArray());

        public Tool Start(string exe, string input, params string[] args)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(Bin, exe) + "\" " + string.Join(" ", args.Select(a => "\"" + a.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"")));
            info.UseShellExecute = false;
            info.RedirectStandardInput = true;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            info.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(Root, "registry");
            using (Process process = Process.Start(info))
            {
                var output = process.StandardOutput.ReadToEndAsync();
                var error = process.StandardError.ReadToEndAsync();
                process.StandardInput.Write(input);
                process.StandardInput.Close();
                if (!process.WaitForExit(60000))
                {
                    process.Kill();
                    Assert.Fail(exe + " did not end");
                }
                Output = output.Result + error.Result;
                ExitCode = process.ExitCode;
            }
            return this;
        }

        /// <summary>A value under SOFTWARE\WOW6432Node\Version One\ + key, as Mono stores it; null when not set.</summary>
        public string Registry(string key, string name)
        {
            string file = Path.Combine(Root, "registry", "LocalMachine", "software", "wow6432node", "version one", key, "values.xml");
            return XDocument.Load(file).Root.Elements("value").Where(v => (string)v.Attribute("name") == name).Select(v => v.Value).SingleOrDefault();
        }

        /// <summary>What the XPath selects in the config of each product folder.</summary>
        public string[] Configs(string xpath)
        {
            return Directory.GetFiles(Products, "*.config", SearchOption.AllDirectories).Select(file =>
            {
                XmlDocument document = new XmlDocument();
                document.Load(file);
                return document.SelectSingleNode(xpath).Value;
            }).ToArray();
        }

        public const string Protocol = "/configuration/appSettings/add[@key='protocol']/@value";
        public const string Thumbprint = "//clientCertificate/@findValue";
    }
}
