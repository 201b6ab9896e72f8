/*
 * Builds name lookup tables from a module map file, choosing the reader by extension: a .pl file
 * fills the module and test directory tables from two Perl hash blocks, and an .xml manifest fills
 * the module table plus a suite-to-framework table. Both readers feed AddMod or AddTest, which
 * keep the first entry for a repeated name and refresh the counts. Callers then look up a
 * directory or framework by name, getting null for an absent name, or walk module names by
 * position.
 */
using System;
using System.IO;
using System.Collections;

namespace debugbot
{
    class clsModuleMap
    {
        private int modCount;
        private int testCount;
        Hashtable modMap = new Hashtable();
        Hashtable testMap = new Hashtable();
        /// <summary>
        /// Maps a suite name to its testtype attribute; only ImportXML fills it, so GetFramework
        /// gives null for names from a .pl map.
        /// </summary>
        Hashtable framework = new Hashtable();
       
        public clsModuleMap(string mapfile)
        {
            // The path is lower-cased and trimmed before the extension test, so ".PL" and ".XML"
            // also match, and this altered path is the one opened.
            mapfile = mapfile.ToLower();
            mapfile = mapfile.Trim();

            if(mapfile.EndsWith(".pl") == true)
            {
                ImportPL(mapfile);
            }
            else if(mapfile.EndsWith(".xml") == true)
            {
                ImportXML(mapfile);
            }
            else
            {
                Exception exInner = new Exception("Error: Unsupported file type");
                throw exInner;
            }
        }

        public int ModCount
        {
            get { return modCount; }
        }

        public int TestCount
        {
            get { return testCount; }
        }

        public void ImportXML(string mapfile)
        {
            System.Xml.XmlDocument document = new System.Xml.XmlDocument();
            document.Load(mapfile);

            System.Xml.XmlNodeList nodes = document.SelectNodes("/testkit/testmodules/testmodule");

            foreach(System.Xml.XmlNode node in nodes)
            {
                // A testmodule element lacking any of these three attributes makes GetNamedItem
                // return null and .Value throw, ending the import.
                string testmodule = node.Attributes.GetNamedItem("suiteName").Value;
                string path = node.Attributes.GetNamedItem("sourcePath").Value;
                string type = node.Attributes.GetNamedItem("testtype").Value;

                // The XML path is kept whole, unlike ImportPL, which cuts it to its directory.
                path = path.Replace('/', '\\');

                AddMod(testmodule, path);

                // As in AddMod, a repeated suiteName keeps its first entry.
                if(false == framework.ContainsKey(testmodule))
                {
                    framework.Add(testmodule, type);
                }
            }
        }

        public void ImportPL(string mapfile)
        { 
            // Parses Perl hash blocks: a line naming %ModToFilePath or %TestCaseToFilePath starts
            // a block, ");" ends it, and each non-blank line in between is 'name' => 'path\file'.
            StreamReader sr = new StreamReader(mapfile);
            // The separator includes its spaces, and splitting with a count of 2 keeps any later "
            // => " inside the path.
            string[] splitter = { " => " };

            try
            {
                bool bModInProgress = false;
                bool bTestInProgress = false;

                do
                {
                    // ReadLine runs before the Peek check, so an empty file gives null here.
                    string s = sr.ReadLine();

                    // skip comment lines
                    if (null != s && false == s.StartsWith("#"))
                    {
                        // Block starts are tested before the ");" checks, so a start line always
                        // opens its block; lines outside a block are ignored.
                        if (s.Contains("%ModToFilePath"))
                        {
                            bModInProgress = true;
                        }
                        else if (s.Contains("%TestCaseToFilePath"))
                        {
                            bTestInProgress = true;
                        }
                        else if(bModInProgress == true && s.Contains(");"))
                        {
                            bModInProgress = false;
                        }
                        else if(bTestInProgress == true && s.Contains(");"))
                        {
                            bTestInProgress = false;
                        }
                        else if((bModInProgress == true || bTestInProgress == true) && "" != s.Trim())
                        { 
                            s = s.Trim();
                            string[] tokens = s.Split(splitter, 2, StringSplitOptions.None);

                            // Each token loses its first and last character. The trimmed line
                            // 'Clock' => 'apps\clock\clock.c', gives name Clock and dir
                            // apps\clock\clock.c' (the comma is dropped, the closing quote stays),
                            // and the cut below yields apps\clock. A line without " => " has no
                            // second token, so tokens[1] throws and the import fails.
                            string name = tokens[0].Substring(1, tokens[0].Length - 2);
                            string dir = tokens[1].Substring(1, tokens[1].Length - 2);

                            // Keeps only the directory by cutting at the last backslash, with
                            // forward slashes read as backslashes as in ImportXML; a bare file
                            // name lies in the kit's own folder, "".
                            dir = dir.Replace('/', '\\');
                            dir = dir.Substring(0, Math.Max(0, dir.LastIndexOf('\\')));

                            if(bModInProgress == true)
                            {
                                AddMod(name, dir);
                            }
                            else
                            {
                                AddTest(name, dir);
                            }
                        }
                    }

                } while (sr.Peek() != -1);

            }
            catch (System.Exception e)
            {
                // Any failure, such as a malformed line, reaches the constructor's caller; the
                // finally block closes the reader in every case.
                throw e;
            }
            finally
            {
                sr.Close();
            }
        }

        private void AddMod(string name, string dir)
        {
            try
            {
                modMap.Add(name, dir);

                // The count is copied only after Add succeeds, so a repeated name leaves both the
                // first directory and the count unchanged.
                modCount = modMap.Count;
            }
            catch
            {
                // duplicate mod name : we don't care for the buildythingy
                // swallow it.
            }
        }

        /// <summary>
        /// Returns null for an unknown name, which DoModuleCommand reports as a missing module.
        /// </summary>
        public string GetMod(string name)
        {
            return (string)modMap[name];
        }

        private void AddTest(string name, string dir)
        {
            try
            {
                testMap.Add(name, dir);

                testCount = testMap.Count;
            }
            catch
            {
                // duplicate test name : swallow it.
            }
        }

        public string GetFramework(string name)
        {
            return (string)framework[name];
        }

        public string GetTest(string name)
        {
            return (string)testMap[name];
        }

        /// <summary>
        /// Walks the keys in the hash table's own order, not file order; an index past the end or
        /// below zero returns "".
        /// </summary>
        public string GetModule(int index)
        {
            int indx = 0;

            foreach (string key in modMap.Keys)
            {
                if (indx == index)
                {
                    return key;
                }
                indx++;
            }

            return "";
        }
    }

}
