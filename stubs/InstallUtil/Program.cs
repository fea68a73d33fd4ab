// Stand-in for InstallUtil or a setup's custom action, the host that loads ConfigHttps.Installer on
// Windows. Mono's installutil.exe sets no Context and Mono's Installer.Install raises no events, so
// this does the host's part and no more: it fills Context.Parameters from /Key=Value arguments,
// raises BeforeInstall, calls Install, raises AfterInstall and calls Commit, or with /u calls
// Uninstall. The message of an exception from any phase is printed and the exit code is 1.
using System;
using System.Collections;
using System.Configuration.Install;

namespace InstallUtil
{
    class Host : ConfigHttps.Installer
    {
        static int Main(string[] args)
        {
            Host installer = new Host();
            installer.Context = new InstallContext();
            bool uninstall = false;
            foreach (string arg in args)
            {
                string option = arg.TrimStart('/', '-');
                int equals = option.IndexOf('=');
                if (equals < 0)
                {
                    uninstall = uninstall || option.ToLower() == "u";
                }
                else
                {
                    installer.Context.Parameters[option.Substring(0, equals)] = option.Substring(equals + 1);
                }
            }

            try
            {
                IDictionary state = new Hashtable();
                if (uninstall)
                {
                    installer.Uninstall(state);
                    return 0;
                }
                installer.OnBeforeInstall(state);
                installer.Install(state);
                installer.OnAfterInstall(state);
                installer.Commit(state);
                return 0;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return 1;
            }
        }
    }
}
