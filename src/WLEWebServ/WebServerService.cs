/*
 * Runs a CassiniDev web server that hosts the WebApp folder next to the executable, as a Windows
 * service. The address and port come from an INI-style options file, read through
 * GetPrivateProfileString. OnStart hands the real start-up work to a separate thread,
 * StartingFunction. StartingFunction, OnStop and OnCustomCommand share mainLock, so starting,
 * stopping and reconfiguring never touch m_Server at the same time. An hourly timer rechecks
 * licensing and IIS mode and stops the service when either check fails. UpdateWebConfigFile picks
 * the Web.config template that matches the authentication options.
 */
using System;
using System.ServiceProcess;
using System.ComponentModel;
using System.Data.SqlTypes;
using System.IO;
using System.Net;
using CassiniDev;
using Jaltavan.WebLogExpert;
using System.Security.Principal;
using System.Threading;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using System.Text;
using System.Security.AccessControl;
using System.Reflection;
using System.Timers;

namespace Jaltavan.WLEWebServ
{
	public class WebServerService : ServiceBase
	{
        /// <summary>
        /// The Global prefix puts the mutex in the machine-wide namespace, so it is visible across
        /// sessions.
        /// </summary>
        private const string serverServiceCheckMutexName = @"Global\{9075014C-C14F-4574-9016-04D6D7368C5F}"; //Make sure there is only one instance of server running

        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Guards m_Server, the timer and the mutex across the start thread, the SCM stop callback
        /// and custom commands.
        /// </summary>
        private System.Object mainLock = new System.Object();

        /// <summary>
        /// Null while no server is running. It is replaced on every start and disposed on stop or
        /// on a failed start.
        /// </summary>
        protected CassiniDev.Server m_Server;
        protected string m_IPAddress;
        protected int m_Port;

        private static Mutex serviceMutex;
        private System.Timers.Timer LicensingTimer;

        /// <summary>
        /// Set once the timer has asked for a stop, so later ticks do not call Stop again.
        /// </summary>
        private bool stoppingByLicensing;

        /// <summary>
        /// Reads INI-style keys. The default value is returned when the file or the key is missing.
        /// </summary>
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

		protected override void Dispose( bool disposing )
		{
			if( disposing && (components != null) ) {
				components.Dispose();
			}
			base.Dispose( disposing );
		}

        private void InitializeComponent()
        {
            this.ServiceName = "WLEWebServ";

        }


        public WebServerService()
        {
            // This call is required by the Windows.Forms Component Designer.
            InitializeComponent();
            this.m_IPAddress = "127.0.0.1";
            this.m_Port = 9991;
        }

		private static string GetOptionsFileName() 
        {
			// The file name is appended directly, without Path.Combine.
			return Utils.GetAppDataRelativePath("WebLog Expert", "WebServer") + "WebServer.cfg";
		}

        private static string GetWebAppDirPath()
        {
            return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), @"WebApp\");
        }

        protected void ReadOptions(out string IPAddress, out int port)
        {
            string FileName = GetOptionsFileName();

            // The same buffer is reused for each key, because every call overwrites its contents.
            StringBuilder Result = new StringBuilder(1024);

            // Not validated here; an unparsable address makes IPAddress.Parse throw in
            // StartingFunction, which then stops the service.
            GetPrivateProfileString("Common", "IPAddress", "127.0.0.1", Result, 1024, FileName);
            IPAddress = Result.ToString();

            GetPrivateProfileString("Common", "Port", "9991", Result, 1024, FileName);
            // Values that are non-numeric or outside 1 to 65535 fall back to 9991. For example,
            // "70000" becomes 9991 and "0" becomes 9991.
            if (!Int32.TryParse(Result.ToString(), out port) || port < 1 || port > 65535)
            {
                port = 9991;
            }

        }

        public static bool IsIISModeUsed()
        {
            string FileName = GetOptionsFileName();
            int mode;

            StringBuilder Result = new StringBuilder(1024);
            GetPrivateProfileString("Common", "IISMode", "0", Result, 1024, FileName);

            // Any positive integer enables IIS mode. For example, "2" gives true, while "abc" or
            // "0" gives false.
            return (Int32.TryParse(Result.ToString(), out mode) && mode > 0);
        }

        public static bool IsWinAuthUsed()
        {
            string FileName = GetOptionsFileName();
            int mode;

            StringBuilder Result = new StringBuilder(1024);
            GetPrivateProfileString("Common", "AuthenticationMode", "0", Result, 1024, FileName);

            // Only exactly 1 selects Windows authentication.
            return (Int32.TryParse(Result.ToString(), out mode) && mode == 1);
        }

