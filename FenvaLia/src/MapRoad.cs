/*
 * Stores a road network as numbered points with positions, an undirected adjacency map and a set
 * of lines, and finds routes across it. Points and lines come from tab-separated tables, either
 * through StaticData (LoadRoadPoint, then LoadRoadLine) or from files under mapDataPath. Points
 * must load first, because each line looks up both of its points in nearPoints. The edit methods
 * add, move and remove points and lines while keeping nearPoints and roadLines in step. FindRoad
 * runs a depth-first search that tries the neighbours nearest the target first.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.IO;
using UnityEngine;
using mmo;

namespace FenvaLia
{
	/// <summary>
	/// An undirected edge whose equality compares GetHashCode values; pt1*pt2 + 1000000*(pt1+pt2)
	/// is the same for both orders, so (3, 5) equals (5, 3) and a HashSet treats them as one line.
	/// </summary>
	public struct RoadLine
	{
		public int pt1;
		public int pt2;
		public RoadLine(int p1, int p2)
		{
			pt1 = p1;
			pt2 = p2;
		}
		public static bool operator ==(RoadLine line1, RoadLine line2)
		{
			return line1.GetHashCode() == line2.GetHashCode();
		}
		public static bool operator !=(RoadLine line1, RoadLine line2)
		{
			return !(line1 == line2);
		}
		public bool Equals(RoadLine line)
		{
			return this.GetHashCode() == line.GetHashCode();
		}
		public override bool Equals(object obj)
		{
			return obj is RoadLine && Equals((RoadLine)obj);
		}
		public override int GetHashCode()
		{
			return (pt1 * pt2 + 1000000 * (pt1 + pt2));
		}
	}

    public class MapRoad
    {
        public static Dictionary<string, MapRoad> table;
        public static string mapDataPath;
		
        /// <summary>
        /// Next id for AddPoint; it starts at 1, and ParseRoadPoint keeps it above every loaded id.
        /// </summary>
        private int nextId = 1;
        public Dictionary<int, Vector3> roadPoints = new Dictionary<int, Vector3>();
        public Dictionary<int, HashSet<int>> nearPoints = new Dictionary<int, HashSet<int>>();
        public HashSet<RoadLine> roadLines = new HashSet<RoadLine>();
        /// <summary>
        /// Multiplier applied to coordinates as points are parsed.
        /// </summary>
        public float pointScale = 1.0f;

		/// <summary>
		/// Called after lines load, so derived classes can build on the finished graph.
		/// </summary>
		public virtual void OnRoadLineLoaded()
		{
		}

        /// <summary>
        /// Writes a header plus one row per point to name_pt.txt using the invariant culture, so
        /// decimals use a dot; the line file has no header and is written only when lines exist.
        /// </summary>
        public bool SaveToFile(string fileName)
        {
            using (StreamWriter stWrite = new StreamWriter(fileName + "_pt.txt"))
            {
                stWrite.WriteLine("id\tx\ty\tz");
                foreach (var kv in roadPoints)
                {
                    stWrite.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0}\t{1}\t{2}\t{3}\t", kv.Key, kv.Value.x, kv.Value.y, kv.Value.z));
                }
            }

            if (roadLines.Count > 0)
            {
                using (StreamWriter stWrite = new StreamWriter(fileName + "_line.txt"))
                {
                    foreach (var line in roadLines)
                    {
                        stWrite.WriteLine("{0}\t{1}", line.pt1, line.pt2);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Skips header row 0; each later row is id, x, y, z, with the coordinates scaled by
        /// pointScale. A repeated id makes Dictionary.Add throw.
        /// </summary>
        void ParseRoadPoint(int lineIdx, string[] fields)
        {
			if(lineIdx == 0)
				return;

            int i = 0;

            int id = Convert.ToInt32(fields[i++]);
            Vector3 pos = new Vector3();



            pos.x = (Convert.ToSingle(Convert.ToSingle(fields[i++], CultureInfo.InvariantCulture) * pointScale));
            pos.y = Convert.ToSingle(Convert.ToSingle(fields[i++], CultureInfo.InvariantCulture) * pointScale);
            pos.z = Convert.ToSingle(Convert.ToSingle(fields[i++], CultureInfo.InvariantCulture) * pointScale);

            if (id >= nextId)
                nextId = id + 1;
            roadPoints.Add(id, pos);
            nearPoints.Add(id, new HashSet<int>());
        }

        /// <summary>
        /// There is no header row to skip; both ends must already be in nearPoints, or the indexer
        /// throws.
        /// </summary>
        void ParseRoadLine(int lineIdx, string[] fields)
        {
            int i = 0;

            int pt1 = Convert.ToInt32(fields[i++]);
            int pt2 = Convert.ToInt32(fields[i++]);

            roadLines.Add(new RoadLine(pt1, pt2));
            nearPoints[pt1].Add(pt2);
            nearPoints[pt2].Add(pt1);
        }

        public bool LoadRoadPoint(string fileName, float scale)
        {
            try
            {
                // Set before parsing because ParseRoadPoint reads it for every row.
                pointScale = scale;
				// The resource name is mapdata/ plus the lower-cased name plus _pt; any exception
				// is logged and reported as false.
				string content = StaticData.LoadContent("mapdata/" + fileName.ToLower()+"_pt");
				TableReader.Parse(content, ParseRoadPoint);    
            }
            catch (Exception ex)
            {
                Console.WriteLine("LoadRoad exception:{0}", ex.Message);
                return false;
            }

            return true;
        }

        public bool LoadRoadLine(string fileName)
        {
            try
            {
				string content = StaticData.LoadContent("mapdata/" + fileName.ToLower()+"_line");
				TableReader.Parse(content, ParseRoadLine);   
				// The hook runs only when the lines parsed without an exception.
				this.OnRoadLineLoaded(); 
            }
            catch (Exception ex)
            {
                Console.WriteLine("LoadRoadLine exception:{0}", ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads the files directly with the current pointScale; exceptions are printed, and the
        /// hook still runs and true is returned either way.
        /// </summary>
        public bool LoadFromFile(string fileName)
        {
            try
            {
                string content = File.ReadAllText(mapDataPath + fileName + "_pt.txt");
				TableReader.Parse(content, ParseRoadPoint);

                content = File.ReadAllText(mapDataPath + fileName + "_line.txt");
				TableReader.Parse(content, ParseRoadLine);

                // Prints each point's neighbours to the console.
                foreach (KeyValuePair<int, HashSet<int>> kv in nearPoints)
                {
                    Console.WriteLine("{0}", kv.Key.ToString());

                    foreach (var np in kv.Value)
                    {
                        Console.Write("    {0}; ", np.ToString());
                    }
                    Console.WriteLine("");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

			this.OnRoadLineLoaded();
            return true;
        }

        /// <summary>
        /// The start point is passed as the excluded list and not as the path. The result therefore
        /// starts at the first step and ends with ptTo. It returns null when there is no
        /// route.
        /// </summary>
        public List<int> FindRoad(int ptFrom, int ptTo)
        {
            List<int> excluded = new List<int>();
            excluded.Add(ptFrom);


            List<int> result = GetPath(ptFrom, ptTo, excluded, new List<int>());
            if (result == null)
            {
                Packet.LogError("no way From {0} to {1}", ptFrom, ptTo);
            }
            return result;
        }

        /// <summary>
        /// Sorts the neighbours of ptFrom by straight-line distance to ptTo and recurses into them
        /// in that order, returning the first route found, which need not be the shortest. For
        /// example, if B is 3 from the target and C is 5, B's branch is explored first.
        /// </summary>
        private List<int> GetPath(int ptFrom, int ptTo, List<int> invalidPts, List<int> resPath)
        {
            
            
            List<int> nears = new List<int>();
            foreach (int p in nearPoints[ptFrom])
            {
                nears.Add(p);
            }
            nears.Sort((left, right) =>
            {
                float dl = Vector3.Distance(roadPoints[left], roadPoints[ptTo]);
                float dr = Vector3.Distance(roadPoints[right], roadPoints[ptTo]);
                if (dl > dr)
                {
                    return 1;
                }
                else if (dl < dr)
                {
                    return -1;
                }
                else
                {
                    return 0;
                }
            });

            foreach (int near in nears)
            {
                // A neighbour that is the target ends the search at once, before the excluded and
                // visited checks.
                if (near == ptTo)
                {
                    resPath.Add(near);
                    return resPath;
                }

                if (invalidPts.Contains(near))
                {
                    continue;
                }

                if (resPath.Contains(near) == true)
                    continue;

                // Each branch gets its own copies, so points added in one branch do not leak into
                // sibling branches.
                List<int> newInvalid = new List<int>();
                foreach (int inv in invalidPts)
                {
                    newInvalid.Add(inv);
                }
                List<int> newPath = new List<int>();
                foreach (int p in resPath)
                {
                    newPath.Add(p);
                }
                newPath.Add(near);

                List<int> resPath1 = GetPath(near, ptTo, newInvalid, newPath);
                if (resPath1 != null)
                {
                    return resPath1;
                }
                
                // A neighbour whose branch failed is marked invalid for the remaining neighbours
                // at this level; at the top level this adds to FindRoad's list.
                invalidPts.Add(near);
            }

            return null;
        }

        /// <summary>
        /// Returns the neighbour of ptFrom nearest to ptTo, or 0 when ptFrom has none.
        /// </summary>
        private int GetNextPoint(int ptFrom, int ptTo, List<int> road)
        {
            float minDis = int.MaxValue;
            int inPoint = 0;

            foreach (int pnt in nearPoints[ptFrom])
            {
                float dis = Vector3.Distance(roadPoints[pnt], roadPoints[ptTo]);

                if (dis < minDis)
                {
                    inPoint = pnt;
                    minDis = dis;
                }
            }

            return inPoint;
        }


		/// <summary>
		/// Gives the new point the next free id and an empty neighbour set; AddLine links it to
		/// others.
		/// </summary>
		public int AddPoint(Vector3 p)
		{
			int id = nextId ++;
			roadPoints.Add (id, p);
			nearPoints.Add (id, new HashSet<int> ());
			return id;
		}

		/// <summary>
		/// Changes only the position; lines and neighbours are not touched.
		/// </summary>
		public bool MovePoint(int pointId, Vector3 pTo)
		{
			if (roadPoints.ContainsKey (pointId))
			{
				roadPoints[pointId] = pTo;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Unlinks the point from each neighbour and drops the shared line; RoadLine's symmetric
		/// equality lets (pnt, pointId) match a line stored as (pointId, pnt).
		/// </summary>
		public bool RemovePoint(int pointId)
		{
			if (roadPoints.ContainsKey (pointId))
			{
				foreach (int pnt in nearPoints[pointId])
				{
					nearPoints[pnt].Remove(pointId);
					roadLines.Remove(new RoadLine(pnt, pointId));
				}
				roadPoints.Remove (pointId);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Rejects a line already present in either direction; both points must already exist in
		/// nearPoints.
		/// </summary>
		public bool AddLine(int p1, int p2)
		{
			RoadLine line = new RoadLine (p1, p2);
			foreach (RoadLine l in roadLines) 
			{
				if (l == line)
					return false;
			}
			roadLines.Add (line);
			nearPoints [p1].Add (p2);
			nearPoints [p2].Add (p1);
			return true;
		}
		public bool RemoveLine(int p1, int p2)
		{
			RoadLine line = new RoadLine (p1, p2);
			foreach (RoadLine l in roadLines) 
			{
				if(l == line)
				{
					// Returning right after Remove keeps the foreach from advancing over the
					// changed set, which would throw.
					roadLines.Remove(l);
					nearPoints[p1].Remove(p2);
					nearPoints[p2].Remove(p1);
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Linear scan over all points; returns 0 when there are none.
		/// </summary>
		public int FindNearestPoint(Vector3 pos)
		{
			int pt = 0;
			float distance = int.MaxValue;
			foreach (var p in roadPoints)
			{
				float dis = Vector3.Distance(p.Value, pos);
				if (dis < distance)
				{
					distance = dis;
					pt = p.Key;
				}
			}

			return pt;
		}

		public int GetNearPoint(Vector3 pos, float distance)
		{
			int nearPoint = FindNearestPoint (pos);
			// A result of 0 means no point was found; otherwise the nearest point counts only if
			// it lies within distance.
			if (nearPoint > 0 && Vector3.Distance (pos, roadPoints [nearPoint]) <= distance)
				return nearPoint;
			
			return 0;
		}

        /// <summary>
        /// Collects up to step ids greater than ptStart, in the order roadPoints enumerates them;
        /// if the keys enumerate as 1 to 6, ptStart 3 and step 2 give [4, 5].
        /// </summary>
        public List<int> GetOrderRoad(int ptStart, int step)
        {
            List<int> res = new List<int>();

            foreach (var p in roadPoints.Keys)
            {
                if (p == ptStart)
                    continue;


                if (p > ptStart)
                {
                    res.Add(p);
                    if (res.Count >= step)
                        break;
                }
            }

            return res;

        }

        public int GetOrderRoadStart()
        {
            // First and Last follow the dictionary's enumeration order and throw
            // InvalidOperationException on an empty map.
            return roadPoints.First().Key;
        }

         public int GetOrderRoadEnd()
         {
             return roadPoints.Last().Key;
         }

         /// <summary>
         /// pos is left unchanged when the id is unknown.
         /// </summary>
         public bool GetPositionByIndex(int index, ref Vector3 pos)
         {
             if (roadPoints.ContainsKey(index))
             {
                 pos = roadPoints[index];
                 return true;
             }
             else
             {
                 return false;
             }
         }
    }
}
