// --------------------------------------------------------------------
// DebugbotTests.cs : debugbot.exe run as its users run it, under mono,
// in a fresh temporary folder that holds a copy of the stand-ins in stubs/
// --------------------------------------------------------------------
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace tests
{
    /// <summary>
    /// xUnit builds a new instance for every test, so each test gets its own constructor run, its
    /// own temporary folder and its own Dispose, and no output from one test can be seen by
    /// another.
    /// </summary>
    public class DebugbotTests : IDisposable
    {
        /// <summary>
        /// Working directory of every process that Start launches and parent of the copied toolset,
        /// so the relative paths the tests pass, such as "out" or "apikit", resolve inside it.
        /// </summary>
        private string tempDir;

        public DebugbotTests()
        {
            // lower-case, as debugbot lower-cases the paths that it reads
            tempDir = Path.Combine(Path.GetTempPath(), "debugbot" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(tempDir);

            // Climb from the test assembly's folder, one parent at a time, until a folder holding
            // "stubs" is found.
            string stubs = AppDomain.CurrentDomain.BaseDirectory;
            while (false == Directory.Exists(Path.Combine(stubs, "stubs")))
            {
                // TrimEnd is needed because BaseDirectory ends with '/', and GetDirectoryName of
                // "/a/b/" gives "/a/b" itself, so without it the loop would never climb.
                stubs = Path.GetDirectoryName(stubs.TrimEnd('/'));
            }
            stubs = Path.Combine(stubs, "stubs");
            // Runs through Start, so tempDir must already exist; "." is tempDir, which then holds
            // toolset/ and apikit/ for every test.
            Start("cp", "-R \"" + stubs + "/toolset\" \"" + stubs + "/apikit\" .");
        }

        public void Dispose()
        {
            // Recursive, so every out, out2 and out3 folder and every ini file a test wrote goes
            // with it.
            Directory.Delete(tempDir, true);
        }

        private string Run(string sArgs)
        {
            // debugbot.exe is looked for beside the test assembly, not in tempDir.
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "debugbot.exe");
            // Only the exe path is quoted here; sArgs goes on as given, so each test quotes its
            // own values that hold spaces.
            return Start("mono", "\"" + exe + "\" " + sArgs);
        }

        // the sample kit's pvs folder, in the Windows form that PM.exe prints
        private string KitDir()
        {
            return Path.Combine(tempDir, "toolset").Replace('/', '\\') + "\\pvs\\1.1.0.160";
        }

        private string Project(string sFile)
        {
            // Relative to tempDir because debugbot runs there and writes its project under the
            // -destdir given.
            return File.ReadAllText(Path.Combine(tempDir, sFile));
        }

        private string Start(string sProgram, string sArgs)
        {
            // Shared by the cp in the constructor and by every debugbot run, so both see the same
            // folder and environment.
            ProcessStartInfo psi = new ProcessStartInfo(sProgram, sArgs);

            psi.WorkingDirectory = tempDir;
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            // Points debugbot at the copied toolset rather than at any toolset on the machine.
            psi.EnvironmentVariables["BREWMP_TOOLSET"] = Path.Combine(tempDir, "toolset");
            // Lets Mono resolve the backslashed, Windows-style paths debugbot builds against the
            // Unix file system.
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";

            using (Process p = Process.Start(psi))
            {
                // Output is read to its end before WaitForExit; waiting first could block for good
                // once the pipe buffer fills. Only standard output is captured.
                string sOut = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return sOut;
            }
        }

        [Fact]
        public void HelpListsEveryOptionOrTheOneAskedFor()
        {
            // Help lines indent each option by two spaces, which the check below prepends.
            string[] options = { "-help or -h", "-v or -verbose", "-s or -silent", "-destdir", "-platformpro",
                                 "-apikit", "-module", "-target", "-ide", "-defer", "-tbcmd", "-tbini", "-ini ",
                                 "-noload" };

            string sAll = Run("-help");
            Assert.StartsWith("debugbot.exe Version: 1.0.0.0", sAll);
            foreach (string option in options)
            {
                Assert.Contains("  " + option, sAll);
            }

            // "-h" followed by an option name prints the help of that option alone, without the
            // other options.
            string sIde = Run("-h ide");
            Assert.Contains("  -ide <ide>", sIde);
            Assert.DoesNotContain("-destdir", sIde);
            Assert.DoesNotContain("-help", sIde);

            // With no arguments at all, the missing -destdir error comes first and the full help
            // follows it.
            string sNone = Run("");
            Assert.StartsWith("Error: You must specify a -destdir", sNone);
            Assert.Contains("  -noload", sNone);
        }

        /// <summary>
        /// Each value ends in a space so they can be joined straight onto the next argument.
        /// </summary>
        private const string Qisa = "-target \"QISA arm11mpcore & Linux\" ";
        private const string X86 = "-target 7200_X86_Linux ";
        private const string Alarm = "-module \"AlarmClock (326)\" ";

        [Fact]
        public void PlatformKitProjectHoldsEachModule()
        {
            string kit = KitDir();
            // Both module names follow the one -module, so both land in a single project.
            string sOut = Run("-v -destdir out -platformpro \"1.1.0.160 PRO\" " + Alarm + "\"Calculator (327)\" " + Qisa + "-ide VS2008");

            Assert.Contains("pvstestbot.exe load -v -kit=1.1.0.160 -target=\"QISA arm11mpcore & Linux\" Database", sOut);
            Assert.Contains("Loading Database of kit 1.1.0.160 on target QISA arm11mpcore & Linux", sOut);
            // Module sources are joined by ';' and named by the lower-cased module name without
            // its number, so "AlarmClock (326)" gives apps\alarmclock.
            Assert.Contains("ProjectImporterVS2008.exe /S \"" + kit + "\\apps\\alarmclock;" + kit + "\\apps\\calculator\" /D \"out\" "
                            + "/P \"1.1.0.160 PRO\" /T \"QISA arm11mpcore & Linux\" /L", sOut);
            Assert.Contains("Opening VS2008 on out/VS2008.proj", sOut);
            // The kit line keeps the full platform name, " PRO" included, while the pvstestbot
            // -kit value above drops it.
            Assert.Equal("kit=1.1.0.160 PRO\ntarget=QISA arm11mpcore & Linux\nsource=" + kit + "\\apps\\alarmclock\n"
                         + "source=" + kit + "\\apps\\calculator\n", Project("out/VS2008.proj"));

            // a version without " PRO", as in the INI example, and a blank line in the module map
            string map = Path.Combine(tempDir, "toolset/pvs/1.1.0.160/documentation/map/modulemap.pl");
            // Adds an empty line after each "= (" line of the module map, so the run below must
            // still find its module.
            File.WriteAllText(map, File.ReadAllText(map).Replace("= (\n", "= (\n\n"));
            sOut = Run("-v -destdir out2 -platformpro 1.1.0.160 " + Alarm + Qisa + "-ide VS2008");
            Assert.Contains("pvstestbot.exe load -v -kit=1.1.0.160 -target=", sOut);
            Assert.StartsWith("kit=1.1.0.160\n", Project("out2/VS2008.proj"));
        }

        [Fact]
        public void DefaultKitIsTheOnePMNames()
        {
            // No -platformpro is given, so the kit must come from PM.exe.
            string sOut = Run("-v -destdir out -module \"Contacts (328)\" " + X86 + "-ide VS2010");

            // gd is run first, then gpd on the name it gives, and that name is the one the project
            // uses.
            Assert.Contains("PM.exe gd", sOut);
            Assert.Contains("PM.exe gpd \"1.1.0.160 PRO\"", sOut);
            Assert.Contains("pvstestbot.exe load -v -kit=1.1.0.160 -target=\"7200_X86_Linux\" Database", sOut);
            Assert.Contains("source=" + KitDir() + "\\apps\\contacts", Project("out/VS2010.proj"));
        }

        [Fact]
        public void ApiKitModulesAndFrameworksComeFromItsManifest()
        {
            // "apikit" is relative and resolves to the folder the constructor copied.
            string sOut = Run("-v -destdir out -apikit apikit -module \"IAlarm (501)\" \"IFile (502)\" " + X86 + "-ide VS2008");

            // A manifest is generated into the destdir first, then the frameworks it names are
            // loaded; pvstestbot is not used for an ApiKit.
            Assert.Contains("testbot.exe -testkit=\"apikit\" -genmanifest=\"out\\manifest.xml\" -v", sOut);
            Assert.Contains("testbot.exe -target=\"7200_X86_Linux\" -testkit=\"apikit\" -load=BM -load=TTSOW -v", sOut);
            Assert.Contains("Loading framework TTSOW on target 7200_X86_Linux", sOut);
            Assert.DoesNotContain("pvstestbot", sOut);
            Assert.Contains("source=apikit\\src\\ialarm\nsource=apikit\\src\\ifile\n", Project("out/VS2008.proj"));

            sOut = Run("-v -destdir out2 -apikit apikit -module \"IAlarm (501)\" \"IDisplay (503)\" " + X86 + "-ide VS2008");
            // Swapping IFile for IDisplay changes the frameworks to ISHELL alone, so the list
            // follows the modules chosen.
            Assert.Contains("-testkit=\"apikit\" -load=ISHELL -v", sOut);
        }

        [Fact]
        public void IniOptionsGiveWayToTheCommandLine()
        {
            // The ini sets -v, the destdir, two modules, the target and -ide VS2010.
            File.WriteAllText(Path.Combine(tempDir, "debugbot.ini"), "[DEBUGBOT]\nv=1\ndestdir=out\n"
                              + "module=\"AlarmClock (326)\" \"Contacts (328)\"\ntarget=\"7200_X86_Linux\"\nide=VS2010\n");
            // -ide VS2008 on the command line must win over the ini's VS2010.
            string sOut = Run("-ini debugbot.ini -ide VS2008 -noload");

            Assert.Contains("ProjectImporterVS2008.exe /S \"" + KitDir() + "\\apps\\alarmclock;" + KitDir() + "\\apps\\contacts\" "
                            + "/D \"out\" /P \"1.1.0.160 PRO\" /T \"7200_X86_Linux\" /L", sOut);
            // No VS2010 project may be written, so only the command-line IDE was used.
            Assert.False(File.Exists(Path.Combine(tempDir, "out/VS2010.proj")));
        }

        [Fact]
        public void TbcmdAndTbiniReachBothTestbots()
        {
            File.WriteAllText(Path.Combine(tempDir, "tb.ini"), "[TESTBOT]\ntimeout=1000\n");
            // The -tbcmd value starts with a space, which is why two spaces show before -r in the
            // expected lines.
            string sTb = " -tbcmd \" -r=PVSMODE=100\" -tbini tb.ini";

            string sOut = Run("-v -destdir out " + Alarm + X86 + "-ide VS2008" + sTb);
            // The timeout key of the tb.ini [TESTBOT] section comes out as -timeout=1000 after the
            // -tbcmd text.
            Assert.Contains("pvstestbot.exe load -v -kit=1.1.0.160 -target=\"7200_X86_Linux\"  -r=PVSMODE=100 -timeout=1000", sOut);

            sOut = Run("-v -destdir out -apikit apikit -module \"IAlarm (501)\" " + X86 + "-ide VS2008" + sTb);
            Assert.Contains("testbot.exe -target=\"7200_X86_Linux\" -testkit=\"apikit\"  -r=PVSMODE=100 -timeout=1000", sOut);
        }

        [Fact]
        public void DeferKeepsTheIdeClosedAndNoloadSkipsBothTestbots()
        {
            // -defer drops /L and the "Opening" step; -noload drops the pvstestbot load, yet the
            // project is still imported.
            string sOut = Run("-v -destdir out " + Alarm + X86 + "-ide VS2008 -defer -noload");
            Assert.Contains("ProjectImporterVS2008.exe /S", sOut);
            Assert.DoesNotContain("/L", sOut);
            Assert.DoesNotContain("Opening", sOut);
            Assert.DoesNotContain("pvstestbot", sOut);
            Assert.Contains("kit=1.1.0.160 PRO", Project("out/VS2008.proj"));

            sOut = Run("-v -destdir out -apikit apikit -module \"IAlarm (501)\" " + X86 + "-ide VS2008 -noload");
            Assert.Contains("-genmanifest", sOut);
            // With -noload the manifest is still generated, but no framework is loaded.
            Assert.DoesNotContain("-load=", sOut);
        }

        [Fact]
        public void SilentPrintsNothingAndVerboseEachCommandLine()
        {
            string sJob = Alarm + X86 + "-ide VS2008";

            // -s wins over -v: nothing is printed, yet the project is still written.
            Assert.Equal("", Run("-s -v -destdir out " + sJob));
            Assert.Contains("kit=1.1.0.160 PRO", Project("out/VS2008.proj"));

            string sPlain = Run("-destdir out2 " + sJob);
            // Without -v the destdir message still shows, but no command line is echoed.
            Assert.Contains("DestDir \"out2\" does not exist: Creating...", sPlain);
            Assert.DoesNotContain("PM.exe", sPlain);

            string sVerbose = Run("-v -destdir out3 " + sJob);
            foreach (string sRun in new[] { "PM.exe gd", "PM.exe gpd", "TM.exe lt -nh", "pvstestbot.exe load", "ProjectImporterVS2008.exe /S" })
            {
                // Verbose echoes each command with its full path, so "\bin\" precedes each program
                // name.
                Assert.Contains("\\bin\\" + sRun, sVerbose);
            }
        }

        private void AssertError(string sError, string sArgs)
        {
            // -s is passed, yet an error and the usage text must still print.
            string sOut = Run("-s -destdir out -ide VS2008 " + sArgs);
            Assert.StartsWith(sError, sOut);
            Assert.Contains("Usage: debugbot", sOut);
        }

        [Fact]
        public void EachErrorGivesItsMessageThenTheHelp()
        {
            AssertError("Error: Test Module 'Nope (1)' not found.", "-module \"Nope (1)\" " + X86);
            AssertError("Error: Invalid -target specified.", Alarm + "-target Nowhere");
            AssertError("Error: Platform [9.9.9.9 PRO] does not exist.", "-platformpro \"9.9.9.9 PRO\" " + Alarm + X86);
            AssertError("Error: ApiKit \"nokit\" does not exist.", "-apikit nokit " + Alarm + X86);
        }

        [Fact]
        public void TbiniKeysReachPvstestbotWhole()
        {
            // The r value holds its own '=', which must reach pvstestbot unsplit.
            File.WriteAllText(Path.Combine(tempDir, "tb.ini"), "[PVSTESTBOT]\nr=PVSMODE=100\ntimeout=1000\neid=7\n");
            string sOut = Run("-v -destdir out " + Alarm + X86 + "-ide VS2008 -tbini tb.ini");

            // No NUL character may leak into the printed command line.
            Assert.DoesNotContain("\0", sOut);
            foreach (string sKey in new[] { " -r=PVSMODE=100 ", " -timeout=1000 ", " -eid=7 " })
            {
                Assert.Contains(sKey, sOut);
            }
            Assert.Contains("Loading Database of kit 1.1.0.160 on target 7200_X86_Linux", sOut);
        }

        [Fact]
        public void OptionGivenNoValueGivesItsOwnMessage()
        {
            // -destdir as the last argument, with no value, gives its own message.
            Assert.StartsWith("Error: No directory specified for -destdir command.", Run("-destdir"));
            // -target follows -module at once, leaving the module list empty.
            Assert.StartsWith("Error: You must specify at least one module", Run("-s -destdir out -module " + X86 + "-ide VS2008"));
        }
    }
}
