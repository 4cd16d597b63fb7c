/*
 * Runs the built tool as a child process of dotnet with a stubs folder first on its PATH and a
 * temporary state file named by DISM_FEATURES, then checks the exit code its last output line
 * reports, the state file afterwards and the log. The CmdParams and TORLADORFeatureManager tests
 * call the classes directly in the test process instead.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

using Garranix.Classes;
using Xunit;

namespace Garranix.Tools.Tests
{
    /// <summary>
    /// Runs the built tool from its own output folder with the DISM stand-in first on the PATH.
    /// </summary>
    public class ToolTests
    {
        /// <summary>
        /// Four levels up from the test output folder, for example tests/bin/Debug/framework/,
        /// reaches the folder that holds tests, src and stubs.
        /// </summary>
        private static readonly string _sStubs = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../stubs"));
        /// <summary>
        /// Maps the matching output folder, for example .../tests/bin/Debug/ to .../src/bin/Debug/.
        /// </summary>
        private static readonly string _sToolFolder = AppContext.BaseDirectory.Replace("/tests/bin/", "/src/bin/");

        private static string WriteState(string sState)
        {
            string sStateFile = Path.GetTempFileName();
            File.WriteAllText(sStateFile, sState);
            return sStateFile;
        }

        /// <summary>
        /// Runs the tool on the state file and returns the code its last line reports.
        /// </summary>
        private static int RunTool(string sStateFile, params string[] args)
        {
            ProcessStartInfo info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
            info.ArgumentList.Add(Path.Combine(_sToolFolder, "Garranix.Tools.dll"));
            args.ToList().ForEach(info.ArgumentList.Add);
            // These variables are set only for the child process, so the tool's "dism" resolves in
            // the stubs folder first.
            info.Environment["PATH"] = _sStubs + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH");
            info.Environment["DISM_FEATURES"] = sStateFile;
            using (Process process = Process.Start(info))
            {
                // Output is read to the end before WaitForExit, so a full output pipe cannot block
                // the child; int.Parse turns "Exiting with code: 3010" into 3010 and throws if the
                // last line has any other form.
                string sLast = process.StandardOutput.ReadToEnd().TrimEnd().Split('\n').Last();
                process.WaitForExit();
                return int.Parse(sLast.Replace("Exiting with code: ", ""));
            }
        }

        [Fact]
        public void EnablesDisabledFeaturesFromEmbeddedClasses()
        {
            string sStateFile = WriteState("IIS-ASP | Disabled\nIIS-WebSockets | Enabled\nTelnetClient | Disabled\n");
            // The tool must run with no classes DLL beside it.
            Assert.False(File.Exists(Path.Combine(_sToolFolder, "Garranix.Classes.dll")));
            Assert.Equal(0, RunTool(sStateFile));
            // Only IIS-ASP changes; TelnetClient is disabled yet left as it was.
            Assert.Equal("IIS-ASP | Enabled\nIIS-WebSockets | Enabled\nTelnetClient | Disabled\n", File.ReadAllText(sStateFile));
        }

        [Fact]
        public void PendingRestartGives3010()
        {
            Assert.Equal(3010, RunTool(WriteState("IIS-ASP | Disabled | Restart\n")));
        }

        [Fact]
        public void FailureGives3011WithRestartPendingElse1()
        {
            Assert.Equal(3011, RunTool(WriteState("IIS-ASP | Disabled | Restart\nIIS-WebDAV | Disabled with Payload Removed\n")));
            Assert.Equal(1, RunTool(WriteState("IIS-WebDAV | Disabled with Payload Removed\n")));
        }

        [Fact]
        public void TestRunWithMissingFeaturesGives1InstallsNothingAndLogsDetails()
        {
            string sLogFile = Path.Combine(_sToolFolder, "Garranix.Tools.log");
            // TORLADORLog appends, so the log is deleted to hold only this run.
            File.Delete(sLogFile);
            string sStateFile = WriteState("IIS-ASP | Disabled\n");
            Assert.Equal(1, RunTool(sStateFile, "/test"));
            Assert.Equal("IIS-ASP | Disabled\n", File.ReadAllText(sStateFile));
            Assert.Contains("[IIS-ASP, IIS-ASP | Disabled]", File.ReadAllText(sLogFile));
        }

        [Fact]
        public void CmdParamsReadsEachSwitchForm()
        {
            // "/c=x:y" trims to "c=x:y"; IndexOfAny finds '=' at 1 first, giving name "c" and
            // value "x:y".
            CmdParams @params = new CmdParams(new[] { "-a", "--Bee:1", "/c=x:y", "word" });
            Assert.Equal("", @params["A"]);
            Assert.Equal("1", @params["bee"]);
            Assert.Equal("x:y", @params["C"]);
            Assert.Null(@params["word"]);
            Assert.Null(@params["d"]);
        }

        [Fact]
        public void ManagerSkipsUnknownNamesAndGivesNullWhenDismFails()
        {
            string sStateFile = WriteState("IIS-ASP | Disabled\nIIS-WebSockets | Enabled\n");
            Environment.SetEnvironmentVariable("PATH", _sStubs + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            Environment.SetEnvironmentVariable("DISM_FEATURES", sStateFile);
            // "Feature Name" is skipped as the header row; results keep the requested order.
            string[] names = TORLADORFeatureManager.FindFeatures(new[] { "IIS-WebSockets", "Feature Name", "Nope", "IIS-ASP" }).Select(f => f.Name).ToArray();
            Assert.Equal(new[] { "IIS-WebSockets", "IIS-ASP" }, names);

            // ListFeatures gives null only when RunDism returns a nonzero code.
            Environment.SetEnvironmentVariable("DISM_FEATURES", sStateFile + ".missing");
            Assert.Null(TORLADORFeatureManager.ListFeatures());
        }
    }
}
