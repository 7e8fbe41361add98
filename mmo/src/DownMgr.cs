/*
 * Keeps a local directory in step with a remote file list, and also offers static zip helpers.
 * Begin fetches the list through the Downloader, and OnFileListDown retries it up to three
 * attempts. CompareFileList then reads the list as JSON or INI and queues every file whose MD5
 * differs from the local record. Files download one at a time through OnDownFile, which writes
 * each finished file's MD5 to the local list on disk at once, so a later run skips that file.
 * Nothing moves unless the host calls Update, which forwards to the loader.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using LitJson;
using IniParser;
using IniParser.Model;


using System.Collections.Generic;

namespace mmo
{
    public delegate void DelegateDownFail(string fileName);
    public delegate void DelegateUpdateDone();
    public class DownMgr
    {
        private bool bJson = false;
        private bool bZipFilelist = false;
        private Downloader loader = new Downloader();
        private DelegateDownFail downFail = null;
        private DelegateUpdateDone updateDone = null;

        /// <summary>
        /// True while a file download started by this class is in flight; Resume checks it so that
        /// it does not start a second one.
        /// </summary>
        private bool bDownloading = false;
        private bool bPaused = false;

        private int totalFiles = 0;
        private int remainFiles = 0;
        private string curFile = "";
        private Int64 totalBytes = 0;
        private Int64 downBytes = 0;
        /// <summary>
        /// Counts consecutive failures of the current request and resets on each success; it
        /// reaching 3 ends retries.
        /// </summary>
        private int failTimes = 0;

        public DownMgr(string fileListName)
        {
            // Example: "files.json.zip" sets bJson and bZipFilelist, stores remoteFileList
            // "files.json" and localFileList "localfiles.json".
            if (fileListName.LastIndexOf(".json") > 0)
                bJson = true;
            // A name shorter than four characters makes Substring throw here.
            if (fileListName.Substring(fileListName.Length - 4, 4) == ".zip")
            {
                bZipFilelist = true;
                remoteFileList = fileListName.Substring(0, fileListName.Length - 4);
            }
            else
            {
                remoteFileList = fileListName;
            }


            // The local record sits next to the downloaded list under localPath, with "local"
            // prefixed to the file name.
            localFileList = "local" + remoteFileList;
        }

        public static void ZipCompressFile(string zipedFileName, string sourceFile)
        {
            int compresslevel = 6;
            // Writes a single entry named after the part of sourceFile after its last '/' or '\',
            // at compression level 6.
            ZipOutputStream s = new ZipOutputStream(File.Create(zipedFileName));
            s.SetLevel(compresslevel);
            // Any failure while reading the source is swallowed; the archive is still finished and
            // closed, just without the entry.
            try
            {
                FileStream fs = File.OpenRead(sourceFile);
                byte[] buffer = new byte[fs.Length];
                //把文件读到刚才定义的buffer里  
                fs.Read(buffer, 0, buffer.Length);
                int pFileIndex = Math.Max(sourceFile.LastIndexOf("/"), sourceFile.LastIndexOf("\\"));
                string fileName = sourceFile.Substring(pFileIndex + 1);
                ZipEntry entry = new ZipEntry(fileName);

                entry.DateTime = DateTime.Now;
                fs.Close();
                s.PutNextEntry(entry);
                s.Write(buffer, 0, buffer.Length);
            }
            catch
            {
            }
            s.Finish();
            s.Close();
        }

        public static void UnzipBytes(byte[] bytes, string directoryName)
        {
            UnzipData(new MemoryStream(bytes), directoryName);
        }

        public static void UnzipFile(string filePath, string directoryName)
        {
            UnzipData(File.OpenRead(filePath), directoryName);
        }

        static void CreateDirectoryRecursion(string directoryName)
        {
            if (!Directory.Exists(directoryName))
            {
                if (!Directory.Exists(Path.GetDirectoryName(directoryName)))
                    CreateDirectoryRecursion(Path.GetDirectoryName(directoryName));
                else
                    Directory.CreateDirectory(directoryName);
            }
        }

        public static void UnzipData(Stream zipDataStream, string directoryName)
        {
            ZipInputStream zis = new ZipInputStream(zipDataStream);
            CreateDirectoryRecursion(directoryName);
            ZipEntry theEntry;
            while ((theEntry = zis.GetNextEntry()) != null)
            {
                // Entry names are lowercased before extraction, so the files on disk may differ in
                // case from the names inside the archive.
                string fileName = theEntry.Name.ToLower();
                if (directoryName.EndsWith("/"))
                    fileName = directoryName + fileName;
                else fileName = directoryName + "/" + fileName;
                // Skips entries whose resolved path leaves directoryName, such as names containing
                // "../".
                if (!IsInsideDirectory(fileName, directoryName))
                    continue;
                // The parent is created before the directory check, so a directory entry still
                // produces its folder.
                if (!Directory.Exists(Path.GetDirectoryName(fileName)))
                    Directory.CreateDirectory(Path.GetDirectoryName(fileName));
                if (theEntry.IsDirectory)
                    continue;

                FileStream streamWriter = File.Create(fileName);
                int size = 2048;
                byte[] data = new byte[2048];
                while (true)
                {
                    // Read returns 0 at the end of the current entry, which ends the copy of that
                    // entry in 2048-byte chunks.
                    size = zis.Read(data, 0, data.Length);
                    if (size > 0)
                    {
                        streamWriter.Write(data, 0, size);
                    }
                    else
                    {
                        break;
                    }
                }
                streamWriter.Close();
            }
            zis.Close();
        }

        private static bool IsInsideDirectory(string filePath, string directoryName)
        {
            // Both paths are made absolute; an empty directoryName stands for the current
            // directory.
            string basePath = Path.GetFullPath(directoryName.Length == 0 ? "." : directoryName);
            // The trailing separator stops a sibling such as "/data/foobar" from matching a base
            // of "/data/foo".
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()) && !basePath.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
                basePath += Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(filePath);
            return fullPath.StartsWith(basePath, StringComparison.Ordinal);
        }



        public void Pause()
        {
            // Only stops the next queued file from starting in OnDownFile; a download already in
            // flight continues.
            bPaused = true;
        }

        public void Resume()
        {
            bPaused = false;
            // Restarts the queue at curFile, which OnDownFile set to the queue head, and only when
            // nothing is in flight.
            if (!bDownloading && listNeedDownload != null && listNeedDownload.Count > 0)
            {
                bDownloading = true;
                loader.Download(curFile, OnDownFile, listNeedDownload, bZipFilelist);
            }
        }

        public bool ContainsFile(string fileName)
        {
            // Answers from the local record, so it is true only for files whose download finished
            // and was recorded.
            if (bJson)
                return localJsonList != null && localJsonList.Find(fileName) != null;
            else
                return localFiles != null && localFiles.ContainsKey(fileName);
        }

        public float progress
        {
            get
            {
                if (totalBytes <= 0) return 0.0f;
                // Adds the bytes of the file in flight to the bytes already counted. Example:
                // totalBytes 1000, downBytes 400 and loader.bytesDown 100 give 0.5. totalBytes and
                // downBytes grow only in JSON mode, so INI mode reports 0.
                return (downBytes + loader.bytesDown) * 1.0f / totalBytes;
            }
        }

        public string curDownloadingFile
        {
            get
            {
                return curFile;
            }
        }

        string localPath = null;
        string remotePath = null;
        string remoteFileList = null;
        string localFileList = null;

        Dictionary<string, string> localFiles;
        Dictionary<string, string> remoteFiles;
        JsonFileList remoteJsonList = null;
        JsonFileList localJsonList = null;

        IniData iniRemoteList = null;
        IniData iniLocalList = null;
        FileIniDataParser parser = null;

        /// <summary>
        /// Files still to fetch, in order; index 0 is always the file being downloaded or next to
        /// start.
        /// </summary>
        private List<string> listNeedDownload = null;

        public void Begin(string url, string localDir, DelegateDownFail onDownFail, DelegateUpdateDone onUpdated)
        {
            this.updateDone = onUpdated;
            downFail = onDownFail;
            remotePath = url;
            localPath = localDir;
            loader.remotePath = remotePath;
            loader.localPath = localPath;
            remainFiles = 0;
            totalFiles = 0;
            totalBytes = 0;
            downBytes = 0;

            curFile = remoteFileList;
            // The list itself is fetched with no file queue, and its result goes to OnFileListDown
            // instead of OnDownFile.
            loader.Download(remoteFileList, OnFileListDown, null, bZipFilelist);
        }

        public void Update()
        {
            // DownMgr has no timer of its own; each call hands one tick to the loader's task
            // processing.
            loader.ProcessTasks();
        }

        private void OnFileListDown(DownloadInfo info)
        {
            if (info.result == DownErrCode.OK)
            {
                failTimes = 0;
                CompareFileList();
            }
            else
            {
                failTimes++;
                // Allows three attempts in total; after the third failure downFail receives the
                // list name and nothing further starts.
                if (failTimes < 3)
                {
                    loader.Download(remoteFileList, OnFileListDown, null, bZipFilelist);
                }
                else if (downFail != null) downFail(remoteFileList);
            }
        }

        private void CompareFileList()
        {
            listNeedDownload = new List<string>();
            if (bJson)
            {
                try
                {
                    // Any error reading or parsing either JSON list reaches the catch below, which
                    // reports failure and starts no download.
                    remoteJsonList = JsonMapper.ToObject<JsonFileList>(File.ReadAllText(localPath + remoteFileList));
                    if (File.Exists(localPath + localFileList))
                    {
                        localJsonList = JsonMapper.ToObject<JsonFileList>(File.ReadAllText(localPath + localFileList));
                    }
                    // With no local list file, an empty list is used, so every remote file counts
                    // as new.
                    if (localJsonList == null) localJsonList = new JsonFileList();

                    foreach (var fileInfo in remoteJsonList.files)
                    {
                        var localFile = localJsonList.Find(fileInfo.name);
                        // A file is queued when it has no local entry or its MD5 differs, and its
                        // size is added to totalBytes for progress.
                        if (localFile == null || fileInfo.md5 != localFile.md5)
                        {
                            listNeedDownload.Add(fileInfo.name);
                            totalBytes += fileInfo.size;
                        }
                    }
                }
                catch (Exception e)
                {
                    if (downFail != null) downFail(remoteFileList);
                    return;
                }
            }
            else
            {
                localFiles = new Dictionary<string, string>();
                remoteFiles = new Dictionary<string, string>();
                int remoteFileCount = 0;
                try
                {
                    parser = new IniParser.FileIniDataParser();
                    iniRemoteList = parser.LoadFile(localPath + remoteFileList);
                    // The INI format stores Count plus pairs FileN and MD5_N for N from 0 to Count
                    // - 1.
                    remoteFileCount = Convert.ToInt32(iniRemoteList["FileList"]["Count"]);

                    iniLocalList = parser.LoadFile(localPath + localFileList);
                    // A local list without a Count key is treated as holding zero files.
                    if (!iniLocalList["FileList"].ContainsKey("Count"))
                        iniLocalList["FileList"].AddKey("Count", "0");
                    int localFileCount = Convert.ToInt32(iniLocalList["FileList"]["Count"]);
                    for (int i = 0; i < localFileCount; i++)
                    {
                        string md5 = iniLocalList["FileList"]["MD5_" + i.ToString()];
                        string fileName = iniLocalList["FileList"]["File" + i.ToString()];
                        localFiles.Add(fileName, md5);
                    }
                }
                catch (Exception e)
                {
                    // Any failure, including a missing local list, falls back to an empty local
                    // record. If the remote list itself could not be read, remoteFileCount stays 0
                    // and no files are queued.
                    iniLocalList = new IniData();
                    iniLocalList.Sections.AddSection("FileList");
                    iniLocalList["FileList"].AddKey("Count", "0");
                }

                for (int i = 0; i < remoteFileCount; i++)
                {
                    string md5 = iniRemoteList["FileList"]["MD5_" + i.ToString()];
                    string fileName = iniRemoteList["FileList"]["File" + i.ToString()];
                    remoteFiles.Add(fileName, md5);
                    string localMd5 = "";
                    if (localFiles.ContainsKey(fileName))
                    {
                        localMd5 = localFiles[fileName];
                    }
                    if (md5 != localMd5)
                    {
                        listNeedDownload.Add(fileName);
                    }
                }
            }
            // With nothing to fetch, updateDone fires at once without any file download.
            if (listNeedDownload.Count > 0)
            {
                totalFiles = listNeedDownload.Count;
                remainFiles = totalFiles;
                string file = listNeedDownload[0];
                curFile = file;
                bDownloading = true;
                failTimes = 0;
                loader.Download(file, OnDownFile, listNeedDownload, bZipFilelist);
            }
            else
            {
                if (updateDone != null) updateDone();
            }
        }

        private void SaveDictionaryToIni(Dictionary<string, string> files, IniData iniList)
        {
            // Rewrites Count and the FileN/MD5_N pairs in dictionary order. Example: two entries
            // give Count=2, File0/MD5_0 and File1/MD5_1; keys beyond Count are left in place but
            // are never read, because readers stop at Count.
            iniList["FileList"]["Count"] = files.Count.ToString();
            int index = 0;
            string keyName = "";
            foreach (var d in files)
            {
                keyName = "File" + index.ToString();
                if (iniList["FileList"].ContainsKey(keyName))
                    iniList["FileList"][keyName] = d.Key;
                else
                    iniList["FileList"].AddKey(keyName, d.Key);
                keyName = "MD5_" + index.ToString();
                if (iniList["FileList"].ContainsKey(keyName))
                    iniList["FileList"][keyName] = d.Value;
                else
                    iniList["FileList"].AddKey(keyName, d.Value);
                index++;
            }
        }

        private void OnDownFile(DownloadInfo info)
        {
            bDownloading = false;
            if (info.result == DownErrCode.OK)
            {
                failTimes = 0;
                // The finished file is always the queue head, because only the head is ever passed
                // to the loader.
                string localFile = listNeedDownload[0];
                if (bJson)
                {
                    // The local record takes the remote entry for this file and is saved straight
                    // away, so an interrupted update resumes after the last finished file.
                    localJsonList.Add(remoteJsonList.Find(localFile));
                    File.WriteAllText(localPath + localFileList, JsonMapper.ToJson(localJsonList));

                    // Moves the finished file's bytes into downBytes and clears the loader
                    // counter, so progress does not count them twice.
                    downBytes += loader.bytesDown;
                    loader.bytesDown = 0;
                }
                else
                {
                    localFiles[localFile] = remoteFiles[localFile];
                    // Copies the remote MD5 into the local dictionary and rewrites the whole INI
                    // before saving it.
                    SaveDictionaryToIni(localFiles, iniLocalList);
                    parser.SaveFile(localPath + localFileList, iniLocalList);
                }
                listNeedDownload.RemoveAt(0);
                remainFiles--;

                if (listNeedDownload.Count > 0)
                {
                    string file = listNeedDownload[0];
                    curFile = file;
                    // When paused, curFile already names the next file, so Resume can start it
                    // later.
                    if (!bPaused)
                    {
                        bDownloading = true;
                        loader.Download(file, OnDownFile, listNeedDownload, bZipFilelist);
                    }
                }
                else
                {
                    if (updateDone != null) updateDone();
                }
            }
            else
            {
                failTimes++;
                // Retries the same file for three attempts in total; after that downFail receives
                // the failed file and the queue stops.
                if (failTimes < 3)
                {
                    bDownloading = true;
                    loader.Download(curFile, OnDownFile, listNeedDownload, bZipFilelist);
                }
                else if (downFail != null) downFail(info.localFile);
            }

        }
    }

}
