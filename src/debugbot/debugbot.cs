// --------------------------------------------------------------------
// debugbot.cs : 1.0.0.0
//
// BREWMP Platform VerificationSuite utility
//
// --------------------------------------------------------------------

using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using WelvoFen;

namespace debugbot
{
    /// <summary>
    /// Builds a debug project from options: it reads flags from the command line and an optional
    /// ini file, resolves the platform or API kit, module directories, target and IDE, optionally
    /// loads frameworks through a test bot tool, then runs the ProjectImporter program for the
    /// chosen IDE from ToolsDir. Each Do method reads its own flag from cp and either returns a
    /// piece of the importer's command line or throws an Exception whose message Main prints before
    /// the help text.
    /// </summary>
    internal class DebugBot
    {
        private static void Main(string[] args)
        {
            // The bot is built outside the try, so an exception from the constructor ends the
            // program without the message-and-help handling below.
            DebugBot bot = new DebugBot(args);
            try
            {
                bot.Execute();
            }
            catch (Exception e)
            {
                // An empty list makes DoHelpCommand print every option after the error message.
                string[] emptyParms = new string[] { };

                Console.WriteLine(e.Message);
                Console.WriteLine("");
                bot.DoHelpCommand(emptyParms);
            }
        }

        public DebugBot(string[] args)
        {
            // ModuleMap stays null until DoPlatformProCommand or DoApiKitCommand loads one;
            // DoModuleCommand relies on one of them having run.
            ModuleMap    = null;
            PlatformDir  = "";
            PlatformVer  = "";
            ToolsDir     = "";
            con          = null;
            SilentMode   = false;
            VerboseMode  = false;

            try
            {
                // Every tool path is built as ToolsDir plus a backslash and the program name, e.g.
                // ToolsDir + "\\PM.exe".
                ToolsDir = System.Environment.GetEnvironmentVariable("BREWMP_TOOLSET") + "\\bin";
            }
            catch
            {
                Exception exInner = new Exception("Error: Environment variable BREWMP_TOOLSET does not exist.");
                throw exInner;
            }

            // Arguments are parsed once; ini keys are merged later through AddCommand, which
            // ignores a key already present, so a flag given on the command line wins over the
            // same key in the ini file.
            cp = new clsCmdParser(ref args);
        }

        private clsModuleMap ModuleMap
        {
            get { return _modmap;  }
            set { _modmap = value; }
        }

        private string ApiKitPath
        {
            get { return _apiKitPath; }
            set { _apiKitPath = value; }
        }

        /// <summary>
        /// Framework names that DoTestBotLoad passes as -load values; set from the manifest by
        /// GetKitFrameworks and narrowed by DoModuleCommand.
        /// </summary>
        private ArrayList Frameworks
        {
            get { return _frameworks;  }
            set { _frameworks  = value; }
        }

        private bool SilentMode
        {
            get { return _bSilent; }
            set 
            {
                // Turning silent on clears verbose; Execute sets VerboseMode before SilentMode, so
                // -s overrides -v as the help text states.
                if (value)
                {
                    VerboseMode = false;
                }

                _bSilent = value;
            }
        }

        private bool VerboseMode
        {
            get { return _bVerbose; }
            set { _bVerbose = value; }
        }

        private string DestDir
        {
            get { return _destDir; }
            set { _destDir = value; }
        }

        private string Target
        {
            get { return _target; }
            set { _target = value; }
        }

        private string PlatformDir
        {
            get { return _sPlatform; }
            set { _sPlatform = value; }
        }

        private string PlatformVer
        {
            get { return _platformVer; }
            set { _platformVer = value; }
        }

        private string ToolsDir
        {
            get { return _sTools; }
            set { _sTools = value; }
        }