        public static void UpdateWebConfigFile()
        {
            // The WinAuth template is used only when IIS mode and AuthenticationMode=1 are both
            // set. Every other combination uses FormAuth.
            string fileType = (IsIISModeUsed() && IsWinAuthUsed()) ? "WinAuth" : "FormAuth";

            string webAppDir = GetWebAppDirPath();
			// Overwrites Web.config with the chosen template from App_Data. It throws if the
			// template is missing.
			System.IO.File.Copy(Path.Combine(webAppDir, @"App_Data\Web." + fileType + ".config"),
				Path.Combine(webAppDir, "Web.config"),
				true);
        }

        protected void StartingFunction() 
        {
            lock (mainLock)
            {
                // Disposing any previous server first means a restart does not leave the old
                // listener bound to the port.
                if (m_Server != null)
                {
                    m_Server.Dispose();
                    m_Server = null;
                }


                string webAppDir = GetWebAppDirPath();

                // Updates the fields, so OnCustomCommand later compares new options against the
                // values actually in use.
                ReadOptions(out m_IPAddress, out m_Port);

                try
                {
                    // A start failure stops the service rather than leave it running with no
                    // server.
                    m_Server = new CassiniDev.Server(m_Port, "/", webAppDir, IPAddress.Parse(m_IPAddress), null, 0, false, true);
                    m_Server.Start();
                }
                catch
                {
                    // The constructor may have succeeded even though Start threw, so the instance
                    // is disposed before the service stops itself.
                    if (m_Server != null)
                    {
                        m_Server.Dispose();
                        m_Server = null;
                    }
                    Stop();
                    return;
                }

                //Allow every body to work with the mutex
                SecurityIdentifier sid = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                MutexSecurity ms = new MutexSecurity();
                MutexAccessRule rule = new MutexAccessRule(sid, MutexRights.FullControl, AccessControlType.Allow);
                ms.AddAccessRule(rule);
                
                //Lock the mutex to prevent other instances of server to run
                bool result;
                serviceMutex?.Dispose();
                // Created without initial ownership. The handle stays in the static field until
                // the next start disposes and replaces it.
                serviceMutex = new Mutex(false, serverServiceCheckMutexName, out result, ms); //First instance will lock to mutex and keep it as long as server is running
	
                //Perform licensing check every hour
                LicensingTimer?.Dispose();
                // 3,600,000 ms is one hour. The previous timer is disposed above, so a restart
                // does not leave two timers firing.
                LicensingTimer = new System.Timers.Timer(3600000L);
                LicensingTimer.Elapsed += new ElapsedEventHandler(OnLicensingTimer);
                LicensingTimer.AutoReset = true;
                LicensingTimer.Start();
            }
        }

        private void OnLicensingTimer(object source, ElapsedEventArgs e)
        {
            // Elapsed fires on a thread-pool thread, and with AutoReset set, ticks can keep
            // arriving. The flag and the explicit timer Stop make sure Stop is requested only
            // once.
            if (!stoppingByLicensing)
            {
                if (WLEReportDllMethods.IsLicensed() != 0 || IsIISModeUsed())
                {
                    stoppingByLicensing = true;
                    LicensingTimer.Stop();
                    Stop();
                }
            }
        }

        #region Override methods

        protected override void OnStart(string[] args)
        {
            // Running start-up on its own thread lets OnStart return to the Service Control
            // Manager at once. Any failure is handled inside StartingFunction.
            Thread startingThread = new Thread(new ThreadStart(StartingFunction));
            startingThread.Start();
        }

        protected override void OnStop()
        {

            // ShutDown comes before Dispose so the server stops listening before its resources are
            // released.
            lock (mainLock)
            {
                if (this.m_Server != null)
                {
                    this.m_Server.ShutDown();
                    this.m_Server.Dispose();
                    this.m_Server = null;
                }
            }
        }

        //Handle custom commands
        /*
         * 128 - reread configuration
         */
        protected override void OnCustomCommand(int command) 
        {
            lock (mainLock)
            {
                
                // Ignored while no server is running, for example during start-up or after a
                // failed start.
                if (command == 128 && this.m_Server != null)
                {

                    if (IsIISModeUsed())
                    {
                        Stop();
                    }
                    else
                    {
                        //Read new IP address/port, if they are different from current - request restart
                        string newIPAddress;
                        int newPort;

                        ReadOptions(out newIPAddress, out newPort);
                        if (newIPAddress != m_IPAddress || newPort != m_Port)
                        {
                            // The lock is re-entrant, so calling OnStop here works.
                            // StartingFunction, run on the new thread from OnStart, waits on
                            // mainLock until this method returns.
                            OnStop();
                            OnStart(null);
                        }
                    }

                }

            }
        }
        #endregion
    }
}
