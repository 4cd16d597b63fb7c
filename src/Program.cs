/*
 * Ensures a fixed list of Windows features is enabled and reports the outcome through the process
 * exit code. Main opens a log, reads the command line and logs the current feature list. With a
 * test flag it only checks for disabled features and exits with 1 if any are found, otherwise 0.
 * Without the flag it logs the matching features, installs the whole list, turns the success and
 * restart flags into an exit code, and logs the feature list again so the states before and after
 * can be compared. All helpers write through TheLog inside the log scope that Main opens.
 */
using System;
using System.Collections.Generic;

using Garranix.Classes;

namespace Garranix.Tools
{
    internal static class Program
    {
        // Currently, the entire default is used
        private static readonly List<string> _features = new List<string>() {
            "appsrv_console",
            "aspnet",
            "bitsserverextensionsisapi",
            "bitsserverextensionsmanager",
            "complusnetwork",
            "iis_asp",
            "iis_common",
            "iis_inetmgr",
            "iis_webdav",
            "iis_www",
            "netfx20",
            "netfx20core",
            "IIS-HttpErrors",
            "IIS-ApplicationInit",
            "IIS-ASP",
            "IIS-ASPNET45",
            "IIS-BasicAuthentication",
            "IIS-CommonHttpFeatures",
            "IIS-DefaultDocument",
            "IIS-HealthAndDiagnostics",
            "IIS-HttpLogging",
            "IIS-HttpRedirect",
            "IIS-HttpTracing",
            "IIS-IIS6ManagementCompatibility",
            "IIS-IPSecurity",
            "IIS-ISAPIExtensions",
            "IIS-ISAPIFilter",
            "IIS-LegacyScripts",
            "IIS-LegacySnapIn",
            "IIS-LoggingLibraries",
            "IIS-ManagementConsole",
            "IIS-ManagementScriptingTools",
            "IIS-ManagementService",
            "IIS-Metabase",
            "IIS-NetFxExtensibility45",
            "IIS-RequestFiltering",
            "IIS-Security",
            "IIS-ServerSideIncludes",
            "IIS-StaticContent",
            "IIS-WebDAV",
            "IIS-WebServerManagementTools",
            "IIS-WebServerRole",
            "IIS-WebSockets",
            "IIS-WMICompatibility",
            "NetFx4-AdvSrvs",
            "NetFx4Extended-ASPNET45",
            "WAS-ConfigurationAPI",
            "WAS-NetFxEnvironment",
            "WAS-ProcessModel",
            "WAS-WindowsActivationService",
            "WCF-HTTP-Activation",
            "WCF-HTTP-Activation45",
            "WCF-NonHTTP-Activation",
            "WCF-Pipe-Activation45",
            "WCF-Services45",
            "WCF-TCP-Activation45",
            "WCF-TCP-PortSharing45",
            "MicrosoftWindowsPowerShell"
        };

        /// <summary>
        /// The log is disposed when Main returns, including on the early return of a test run, so
        /// every exit-code line is written while it is still open.
        /// </summary>
        private static void Main(string[] args)
        {
            // Activate good logging
            using (TORLADORLog log = TORLADORLog.InitLog(true))
            {
                // Parse the command line for arguments
                CmdParams @params = new CmdParams(args);

                // Determine if a test run is requested
                bool bTest = @params["test"] != null || @params["t"] != null;

                // Log out the currently installed features
                LogWindowsFeatures();

                // Test runs report whether features are missing
                if (bTest)
                {
                    // Checks the full list, so a single feature reported as disabled makes the
                    // test run exit with 1.
                    bool bMissing = AreFeaturesMissing(_features);
                    Environment.ExitCode = bMissing ? 1 : 0;
                    TheLog.WriteLine("Exiting with code: " + Environment.ExitCode);
                    // Returning here skips logging the listed features, the install and the second
                    // feature listing.
                    return;
                }

                // Log out the features that will be installed
                LogExistingFeatures(_features);

                // Now, install the features needed
                bool bRestart;
                bool bSuccess = InstallWindowsFeatures(_features, out bRestart);
                // The exit code follows the two flags: success without restart gives 0, failure
                // with restart gives 3011, failure without restart gives 1, and success with
                // restart gives 3010.
                if (bSuccess && !bRestart)
                {
                    Environment.ExitCode = 0;
                }
                else if (!bSuccess)
                {
                    if (bRestart)
                    {
                        Environment.ExitCode = 3011;
                    }
                    else
                    {
                        // The install failed with no restart pending.
                        Environment.ExitCode = 1;
                    }
                }
                else
                {
                    // This branch is reached only when both bSuccess and bRestart are true, so
                    // this condition always holds here.
                    if (bRestart)
                    {
                        Environment.ExitCode = 3010;
                    }
                }

                // Log out the final feature list
                LogWindowsFeatures();

                // Runs inside the using block, so the final code is logged before the log is
                // disposed.
                TheLog.WriteLine("Exiting with code: " + Environment.ExitCode);
            }
        }

        public static void LogWindowsFeatures()
        {
            TheLog.WriteLine();
            TheLog.WriteLine("Current Windows Features");
            // If the manager returns null, no entries are logged, only the heading and separator
            // lines.
            Dictionary<string, WindowsFeature> features = TORLADORFeatureManager.ListFeatures();
            if (features != null)
            {
                foreach (KeyValuePair<string, WindowsFeature> kv in features)
                {
                    TheLog.WriteLine(LogType.Detail, "{0}", kv.ToString());
                }
            }
            TheLog.WriteLine("------------------------------------");
            TheLog.WriteLine();
        }

        public static bool AreFeaturesMissing(IEnumerable<string> features)
        {
            // True when at least one of the given names is reported as disabled.
            return (TORLADORFeatureManager.FindDisabledFeatures(features).Count > 0);
        }

        public static void LogExistingFeatures(IEnumerable<string> features)
        {
            TheLog.WriteLine("Retreiving necessary windows features");
            TheLog.WriteLine("------------------------------------");
            // Only features the manager finds for these names are logged, each one as a Detail
            // entry.
            List<WindowsFeature> foundFeatures = TORLADORFeatureManager.FindFeatures(features);
            foreach (WindowsFeature feature in foundFeatures)
            {
                TheLog.WriteLine(LogType.Detail, "{0}", feature.ToString());
            }
        }

        public static bool InstallWindowsFeatures(IEnumerable<string> features, out bool bRestart)
        {
            TheLog.WriteLine("Installing necessary windows features");
            // The manager sets bRestart, and it goes back to Main unchanged even when the install
            // fails, which lets Main tell the two failure codes apart.
            bool bSuccess = TORLADORFeatureManager.InstallFeatures(features, out bRestart);
            if (bSuccess)
            {
                TheLog.WriteLine("Installing features succeeded");
            }
            else
            {
                // A failure is logged as an Error, but it is still only returned, so Main decides
                // the exit code.
                TheLog.WriteLine(LogType.Error, "Installing features failed");
            }
            TheLog.WriteLine("------------------------------------");
            TheLog.WriteLine();
            return bSuccess;
        }
    }
}