        /// <summary>
        /// The order of steps matters: the ini file is merged first so every later lookup sees its
        /// keys; help returns before anything runs; the log and runner exist before any Do method
        /// uses them; DestDir is set before DoApiKitCommand builds the manifest path from it; the
        /// API kit's map replaces the platform's before modules are resolved; and Target is set
        /// before the load step needs it.
        /// </summary>
        public void Execute()
        {
            Array parms;

            // Import commands from an ini file, if specified
            if(cp.GetCommamd("ini", out parms) == 0)
            {
                DoIniCommand(ref parms);
            }

            // Does user need help?
            if(cp.GetCommamd("help", out parms) == 0 || cp.GetCommamd("h", out parms) == 0)
            {
                // parms holds the option names given after -help or -h, or null when none were
                // given, which lists every option.
                DoHelpCommand(parms);
                return;
            }

            // how does the user want the data?
            if(cp.GetCommamd("verbose", out parms) == 0 || cp.GetCommamd("v", out parms) == 0)
            {
                VerboseMode = true;
            }

            if(cp.GetCommamd("silent", out parms) == 0 || cp.GetCommamd("s", out parms) == 0)
            {
                SilentMode = true;
            }

            // Log to console
            con = new clsLog(SilentMode, VerboseMode);

            // Instantiate command line executer
            cl = new clsCLExec(con);

            // determine destdir = c:\myproject
            string cmdLineToolsDest = DoDestdirCommand(); // returns destdir = "/D c:\myproject"

            // determine the platformdir
            string cmdLineToolsPlatform = DoPlatformProCommand();

            // check for apikit
            ApiKitPath = DoApiKitCommand();

            // Module paths from the map are joined to the API kit directory when one was given,
            // otherwise to the platform's pvs directory.
            string basePath = "";

            if("" != ApiKitPath)
            {
                basePath = ApiKitPath;
            }
            else 
            {
                basePath = PlatformDir;
            }

            string cmdLineToolsModule = DoModuleCommand(basePath);

            // determine the target = -target
            string cmdLineToolsTarget = DoTargetCommand();

            // determine the IDE = -ide
            string ide = DoIdeCommand();

            // Per the help text, -defer keeps the IDE from launching, so "/L " is sent only when
            // -defer is absent.
            string defer = "/L ";

            if(cp.GetCommamd("defer", out parms) == 0)
            {
                defer = "";
            }

            // load frameworks, etc. configure both test and pvs kits for testbot and pvs testbot
            if(cp.GetCommamd("noload", out parms) != 0)
            {
                if("" != ApiKitPath)
                {
                    DoTestBotLoad(ApiKitPath);
                }
                else
                {
                    DoPvsTestBotLoad();
                }
            }

            // Assemble cmdLine
            string sCmdLine = cmdLineToolsModule + cmdLineToolsDest + cmdLineToolsPlatform + cmdLineToolsTarget + defer;
            string exe = "\\ProjectImporter" + ide + ".exe";
            try
            {
                // Any exception from Exec, such as a program that cannot be started, is rethrown
                // with an "Error: " prefix for Main to print.
                cl.Exec(ToolsDir + exe, sCmdLine);
            }
            catch (Exception e)
            {
                Exception exInner = new Exception("Error: " + e.Message);
                throw exInner;
            }
        }

        /////////////////////////////////////////////////////////////////////////
        // -ini <inifile> : the user can specify a configuration ini file 
        // containing max information about what to do.  An INI file can specify
        // everything that toolsvs2008 normally accepts on the command line, i.e.
        // 
        // Windoze batch file
        //
        // 6/11/2010 - The windows batch command file
        // toolsvs2008 -v -s -destdir C:\BREWMP\pvs\project\AlarmClock -platformpro "1.1.0.160 PRO" -module "AlarmClock (326)" -target "QISA arm11mpcore & Linux" -defer
        // Equates to the following INI file.
        // [toolsvs2008]
        // v=1
        // s=1
        // destdir="C:\BREWMP\pvs\project\AlarmClock"
        // platformpro="1.1.0.160 PRO"
        // module="AlarmClock (326)"
        // target="QISA arm11mpcore & Linux"
        // defer=1
        //
        // Adding the -ini option results in the following INI file.
        // 
        // Assuming command line: toolsvs2008 -ini AlarmClockResident.ini  
        // where AlarmClockResident.ini contains the following text:
        //
        // [toolsvs2008]
        // v=1
        // s=1
        // destdir="C:\BREWMP\pvs\project\AlarmClock"
        // platformpro="1.0.3.620"
        // module="AlarmClock (111) Static"
        // target="QISA arm11mpcore & Linux"
        // defer=1
        //
        /////////////////////////////////////////////////////////////////////////
        private void DoIniCommand(ref Array parms)
        {
            
            // Only the first value after -ini is used as the file path; -ini with no value throws.
            if (parms != null)
            {
                clsIniParser ip;
                try
                {
                    // The parser throws when the file cannot be opened or a section holds a line
                    // it cannot store, and the message gains a "[-ini]" tag here.
                    ip = new clsIniParser(parms.GetValue(0).ToString());
                }
                catch (Exception e)
                {
                    Exception exInner = new Exception("Error: [-ini] " + e.Message);
                    throw exInner;
                }
                // Adds the file's keys to cp before Execute looks up any other flag.
                ImportIniCommands(ref ip, ref cp);
            }
            else 
            {
                Exception exInner = new Exception("Error: No INI file specified for -ini command.");
                throw exInner;
            }
        }

