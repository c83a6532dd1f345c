/*
 * Runs Sync64bitSupport.exe as a child mono process and checks what it writes to the registry, to
 * its output and to its log. The static constructor points MONO_REGISTRY_PATH at a new temporary
 * folder, so the test process and every child it starts share one file-backed registry. xUnit
 * creates a new instance for each test, so the instance constructor clears HKLM\SOFTWARE before
 * every test. Each test seeds keys through SeedSuite and Seed, starts the program through Run or
 * RunIn, then checks the results with Read or direct registry calls.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace Sync64bitSupport
{
    /// <summary>
    /// Runs the built Sync64bitSupport.exe under Mono, as a user would, on Mono's file-backed
    /// registry in a folder that this test process seeds. The tests of one class run one at a time.
    /// </summary>
    public class ProgramTests
    {
        const string Installed32 = @"SOFTWARE\Syncfusion\Essential Suite\";
        /// <summary>
        /// Wow6432Node mirror of Installed32; the tests expect the program's copies of the suite
        /// keys to appear here.
        /// </summary>
        const string Installed64 = @"SOFTWARE\Wow6432Node\Syncfusion\Essential Suite\";
        const string NDPpath = @"SOFTWARE\Wow6432Node\Microsoft\NET Framework Setup\NDP\";
        const string NetFrameworkPath = @"SOFTWARE\Wow6432Node\Microsoft\.NETFramework\";
        /// <summary>
        /// Key prefix that the tests complete with a framework name, such as "3.5", to find the
        /// assemblies folder the program registered.
        /// </summary>
        const string AssemblyFolders = NetFrameworkPath + @"v2.0.50727\AssemblyFoldersEx\Syncfusion Essential Studio ";
        /// <summary>
        /// Static field initializers run before the static constructor body, so the folder exists
        /// by the time it is set in the environment.
        /// </summary>
        static readonly string RegistryFolder = NewFolder();

        static ProgramTests()
        {
            // Mono reads this once, at the first registry call of the process.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", RegistryFolder);
        }

        public ProgramTests()
        {
            // The false argument stops the call from throwing when SOFTWARE does not exist yet, as
            // in the first test of a fresh folder.
            Registry.LocalMachine.DeleteSubKeyTree("SOFTWARE", false);
        }

        static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// A null name only creates the key, and an empty name sets the key's default value. Flush
        /// writes the key to the backing store so the child process can read it.
        /// </summary>
        static void Seed(string path, string name, object value)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(path))
            {
                if (name != null)
                    key.SetValue(name, value);
                key.Flush();
            }
        }

        static object Read(string path, string name)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(path))
            {
                // Returns null both for a missing key and for a missing value, so an Assert.Null
                // on this result does not show which of the two was absent.
                return key == null ? null : key.GetValue(name);
            }
        }

        /// <summary>
        /// Seeds each version under InstalledVersions and SamplesFolder, with the install folder as
        /// the default value, and the runtime keys that the program looks under.
        /// </summary>
        static void SeedSuite(string installFolder, string[] ndpKeys, params string[] versions)
        {
            // Creates the SamplesFolder key even when no versions are passed.
            Seed(Installed32 + "SamplesFolder", null, null);
            foreach (string version in versions)
            {
                // Build and Edition carry the version in their text, so each copied value can be
                // traced back to its source key.
                Seed(Installed32 + @"InstalledVersions\" + version, "", installFolder);
                Seed(Installed32 + @"InstalledVersions\" + version, "Build", "build " + version);
                Seed(Installed32 + @"InstalledVersions\" + version, "Edition", "edition " + version);
                Seed(Installed32 + @"SamplesFolder\" + version, "", "samples " + version);
            }
            // The NDP keys hold no values; only their names are seeded.
            foreach (string ndpKey in ndpKeys)
                Seed(NDPpath + ndpKey, null, null);
            // Both runtime keys always exist, so a test can check that v4.0.30319 still has no
            // subkeys after a run.
            Seed(NetFrameworkPath + "v2.0.50727", null, null);
            Seed(NetFrameworkPath + "v4.0.30319", null, null);
        }

        /// <summary>
        /// For example, InstallFolder("3.5") returns a new temporary folder that contains
        /// assemblies\3.5.
        /// </summary>
        static string InstallFolder(params string[] frameworks)
        {
            string folder = NewFolder();
            foreach (string framework in frameworks)
                Directory.CreateDirectory(Path.Combine(folder, "assemblies", framework));
            return folder;
        }

        static string RunIn(string workingDirectory, params string[] args)
        {
            // The exe path is quoted, but the arguments are joined with spaces and not quoted, so
            // an argument that contains a space would reach the program as two arguments.
            var start = new ProcessStartInfo("mono")
            {
                Arguments = "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Sync64bitSupport.exe") + "\" " + string.Join(" ", args),
                WorkingDirectory = workingDirectory,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = RegistryFolder;
            // Tells Mono to map the Windows-style paths used in these tests, with backslashes,
            // onto the real file system.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process process = Process.Start(start))
            {
                // Closing input means any read of the console in the program ends at once instead
                // of blocking the test.
                process.StandardInput.Close();
                // Output is read to the end before waiting, so a full output pipe cannot leave
                // both processes waiting on each other.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        static string Run(params string[] args)
        {
            // A fresh working folder keeps each run's Sync64bitSupport.txt apart from every other
            // run.
            return RunIn(NewFolder(), args);
        }

        [Fact]
        public void CopiesInstalledVersionsOfAllowedVersions()
        {
            SeedSuite("C:\\Suite", new[] { "v3.5" }, "7.1.0.20", "6.4.0.15", "7.4.0.20", "8.1.0.1", "10.1.0.1");

            Run("7.1.0.20");

            foreach (string version in new[] { "7.1.0.20", "6.4.0.15" })
            {
                string copy = Installed64 + @"InstalledVersions\" + version;
                Assert.Equal("C:\\Suite", Read(copy, ""));
                Assert.Equal("build " + version, Read(copy, "Build"));
                Assert.Equal("edition " + version, Read(copy, "Edition"));
            }
            foreach (string version in new[] { "7.4.0.20", "8.1.0.1", "10.1.0.1" })
                Assert.Null(Read(Installed64 + @"InstalledVersions\" + version, ""));
        }

        [Fact]
        public void CopiesSamplesFolderOfAllowedVersions()
        {
            SeedSuite("C:\\Suite", new[] { "v3.5" }, "7.1.0.20", "6.4.0.15", "7.4.0.20", "8.1.0.1");

            Run("7.1.0.20");

            Assert.Equal("samples 7.1.0.20", Read(Installed64 + @"SamplesFolder\7.1.0.20", ""));
            Assert.Equal("samples 6.4.0.15", Read(Installed64 + @"SamplesFolder\6.4.0.15", ""));
            Assert.Null(Read(Installed64 + @"SamplesFolder\7.4.0.20", ""));
            Assert.Null(Read(Installed64 + @"SamplesFolder\8.1.0.1", ""));
        }

        [Fact]
        public void RegistersAssembliesFolderOfRequestedVersion()
        {
            string folder = InstallFolder("3.5");
            // The runtime keys list both v3.5 and v4.0. The test expects 3.5 to be registered
            // under the v2.0.50727 key and nothing under v4.0.30319.
            SeedSuite(folder, new[] { "v3.5", "v4.0" }, "7.1.0.20");

            Run("7.1.0.20");

            Assert.Equal(folder + @"\assemblies\3.5", Read(AssemblyFolders + "3.5", ""));
            Assert.Empty(Registry.LocalMachine.OpenSubKey(NetFrameworkPath + "v4.0.30319").GetSubKeyNames());
        }

        [Fact]
        public void PicksFramework20WhenOnlyItIsInstalled()
        {
            string folder = InstallFolder("2.0");
            SeedSuite(folder, new[] { "v2.0.50727" }, "7.1.0.20");

            Run("7.1.0.20");

            Assert.Equal(folder + @"\assemblies\2.0", Read(AssemblyFolders + "2.0", ""));
        }

        [Fact]
        public void PicksFramework35WhateverTheOrderOfTheRuntimeKeys()
        {
            string folder = InstallFolder("2.0", "3.5");
            // v3.5 sits among several 2.0 keys, and the test expects 3.5 to be chosen with no 2.0
            // entry written.
            SeedSuite(folder, new[] { "v2.0.50727", "v2.0.1", "v3.5", "v2.0.2", "v2.0.3" }, "7.1.0.20");

            Run("7.1.0.20");

            Assert.Equal(folder + @"\assemblies\3.5", Read(AssemblyFolders + "3.5", ""));
            Assert.Null(Registry.LocalMachine.OpenSubKey(AssemblyFolders + "2.0"));
        }

        [Fact]
        public void RegistersNothingWhenInstallFolderLacksTheFrameworkAssemblies()
        {
            // The runtime keys list v3.5, but the folder holds only assemblies\2.0, so no
            // AssemblyFoldersEx key should be created.
            SeedSuite(InstallFolder("2.0"), new[] { "v3.5" }, "7.1.0.20");

            Run("7.1.0.20");

            Assert.Null(Registry.LocalMachine.OpenSubKey(NetFrameworkPath + @"v2.0.50727\AssemblyFoldersEx"));
        }

        [Fact]
        public void CopiesValuesOfEveryKindWithTheirKind()
        {
            SeedSuite("C:\\Suite", new[] { "v3.5" }, "7.1.0.20", "6.4.0.15");
            // SetValue infers the kind from the .NET type: an int is stored as DWord and a string
            // array as MultiString.
            Seed(Installed32 + @"InstalledVersions\7.1.0.20", "Installed", 1);
            Seed(Installed32 + @"InstalledVersions\7.1.0.20", "Products", new[] { "Grid", "Chart" });
            string folder = NewFolder();

            RunIn(folder, "7.1.0.20");

            using (RegistryKey copy = Registry.LocalMachine.OpenSubKey(Installed64 + @"InstalledVersions\7.1.0.20"))
            {
                Assert.Equal(RegistryValueKind.DWord, copy.GetValueKind("Installed"));
                Assert.Equal(1, copy.GetValue("Installed"));
                Assert.Equal(RegistryValueKind.MultiString, copy.GetValueKind("Products"));
                Assert.Equal(new[] { "Grid", "Chart" }, copy.GetValue("Products"));
                Assert.Equal("C:\\Suite", copy.GetValue(""));
            }
            Assert.Equal("build 6.4.0.15", Read(Installed64 + @"InstalledVersions\6.4.0.15", "Build"));
            // The log is written to the working folder, so it is read from the same folder that
            // was passed to RunIn.
            Assert.DoesNotContain("Not Found", File.ReadAllText(Path.Combine(folder, "Sync64bitSupport.txt")));
        }

        [Fact]
        public void ReportsRequestedVersionThatIsNotInstalled()
        {
            SeedSuite(InstallFolder("3.5"), new[] { "v3.5" }, "7.1.0.20");

            string output = Run("7.2.0.5");

            Assert.Contains("7.2.0.5 version is not installed in your system", output);
            Assert.Equal("build 7.1.0.20", Read(Installed64 + @"InstalledVersions\7.1.0.20", "Build"));
            Assert.Null(Registry.LocalMachine.OpenSubKey(NetFrameworkPath + @"v2.0.50727\AssemblyFoldersEx"));
        }

        [Fact]
        public void RejectsMalformedVersion()
        {
            SeedSuite("C:\\Suite", new[] { "v3.5" }, "7.1.0.20");

            string output = Run("abc");

            Assert.Contains("You are entered wrong Syncfusion Essential Studio version", output);
            Assert.Contains("Eg. : 7.1.0.20", output);
            // A malformed version should stop the run before the Wow6432Node suite key is created
            // at all.
            Assert.Null(Registry.LocalMachine.OpenSubKey(Installed64));
        }

        [Fact]
        public void LogStartsFreshEachRun()
        {
            string folder = NewFolder();
            string log = Path.Combine(folder, "Sync64bitSupport.txt");

            // The constructor has cleared the registry, so this first run finds nothing and logs
            // Not Found and Not Copied.
            RunIn(folder, "7.1.0.20");
            string failed = File.ReadAllText(log);
            // The second run passes no arguments. Its log has exactly four lines, a date-time, two
            // star rules and an empty line between them, which shows the first run's log was
            // replaced rather than appended to.
            RunIn(folder);

            Assert.Contains("Action : Not Found", failed);
            Assert.Contains("Action : Not Copied", failed);
            string[] lines = File.ReadAllLines(log);
            Assert.Equal(4, lines.Length);
            Assert.True(DateTime.TryParse(lines[0], out _));
            Assert.Equal(new string('*', 97), lines[1]);
            Assert.Equal("", lines[2]);
            Assert.Equal(new string('*', 97), lines[3]);
        }
    }
}
