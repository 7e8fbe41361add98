/*
 * Loads a text table of mission icons into two static lookups keyed by type id and then by
 * sub-type id: one gives the icon and the other the sub-type name. Load replaces both tables
 * before reading, so a missing resource leaves them empty and returns false.
 */
using System;
using System.Collections.Generic;

namespace FenvaLia
{
    public class MissionIconInfo
    {
        public int typeId;
        public int subTypeId;
        public string subTypeName;
        public string icon;

        public static Dictionary<int, Dictionary<int, string>> table;

        public static Dictionary<int, Dictionary<int, string>> subTypeNameTable;

        public static bool Load(string res)
        {
            table = new Dictionary<int, Dictionary<int, string>>();
            subTypeNameTable = new Dictionary<int, Dictionary<int, string>>();
            string text = StaticData.LoadContent(res);
            if (text == null)
                return false;
           
            return mmo.TableReader.Parse(text,new mmo.LineParser(ParseInfo)) > 0;
        }
        static void ParseInfo(int lineIdx, string[] fields)
        {
            if (lineIdx == 0) return;

            int i=0;

            MissionIconInfo info = new MissionIconInfo();
           
            info.typeId =  Convert.ToInt32(fields[i++]);
           
            i++;
            info.subTypeId =  Convert.ToInt32(fields[i++]);
            info.subTypeName = fields[i++];
            info.icon = fields[i++];

            if (!table.ContainsKey(info.typeId)) table.Add(info.typeId, new Dictionary<int, string>());
            table[info.typeId].Add(info.subTypeId, info.icon);

            if (!subTypeNameTable.ContainsKey(info.typeId)) subTypeNameTable.Add(info.typeId, new Dictionary<int, string>());
            subTypeNameTable[info.typeId].Add(info.subTypeId, info.subTypeName);
        }
    }
    
}