        //////////////////////////////////////////////////////////////////////////
        // Provide help to the user
        //////////////////////////////////////////////////////////////////////////
        private void DoHelpCommand(Array parms)
        {
            // Prints the options named in parms, or all of them when parms is empty or null.
            Version ver = Assembly.GetExecutingAssembly().GetName().Version;
            // Names are compared exactly, so "-help destdir target" prints the header and just
            // those two entries, while an unknown or differently cased name prints only the
            // header.
            ArrayList clist = (parms != null) ? new ArrayList(parms) : new ArrayList();

            Console.WriteLine("debugbot.exe Version: " + ver.ToString());
            Console.WriteLine("");
            Console.WriteLine("Usage: debugbot [option]...");
            Console.WriteLine("");

            if(clist.Count == 0 || clist.Contains("help") || clist.Contains("h"))
            {
                Console.WriteLine("  -help or -h [command] : Displays utility help in the command window.");
                Console.WriteLine("                          Note: Nothing else will be performed.");
            }

            if(clist.Count == 0 || clist.Contains("verbose") || clist.Contains("v"))
            {
                Console.WriteLine("  -v or -verbose        : (Optional) Enables verbose messages from the");
                Console.WriteLine("                          project creation process.");
            }

            if(clist.Count == 0 || clist.Contains("silent") || clist.Contains("s"))
            {
                Console.WriteLine("  -s or -silent         : (Optional) Suppresses all messages except errors.");
                Console.WriteLine("                          Note: if -v and -s are used at the same time -s");
                Console.WriteLine("                          overrides -v.");
            }

            // The blank line separating the general flags from the rest appears only in the full
            // listing.
            if(clist.Count == 0)
            {
                Console.WriteLine("");
            }

            if(clist.Count == 0 || clist.Contains("destdir"))
            {
                Console.WriteLine("  -destdir <dir>        : Used to specify the debug project's destination");
                Console.WriteLine("                          directory where <dir> is the full path to the");
                Console.WriteLine("                          location where the project should be created.");
            }

            if(clist.Count == 0 || clist.Contains("platformpro"))
            {
                Console.WriteLine("  -platformpro <ver>    : (Optional) Used to specify the Platform Pro");
                Console.WriteLine("                          Kit's version where <ver> is the pro kit's version");
                Console.WriteLine("                          (eg. \"1.0.2.410 PRO\").  If not specified the");
                Console.WriteLine("                          default pro kit will be used.  Note: quotes (\")");
                Console.WriteLine("                          are required around the version.");
            }

            if(clist.Count == 0 || clist.Contains("apikit"))
            {
                Console.WriteLine("  -apikit <path>        : (Optional) Used to specify an api test kit where");
                Console.WriteLine("                          <path> is the full path to the API Kit.");
            }

            if(clist.Count == 0 || clist.Contains("module"))
            {
                Console.WriteLine("  -module <module>      : Name of the module to be debugged where <module> is");
                Console.WriteLine("                          the display name of the module.");
            }

            if(clist.Count == 0 || clist.Contains("target"))
            {
                Console.WriteLine("  -target <target>      : (Name of the target where debuging will occur where");
                Console.WriteLine("                          <target> is the name or ID of the target.");
            }

            if(clist.Count == 0 || clist.Contains("ide"))
            {
                Console.WriteLine("  -ide <ide>            : User's Integrated Development Environment (IDE) to");
                Console.WriteLine("                          be used for debugging where <ide> defined the");
                Console.WriteLine("                          environment.  Note: Currently only Microsoft Visual");
                Console.WriteLine("                          Studio 2005, 2008, and 2010 are supported.  Use");
                Console.WriteLine("                          VS2005, VS2008, or VS2010 for <ide> respectively.");
            }

            if(clist.Count == 0 || clist.Contains("defer"))
            {
                Console.WriteLine("  -defer                : (Optional) Allows the user not to launch the IDE ");
                Console.WriteLine("                          automatically upon completion of project creation.");
            }

            if(clist.Count == 0 || clist.Contains("tbcmd"))
            {
                Console.WriteLine("  -tbcmd <commandline>  : (Optional) Allows the specification of pvstestbot");
                Console.WriteLine("                          parameters directly on debugbot command line.");
            }

            if(clist.Count == 0 || clist.Contains("tbini"))
            {
                Console.WriteLine("  -tbini <ini file>     : (Optional) Allows for the specification of an ini");
                Console.WriteLine("                          file which contains commands to be passed to");
                Console.WriteLine("                          pvstestbot where <ini file> is the full path to");
                Console.WriteLine("                          the ini file to be used.");
            }

            if(clist.Count == 0 || clist.Contains("ini"))
            {
                Console.WriteLine("  -ini <ini file>       : (Optional) Allows for the specification of an ini");
                Console.WriteLine("                          file which contains commands to be passed to");
                Console.WriteLine("                          debugbot where <ini file> is the full path");
                Console.WriteLine("                          to the ini file to be used.");
            }

            if(clist.Count == 0 || clist.Contains("noload"))
            {
                Console.WriteLine("  -noload               : (Optional) Skips loading of frameworks etc.");
            }
        }

