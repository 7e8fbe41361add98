/*
 * Builds a download manifest for a resource tree. BuildFileList normalizes the paths, then
 * ProcessDirectory recurses through the tree. ProcessFile gives each file a lowercase,
 * forward-slash relative name and an MD5 hash, and can also make a zipped copy and record its
 * size. Each file is recorded both as numbered INI keys and as a JsonFileList entry. The list is
 * written as JSON and zipped beside it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LitJson;

namespace mmo
{
    public class JsonFileInList
    {
        private string _name;
        public string name
        {
            get { return _name; }
            set { _name = value; }
        }
		private string _md5;
		public string md5
        {
            get { return _md5; }
            set { _md5 = value; }
        }

        /// <summary>
        /// Stays 0 unless files are zipped during the build, in which case it holds the zipped
        /// file's length.
        /// </summary>
        private int _size;
        public int size
        {
            get { return _size; }
            set { _size = value; }
        }
    }
    public class JsonFileList
    {
        public List<JsonFileInList> files = new List<JsonFileInList>();
        /// <summary>
        /// Built lazily from files on the first Find; a name that appears twice in files makes that
        /// build throw.
        /// </summary>
        private Dictionary<string, JsonFileInList> dict;
        public JsonFileInList Find(string name)
        {
            if (dict==null)
            {
                dict = new Dictionary<string, JsonFileInList>();
                foreach(JsonFileInList f in files)
                {
                    dict.Add(f.name, f);
                }
            }
            if (dict.ContainsKey(name)) return dict[name];
            return null;
        }
        public void Add(JsonFileInList jfil)
        {
            if (dict == null) dict = new Dictionary<string, JsonFileInList>();
            // A name already present is replaced: the old entry leaves files and the new one is
            // appended, so re-adding "a.png" moves it to the end.
            if (dict.ContainsKey(jfil.name))
            {
                files.Remove(dict[jfil.name]);
                dict[jfil.name] = jfil;
            }
            else
            {
                dict.Add(jfil.name, jfil);
            }
            files.Add(jfil);
        }
    }
    public class FileListBuilder
    {
		int idx = 0;
		IniParser.Model.IniData iniList = new IniParser.Model.IniData();
		JsonFileList fileList = new JsonFileList();
		string baseDir;
		string outDir;
		string[] ignoreList;
        bool FileInIgnoreList(string fileName)
        {
            if (ignoreList != null)
            {
                foreach (string str in ignoreList)
                {
                    // Matches by substring rather than whole path: an ignore line "temp" skips
                    // both "ui/temp/a.png" and "a_temp.png".
                    if (fileName.Contains(str)) return true;
                }
            }
            return false;
        }
        bool bZipFileOnProcess = false;
		public int BuildFileList(string basePath, string outputDir, string outputFileName, bool bZipFiles,string ignoreListFile)
		{
            if (!string.IsNullOrEmpty(ignoreListFile) && File.Exists(ignoreListFile))
            {
                ignoreList = File.ReadAllLines(ignoreListFile);
                if (ignoreList != null)
                {
                    for (int j = 0; j < ignoreList.Length; j++)
                    {
                        // Lowercased so they match the lowercased relative paths built in
                        // ProcessFile.
                        ignoreList[j] = ignoreList[j].ToLower();
                    }
                }
            }
            bZipFileOnProcess = bZipFiles;
			baseDir = basePath.Replace("\\", "/");
            // The trailing slash lets baseDir.Length be cut off the front of each file path;
            // "d:\res" becomes "d:/res/". An empty basePath throws here, outside the try.
            if (baseDir.Substring(baseDir.Length - 1) != "/")
                baseDir += "/";
			outDir = outputDir.Replace("\\", "/");
            if (outDir.Substring(outDir.Length - 1) != "/")
                outDir += "/";

            try
            {
                iniList.Sections.AddSection("FileList");

                // Only subdirectories of baseDir are walked, so files lying directly in baseDir
                // are not listed.
                string[] subDirs = Directory.GetDirectories(baseDir);
                foreach (string s in subDirs)
                {
                    ProcessDirectory(s);
                }
                iniList["FileList"].AddKey("Count", idx.ToString());
                string outFile = outDir + outputFileName;
                File.WriteAllText(outFile + ".json", JsonMapper.ToJson(fileList));
                DownMgr.ZipCompressFile(outFile + ".json.zip", outFile + ".json");
                Console.WriteLine("Done!");
                // Returns the number of recorded files, not counting ignored ones; it returns -1
                // if a SystemException such as an IO error occurs.
                return idx;
            }
            catch (SystemException e)
            {
                Console.WriteLine(e.Message);
                return -1;
            }
		}
		void ProcessDirectory(string subDir)
		{
		    Console.WriteLine("ProcessDirectory {0}", subDir);
			string[] files = Directory.GetFiles(subDir);
			foreach(string s in files)
			{
				ProcessFile(s);
			}
			string[] subDirs = Directory.GetDirectories(subDir);
			foreach(string s in subDirs)
			{
				ProcessDirectory(s);
			}		
        }

        void ProcessFile(string filePath)
        {
            Console.WriteLine("ProcessFile {0}", filePath);
            JsonFileInList entry = new JsonFileInList();
            // For example, baseDir "d:/res/" and "d:/res/UI/Main.png" give "ui/main.png".
            string relativePath = filePath.Substring(baseDir.Length).Replace('\\', '/');
            relativePath = relativePath.ToLower();
            if (FileInIgnoreList(relativePath))
            {
                Console.WriteLine("Ignore {0}", relativePath);
                return;
            }
            iniList["FileList"].AddKey("File" + idx.ToString(), relativePath);
            string md5 = Cryption.getFileMd5(filePath);
            iniList["FileList"].AddKey("MD5_" + idx.ToString(), md5);
            Console.WriteLine("File {0}: {1}  MD5={2}", idx, relativePath, md5);
            // idx advances only for recorded files, so the keys File0, MD5_0, File1 and so on stay
            // consecutive.
            idx++;
            entry.name = relativePath;
            entry.md5 = md5;
            fileList.files.Add(entry);
            if (bZipFileOnProcess)
            {
                string outFile = outDir + relativePath + ".zip";
                Directory.CreateDirectory(Path.GetDirectoryName(outFile));
                DownMgr.ZipCompressFile(outFile, filePath);

                FileInfo finfo = new FileInfo(outFile);

                // A zip larger than int range throws OverflowException here, which BuildFileList
                // catches.
                entry.size = Convert.ToInt32(finfo.Length);
            }
        }
    }
};
