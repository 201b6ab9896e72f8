// --------------------------------------------------------------------
// clsLog.cs : 1.0.0.0
//
// BREWMP Platform VerificationSuite utility
// logger
// --------------------------------------------------------------------

using System;
using System.IO;

namespace WelvoFen
{
    public class clsLog
    {
        private bool silent;
        private bool verbose;
        private string logfilename;
        private StreamWriter logfile;

        ///////////////////////////////////////////////////////////////////////
        // Destructor ~clsLog(): this may be called most of the time
        // or explicitly by the caller using log CloseLog() 
        // method.
        ///////////////////////////////////////////////////////////////////////
        ~clsLog()
        {
            CloseLog();
        }

        //////////////////////////////////////////////////////////////////////
        // Ctor clsLog(): create a console logger, or a log object writing to
        // filename where append indicates whether to add to an existing file
        // or to create a new file
        //////////////////////////////////////////////////////////////////////
        public clsLog(bool bIsSilentMode, bool bIsVerboseMode)
        {
            silent = bIsSilentMode;
            verbose = bIsVerboseMode;
        }

        /// <summary>
        /// A file log is never silent, so its messages always reach the console too.
        /// </summary>
        public clsLog(string filename, bool bAppend, bool bIsVerboseMode)
        {
            silent = false;
            verbose = bIsVerboseMode;

            OpenLog(filename, bAppend);
        }

        //////////////////////////////////////////////////////////////////////
        // OpenLog() : Explicit method to open the log
        //////////////////////////////////////////////////////////////////////
        public void OpenLog(string filename, bool bAppend)
        {
            logfilename = filename;

            try
            {
                logfile = new StreamWriter(filename, bAppend);
            }
            catch (Exception e)
            {
                Exception exInner = new Exception("ERROR: [" + e.Message + "] Cannot open " + filename);
                throw exInner;
            }
        }

        /////////////////////////////////////////////////////////////////////
        // CloseLog() : Explicit method to close the log
        /////////////////////////////////////////////////////////////////////
        public void CloseLog()
        {
            try
            {
                // Flush and Close are guarded because logfile may be null or already closed.
                logfile.Flush();
                logfile.Close();
            }
            catch
            {
                // swallow it
            }

            logfile = null;
        }

        /////////////////////////////////////////////////////////////////////
        // WriteLine() : add a message to the console and log, if we can.
        /////////////////////////////////////////////////////////////////////
        public void WriteLine(string sMsg, bool bIsVerboseMsg)
        {
            DateTime dt = DateTime.Now;

            // If string is empty or null, then skip it
            if (sMsg == null || "" == sMsg.Trim())
            {
                return;
            }

            // No output when running silent
            if (silent == true)
            {
                return;
            }

            // No verbose output unless -v on the cmd line
            if (verbose == false)
            {
                if (bIsVerboseMsg == true)
                {
                    return;
                }
            }

            // Every line is prefixed with the local date and time in the current culture's format.
            sMsg = dt.ToString() + " " + sMsg;
            Console.WriteLine(sMsg);

            if (logfile != null)
            { 
                logfile.WriteLine(sMsg); // just add it
            }
        }

        /////////////////////////////////////////////////////////////////////
        // Write() : add a message to the console and log, if we can.
        /////////////////////////////////////////////////////////////////////
        public void Write(string sMsg, bool bIsVerboseMsg)
        {
            // No output when running silent
            if (silent == true)
            {
                return;
            }

            // No verbose output unless -v on the cmd line
            if (verbose == false)
            {
                if (bIsVerboseMsg == true)
                {
                    return;
                }
            }

            Console.Write(sMsg);

            if (logfile != null)
            {
                logfile.Write(sMsg); // just add it
            }
        }
    }
}
