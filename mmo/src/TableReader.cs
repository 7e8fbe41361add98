/*
 * Parses tab-separated text tables into dictionaries. Parse splits the content into lines and each
 * line into tab fields, then passes the line index and fields to a LineParser. The ParseDictionary
 * overloads and ParseTutorialWords supply parsers that skip index 0 as a header row and fill the
 * given dictionary from the first columns.
 */
using System;
using System.Collections.Generic;

namespace mmo
{
	public class TableReader
	{
		// 解析表格, 调用委派LineParser来实际解析每行
		private static char[] trimChar = new char[] { '"' };
		public static int Parse(string content, LineParser lp)
		{
			if (string.IsNullOrEmpty(content))
				return 0;

			int cnt = 0;
			try
			{
				// Only "\r\n" separates lines, so a file with bare "\n" endings arrives as one
				// line. Empty lines are dropped before indexing, so index 0 is the first non-empty
				// line.
				string[] lines = content.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
				for (int i = 0; i < lines.Length; i++)
				{
					if (lines[i].Length > 0)
					{
	                    string[] fields = lines[i].Split('\t');;
	                    if (fields.Length > 0)
	                    {
	                        try
	                        {
	                            lp(i, fields);
	                        }
	                        catch (Exception ex)
	                        {
	                            // The failing line is logged and the exception rethrown, so one
	                            // bad row aborts the whole table.
	                            System.Console.WriteLine("ParseException:{0}", ex.Message);
								System.Console.WriteLine("line[{0}]={1}", i, lines[i]);
	                            throw;
	                        }
	                        // The count includes the header line that the parsers skip; a header
	                        // plus 3 rows gives 4.
	                        cnt++;
	                    }
					}
				}
			}
			catch (System.Exception ex)
			{
				System.Console.WriteLine("TableReader.Parse " + ex.Message);
				throw;
			}
			return cnt;
		}
		
		// 重载，读入Dictionary<int, int>
		public static int ParseDictionary(string content, Dictionary<int, int> dict)
		{
			return TableReader.Parse(content, (int lineIdx, string[] fields) => {
				if (lineIdx == 0) 
                    return;
				int id1 = Convert.ToInt32(fields[0]);
				int id2 = Convert.ToInt32(fields[1]);
				// A duplicate key makes Add throw and aborts the parse; a row with fewer than two
				// fields also throws.
				dict.Add(id1, id2);
			});
		}
		
		// 重载，读入Dictionary<int, string>
		public static int ParseDictionary(string content, Dictionary<int, string> dict)
		{
			return TableReader.Parse(content, (int lineIdx, string[] fields) => {
				if (lineIdx == 0) 
                    return;
				int id1 = Convert.ToInt32(fields[0]);
				string name = fields[1];
				dict.Add(id1, name);
			});
		}
		
		// 重载，读入Dictionary<string, int>
		public static int ParseDictionary(string content, Dictionary<string, int> dict)
		{
			return TableReader.Parse(content, (int lineIdx, string[] fields) => {
				if (lineIdx == 0) 
                    return;
				string name = fields[0];
				int val = Convert.ToInt32(fields[1]);
				dict.Add(name, val);
			});
		}
		
		// 重载，读入Dictionary<string, string>
		public static int ParseDictionary(string content, Dictionary<string, string> dict)
		{
			return TableReader.Parse(content, (int lineIdx, string[] fields) => {
				if (lineIdx == 0) return;
				string name = fields[0];
				// Surrounding double quotes are stripped from the value, so a quoted abc becomes
				// abc.
				string val = fields[1].Trim(trimChar);
				dict.Add(name, val);
			});
		}

		

		public static int ParseTutorialWords(string content, Dictionary<string, List<string>> dict)
		{
			return TableReader.Parse(content, (int lineIdx, string[] fields) =>
			{
				if (lineIdx == 0) return;
				string name = fields[0];
				string val = fields[1].Trim(trimChar);
				// Repeated keys are allowed here: each row appends its value to that key's list in
				// file order.
				if (dict.ContainsKey(name))
				{
				}
				else
				{
					dict.Add(name, new List<string>());
				}
				dict[name].Add(val);
			});
		}

		
		// 重载，读入Dictionary<int, Dictionary<int, int>>
		public static int ParseDictionary(string content, Dictionary<int, Dictionary<int, int>> dict)
		{
			return TableReader.Parse(content, (int lineIdx, string[] fields) => {
				if (lineIdx == 0) return;
				int id1 = Convert.ToInt32(fields[0]);
				int id2 = Convert.ToInt32(fields[1]);
				int id3 = Convert.ToInt32(fields[2]);
				if (!dict.ContainsKey(id1))
				{
					dict.Add(id1, new Dictionary<int, int>());
				}
				// A repeated pair of first and second ids makes Add throw.
				dict[id1].Add(id2, id3);
			});
		}
	}
}
