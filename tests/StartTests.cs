/*
 * Starts weldato.exe under Mono with the ten positional arguments the batch file passes, and
 * checks how it stops when its licence setup is missing or unreachable. Each run gets a fresh
 * temporary HOME, so Mono's registry and the config folder hold only what a test writes there.
 * RunEngine writes a one-bucket job file, launches the engine, and returns its combined stdout and
 * stderr. The tests then read the single error log the engine leaves in the "bbinprogress" folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace DalvaZa.Tests
{
    /// <summary>weldato.exe started as the batch file starts it, with a HOME of its own (registry and %APPDATA%).</summary>
    public class StartTests
    {
        internal static string RunEngine(string home, out string errorLogFolder)
        {
            string appData = home + "\\.config\\DalvaZa";
            errorLogFolder = appData + "\\logs\\errors";
            string completed = appData + "\\logs\\completed";
            string jobs = appData + "\\jobs\\myalias";
            // The paths go to the engine with backslashes, as on Windows; they are turned into
            // forward slashes only for the file calls made here.
            Directory.CreateDirectory(jobs.Replace('\\', '/'));
            File.WriteAllText(jobs.Replace('\\', '/') + "/nightly.xml", "<buckets><bucket Source=\"src\" Destination=\"dst\" Sync=\"false\" /></buckets>");

            // The build configuration is taken from a folder name in the test output path, so the
            // tests run the weldato.exe built in the same configuration.
            string configuration = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.Name;
            string exe = Path.Combine(S3Fixture.RepoRoot, "bin", configuration, "weldato.exe");
            string[] args = { jobs + "\\nightly.xml", appData + "\\keys.xml", "AK", "SK", "myalias", Path.GetDirectoryName(exe), errorLogFolder, completed, "", "false" };
            var start = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            start.EnvironmentVariables["HOME"] = home;
            start.EnvironmentVariables["XDG_CONFIG_HOME"] = home + "/.config";
            // Makes Mono accept the Windows-style backslash paths in the arguments.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process engine = Process.Start(start))
            {
                // Stdout is read to its end before stderr, and both streams are read before
                // waiting for exit.
                string output = engine.StandardOutput.ReadToEnd() + engine.StandardError.ReadToEnd();
                engine.WaitForExit();
                return output;
            }
        }

        internal static string NewHome()
        {
            return Path.Combine(Path.GetTempPath(), "dalvaza-home-" + Guid.NewGuid().ToString("N"));
        }

        [Fact]
        public void WithoutMachineIdTheEngineStopsAsCorrupted()
        {
            string folder;
            string output = RunEngine(NewHome(), out folder);

            Assert.Contains("Installation corrupted. No machine ID detected.", output);
            // Single fails the test unless exactly one log file was written.
            string log = File.ReadAllText(Directory.GetFiles(folder.Replace('\\', '/') + "/bbinprogress").Single());
            Assert.Contains("Installation corrupted", log);
        }

        [Fact]
        public void UnreachableLicenceServerStopsTheJobBeforeAnyCopy()
        {
            string home = NewHome();
            // Mono stores CurrentUser registry values under HOME/.mono/registry, so this file
            // gives the engine a MachineGUI value without a real registry.
            string values = Path.Combine(home, ".mono", "registry", "CurrentUser", "software", "dalvaza");
            Directory.CreateDirectory(values);
            File.WriteAllText(Path.Combine(values, "values.xml"), "<values><value name=\"MachineGUI\" type=\"string\">machine-1</value></values>");

            string folder;
            string output = RunEngine(home, out folder);

            Assert.DoesNotContain("Installation corrupted", output);
            Assert.DoesNotContain("Copied", output);
            string log = File.ReadAllText(Directory.GetFiles(folder.Replace('\\', '/') + "/bbinprogress").Single());
            Assert.Contains("<exception>", log);
        }
    }
}
