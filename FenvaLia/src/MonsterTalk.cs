/*
 * Loads id-to-message lines into a static dictionary, which Load rebuilds on each call.
 */
using System;
using System.Collections.Generic;

using mmo;

namespace FenvaLia
{
    public class MonsterTalk
    {
        public int id;
        public String message;

        public static Dictionary<int, MonsterTalk> table;

        static void ParseInfo(int lineIdx, string[] fields)
        {
            if (lineIdx == 0)
                return;

            int i = 0;
            MonsterTalk talk = new MonsterTalk();
            talk.id = Convert.ToInt32(fields[i++]);
            talk.message = fields[i++];
            // Dictionary.Add throws on a repeated id, so each id may appear only once in the file.
            table.Add(talk.id, talk);
        }

        public static bool Load(string res)
        {
            table = new Dictionary<int, MonsterTalk>();

            string content = StaticData.LoadContent(res);

            if (null != content)
            {
                if (TableReader.Parse(content, new LineParser(ParseInfo)) <= 0)
                    return false;
            }
            else
                return false;
            
            return true;
        }
    }
}
