/*
 * Shared helpers: a name-keyed component registry that attaches and ticks components, console
 * redirection to a log file, comma-separated conversion of int lists and dictionaries, and a
 * loader that hands split text rows to a caller's parser.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using ICSharpCode.SharpZipLib.Zip;

namespace mmo
{   
    public class ComponentManager
    {
        public Dictionary<string, IBaseComponent> compTab=new Dictionary<string,IBaseComponent>();
        public bool AddComponent(string name, IBaseComponent uc)
        {
            // A duplicate name returns false, and the new component is neither stored nor
            // attached.
            if (!compTab.ContainsKey(name))
            {
                compTab.Add(name, uc);
                uc.SetOwner(this);
                uc.OnAttach();
                return true;
            }
            return false;
        }

        public IBaseComponent FindComponent(string name)
        {
            if (compTab.ContainsKey(name))
            {
                return compTab[name];
            }
            return null;
        }

        public void UpdateComponents(int deltaTime)
        {
            // Components are ticked in dictionary enumeration order; adding to compTab from inside
            // OnUpdate throws InvalidOperationException.
            foreach (IBaseComponent c in compTab.Values)
            {
                c.OnUpdate(deltaTime);
            }
        }
    }

    public class CommonFunction
    {
        public static void RedirectConsoleToFile(string runPath,string logPrefix)
        {
            string path = runPath + "/log/";
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);

            path = path + logPrefix + "_";
            // Names have minute resolution, so a restart within the same minute reopens the same
            // file.
            path = path + DateTime.Now.ToString("MM_dd_HH_mm") + ".log";
            Console.WriteLine("LogFile={0}", path);
            FileStream fs = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Write);
            // Seeking to the end appends instead of overwriting earlier output in that file.
            fs.Seek(0, SeekOrigin.End);
            StreamWriter sw = new StreamWriter(fs);
            Console.SetOut(sw);
            // AutoFlush keeps lines from waiting in the writer's buffer.
            sw.AutoFlush = true;
        }

        public static string Dict2String(Dictionary<int,int> dict)
        {
            string str = "";
            foreach (KeyValuePair<int,int> kp in dict)
            {
                if (str.Length > 0)
                    str += ",";
                str += (kp.Key.ToString());
                // Pairs are flattened in enumeration order, so {1:5, 2:7} becomes "1,5,2,7".
                str+=("," + kp.Value.ToString());
            }
            return str;
        }
        public static Dictionary<int,int> String2Dict(string str)
        {
            Dictionary<int, int> dict = new Dictionary<int, int>();
            string[] strs = str.Split(new char[]{','}, StringSplitOptions.RemoveEmptyEntries);
            if (strs != null)
            {
                // Entries are read two at a time, so an odd trailing value is ignored. Empty
                // entries are removed first, so "1,,5" gives {1:5}. A repeated key or a non-number
                // throws.
                for (int i = 0; i < strs.Length / 2; i++)
                {
                    int key = Convert.ToInt32(strs[2 * i]);
                    int val = Convert.ToInt32(strs[2 * i + 1]);
                    dict.Add(key, val);
                }
            }
            return dict;
        }

        public static string List2String(List<int> list)
        {
            string str = "";
            foreach (int s in list)
            {
                if (str.Length > 0)
                    str += ",";
                // For example, [3,4] gives "3,4" and an empty list gives "".
                str += (s.ToString());
            }
            return str;
        }
        public static List<int> String2List(string str)
        {
            List<int> list = new List<int>();
            string[] strs = str.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (strs != null)
            {
                for (int i = 0; i < strs.Length; i++)
                {
                    // A non-numeric entry throws FormatException; empty entries are dropped, so ""
                    // gives an empty list.
                    int val = Convert.ToInt32(strs[i]);
                    list.Add(val);
                }
            }
            return list;
        }

        public static bool LoadTableFromTxtSplitByTab(string text, TxtTableParser parser, object param)
        {
            return LoadTableFromTxt(text, new char[] { '\t' }, parser, param);
        }

        public static bool LoadTableFromTxt(string text,char[] splitChar,TxtTableParser parser,object param)
        {
            if (text != null)
            {
                // Splitting on both '\r' and '\n' turns each CRLF into an extra empty entry, and
                // the row index passed to the parser counts those: "a\tb\r\nc\td" calls the parser
                // with 0 and 2.
                string[] lines = text.Split(new char[] { '\n', '\r' });
                for (int i = 0; i < lines.Length; i++)
                {
                    string line = lines[i];
                    string[] field = line.Split(splitChar);
                    try
                    {
                        // Rows with fewer than two fields, blank ones included, are skipped.
                        if (field.Length > 1)
                            parser(i, field, param);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.Message);
                        // The first parser exception stops loading; rows before it have already
                        // been handed on.
                        return false;
                    }
                }
                return true;
            }
            else
            {
                Console.WriteLine("");
                return false;
            }
        }
    }
};