        ////////////////////////////////////////////////////////////////////////
        // DoPlatformProCommand : returns the commands required to specify the 
        // platform pro version to be used.  If no version is specified the default
        // will be used.
        ////////////////////////////////////////////////////////////////////////
        private string DoPlatformProCommand()
        {
            Array parms;
            string cmdLineToolsPlatform = "/P ";
            // PM.exe with gd prints the default kit version; with gpd and a quoted version it
            // prints that kit's directory.
            string sPM = ToolsDir + "\\PM.exe";

            //////////////////////////////////////////////////////////////////////
            // Process command line arg for platform
            //////////////////////////////////////////////////////////////////////
            if(cp.GetCommamd("platformpro", out parms) == 0)
            {
                // -platformpro without a value throws; with values, only the first is used.
                if(parms != null)
                {
                    // user has specified the pro kit
                    PlatformVer = parms.GetValue(0).ToString();
                }
                else 
                {
                    Exception exInner = new Exception("Error: You must specify a specific platform");
                    throw exInner;
                }
            }
            else 
            {
                //////////////////////////////////////////////////////////////////
                // If no pro kit is specified, use default
                //////////////////////////////////////////////////////////////////

                // Get default Platform PRO kit
                string cmdLine = "gd";

                // Use PM.exe to get the default
                cl.Exec(sPM, cmdLine);

                PlatformVer = cl.Output;
                PlatformVer = PlatformVer.Trim();

                if(!PlatformVer.EndsWith("PRO"))
                {
                    Exception exInner = new Exception("Error: Default platform MUST be PRO.");
                    throw exInner;
                }
            }

            //////////////////////////////////////////////////////////////////////
            //  At this point, we should a Platform PRO kit selected, so let's use
            // it to find the platformdir.
            //////////////////////////////////////////////////////////////////////
            if("" != PlatformVer)
            {
                // dir = destdir, app = pvs
                string cmdLine = "gpd \"" + PlatformVer + "\"";

                // gets the path to the platform pro kit
                cl.Exec(sPM, cmdLine);

                // Output may return "Platform [name] does not exist", ending in '\n'
                string output = cl.Output.Trim();

                // The not-exist message is the only output treated as an error; any other text is
                // taken as the kit's path.
                if(output.StartsWith("Platform ") && output.EndsWith("does not exist."))
                {
                    Exception exInner = new Exception("Error: " + output);
                    throw exInner;
                }

                // Every "\platform" in the path becomes "\pvs", so a path ending in \platform maps
                // to the pvs folder beside it, where the module map is read.
                PlatformDir = output.Replace("\\platform", "\\pvs");

                // Keep track of the Platform PRO Kit to be used
                cmdLineToolsPlatform += "\"" + PlatformVer + "\" ";

                //////////////////////////////////////////////////////////////////
                // Use the platform pro ModuleMap
                //////////////////////////////////////////////////////////////////
                // Build the modulemap for the platform kit to be used
                try
                {
                    // A .pl file, so clsModuleMap reads it with ImportPL; this map serves module
                    // lookups unless DoApiKitCommand later replaces it.
                    string modmapfile = PlatformDir + "\\documentation\\map\\modulemap.pl";

                    ModuleMap = new clsModuleMap(modmapfile);
                }
                 catch (Exception e)
                {
                    // The rethrow keeps only the message, which Main prints.
                    Exception exInner = new Exception(e.Message);
                    throw exInner;
                }
            }

            return cmdLineToolsPlatform;
        }

