// --------------------------------------------------------------------
// clsCmdParser.cs : 1.0.0.0
//
// An instance of the parser contains all the command information
// 
// --------------------------------------------------------------------
using System;
using System.Collections;

namespace WelvoFen {

    ///////////////////////////////////////////////////////////////////////////
    // clsCmdParser - Represents a command line parser
    // 
    // $param[in]: string[] args = command line parameters from main()
    ///////////////////////////////////////////////////////////////////////////
    public class clsCmdParser
    {
        // Hashtable of commands for the parser
        private Hashtable commands = new Hashtable();

        ///////////////////////////////////////////////////////////////////////
        // Ctor 
        ///////////////////////////////////////////////////////////////////////
        public clsCmdParser(ref string[] args)
        {
            Parse(ref args);
        }

        ///////////////////////////////////////////////////////////////////////
        // Parse - Parse the command line arguments into a Hashtable with
        //         the command name forming the key, and a string[] as the 
        //         value.
        ///////////////////////////////////////////////////////////////////////
        private void Parse(ref string[] args)
        {
            bool bStarted   = false;
            string CmdName  = "";
            ArrayList holdarray = new ArrayList();
        
            foreach(string s in args)
            {
                // is this a new command line flag?
                if( s.StartsWith("-") == true || s.StartsWith("/") == true)
                {
                    if(bStarted == true)
                    {
                        // add my command
                        AddCommand(CmdName, holdarray.ToArray());
                    }

                    // indicate we found a command
                    bStarted = true;

                    // remove the leading -
                    CmdName = s.Substring(1);

                    // clear the holding array
                    holdarray.Clear();
                }
                else
                {
                    // A value that itself starts with '/' or '-', such as a /path or a negative
                    // number, is read as a new command instead.
                    holdarray.Add(s);
                }
            }

            if(bStarted == true)
            {
                // add my command
                AddCommand(CmdName, holdarray.ToArray());
            }
        }

        ///////////////////////////////////////////////////////////////////////
        // AddCommand : Add a new command to our command table
        ///////////////////////////////////////////////////////////////////////
        public void AddCommand(string cmd, Array parms)
        {
            // just add it dude
            try
            {
                // On a duplicate key the first value is kept; the later one is dropped without
                // notice.
                commands.Add(cmd, parms);
            }
            catch
            {
                // oh well, it's a duplicate key, say adios
            }
        }

        ///////////////////////////////////////////////////////////////////////
        // GetCommand : This returns the parameter string[] associated with
        //              the specified key. If the key was not found, returns
        //              1, else returns 0, with the params in out Array parms,
        //              or null when the command was given no params.
        ///////////////////////////////////////////////////////////////////////
        public int GetCommamd(string cmd, out Array parms)
        {
            parms = (Array)commands[cmd];

            if(parms == null)
            {
                return 1;
            }

            // A flag given with no values is stored as an empty array and handed back as null.
            if(parms.Length == 0)
            {
                parms = null;
            }

            return 0;
        }
    }
}
