/*
 * Wraps an IniParser data model loaded from one file. Getters fall back to defaults, and setters
 * create sections and keys as needed. Load must run before any other member, since each of them
 * reads data. Save writes the model back to the path Load used.
 */
using System;
namespace mmo
{
    public class MyIni
    {
        IniParser.Model.IniData data;
        string fileStore;
        public bool Load(string filePath)
        {
            fileStore = filePath;
            IniParser.FileIniDataParser parser = new IniParser.FileIniDataParser();
            data = parser.LoadFile(filePath);
            return (null != data);
        }

        public bool Save()
        {
            // Without a prior Load there is no path, so nothing is written and false is returned.
            if (string.IsNullOrEmpty(fileStore))
                return false;

            IniParser.FileIniDataParser parser = new IniParser.FileIniDataParser();
            parser.SaveFile(fileStore, data);
            return true;
        }   
            
        public int GetInt(string sec,string key,int defaultVal)
        {
            if (data.Sections.ContainsSection(sec))
            {
                if (data[sec].ContainsKey(key))
                {
                    // A non-numeric value throws FormatException here instead of returning
                    // defaultVal.
                    return Convert.ToInt32(data[sec][key]);
                }
            }
            return defaultVal;
        }

        public string GetString(string sec, string key, string defVal)
        {
            if (data.Sections.ContainsSection(sec))
            {
                if (data[sec].ContainsKey(key))
                {
                    // The default is used only when the section or key is absent; an empty stored
                    // value is returned as is.
                    return data[sec][key];
                }
            }
            return defVal;
        }

        public void SetInt(string sec, string key, int val)
        {
            if (data.Sections.ContainsSection(sec))
            {
            }
            else
            {
                data.Sections.AddSection(sec);
            }
            // Existing keys are overwritten and new ones appended; for example,
            // SetInt("Net","Port",80) stores "80".
            if (data[sec].ContainsKey(key))
            {
                data[sec][key] = val.ToString();
            }
            else
            {
                data[sec].AddKey(key, val.ToString());
            }
        }

        public void SetString(string sec, string key, string val)
        {
            if (data.Sections.ContainsSection(sec))
            {
            }
            else
            {
                data.Sections.AddSection(sec);
            }
            if (data[sec].ContainsKey(key))
            {
                data[sec][key] = val;
            }
            else
            {
                data[sec].AddKey(key, val);
            }
        }

        public IniParser.Model.KeyDataCollection this[string sectionName]
        {
            get
            {
                // Even a read creates a missing section, which a later Save writes to the file.
                if (data.Sections.ContainsSection(sectionName))
                {
                }
                else
                {
                    data.Sections.AddSection(sectionName);
                }   
                return data.Sections[sectionName];
            }
        }
    }
};