        ////////////////////////////////////////////////////////////////////////
        // DoApiKitCommand : returns the path of the api kit to be used, or an
        // empty string if no api kit is specified.
        ////////////////////////////////////////////////////////////////////////
        private string DoApiKitCommand()
        {
            Array parms;
            string apiKitPath = "";

            // Without -apikit this returns "" and the platform's module map stays in use.
            if (cp.GetCommamd("apikit", out parms) == 0)
            {
                // Build the full manifest directory with the full manifest file spec.
                string manifest = DestDir + "\\manifest.xml";

                // user has specified the apikit
                if (parms != null)
                {
                    string apikitdir = parms.GetValue(0).ToString();

                    // The directory must exist now; otherwise the run stops with its path in the
                    // message.
                    if (System.IO.Directory.Exists(apikitdir))
                    {
                        // Execute testbot to create the manifest
                        string cmdLineTestbot = "-testkit=\"" + apikitdir + "\" ";
                        // testbot writes the manifest into DestDir, which DoDestdirCommand has
                        // already set and created; the path is quoted so spaces survive.
                        cmdLineTestbot += "-genmanifest=\"" + manifest + "\" ";

                        if(VerboseMode == true)
                        {
                            cmdLineTestbot += "-v ";
                        }

                        try
                        {
                            // Exec returns once testbot exits, so the manifest is read right
                            // after; if it was not written, loading it below throws and the
                            // message is passed on.
                            cl.Exec(ToolsDir + "\\testbot.exe", cmdLineTestbot);

                            // The path is recorded only after testbot ran without an exception.
                            apiKitPath = apikitdir;
                        }
                        catch (Exception e)
                        {
                            Exception exInner = new Exception("Error: " + e.Message);
                            throw exInner;
                        }

                    }
                    else
                    {
                        Exception exInner = new Exception("Error: ApiKit \"" + apikitdir + "\" does not exist.");
                        throw exInner;
                    }
                }
                else
                {
                    Exception exInner = new Exception("Error: You must specify the API Kit's path.");
                    throw exInner;
                }

                //////////////////////////////////////////////////////////////////
                // Use the api kit ModuleMap
                //////////////////////////////////////////////////////////////////
                // Build the modulemap for the api kit to be used
                try
                {
                    // The .xml extension makes clsModuleMap use ImportXML, replacing the platform
                    // map; GetKitFrameworks reads the same file for the full framework list.
                    ModuleMap = new clsModuleMap(manifest);
                    GetKitFrameworks(manifest);
                }
                catch (Exception e)
                {
                    Exception exInner = new Exception(e.Message);
                    throw exInner;
                }
            }
            
            // A non-empty result becomes basePath and selects testbot rather than pvstestbot for
            // loading.
            return apiKitPath;
        }

        private string DoModuleCommand(string basePath)
        {
            Array parms;
            // Opens a quoted, semicolon-separated list that the loop fills and that a closing
            // quote and space end.
            string modules = "/S \"";
            int ndx = 0;
            ArrayList localframeworks = new ArrayList();

            //////////////////////////////////////////////////////////////////////
            // Process command line arg for module
            //////////////////////////////////////////////////////////////////////
            if(cp.GetCommamd("module", out parms) == 0)
            {
                if(parms != null)
                {
                    // user has specified one or more modules
                    foreach(string v in parms)
                    {
                        try
                        {
                            // Each value after -module is a module name (from an ini file, the
                            // regex tokens of its value), looked up in whichever map is current.
                            string mod = ModuleMap.GetMod(v);
                            if (null == mod)
                            {
                                // A name absent from the current map stops the whole run; the
                                // catch below rethrows it with the same message.
                                Exception exInner = new Exception("Error: Test Module '" + v + "' not found.");
                                throw exInner;                                
                            }

                            // Only maps read from XML hold frameworks, so with a .pl map this is
                            // null and nothing is added.
                            string framework = ModuleMap.GetFramework(v);
                            if(null != framework && "" != framework)
                            {
                                localframeworks.Add(framework);                                
                            }

                            // ndx counts modules already written, so the separator goes only
                            // between entries.
                            if(ndx > 0)
                            {
                                modules += ";";
                            }

                            // A path that already begins with basePath is used as is; otherwise it
                            // is joined to basePath. With basePath D:\kit, modules mapped to
                            // apps\clock and apps\alarm give /S
                            // "D:\kit\apps\clock;D:\kit\apps\alarm" .
                            if(mod.StartsWith(basePath))
                            {
                                modules += mod;
                            }
                            else
                            {
                                modules += basePath + "\\" + mod;
                            }

                            ndx++;
                        }
                        catch (Exception e)
                        {
                            Exception exInner = new Exception(e.Message);
                            throw exInner;
                        }
                    }
                    modules += "\" ";

                    // The kit's full framework list is narrowed to the selected modules'
                    // frameworks only when at least one was found; otherwise Frameworks is left as
                    // it was.
                    if(localframeworks.Count != 0)
                        Frameworks = localframeworks;
                }
                else 
                {
                    Exception exInner = new Exception("Error: You must specify at least one module");
                    throw exInner;
                }
            }
            else
            {
                Exception exInner = new Exception("Error: You must specify a -module");
                throw exInner;
            }

            return modules;
        }

