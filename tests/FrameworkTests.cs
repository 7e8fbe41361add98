/*
 * Checks the resource update pipeline and a set of helpers. FileListBuilder writes a file list
 * plus zipped copies into a folder, and a loopback HttpListener serves that folder and counts
 * requests per path. DownMgr is driven through repeated updates against it, and the request counts
 * show which files each run fetched. The helper tests cover ini round trips, hashing and
 * encryption, purchase parameters, table parsing, property bookkeeping, timers, queued events and
 * user id checks. Each case is checked by its observable result alone.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using mmo;
using Xunit;

namespace Tests
{
    public class ResourceUpdateTests
    {
        // Serves outDir over loopback http and counts requests per file.
        static HttpListener Serve(string outDir, int port, ConcurrentDictionary<string, int> hits)
        {
            var http = new HttpListener();
            http.Prefixes.Add("http://127.0.0.1:" + port + "/");
            http.Start();
            // The serving loop runs on a pool thread until Stop, so the test thread can drive
            // DownMgr while requests are answered.
            Task.Run(async () =>
            {
                while (http.IsListening)
                {
                    HttpListenerContext ctx;
                    // Once the listener stops, GetContextAsync throws; catching that ends the loop
                    // instead of faulting the task.
                    try { ctx = await http.GetContextAsync(); } catch { break; }
                    string name = ctx.Request.Url.AbsolutePath.TrimStart('/');
                    // The request is counted before the file is looked up, so requests that end in
                    // a 404 are counted too; the retry test depends on that.
                    hits.AddOrUpdate(name, 1, (k, v) => v + 1);
                    string f = Path.Combine(outDir, name);
                    if (File.Exists(f))
                    {
                        byte[] b = File.ReadAllBytes(f);
                        ctx.Response.ContentLength64 = b.Length;
                        ctx.Response.OutputStream.Write(b, 0, b.Length);
                    }
                    else
                        ctx.Response.StatusCode = 404;
                    // Closing the response is what sends it, for 404s as well as for files.
                    ctx.Response.Close();
                }
            });
            return http;
        }

        /// <summary>
        /// Holds what the DownMgr callbacks report: done, the name given on failure, and the
        /// progress read at completion.
        /// </summary>
        class Run
        {
            public bool done;
            public string failed;
            public float progress;
        }

        /// <summary>
        /// Runs one update pass: Begin takes the failure and completion callbacks, then WaitUntil
        /// keeps calling mgr.Update until one of them has fired.
        /// </summary>
        static Run Update(string url, string localDir)
        {
            var run = new Run();
            // The name passed here is the zipped list that the server folder gets from
            // BuildFileList.
            var mgr = new DownMgr("filelist.json.zip");
            // Progress is copied inside the completion callback so that the value checked is the
            // one at the moment the update finished.
            mgr.Begin(url, localDir, f => run.failed = f, () => { run.done = true; run.progress = mgr.progress; });
            TestPeer.WaitUntil(() => run.done || run.failed != null, mgr.Update, "update");
            return run;
        }

        [Fact]
        public void FileListBuildAndDownloadOnlyChangedFiles()
        {
            // mixed case and no trailing slash on purpose
            string root = Path.Combine(Path.GetTempPath(), "ResTest_" + Guid.NewGuid().ToString("N"));
            string src = Path.Combine(root, "Src"), outDir = Path.Combine(root, "Out"), local = Path.Combine(root, "Local") + "/";
            Directory.CreateDirectory(Path.Combine(src, "data"));
            Directory.CreateDirectory(Path.Combine(src, "ui", "icons"));
            File.WriteAllText(Path.Combine(src, "data", "a.txt"), "alpha");
            File.WriteAllText(Path.Combine(src, "data", "B.txt"), new string('b', 3000));
            File.WriteAllBytes(Path.Combine(src, "ui", "icons", "c.bin"), new byte[] { 1, 2, 3, 0, 255 });
            var hits = new ConcurrentDictionary<string, int>();
            int port = TestPeer.FreePort();
            var http = Serve(outDir, port, hits);
            string url = "http://127.0.0.1:" + port + "/";
            try
            {
                // The source tree has three files, and BuildFileList is expected to return that
                // count.
                Assert.Equal(3, new FileListBuilder().BuildFileList(src, outDir, "filelist", true, null));
                var list = LitJson.JsonMapper.ToObject<JsonFileList>(File.ReadAllText(Path.Combine(outDir, "filelist.json")));
                // The list key is lowercase even though the source file is B.txt, and the md5 is
                // taken from the unzipped source file.
                Assert.Equal(Cryption.getFileMd5(Path.Combine(src, "data", "B.txt")), list.Find("data/b.txt").md5);
                Assert.True(list.Find("data/b.txt").size > 0);
                // Both the list and each listed file get a .zip beside them; the client downloads
                // these zips.
                Assert.True(File.Exists(Path.Combine(outDir, "filelist.json.zip")));
                Assert.True(File.Exists(Path.Combine(outDir, "ui", "icons", "c.bin.zip")));

                // first run fetches everything
                var run = Update(url, local);
                // First pass: nothing exists locally yet, so every file is fetched and unpacked,
                // and a local list is written for later comparisons.
                Assert.True(run.done);
                Assert.True(run.progress > 0);
                Assert.Equal("alpha", File.ReadAllText(local + "data/a.txt"));
                Assert.Equal(new string('b', 3000), File.ReadAllText(local + "data/b.txt"));
                Assert.Equal(new byte[] { 1, 2, 3, 0, 255 }, File.ReadAllBytes(local + "ui/icons/c.bin"));
                Assert.True(File.Exists(local + "localfilelist.json"));
                // One request for a.txt shows that a file is fetched once per pass when nothing
                // fails.
                Assert.Equal(1, hits["data/a.txt.zip"]);

                // nothing changed: only the list is fetched
                hits.Clear();
                Assert.True(Update(url, local).done);
                // Equality with a one-key array means the list zip was the only path requested, so
                // unchanged md5s lead to no downloads.
                Assert.Equal(new[] { "filelist.json.zip" }, hits.Keys);

                // one file changed: only that file is fetched
                File.WriteAllText(Path.Combine(src, "data", "a.txt"), "alpha2");
                new FileListBuilder().BuildFileList(src, outDir, "filelist", true, null);
                hits.Clear();
                Assert.True(Update(url, local).done);
                // Two paths were requested: the list zip and the zip of the one changed file.
                Assert.Equal(2, hits.Count);
                Assert.Equal("alpha2", File.ReadAllText(local + "data/a.txt"));

                // a changed file missing on the server fails after three tries
                File.WriteAllBytes(Path.Combine(src, "ui", "icons", "c.bin"), new byte[] { 9 });
                new FileListBuilder().BuildFileList(src, outDir, "filelist", true, null);
                // The list now names a new c.bin md5, but its zip is gone, so every request for it
                // ends in a 404.
                File.Delete(Path.Combine(outDir, "ui", "icons", "c.bin.zip"));
                hits.Clear();
                run = Update(url, local);
                Assert.False(run.done);
                Assert.EndsWith("ui/icons/c.bin", run.failed);
                // The failure callback gets a name ending in the file path after exactly three
                // requests for that zip.
                Assert.Equal(3, hits["ui/icons/c.bin.zip"]);

                // a file list that cannot be read fails rather than reporting the update done
                File.WriteAllText(Path.Combine(outDir, "filelist.json"), "not a list");
                // The unreadable list is zipped again so the client downloads it, and parsing
                // fails on the client side instead of at the HTTP level.
                DownMgr.ZipCompressFile(Path.Combine(outDir, "filelist.json.zip"), Path.Combine(outDir, "filelist.json"));
                run = Update(url, local);
                Assert.False(run.done);
                // A bad list is reported through the failure callback with the list's name, and
                // done stays false.
                Assert.Equal("filelist.json", run.failed);
            }
            finally
            {
                // Stopping the listener ends the serving loop; the temporary tree is removed even
                // when an assertion fails.
                http.Stop();
                Directory.Delete(root, true);
            }
        }
    }

    /// <summary>
    /// Unit checks for the shared helpers; none of them needs the game server.
    /// </summary>
    public class HelperTests
    {
        [Fact]
        public void MyIniRoundTrip()
        {
            string path = Path.Combine(Path.GetTempPath(), "myini_" + Guid.NewGuid().ToString("N") + ".ini");
            File.WriteAllText(path, "[game]\nlevel=3\nname=Ann\n");
            try
            {
                var ini = new MyIni();
                // Load reads a section-and-key text file; a missing key or section falls back to
                // the default that is passed in.
                Assert.True(ini.Load(path));
                Assert.Equal(3, ini.GetInt("game", "level", 0));
                Assert.Equal(7, ini.GetInt("game", "missing", 7));
                Assert.Equal("Ann", ini.GetString("game", "name", null));
                Assert.Equal("def", ini.GetString("nosec", "name", "def"));
                ini.SetInt("game", "level", 4);
                // Setting a key in a section that does not exist yet is expected to add that
                // section, and Save writes it back to the loaded path.
                ini.SetString("net", "server", "127.0.0.1:8000");
                Assert.True(ini.Save());

                var again = new MyIni();
                again.Load(path);
                Assert.Equal(4, again.GetInt("game", "level", 0));
                Assert.Equal("127.0.0.1:8000", again.GetString("net", "server", null));
                // The indexer gives the same values as GetString, section first, then key.
                Assert.Equal("Ann", again["game"]["name"]);
                // A MyIni that never loaded a file is expected to return false from Save.
                Assert.False(new MyIni().Save());
            }
            finally { File.Delete(path); }
        }

        [Fact]
        public void CryptionRules()
        {
            // getMd5Hash yields lowercase hex, while verifyMd5Hash is expected to accept an
            // uppercase hash of the same text.
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Cryption.getMd5Hash("abc"));
            Assert.True(Cryption.verifyMd5Hash("abc", "900150983CD24FB0D6963F7D28E17F72"));
            Assert.False(Cryption.verifyMd5Hash("abd", "900150983cd24fb0d6963f7d28e17f72"));
            // Hashing the bytes 97, 98, 99 must match hashing the string "abc", so strings and
            // bytes go through the same digest.
            Assert.Equal(Cryption.getMd5Hash("abc"), Cryption.getDataMd5(new byte[] { 97, 98, 99 }));

            string secret = Cryption.Encrypt("héllo 世界", "key", "iv");
            // Encrypt output is uppercase hex only, and non-ASCII text survives the round trip.
            Assert.Matches("^[0-9A-F]+$", secret);
            Assert.Equal("héllo 世界", Cryption.Decrypt(secret, "key", "iv"));
            // Input that cannot be decrypted gives null instead of an exception.
            Assert.Null(Cryption.Decrypt("zz", "key", "iv"));

            foreach (int nBase in new[] { 0, 42, 4567, 9999 })
            {
                // A sign is tied to its base: changing either the sign or the base by one makes
                // CheckVersionSign fail, including for a base of 0.
                int sign = Cryption.GenVersionSign(nBase);
                Assert.True(Cryption.CheckVersionSign(sign, nBase));
                Assert.False(Cryption.CheckVersionSign(sign + 1, nBase));
                Assert.False(Cryption.CheckVersionSign(sign, nBase + 1));
            }

            foreach (string mac in new[] { "A1B2C3D4E5F6", "001A2B3C4D5E" })
            {
                string no = Cryption.Mac2No(mac);
                // Mac2No must shorten a twelve-digit hex address, and No2Mac must bring it back,
                // with case ignored.
                Assert.True(no.Length < 12);
                Assert.Equal(mac, Cryption.No2Mac(no), ignoreCase: true);
            }
            // An address that is too short and a number with a character outside its alphabet both
            // give null.
            Assert.Null(Cryption.Mac2No("A1B2"));
            Assert.Null(Cryption.No2Mac("a!"));
        }

        [Fact]
        public void IapPurchaseInfoUrlParams()
        {
            // The receipt holds newlines, tabs, quotes and the characters + / =, and clientParam
            // is non-ASCII, so both encodings are tested on hard characters.
            var iap = new IapPurchaseInfo
            {
                transactionId = "T100", productId = "gem.pack.1",
                receipt = "{\n\t\"signature\" = \"AbC+/=\";\n}", clientId = "42", clientParam = "服务器1",
            };
            string plain = new IapPurchaseInfo { transactionId = "T", productId = "P", receipt = "R" }.ToUrlRequestParam(false);
            // Without encoding, the fields go out in a fixed key order, and empty client fields
            // still appear as empty values.
            Assert.Equal("tran=T&prod=P&recp=R&clid=&clpm=", plain);

            foreach (bool encode in new[] { true, false })
            {
                string s = iap.ToUrlRequestParam(encode);
                // With encoding on, the whole parameter string becomes lowercase hex pairs, so
                // nothing in it needs URL escaping.
                if (encode) Assert.Matches("^([0-9a-f]{2})+$", s);
                var back = new IapPurchaseInfo();
                Assert.True(back.FromUrlRequestParam(s, encode));
                Assert.Equal(iap.transactionId, back.transactionId);
                Assert.Equal(iap.productId, back.productId);
                Assert.Equal(iap.receipt, back.receipt);
                Assert.Equal(iap.clientId, back.clientId);
                Assert.Equal(iap.clientParam, back.clientParam);
            }
            // Text that is not valid hex makes the encoded parse return false.
            Assert.False(new IapPurchaseInfo().FromUrlRequestParam("zz", true));
        }

        [Fact]
        public void TableParsing()
        {
            var names = new Dictionary<int, string>();
            // The expected 3 comes from text that has a blank line between its two data rows and a
            // trailing line break, and row 2 is still read after the blank line.
            Assert.Equal(3, TableReader.ParseDictionary("id\tname\r\n1\tsword\r\n\r\n2\tshield\r\n", names));
            Assert.Equal("shield", names[2]);
            var quoted = new Dictionary<string, string>();
            TableReader.ParseDictionary("k\tv\r\nhello\t\"Hi, there\"", quoted);
            // Quotes around a cell are removed, even when the cell contains a comma.
            Assert.Equal("Hi, there", quoted["hello"]);
            var nested = new Dictionary<int, Dictionary<int, int>>();
            TableReader.ParseDictionary("a\tb\tc\r\n1\t2\t3\r\n1\t4\t5", nested);
            // For a nested dictionary, the first two columns are keys and the third is the value,
            // so rows sharing key 1 merge under one inner map.
            Assert.Equal(5, nested[1][4]);
            var words = new Dictionary<string, List<string>>();
            TableReader.ParseTutorialWords("k\tv\r\nt1\tone\r\nt1\ttwo", words);
            // Rows that repeat a key add to that key's list in file order.
            Assert.Equal(new[] { "one", "two" }, words["t1"]);
            Assert.Equal(0, TableReader.Parse("", (i, f) => { }));
            // A cell that cannot be read as the int key type throws FormatException.
            Assert.Throws<FormatException>(() => TableReader.ParseDictionary("h\th\r\nx\t1", new Dictionary<int, int>()));

            var dict = new Dictionary<int, int> { { 1, 10 }, { 2, 20 } };
            Assert.Equal("1,10,2,20", CommonFunction.Dict2String(dict));
            // A trailing comma is tolerated when parsing pairs back.
            Assert.Equal(dict, CommonFunction.String2Dict("1,10,2,20,"));
            Assert.Equal("3,4,5", CommonFunction.List2String(new List<int> { 3, 4, 5 }));
            // Empty items, including a leading one, are skipped.
            Assert.Equal(new List<int> { 3, 4, 5 }, CommonFunction.String2List(",3,4,,5"));

            var rows = new List<string>();
            // A row without a tab is skipped, and the third argument is handed to every row
            // callback; the header is passed to the callback as well.
            Assert.True(CommonFunction.LoadTableFromTxtSplitByTab("a\tb\r\nsingle\r\nc\td", (i, f, p) => rows.Add(f[0] + p), "!"));
            Assert.Equal(new[] { "a!", "c!" }, rows);
            // An exception from the row callback makes the loader return false instead of passing
            // the exception on.
            Assert.False(CommonFunction.LoadTableFromTxtSplitByTab("a\tb", (i, f, p) => { throw new Exception("bad"); }, null));
            // Null text also gives false.
            Assert.False(CommonFunction.LoadTableFromTxt(null, new[] { ',' }, (i, f, p) => { }, null));
        }

        [Fact]
        public void PropMgrPackRestoreAndAddRules()
        {
            var pm = new PropMgr { tableName = "role" };
            var log = new List<string>();
            // beforeSetProp gets the new total, not the amount added, together with the reason;
            // afterAddProp gets the amount added.
            pm.beforeSetProp = (n, v, r) => log.Add("set " + n + "=" + v + " " + r);
            pm.afterAddProp = (n, v, r) => log.Add("added " + n + "+" + v);
            pm.InitProp("name", "O'Neil");
            pm.InitProp("born", new DateTime(2015, 3, 4, 5, 6, 7));
            pm.AddProp("gold", 5, "quest");
            pm.AddProp("gold", 7, "sell");
            pm.AddProp("exp", 3000000000L, "boss");
            Assert.Equal(12, pm.GetIntProp("gold"));
            Assert.Equal(3000000000L, pm.GetInt64Prop("exp"));
            // The second gold add shows 12, which is 5 plus 7, in the set call and 7 in the added
            // call, and both hooks run for each AddProp in that order.
            Assert.Equal(new[] { "set gold=5 quest", "added gold+5", "set gold=12 sell", "added gold+7",
                "set exp=3000000000 boss", "added exp+3000000000" }, log);
            // Adding a long to an int property throws, and so does adding to a property that does
            // not exist; the failed add creates nothing and leaves gold at 12.
            Assert.ThrowsAny<Exception>(() => pm.AddProp("gold", 1L, "wrong type"));
            Assert.ThrowsAny<Exception>(() => pm.AddProp("title", "x", "not a number"));
            Assert.False(pm.properties.ContainsKey("title"));
            Assert.Equal(12, pm.GetIntProp("gold"));
            // Strings are quoted with single quotes doubled, dates are written as yyyy-MM-dd
            // HH:mm:ss in quotes, numbers are written bare, and an unknown name gives null.
            Assert.Equal("name='O''Neil'", pm.GetPropForDb("name"));
            Assert.Equal("born='2015-03-04 05:06:07'", pm.GetPropForDb("born"));
            Assert.Equal("gold=12", pm.GetPropForDb("gold"));
            Assert.Null(pm.GetPropForDb("none"));

            var copy = new PropMgr();
            copy.InitProp("gold", 1);
            copy.InitProp("extra", 9);
            // CopyFrom overwrites the shared keys and the table name but keeps keys that only the
            // target has, as extra shows.
            copy.CopyFrom(pm);
            Assert.Equal("role", copy.tableName);
            Assert.Equal(12, copy.properties["gold"]);
            Assert.Equal(3000000000L, copy.properties["exp"]);
            Assert.Equal("O'Neil", copy.GetStrProp("name"));
            Assert.Equal(new DateTime(2015, 3, 4, 5, 6, 7), copy.GetDateTimeProp("born"));
            Assert.Equal(9, copy.GetIntProp("extra"));
            Assert.True(copy.RemoveProp("extra"));
            // GetIntProp gives 0 for a property that has been removed.
            Assert.Equal(0, copy.GetIntProp("extra"));
        }

        [Fact]
        public void TimersAndEvents()
        {
            var tm = new TimerManager();
            var fired = new List<int>();
            // The middle argument is the number of repeats, so 0 fires once and 2 fires three
            // times; the two-argument form repeats until removed.
            int once = tm.AddTimer(100, 0, id => fired.Add(id));
            int thrice = tm.AddTimer(100, 2, id => fired.Add(id));
            int forever = tm.AddTimer(250, id => fired.Add(id));
            for (int i = 0; i < 5; i++) tm.Update(100);
            // Five ticks of 100: the first two timers fire on ticks 1 and 1 to 3, and the 250
            // timer fires on ticks 3 and 5. Its second firing is due at 500 and not counted again
            // from 300, and within one tick the timers fire in the order they were added.
            Assert.Equal(new[] { once, thrice, thrice, thrice, forever, forever }, fired);
            tm.RemoveTimer(forever);
            fired.Clear();
            // After the removal no timer is left, so ten more ticks fire nothing.
            for (int i = 0; i < 10; i++) tm.Update(100);
            Assert.Empty(fired);

            var ts = Timer.ToTimestamp(new DateTime(2020, 1, 2, 3, 4, 5));
            Assert.Equal(new DateTime(2020, 1, 2, 3, 4, 5), Timer.ToDateTime(ts));
            // Game time is five hours behind the converted time, so 03:04:05 becomes 22:04:05 of
            // the day before.
            Assert.Equal(new DateTime(2020, 1, 1, 22, 4, 5), Timer.ToGameDateTime(ts));
            Assert.Equal(ts, Timer.GameDateTimeToTimestamp(Timer.ToGameDateTime(ts)));
            Assert.Equal(20200102, Timer.GetDay(Timer.ToDay(20200102)));
            var r1 = new MyRandom(1234);
            var r2 = new MyRandom(234);
            for (int i = 0; i < 50; i++)
            {
                int n = r1.Next(10, 20);
                Assert.InRange(n, 10, 19);
                // Seeds 1234 and 234 are expected to give the same sequence, and Next keeps to the
                // half-open range 10 to 19.
                Assert.Equal(n, r2.Next(10, 20));
            }

            var em = new EventManager();
            var seen = new List<string>();
            InternalEventHandler second = e => seen.Add("b" + e);
            em.AddEventHandler(1, e => seen.Add("a" + e));
            em.AddEventHandler(1, second);
            em.AddEventHandler(2, e => { throw new Exception("boom"); });
            em.AddEvent(1);
            em.AddEvent(2);
            em.AddEvent(3);
            em.AddEvent(1);
            // AddEvent only queues the event; handlers run on ProcessEvent, in queue order and in
            // the order the handlers were added.
            Assert.Empty(seen);
            em.ProcessEvent();
            // The throwing handler for event 2 does not stop the later event 1, and event 3, which
            // has no handler, is skipped.
            Assert.Equal(new[] { "a1", "b1", "a1", "b1" }, seen);
            em.RemoveEventHandler(1, second);
            em.AddEvent(1);
            em.ProcessEvent();
            // Once the second handler is removed, only the first runs, so exactly one more entry
            // is added.
            Assert.Equal("a1", seen[4]);
            Assert.Equal(5, seen.Count);

            Assert.True(Comm.ValidUserId("hero1"));
            // A name of three letters, a name with an apostrophe, and null are all rejected.
            Assert.False(Comm.ValidUserId("abc"));
            Assert.False(Comm.ValidUserId("it's"));
            Assert.False(Comm.ValidUserId(null));
        }
    }
}
