/*
 * Holds a name-to-object property bag with typed getters, change hooks, SQL assignment formatting
 * and a binary form. SetProp and AddProp run the hooks around each change, while InitProp and
 * RemoveProp run none. PackTo and RestoreFrom share a format covering int, Int64, string and
 * DateTime values, and CopyFrom reuses them as a round trip through memory.
 */
using System;
using System.Collections.Generic;

namespace mmo
{
    public delegate void DelegatePropChanged(string propName, object propValue, string reason);

    public interface IStreamable
    {
        void WriteToStream(System.IO.BinaryWriter bw);
        void ReadFromStream(System.IO.BinaryReader br);
    }

    /// <summary>
    /// 角色和玩家帐号的属性管理
    /// </summary>
    /// 
    public class PropMgr
    {
        public string tableName = null;		//保存属性的数据库表名
        public Dictionary<string, object> properties = new Dictionary<string, object>();	//属性列表
        public List<string> keyFields = new List<string>();		//保存数据库时的关键字段，比如帐号可能需要红绿蓝三个字段


        public DelegatePropChanged beforeSetProp = null;
        public DelegatePropChanged afterSetProp = null;
        public DelegatePropChanged beforeAddProp = null;
        public DelegatePropChanged afterAddProp = null;
        /// <summary>
        /// Stores or overwrites a value without firing any hook, so it suits loading starting
        /// values.
        /// </summary>
        public void InitProp(string propName, object initValue)
        {
            if (properties.ContainsKey(propName))
            {
                properties[propName] = initValue;
            }
            else
            {
                properties.Add(propName, initValue);
            }
        }
        public bool RemoveProp(string propName)
        {
            return properties.Remove(propName);
        }

        /// <summary>
        /// The before hook runs while the old value is still stored, so a handler can read both.
        /// The key is created when absent.
        /// </summary>
        public void SetProp(string propName, object newValue, string reason)
        {
            if (beforeSetProp != null) beforeSetProp(propName, newValue, reason);
            properties[propName] = newValue;
            if (afterSetProp != null) afterSetProp(propName, newValue, reason);
        }

        /// <summary>
        /// Only int and Int64 deltas are accepted. A missing property is first created as zero of
        /// the delta's type, with no hooks.
        /// </summary>
        public void AddProp(string propName, object delta, string reason)
        {
            if (!properties.ContainsKey(propName))
            {
                Type t = delta.GetType();
                if (t == typeof(int))
                {
                    properties.Add(propName, 0);
                }
                else if (t == typeof(Int64))
                {
                    properties.Add(propName, 0L);
                }
                else
                {
                    Console.WriteLine("PropTypeInvalid");
                    throw new System.Exception();
                }

            }
            // The stored value must have exactly the delta's type: a stored int with a long delta
            // throws.
            if (delta.GetType() != properties[propName].GetType())
            {
                Console.WriteLine("PropTypeInvalid");
                throw new System.Exception();
            }
            if (beforeAddProp != null)
            {
                beforeAddProp(propName, delta, reason);
            }
            // The order is beforeAddProp, beforeSetProp, store, afterSetProp, afterAddProp.
            // Example: with 5 stored and delta 3, the add hooks receive 3 and the set hooks
            // receive 8.
            Type dType = delta.GetType();
            if (dType == typeof(int))
            {
                int newValue = Convert.ToInt32(properties[propName]);
                newValue += (int)delta;
                SetProp(propName, newValue, reason);
            }
            else if (dType == typeof(Int64))
            {
                Int64 newValue = Convert.ToInt64(properties[propName]);
                newValue += (Int64)delta;
                SetProp(propName, newValue, reason);
            }
            if (afterAddProp != null)
            {
                afterAddProp(propName, delta, reason);
            }
        }



        // 获取属性值
        public int GetIntProp(string propName)
        {
            // Convert also accepts other stored types, such as the string "12"; a missing property
            // gives 0.
            if (properties.ContainsKey(propName)) return Convert.ToInt32(properties[propName]);
            return 0;
        }
        public Int64 GetInt64Prop(string propName)
        {
            if (properties.ContainsKey(propName)) return Convert.ToInt64(properties[propName]);
            return 0; ;
        }
        public string GetStrProp(string propName)
        {
            if (properties.ContainsKey(propName)) return Convert.ToString(properties[propName]);
            return "";
        }
        public DateTime GetDateTimeProp(string propName)
        {
            if (properties.ContainsKey(propName)) return Convert.ToDateTime(properties[propName]);
            // A missing property gives DateTime's default value.
            return new DateTime();
        }


