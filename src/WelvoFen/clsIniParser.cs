// --------------------------------------------------------------------
// clsIniParser.cs : 1.0.0.0
//
// BREWMP Platform VerificationSuite utility
// --------------------------------------------------------------------

using System;
using System.Collections;
using System.IO;


namespace WelvoFen
{
    //////////////////////////////////////////////////////////////////////////////
    // clsIniParser - tokenize and accesses to ini file key/value pairs
    ///////////////////////////////////////////////////////////////////////////////
    public class clsIniParser
    {
        /// <summary>
        /// Keys from every section share one flat table.
        /// </summary>
        Hashtable data = new Hashtable();
        string filepath;

        ////////////////////////////////////////////////////////////////////////
        // name: Ctor()
        // desc: Ctor, imports the ini file
        ////////////////////////////////////////////////////////////////////////
        public clsIniParser(string filepath)
        {
            if (false == ImportIni(filepath))
            {
                Exception exInner = new Exception("clsIniParser() could not import " + filepath);
                throw exInner;
            }
        }

        ////////////////////////////////////////////////////////////////////////
        // name: ImportIni
        // desc: import the file to the internal datastructure
        ////////////////////////////////////////////////////////////////////////
        public bool ImportIni(string filepath)
        {
            StreamReader sr;
            this.filepath = filepath;

            try
            {
                sr = new StreamReader(filepath);
            }
            catch
            {
                return false;
            }

            try
            {
                // ignore the data until we get to our section
                bool bGo = false;

                // The keys of the section being read: a key may stand once in each section.
                Hashtable sectionKeys = new Hashtable();

                // Reads from the first [section]; a blank line ends it and the next [header] starts
                // reading again.
                do
                {
                    // Same pattern as ImportPL: an empty file gives null here.
                    string s = sr.ReadLine();

                    // skip comment lines
                    if (s != null && s.StartsWith("#") == false)
                    {

                        if (bGo == false)
                        {
                            if (s.StartsWith("[") && s.EndsWith("]"))
                            {
                                bGo = true;
                                sectionKeys.Clear();
                            }
                        }
                        else if (bGo == true)
                        {
                            // process the data
                            if (s == "" || s == null)
                            {
                                bGo = false;
                            }
                            else if (s.StartsWith("[") && s.EndsWith("]"))
                            {
                                // the next section, with no blank line before it
                                sectionKeys.Clear();
                            }
                            else
                            {
                                // Splits on the first '=' only, so a value keeps every '=' it
                                // holds; a line without '=' fails Put and the import returns false.
                                string[] key_val_pair = s.Split(new char[] { '=' }, 2);
                                try
                                {
                                    // A key repeated in one section makes Hashtable.Add throw,
                                    // so the whole import fails; a key that an earlier section
                                    // holds keeps its first value.
                                    sectionKeys.Add(key_val_pair[0], key_val_pair[1]);
                                    if (data.ContainsKey(key_val_pair[0]) == false)
                                    {
                                        Put(key_val_pair[0], key_val_pair[1]);
                                    }
                                }
                                catch
                                {
                                    // Returning inside the try still runs the finally block, so
                                    // the reader is closed.
                                    return false;
                                }
                            }
                        }
                    }

                } while (sr.Peek() != -1);

            }
            catch (System.Exception e)
            {
                throw e;
            }
            finally
            {
                sr.Close();
            }

            return true;
        }

        ////////////////////////////////////////////////////////////////////////
        // Put : puts a key value pair into the data structure
        ////////////////////////////////////////////////////////////////////////
        public void Put(string key, string val)
        {
            data.Add(key, val);
        }

        /////////////////////////////////////////////////////////////////////////
        // Get: return the value matching the key
        /////////////////////////////////////////////////////////////////////////
        public string Get(string section, string key)
        {
            // The section is ignored; a missing key gives null.
            return (string)data[key];
        }

        /////////////////////////////////////////////////////////////////////////
        // Return all keys in an array of strings
        ////////////////////////////////////////////////////////////////////////
        public string[] GetKeys(string section)
        {
            // Returns every key from the file whatever section is requested; Hashtable order is
            // not file order.
            string[] holder = new string[data.Count];

            int ndx = 0;

            foreach (string val in data.Keys)
            {
                holder[ndx++] = val;
            }

            return holder;
        }
    }
}