        private string DoTargetCommand()
        {
            Array parms;
            // Returns "/T " plus the quoted name and a space, e.g. /T "abc" .
            string cmdLineToolsTarget = "/T ";

            //////////////////////////////////////////////////////////////////////
            // Process command line arg for target
            //////////////////////////////////////////////////////////////////////
            if(cp.GetCommamd("target", out parms) == 0)
            {
                if(parms != null)
                {
                    // List the targets in our platform pro kit
                    string sTM = ToolsDir + "\\TM.exe";

                    // Only the first value is used as the target name or ID.
                    string targetname = parms.GetValue(0).ToString();

                    // List the available targets
                    string cmdLine = "lt -nh";

                    // Use TM.exe to list the targets
                    cl.Exec(sTM, cmdLine);

                    string output = cl.Output;

                    // TM.exe with lt -nh writes the target list; a target passes if its text
                    // occurs anywhere in that output, so a part of a listed name, such as "abc"
                    // when "abcdef" is listed, is accepted.
                    if(output.Contains(targetname) == true)
                    {
                        // Target is kept for the load step, which requires it.
                        Target = targetname;
                        cmdLineToolsTarget += "\"" + targetname + "\" ";
                    }
                    else 
                    {
                        // user has specified an unknown target
                        Exception exInner = new Exception("Error: Invalid -target specified.");
                        throw exInner;
                    }
                }
                else
                {
                    Exception exInner = new Exception("Error: No target specified for -target command.");
                    throw exInner;
                }
            }
            else
            {
                Exception exInner = new Exception("Error: You must specify a -target");
                throw exInner;
            }

            return cmdLineToolsTarget;
        }

        private string DoIdeCommand()
        {
            Array parms;
            string ide = "";

            // Process command line overide for ide
            if(cp.GetCommamd("ide", out parms) == 0)
            {
                if(parms != null)
                {
                    // The value is appended unchanged to the importer's file name, so VS2008
                    // selects ProjectImporterVS2008.exe; no other check is made here.
                    ide = parms.GetValue(0).ToString();
                }
                else
                {
                    Exception exInner = new Exception("Error: No IDE specified for -ide command.");
                    throw exInner;
                }
            }
            else
            {
                Exception exInner = new Exception("Error: You must specify an -ide");
                throw exInner;
            }

            return ide;
        }

        private string DoDestdirCommand()
        {
            Array parms;
            // Returns /D with the quoted path and a trailing space.
            string cmdLineToolsDest = "";

            //////////////////////////////////////////////////////////////////////
            // Process command line arg for destdir
            //////////////////////////////////////////////////////////////////////
            if(cp.GetCommamd("destdir", out parms) == 0)
            {
                if(parms != null)
                {
                    // Only the first value is used; it is quoted on the importer's command line so
                    // a path with spaces stays one argument.
                    DestDir = parms.GetValue(0).ToString();
                    cmdLineToolsDest = "/D \"" + DestDir + "\" ";

                    if(false == System.IO.Directory.Exists(DestDir))
                    {
                        // Passing VerboseMode as the verbose flag means the message shows whether
                        // or not -v was given, unless the log is silent: with -v it is a verbose
                        // message in verbose mode, without -v a normal one.
                        con.WriteLine("DestDir \"" + DestDir + "\" does not exist: Creating...", VerboseMode);

                        try
                        {
                            // CreateDirectory also creates any missing parent folders.
                            System.IO.Directory.CreateDirectory(DestDir);
                        }
                        catch (Exception e)
                        {
                            // The failure's message is kept inside the new error so the user sees
                            // why creation failed.
                            Exception exInner = new Exception("Error: Cannot create DestDir \"" + DestDir + "\": " + e.Message);
                            throw exInner;
                        }
                    }
                }
                else
                {
                    Exception exInner = new Exception("Error: No directory specified for -destdir command.");
                    throw exInner;
                }
            }
            else
            {
                Exception exInner = new Exception("Error: You must specify a -destdir");
                throw exInner;
            }

            return cmdLineToolsDest;
        }

