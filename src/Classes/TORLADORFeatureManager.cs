using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;

namespace Garranix.Classes
{
    /// <summary>
    /// Lists and enables Windows features through DISM, run as the process "dism" found on the PATH.
    /// </summary>
    public static class TORLADORFeatureManager
    {
        /// <summary>
        /// Every feature DISM lists, by name; null when DISM cannot be run or exits with an error.
        /// </summary>
        public static Dictionary<string, WindowsFeature> ListFeatures()
        {
            List<string> lines;
            if (RunDism("/Online /Get-Features /Format:Table", out lines) != 0)
                return null;

            Dictionary<string, WindowsFeature> features = new Dictionary<string, WindowsFeature>();
            foreach (string sLine in lines)
            {
                // Rows are "Name | State"; the header row and the dashed rule are skipped.
                string[] parts = sLine.Split('|');
                string sName = parts[0].Trim();
                if (parts.Length == 2 && sName != "Feature Name" && !sName.StartsWith("-"))
                    features[sName] = new WindowsFeature(sName, parts[1].Trim());
            }
            return features;
        }

        /// <summary>
        /// The requested features that the system has, in the order asked.
        /// </summary>
        public static List<WindowsFeature> FindFeatures(IEnumerable<string> features)
        {
            Dictionary<string, WindowsFeature> all = ListFeatures() ?? new Dictionary<string, WindowsFeature>();
            List<WindowsFeature> found = new List<WindowsFeature>();
            foreach (string sName in features)
            {
                WindowsFeature feature;
                if (all.TryGetValue(sName, out feature))
                    found.Add(feature);
            }
            return found;
        }

        /// <summary>
        /// The requested features that the system has and that are disabled.
        /// </summary>
        public static List<WindowsFeature> FindDisabledFeatures(IEnumerable<string> features)
        {
            return FindFeatures(features).FindAll(f => f.State.StartsWith("Disabled"));
        }

        /// <summary>
        /// Enables the requested features that are disabled, in one DISM call.
        /// </summary>
        /// <param name="bRestart">Set whether or not the call succeeds: true when DISM asks for a
        /// restart or a requested feature stands in a pending state afterwards.</param>
        /// <returns>True when DISM succeeded or nothing was disabled.</returns>
        public static bool InstallFeatures(IEnumerable<string> features, out bool bRestart)
        {
            List<WindowsFeature> disabled = FindDisabledFeatures(features);
            int nExitCode = 0;
            if (disabled.Count > 0)
            {
                string sArguments = "/Online /Enable-Feature";
                foreach (WindowsFeature feature in disabled)
                    sArguments += " /FeatureName:" + feature.Name;

                List<string> lines;
                nExitCode = RunDism(sArguments + " /All /NoRestart", out lines);
                foreach (string sLine in lines)
                    TheLog.WriteLine(sLine);
            }

            bRestart = nExitCode == 3010 || FindFeatures(features).Exists(f => f.State.EndsWith("Pending"));
            return nExitCode == 0 || nExitCode == 3010;
        }

        private static int RunDism(string sArguments, out List<string> lines)
        {
            lines = new List<string>();
            ProcessStartInfo info = new ProcessStartInfo("dism", sArguments) { RedirectStandardOutput = true };
            try
            {
                using (Process process = Process.Start(info))
                {
                    string sLine;
                    while ((sLine = process.StandardOutput.ReadLine()) != null)
                        lines.Add(sLine);
                    process.WaitForExit();
                    return process.ExitCode;
                }
            }
            catch (Win32Exception ex)
            {
                TheLog.WriteLine(LogType.Error, "DISM could not be run: {0}", ex.Message);
                return -1;
            }
        }
    }
}
