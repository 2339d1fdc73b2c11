/*
 * A Windows service host for a local web server, plus a command-line front end that installs,
 * uninstalls, starts, stops or signals that service. Main acts on the first argument it recognizes
 * and returns 0 or 1. With no recognized argument it runs as the service itself. Before installing
 * or starting it regenerates Web.config, and after stopping or uninstalling it does so again, so
 * the file is rewritten on every path that changes the service state. The service name used here
 * has to match the one registered by ProjectInstaller.
 */
using System;
using System.ServiceProcess;
using System.Reflection;

namespace Jaltavan.WLEWebServ
{
    static class Program
    {
        /// <summary>
        /// Has to equal the ServiceName set in ProjectInstaller and in WebServerService, or
        /// ServiceController finds no service.
        /// </summary>
        private const string serviceName = "WLEWebServ";

        static int Main(string[] args)
        {
            // Unrecognized arguments are skipped. Only the first recognized one is acted on,
            // because every case returns. With "-stop -start", for example, only the stop runs.
            foreach (string arg in args)
            {
                switch (arg.ToLowerInvariant())
                {
                    case "-install":
                        UpdateWebConfigFile();
                        return Install() ? 0 : 1;
                    case "-uninstall":
                        {
                            int result = Uninstall() ? 0 : 1;
                            UpdateWebConfigFile();
                            return result;
                        }
                    case "-start":
                        UpdateWebConfigFile();
                        return Start() ? 0 : 1;
                    case "-stop":
                        {
                            int result = Stop() ? 0 : 1;
                            UpdateWebConfigFile();
                            return result;
                        }
                    case "-installandrun":
                        UpdateWebConfigFile();
                        // The result of Install is ignored here, so an already installed service
                        // still gets started. The exit code reflects Start alone.
                        Install();
                        return Start() ? 0 : 1;
                    case "-stopanduninstall":
                        {
                            // A Stop failure, for example when the service is not running, does
                            // not prevent the uninstall.
                            Stop();
                            int result = Uninstall() ? 0 : 1;
                            UpdateWebConfigFile();
                            return result;
                        }
                    case "-updateoptions":
                        UpdateWebConfigFile();
                        return UpdateOptions() ? 0 : 1;
                    case "-updateiisoptions":
                        // Only rewrites Web.config. It does not notify the running service.
                        return UpdateWebConfigFile() ? 0 : 1;
                }
            }

            // Reached when no argument matched, which is how the Service Control Manager launches
            // the executable.
            RunService();

            return 0;
        }

        static private void RunService()
        {
            // Any nonzero result from the report library, or IIS mode being enabled in the options
            // file, makes the service stop and remove itself instead of hosting the server.
            if (Jaltavan.WebLogExpert.WLEReportDllMethods.IsLicensed() != 0 || WebServerService.IsIISModeUsed())
            {
                Stop();
                Uninstall();
            }
            else
            {
                ServiceBase.Run(new WebServerService());
            }
        }

        static private bool Install() 
        {
            try
            {
                // InstallHelper runs the installers marked with RunInstaller in this assembly
                // (ProjectInstaller). Any exception is reported as false.
                System.Configuration.Install.ManagedInstallerClass.InstallHelper(new string[] { "/LogFile=", Assembly.GetExecutingAssembly().Location });
            }
            catch
            {
                return false;
            }

            return true;
        }

        static private bool Uninstall()
        {
            try
            {
                System.Configuration.Install.ManagedInstallerClass.InstallHelper(new string[] { "/u", "/LogFile=", Assembly.GetExecutingAssembly().Location });
            }
            catch
            {
                return false;
            }

            return true;
        }

        static private bool Start()
        {
            try
            {
                ServiceController service = new ServiceController(serviceName);
                service.Start();
            }
            catch
            {
                return false;
            }

            return true;
        }

        static private bool Stop()
        {
            try
            {
                ServiceController service = new ServiceController(serviceName);
                service.Stop();
            }
            catch
            {
                return false;
            }

            return true;
        }

        static private bool UpdateOptions()
        {
            try
            {
                ServiceController service = new ServiceController(serviceName);
                // 128 is the custom command that WebServerService.OnCustomCommand treats as
                // "reread configuration". Windows only passes custom service commands in the range
                // 128 to 255.
                service.ExecuteCommand(128);
            }
            catch
            {

            }

            //Operation is considered successful even if the service is not running
            return true;
        }

        /// <summary>
        /// Wraps WebServerService.UpdateWebConfigFile so that a missing template or a failed copy
        /// becomes a false result rather than an exception.
        /// </summary>
        static private bool UpdateWebConfigFile()
        {
            try
            {
                Jaltavan.WLEWebServ.WebServerService.UpdateWebConfigFile();
            }
            catch
            {
                return false;
            }

            return true;
        }
    }
}