        /////////////////////////////////////////////////////////////////////////
        //     This routine is responsible for handling 3 different flavors of 
        // parameter passing to testbot.
        //
        // 1. -tbcmd : This command uses a simple technique of taking everything
        // in the parms list any passing it directly to pvstestbot. Example:
        // 
        // toolsvs2008 -destdir d:\proj -module "BM (111). -platformpro 1.1.0.160 PRO " 
        // -target "7200_X86_Linux" -ide vs2008 -tbcmd " -r=PVSMODE=100 -r=PMP_API_VERSION=0x0101 " 
        // -testcasecontrol "-r=EID= 1,2,3 -r=CommandTimeout=1000"
        // Produces the following testbot load command:
        // testbot.exe -r=PVSMODE=100 -r=PMP_API_VERSION=0x0101 -testkit=1.1.0.160 -target=7200_X86_Linux -load=BM v1.1.3.0 -load=TTSOW
        //
        /////////////////////////////////////////////////////////////////////////
        private void DoTestBotLoad(string kitPath)
        {
            Array parms;
            string cmdLine = "";

            // Target comes from DoTargetCommand, which runs earlier in Execute and either sets it
            // or throws.
            if("" != Target)
            {
                cmdLine += "-target=\"" + Target + "\" ";
                cmdLine += "-testkit=\"" + kitPath + "\" ";
            }
            else
            {
                Exception exInner = new Exception("Error: No target specified.");
                throw exInner;
            }

            if(cp.GetCommamd("tbcmd", out parms) == 0)
            {
                if(parms != null)
                {
                    // Only the first value of -tbcmd is passed, raw, so all test bot arguments
                    // must be given as one quoted value.
                    cmdLine += parms.GetValue(0).ToString() + " ";
                }
                else
                {
                    Exception exInner = new Exception("Error: No args specified for -tbcmd.");
                    throw exInner;
                }
            }

            //////////////////////////////////////////////////////////////////////
            // Process user pvstestbot ini file
            // Do -ini, -tbini will override if no file is specified
            //////////////////////////////////////////////////////////////////////
            string userTestBot = "";

            // -tbini wins over -ini; with only -ini, the same file that configured debugbot also
            // supplies test bot arguments.
            if(cp.GetCommamd("tbini", out parms) == 0)
            {
                if(parms != null)
                {
                    userTestBot = parms.GetValue(0).ToString();
                }
                else
                {
                    Exception exInner = new Exception("Error: No file specified for -tbini.");
                    throw exInner;
                }
            }
            else if(cp.GetCommamd("ini", out parms) == 0)
            {
                if(parms != null)
                {
                    userTestBot = parms.GetValue(0).ToString();
                }
                else
                {
                    Exception exInner = new Exception("Error: No file specified for -ini.");
                    throw exInner;
                }
            }

            // With no ini file, only the target, kit and -tbcmd options go to testbot.
            if("" != userTestBot)
            {
                // Additional Level commands
                clsIniParser ip = new clsIniParser(userTestBot);

                // GetKeys and Get ignore the section name, so every key from every section of the
                // file becomes an argument.
                string[] keys = ip.GetKeys("TESTBOT");
                foreach (string key in keys)
                {
                    // Keys keep the case they have in the file and are lowered here. Key V gives
                    // "-v "; key target with value abc gives "-target=abc "; a lower-case key v
                    // matches neither test, so v=1 gives "-v=1 ".
                    string val = ip.Get("TESTBOT", key);

                    // map the old toolsvs2008 "verbose" to the new toolsts "v"
                    if(key == "V" || key == "VERBOSE")
                        cmdLine += "-" + key.ToLower() + " ";
                    else
                        cmdLine += "-" + key.ToLower() + "=" + val + " ";
                }
            }

            if("" != cmdLine)
            {
                con.WriteLine("Loading kit frameworks...", true);
                
                // This method runs only when an API kit was given, so GetKitFrameworks has already
                // set Frameworks; each name becomes its own -load argument, e.g. -load=abc.
                foreach(string f in Frameworks)
                {
                    cmdLine += "-load=" + f + " ";
                }

                if(VerboseMode == true)
                {
                    cmdLine += "-v ";
                }
                
                try
                {
                    // testbot gets the target and kit options, any -tbcmd text, the ini keys, the
                    // -load list and an optional -v, in that order.
                    cl.Exec(ToolsDir + "\\testbot.exe", cmdLine);
                }
                catch (Exception e)
                {
                    Exception exInner = new Exception("Error: " + e.Message);
                    throw exInner;
                }
            }
        }

        private void DoPvsTestBotLoad()
        {
            Array parms;
            string cmdLine = "";
            string kit;

            if("" != PlatformVer)
            {
                // The kit is the version before " PRO", or the whole version when it has no " PRO".
                kit = PlatformVer.Split(new string[] { " PRO" }, StringSplitOptions.None)[0];
                cmdLine += "-kit=" + kit + " ";
            }
            else 
            {
                Exception exInner = new Exception("Error: No platform specified.");
                throw exInner;
            }

            if("" != Target)
            {
                // Unlike the testbot path, no -testkit is sent; the kit is named by -kit instead.
                cmdLine += "-target=\"" + Target + "\" ";
            }
            else
            {
                Exception exInner = new Exception("Error: No target specified.");
                throw exInner;
            }

            if(cp.GetCommamd("tbcmd", out parms) == 0)
            {
                if(parms != null)
                {
                    cmdLine += parms.GetValue(0).ToString() + " ";
                }
                else
                {
                    Exception exInner = new Exception("Error: No args specified for -tbcmd.");
                    throw exInner;
                }
            }

            //////////////////////////////////////////////////////////////////////
            // Process user pvstestbot ini file
            // Do -ini, -tbini will override if no file is specified
            //////////////////////////////////////////////////////////////////////
            string userTestBot = "";

            if(cp.GetCommamd("tbini", out parms) == 0)
            {
                if(parms != null)
                {
                    userTestBot = parms.GetValue(0).ToString();
                }
                else
                {
                    Exception exInner = new Exception("Error: No file specified for -tbini.");
                    throw exInner;
                }
            }
            else if(cp.GetCommamd("ini", out parms) == 0)
            {
                if(parms != null)
                {
                    userTestBot = parms.GetValue(0).ToString();
                }
                else
                {
                    Exception exInner = new Exception("Error: No file specified for -ini.");
                    throw exInner;
                }
            }

            if("" != userTestBot)
            {
                // Additional Level commands
                clsIniParser ip = new clsIniParser(userTestBot);

                // As in DoTestBotLoad, the section name is ignored and every key in the file is
                // passed.
                string[] keys = ip.GetKeys("PVSTESTBOT");
                foreach (string key in keys)
                {
                    string val = ip.Get("PVSTESTBOT", key);

                    // map the old toolsvs2008 "verbose" to the new toolsts "v"
                    if(key == "V" || key == "VERBOSE")
                        cmdLine += "-" + key.ToLower() + " ";
                    else
                        cmdLine += "-" + key.ToLower() + "=" + val + " ";
                }
            }

            if("" != cmdLine)
            {
                // Database follows all options and "load -v " precedes them, so the tool always
                // gets load -v ... Database; this -v is sent regardless of VerboseMode.
                cmdLine += "Database ";

                string commands = "load -v " + cmdLine;

                try
                {
                    // Errors from starting pvstestbot get the "Error: " prefix for Main to print.
                    cl.Exec(ToolsDir + "\\pvstestbot.exe", commands);
                }
                catch (Exception e)
                {
                    Exception exInner = new Exception("Error: " + e.Message);
                    throw exInner;
                }
            }
        }

