/*
 * Entry point that passes the command-line arguments to ConfigHttps, whose constructor does all
 * the work.
 */
using System;
using System.Configuration.Install;
using System.Security.Cryptography.X509Certificates;

namespace ConfigHttps
{
    class Program
    {
        static void Main(string[] args)
        {
            ConfigHttps configHttps = new ConfigHttps(args);

            Console.ReadLine();
        }
    }
}