        // 获取数据库中的属性值
        public string GetPropForDb(string propName)
        {
            if (properties.ContainsKey(propName))
            {
                object value = properties[propName];
                if (value.GetType() == typeof(string))
                {
                    // Strings are quoted and embedded single quotes are doubled, so it's becomes
                    // name='it''s'.
                    return propName + "='" + (value as string).Replace("'", "''") + "'";
                }
                else if (value.GetType() == typeof(DateTime))
                {
                    // DateTime values are written as quoted "yyyy-MM-dd HH:mm:ss" text; other
                    // types go unquoted through Convert.ToString, and a missing property gives
                    // null.
                    return propName + "='" + Convert.ToDateTime(value).ToString("yyyy-MM-dd HH:mm:ss") + "'";
                }
                else return propName + "=" + Convert.ToString(value);
            }
            return null;
        }

        public void PackTo(System.IO.BinaryWriter bw)
        {
            // Layout: table name (empty when null), entry count, then for each entry the key, the
            // value's Type.Name and the value.
            bw.Write(tableName ?? "");
            bw.Write(properties.Count);
            foreach (KeyValuePair<string, object> pair in properties)
            {
                try
                {
                    bw.Write(pair.Key);
                    bw.Write(pair.Value.GetType().Name);
                    // A value of any other type is written as key and type name only; RestoreFrom
                    // matches no case for it and reads no value, so the following entries stay
                    // aligned.
                    if (pair.Value.GetType() == typeof(int))
                    {
                        bw.Write(Convert.ToInt32(pair.Value));
                    }
                    else if (pair.Value.GetType() == typeof(Int64))
                    {
                        bw.Write(Convert.ToInt64(pair.Value));
                    }
                    else if (pair.Value.GetType() == typeof(string))
                    {
                        bw.Write(Convert.ToString(pair.Value));
                    }
                    else if (pair.Value.GetType() == typeof(DateTime))
                    {
                        // DateTime is stored as its tick count, and RestoreFrom rebuilds it from
                        // ticks alone.
                        bw.Write(Convert.ToDateTime(pair.Value).Ticks);
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                    Console.WriteLine("PackProp fail {0},{1},{2}", pair.Key, pair.Value, pair.Value.GetType());
                }
            }
        }

        /// <summary>
        /// Entries merge into the current properties without clearing them, so keys absent from the
        /// stream keep their values.
        /// </summary>
        public void RestoreFrom(System.IO.BinaryReader br)
        {
            tableName = br.ReadString();
            int n = br.ReadInt32();
            for (int i = 0; i < n; i++)
            {
                string key = br.ReadString();
                string valueType = br.ReadString();

                // The cases match the Type.Name strings written by PackTo: "Int32", "Int64",
                // "String" and "DateTime".
                switch (valueType)
                {
                    case "Int32":
                        {
                            int val = br.ReadInt32();
                            properties[key] = val;
                        }
                        break;
                    case "Int64":
                        {
                            Int64 val = br.ReadInt64();
                            properties[key] = val;
                        }
                        break;
                    case "String":
                        {
                            string val = br.ReadString();
                            properties[key] = val;
                        }
                        break;
                    case "DateTime":
                        {
                            Int64 val = br.ReadInt64();
                            DateTime v = new DateTime(val);
                            properties[key] = v;
                        }
                        break;
                }
            }
        }

        public void CopyFrom(PropMgr prop)
        {
            // Packs the source and rewinds the buffer before reading, so this object takes its
            // table name and merges its properties.
            System.IO.MemoryStream buffer = new System.IO.MemoryStream();
            System.IO.BinaryWriter bw = new System.IO.BinaryWriter(buffer);
            prop.PackTo(bw);
            buffer.Seek(0, System.IO.SeekOrigin.Begin);
            System.IO.BinaryReader br = new System.IO.BinaryReader(buffer);
            RestoreFrom(br);
        }
    }

}