        ////////////////////////////////////////////////////////////////////////
        // The following code allows the toolsvs2008 command line to be stored 
        // in an INI file in lieu of the command line.  If additional commands
        // are specified on the command line, they will override the INI file.
        ////////////////////////////////////////////////////////////////////////
        private void ImportIniCommands(ref clsIniParser ip, ref clsCmdParser cp)
        {
            // Each match is either a double-quoted run, ending at the first quote not preceded by
            // a backslash, or a run of word characters, plus any trailing whitespace; only the
            // token group is kept. "C:\proj\Alarm Clock" gives one token without its quotes, abc
            // def gives two, and unquoted 1.1.0 gives 1, 1 and 0 because dots are skipped.
            Regex srx = new Regex(@"((""((?<token>.*?)(?<!\\)"")|(?<token>[\w]+))(\s)*)");

            // The section name is ignored, so keys from every section of the file, including ones
            // meant for the test bots, become commands.
            string[] keys = ip.GetKeys("DEBUGBOT");
            foreach (string key in keys)
            {
                // Keys are taken as written, while Execute and the Do methods look up lower-case
                // names such as destdir, so a key must match that case. For flags such as v, s,
                // defer and noload only the key's presence counts, so v=1 turns verbose on.
                string val = ip.Get("DEBUGBOT", key);

                var matchList =
                    (from Match m in srx.Matches(val)
                     where m.Groups["token"].Success
                     select m.Groups["token"].Value).ToList();

                // values can be specified with or without quotes.
                cp.AddCommand(key, matchList.ToArray());
            }
        }

        ////////////////////////////////////////////////////////////////////////
        // Method to load a list of frameworks used in an api kit named manifest.xml
        ////////////////////////////////////////////////////////////////////////
        private void GetKitFrameworks(string filename)
        {
            System.Xml.XmlDocument document = new System.Xml.XmlDocument();
            document.Load(filename);

            // Each framework element must carry a name attribute; one without it makes .Value
            // throw.
            System.Xml.XmlNodeList nodes = document.SelectNodes("/testkit/frameworks/framework");

            // A fresh list replaces any earlier one, so the result holds only this manifest's
            // frameworks, in file order.
            Frameworks = new ArrayList();

            foreach(System.Xml.XmlNode node in nodes)
            {
                string frwk = node.Attributes.GetNamedItem("name").Value;

                Frameworks.Add(frwk);
            }
        }


        /// <summary>
        /// One runner is shared by every step; each Exec clears its buffers, so Output must be read
        /// right after the call that produced it.
        /// </summary>
        private clsCLExec cl;
        private clsCmdParser cp;
        /// <summary>
        /// Stays null until Execute creates it after the help check; the constructor and
        /// DoHelpCommand do not log.
        /// </summary>
        private clsLog con;
        private string _sPlatform;
        private string _platformVer;
        private string _sTools;
        private string _target;
        private bool _bSilent;
        private bool _bVerbose;
        private string _destDir;
        /// <summary>
        /// Holds the platform's map, or the API kit's map when -apikit replaced it.
        /// </summary>
        private clsModuleMap _modmap;
        private ArrayList _frameworks;
        private string _apiKitPath;   
    }
}
