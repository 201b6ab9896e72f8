// --------------------------------------------------------------------
// clsCLExec.cs : 1.0.0.0
//
// BREWMP Platform VerificationSuite utility
//
// --------------------------------------------------------------------

using System.Diagnostics;

namespace WelvoFen
{
    /// <summary>
    /// Runs an external program with both output streams redirected, capturing its text and echoing
    /// each line to the optional log; the captured text stays until the next Exec or Flush.
    /// </summary>
    public class clsCLExec
    {
 
        public clsCLExec(clsLog log)
        {
            _con = log;
        }

        public clsLog con
        {
            set { _con = value; }
            get { return _con; }
        }

        public string StdOut
        {
            get { return _stdout; }
            set { _stdout = value; }
        }

        public string StdErr
        {
            get { return _stderr; }
            set { _stderr = value; }
        }

        public string Output
        {
            get { return _output; }
            set { _output = value; }
        }

        /// <summary>
        /// Exec calls this first, so the three buffers only ever hold the latest run's text.
        /// </summary>
        public void Flush()
        {
            _stderr = "";
            _stdout = "";
            Output = "";
        }

        public void Exec(string cmd, string args)
        {
            // Clear internal strings
            Flush();

            // log to the log, if instantiated with a log
            if(_con != null)
            {
                // The command line goes to the log as a verbose message, so it appears only in
                // verbose mode.
                con.WriteLine(cmd + " " + args, true);
            }

            Process pProcess = new Process();

            pProcess.StartInfo.FileName = cmd;
            pProcess.StartInfo.Arguments = args;
            pProcess.StartInfo.UseShellExecute = false;
            pProcess.StartInfo.CreateNoWindow = true;
            pProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

            pProcess.StartInfo.RedirectStandardOutput = true;
            pProcess.StartInfo.RedirectStandardError = true;

            // If the program cannot be started, Start throws and the exception leaves Exec
            // uncaught; callers wrap Exec for that case.
            pProcess.Start();

            // My hook to the events
            pProcess.OutputDataReceived += new DataReceivedEventHandler(pProcess_OutputDataReceived);
            pProcess.ErrorDataReceived += new DataReceivedEventHandler(pProcess_ErrorDataReceived);

            // The handlers are attached before these calls because no line events are raised until
            // asynchronous reading begins.
            pProcess.BeginErrorReadLine();
            pProcess.BeginOutputReadLine();
            // With asynchronous reads, the parameterless WaitForExit also waits for both streams
            // to reach end of file, so every handler has finished before Exec returns and callers
            // read Output.
            pProcess.WaitForExit();
            pProcess.Close();
        }

        // Error output handler
        void pProcess_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            // The final event of each stream has null Data, which adds nothing.
            if(e.Data == null)
            {
                return;
            }

            // Both handlers run at once on their own threads, so each append and log line is locked.
            lock(this)
            {
                _stderr += e.Data + '\n';
                // Output merges both streams in arrival order: stdout "a" followed by stderr "b"
                // gives "a\nb\n".
                Output += e.Data + '\n';

                if(con != null)
                {
                    // Error lines are logged as non-verbose messages, so they appear even without
                    // verbose mode; standard output lines are logged as verbose.
                    con.WriteLine(e.Data, false);
                }
            }
        }

        // Standard output handler
        void pProcess_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            if(e.Data == null)
            {
                return;
            }

            lock(this)
            {
                _stdout += e.Data + '\n';
                Output += e.Data + '\n';

                if(con != null)
                {
                    con.WriteLine(e.Data, true);
                }
            }
        }

        private clsLog _con;
        private string _stdout = "";
        private string _stderr = "";
        private string _output = "";
    }
}
