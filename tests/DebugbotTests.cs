// --------------------------------------------------------------------
// DebugbotTests.cs : debugbot.exe run as its users run it, under mono,
// in a fresh temporary folder
// --------------------------------------------------------------------
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace tests
{
    public class DebugbotTests : IDisposable
    {
        private string tempDir;

        public DebugbotTests()
        {
            // lower-case, as debugbot lower-cases the paths that it reads
            tempDir = Path.Combine(Path.GetTempPath(), "debugbot" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(tempDir);
        }

        public void Dispose()
        {
            Directory.Delete(tempDir, true);
        }

        private string Run(string sArgs)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "debugbot.exe");
            ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + exe + "\" " + sArgs);

            psi.WorkingDirectory = tempDir;
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";

            using (Process p = Process.Start(psi))
            {
                string sOut = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return sOut;
            }
        }

        [Fact]
        public void HelpListsEveryOptionOrTheOneAskedFor()
        {
            string[] options = { "-help or -h", "-v or -verbose", "-s or -silent", "-destdir", "-platformpro",
                                 "-apikit", "-module", "-target", "-ide", "-defer", "-tbcmd", "-tbini", "-ini ",
                                 "-noload" };

            string sAll = Run("-help");
            Assert.StartsWith("debugbot.exe Version: 1.0.0.0", sAll);
            foreach (string option in options)
            {
                Assert.Contains("  " + option, sAll);
            }

            string sIde = Run("-h ide");
            Assert.Contains("  -ide <ide>", sIde);
            Assert.DoesNotContain("-destdir", sIde);
            Assert.DoesNotContain("-help", sIde);

            string sNone = Run("");
            Assert.StartsWith("Error: You must specify a -destdir", sNone);
            Assert.Contains("  -noload", sNone);
        }
    }
}
