// --------------------------------------------------------------------
// WelvoFenTests.cs : the jobs of the WelvoFen utility library
// --------------------------------------------------------------------
using System;
using System.IO;
using System.Linq;
using WelvoFen;
using Xunit;

namespace tests
{
    public class WelvoFenTests
    {
        [Fact]
        public void LogWritesItsLinesToTheFileAndStaysQuietWhenSilent()
        {
            string sPlain = Path.GetTempFileName();
            string sVerbose = Path.GetTempFileName();

            // The third argument decides whether lines flagged as verbose, the second WriteLine
            // argument, reach the file.
            clsLog plain = new clsLog(sPlain, false, false);
            plain.WriteLine("plain line", false);
            plain.WriteLine("verbose line", true);
            plain.CloseLog();

            clsLog verbose = new clsLog(sVerbose, false, true);
            verbose.WriteLine("verbose line", true);
            verbose.CloseLog();

            string sPlainText = File.ReadAllText(sPlain);
            Assert.Contains("plain line", sPlainText);
            Assert.DoesNotContain("verbose line", sPlainText);
            Assert.Contains("verbose line", File.ReadAllText(sVerbose));
            File.Delete(sPlain);
            File.Delete(sVerbose);

            // Console output is captured to prove the silent log writes nothing; finally restores
            // it even if a call throws.
            TextWriter oldOut = Console.Out;
            StringWriter sw = new StringWriter();
            Console.SetOut(sw);
            try
            {
                // With no file and these arguments, neither WriteLine nor Write reaches the
                // console, not even a non-verbose line.
                clsLog silent = new clsLog(true, true);
                silent.WriteLine("line", false);
                silent.Write("text", false);
            }
            finally
            {
                Console.SetOut(oldOut);
            }
            Assert.Equal("", sw.ToString());
        }

        [Fact]
        public void CmdParserGroupsValuesUnderTheirOption()
        {
            // Both "-" and "/" start an option; values run until the next option; the second
            // -module adds to the first.
            string[] args = { "-module", "a b", "c", "/target", "t", "-module", "d", "-v" };
            clsCmdParser cp = new clsCmdParser(ref args);
            Array parms;

            // 0 means found, and parms then holds that option's values in order.
            Assert.Equal(0, cp.GetCommamd("module", out parms));
            Assert.Equal(new[] { "a b", "c" }, parms.Cast<string>());
            Assert.Equal(0, cp.GetCommamd("target", out parms));
            Assert.Equal(new[] { "t" }, parms.Cast<string>());
            Assert.Equal(0, cp.GetCommamd("v", out parms));
            // An option given without values is found, but its parms is null.
            Assert.Null(parms);
            // An option not given returns 1.
            Assert.Equal(1, cp.GetCommamd("ide", out parms));
        }

        [Fact]
        public void IniParserReadsTheSectionAndRefusesWhatItCannotImport()
        {
            string sFile = Path.GetTempFileName();
            // Lines starting with '#' are skipped, even when they look like key=value.
            File.WriteAllText(sFile, "# comment\n[DEBUGBOT]\ndestdir=out\n# skipped=1\nide=VS2008\n");
            clsIniParser ip = new clsIniParser(sFile);

            Assert.Equal(new[] { "destdir", "ide" }, ip.GetKeys("DEBUGBOT").OrderBy(k => k));
            Assert.Equal("VS2008", ip.Get("DEBUGBOT", "ide"));

            // The same key in three sections stays apart per section, and a blank line between
            // sections is allowed.
            File.WriteAllText(sFile, "[DEBUGBOT]\nv=1\nide=VS2008\n\n[TESTBOT]\nv=2\n[PVSTESTBOT]\nv=3\ntimeout=9\n");
            ip = new clsIniParser(sFile);
            Assert.Equal("1", ip.Get("DEBUGBOT", "v"));
            Assert.Equal("9", ip.Get("PVSTESTBOT", "timeout"));

            File.WriteAllText(sFile, "[DEBUGBOT]\nide=VS2008\nide=VS2010\n");
            // A key repeated in one section makes the constructor throw exactly Exception, as does
            // a missing file.
            Assert.Throws<Exception>(() => new clsIniParser(sFile));
            File.Delete(sFile);
            Assert.Throws<Exception>(() => new clsIniParser(sFile));
        }

        [Fact]
        public void CLExecGathersStandardOutputAndError()
        {
            // Constructed with a null log, so nothing is echoed while the command runs.
            clsCLExec cl = new clsCLExec(null);
            cl.Exec("sh", "-c \"echo out; echo err 1>&2\"");

            Assert.Contains("out\n", cl.StdOut);
            Assert.DoesNotContain("err", cl.StdOut);
            Assert.Contains("err\n", cl.StdErr);
            // Output gathers both streams together.
            Assert.Contains("out\n", cl.Output);
            Assert.Contains("err\n", cl.Output);

            // both streams at once, into a file log: no line is lost
            string sLog = Path.GetTempFileName();
            clsLog log = new clsLog(sLog, false, true);
            // From here on, each command line and each line it prints go to this file log.
            cl.con = log;
            // Two seq runs print 5000 lines each, one to stdout and one to stderr, at the same
            // time.
            cl.Exec("sh", "-c \"seq 5000 & seq 5000 1>&2; wait\"");
            log.CloseLog();

            // 5000 + 5000 = 10000 lines, so none was dropped while both streams were read.
            Assert.Equal(10000, cl.Output.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Length);
            Assert.Equal(10001, File.ReadAllLines(sLog).Length);    // the command line, then each line
            File.Delete(sLog);
        }
    }
}
