/*
 * Runs the built sync-files service end to end against a copied install folder. NewInstall
 * registers a fresh user and computer and writes their IDs and folder into Config.xml. Each test
 * then seeds server rows through ServerFile, the local MyFiles.xml or SharedFiles.xml, and the
 * watcher queue Files.xml, and calls RunUntil to run the service until a polled condition on those
 * files or the database holds. NewInstall and NewOwnerFolder set the instance fields that every
 * other helper reads, so they must run first. The checks read back the live Files rows of a
 * computer and the XML files the service rewrote.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using BusinessLogic;
using Xunit;

namespace Tests
{
    /// <summary>
    /// SyncFilesService (007) run as its user runs it: the built service under mono-service in its
    /// own copy of the install folder, with a user and computer registered through BusinessLogic
    /// and the file-watcher queue in Config/Files.xml. Paths take the code's own form,
    /// "&lt;EltaToPath&gt;\EltaTo\a.txt", as the file watcher writes them here as on Windows.
    /// </summary>
    public class SyncFilesTests
    {
        /// <summary>
        /// NewInstall sets these: strDir is the install copy, strEltaToPath is the folder
        /// registered for the computer, and strEltaTo is the EltaTo folder inside it.
        /// NewOwnerFolder sets strOwner.
        /// </summary>
        string strDir, strEltaToPath, strEltaTo, strOwner;
        /// <summary>
        /// The first two IDs belong to the user and computer under test. The owner computer and its
        /// UserComputerMapID are set only by NewOwnerFolder, and SharedEntry writes intOwnerMapID,
        /// so SharedEntry is valid only after that registration.
        /// </summary>
        int intUserID, intComputerID, intOwnerComputerID, intOwnerMapID;

        /// <summary>
        /// The defaults give an activated user with registration status "2". The mail-activation
        /// test passes "1" and false so that it starts from an unactivated user.
        /// </summary>
        void NewInstall(string strStatus = "2", bool blnActivated = true)
        {
            // Every Config path below is built from this folder, so each test works on the copy it
            // was given here.
            strDir = TestSupport.CopyInstall();
            strEltaToPath = Path.Combine(strDir, "home");
            strEltaTo = strEltaToPath + "\\EltaTo";
            // The EltaTo folder has to exist before the tests write into it through Disk;
            // File.WriteAllBytes does not create missing folders.
            Directory.CreateDirectory(Path.Combine(strEltaToPath, "EltaTo"));
            intUserID = NewUser("Sub", blnActivated);
            // The computer is registered with the same strEltaToPath that is written to Config.xml
            // below, so the server record and the service's setting name one folder.
            intComputerID = int.Parse(new ComputerLogic().RegisterComputer(intUserID, strEltaToPath, "Win").Tables[0].Rows[0]["ComputerID"].ToString());
            XDocument xDoc = XDocument.Load(Config("Config.xml"));
            // Each pair names an element of Config.xml whose value attribute is overwritten. The
            // element must already exist in the copied file, otherwise Element returns null and
            // the assignment throws.
            foreach (var objSetting in new[] { Tuple.Create("UserRegistrationStatus", strStatus), Tuple.Create("UserID", intUserID.ToString()), Tuple.Create("ComputerID", intComputerID.ToString()), Tuple.Create("EltaToPath", strEltaToPath) })
                xDoc.Root.Element(objSetting.Item1).Attribute("value").Value = objSetting.Item2;
            xDoc.Save(Config("Config.xml"));
        }

        /// <summary>
        /// Each call builds a new GUID address, so repeated runs do not reuse an e-mail. Mail
        /// activation is skipped when blnActivated is false.
        /// </summary>
        static int NewUser(string strNickName, bool blnActivated = true)
        {
            int intID = int.Parse(new UserLogic().InsertUserFromWeb(Guid.NewGuid().ToString("N") + "@test.example", "pw", "", "F", "L", strNickName).Tables[0].Rows[0]["UserID"].ToString());
            if (blnActivated)
                new UserLogic().UpdateMailActivation(intID);
            return intID;
        }

        string Config(string strName) { return Path.Combine(strDir, "Config", strName); }

        /// <summary>A path below the EltaTo folder.</summary>
        string Disk(string strRelative) { return strEltaTo + "\\" + strRelative; }

        /// <summary>
        /// The file holds intBytes zero bytes, because only its size matters. The tests expect 1500
        /// bytes to come back as FileSize 2 and 3000 as 3, so the stored size is not simply
        /// truncated.
        /// </summary>
        static void WriteFile(string strPath, int intBytes) { File.WriteAllBytes(strPath, new byte[intBytes]); }

        /// <summary>Files.xml as the file watcher writes it: EventType, OldName, NewName, IsFile.</summary>
        void QueueEvents(params string[][] arrItems)
        {
            // This overwrites Files.xml with one FileItem per array, reading a[0] to a[3] in that
            // order. Created and Deleted events pass "" as OldName.
            new XDocument(new XElement("Files", arrItems.Select(a => new XElement("FileItem",
                new XElement("EventType", a[0]), new XElement("OldName", a[1]), new XElement("NewName", a[2]), new XElement("IsFile", a[3]))))).Save(Config("Files.xml"));
        }

        /// <summary>Records a path of a computer on the server as 007 does; returns its FileID.</summary>
        static int ServerFile(int intComputerID, string strPath, string strEltaToPath, string strIsFile, DateTime dtModified)
        {
            XmlDocument xmlDoc = new XmlDocument();
            // The one-item change list is always ChangeType Created with FileSize 1.
            // FileModifiedDate is formatted yyyy-MM-dd HH:mm:ss, so seconds are the finest
            // precision.
            xmlDoc.LoadXml(new XElement("Files", new XElement("FileItem", new XElement("ChangeType", "Created"), new XElement("OldFullPath", ""),
                new XElement("FullPath", strPath), new XElement("FileSize", "1"), new XElement("FileModifiedDate", dtModified.ToString("yyyy-MM-dd HH:mm:ss")),
                new XElement("EltaToPath", strEltaToPath), new XElement("IsFile", strIsFile))).ToString());
            // Table 1 of the result carries the new row's FileID, and that table is the only one
            // read.
            return int.Parse(new FilesLogic().SyncFilesInTableAndCloud(xmlDoc, intComputerID).Tables[1].Rows[0]["FileID"].ToString());
        }

        /// <summary>The computer's live file rows: FileName to { FileID, FileSize, ModifiedDate }.</summary>
        System.Collections.Generic.Dictionary<string, object[]> ServerFiles(int intComputer)
        {
            // Deleted rows stay in Files with IsDeleted set, so they are filtered out.
            // ToDictionary throws on a duplicate FileName, which turns a path recorded twice into
            // a test failure.
            return TestSupport.Query("SELECT FileName, FileID, FileSize, ModifiedDate FROM Files WHERE ComputerID = @p0 AND IsDeleted = 0", intComputer)
                .ToDictionary(r => (string)r[0], r => new[] { r[1], r[2], r[3] });
        }

        XElement MyFile(string strPath)
        {
            // This returns null when the path is not listed. SingleOrDefault throws if the path is
            // listed twice.
            return XElement.Load(Config("MyFiles.xml")).Elements("FileItem").SingleOrDefault(e => (string)e.Element("FileName") == strPath);
        }

        /// <summary>
        /// The file is re-read on every call, so a polling condition sees each rewrite the service
        /// makes.
        /// </summary>
        bool QueueEmpty() { return !XElement.Load(Config("Files.xml")).Elements("FileItem").Any(); }

        /// <summary>
        /// An owner computer ("C:\Owner") whose folder Docs is shared, and its owner folder on this
        /// computer as 008 keeps it: the folder "Own (Shared)" and its SharedFiles.xml entries
        /// (owner entry, then path and OwnerFileID of each item below it; MyFile "1" marks the
        /// items named in arrMine).
        /// </summary>
        int[] NewOwnerFolder(string strOwnerBlocked, string[] arrMine, params string[] arrItems)
        {
            int intOwnerUserID = NewUser("Own");
            DataRow drComputer = new ComputerLogic().RegisterComputer(intOwnerUserID, "C:\\Owner", "Win").Tables[0].Rows[0];
            // Both IDs from the registration row are kept. ComputerID is used for server rows
            // under C:\Owner, and UserComputerMapID is what SharedEntry writes as UserComputerID.
            intOwnerComputerID = int.Parse(drComputer["ComputerID"].ToString());
            intOwnerMapID = int.Parse(drComputer["UserComputerMapID"].ToString());
            strOwner = strEltaTo + "\\Own (Shared)";
            // The owner folder's own entry comes first, with OwnerFileID 0 and MyFile "0".
            // strOwnerBlocked sets only this entry's Blocked value, and the item entries below are
            // written with Blocked "0".
            XElement xShared = new XElement("SharedFiles", SharedEntry(0, strOwner, "0", strOwnerBlocked));
            int[] arrIDs = new int[arrItems.Length];
            for (int i = 0; i < arrItems.Length; i++)
            {
                // An item counts as a file only when its name has an extension. So "\Docs\Sub" is
                // a folder and "\Docs\Sub\c.txt" is a file, and SharedEntry applies the same rule
                // for IsFile.
                string strIsFile = Path.HasExtension(arrItems[i]) ? "1" : "0";
                // The server row uses the owner's own path, with strOwner replaced by
                // C:\Owner\EltaTo. arrIDs keeps the FileIDs in argument order, so callers index
                // them by position.
                arrIDs[i] = ServerFile(intOwnerComputerID, "C:\\Owner\\EltaTo" + arrItems[i], "C:\\Owner", strIsFile, DateTime.Now);
                // MyFile is "1" only when the item string exactly matches an entry of arrMine.
                xShared.Add(SharedEntry(arrIDs[i], strOwner + arrItems[i], arrMine.Contains(arrItems[i]) ? "1" : "0", "0"));
                // Only folders are created on disk. File items get a server row and an XML entry
                // but no local file.
                if (strIsFile == "0")
                    Directory.CreateDirectory(strOwner + arrItems[i]);
            }
            xShared.Save(Config("SharedFiles.xml"));
            return arrIDs;
        }

        XElement SharedEntry(int intOwnerFileID, string strPath, string strMyFile, string strBlocked)
        {
            return new XElement("FileItem", new XElement("OwnerFileID", intOwnerFileID), new XElement("UserComputerID", intOwnerMapID),
                new XElement("FileName", strPath), new XElement("IsFile", Path.HasExtension(strPath) ? "1" : "0"), new XElement("MyFile", strMyFile),
                new XElement("Blocked", strBlocked), new XElement("XmlFileID", "1"));
        }

        /// <summary>
        /// Same lookup as MyFile, but against SharedFiles.xml; null when the path is absent.
        /// </summary>
        XElement SharedFile(string strPath)
        {
            return XElement.Load(Config("SharedFiles.xml")).Elements("FileItem").SingleOrDefault(e => (string)e.Element("FileName") == strPath);
        }

        /// <summary>
        /// strDir and intComputerID come from NewInstall, so every test calls that before running
        /// the service.
        /// </summary>
        void RunUntil(Func<bool> objCondition)
        {
            TestSupport.RunServiceUntil(strDir, "SyncFilesService.exe", intComputerID, objCondition);
        }

        [Fact]
        public void QueuedChanges_ReachTheServerAndMyFiles()
        {
            NewInstall();
            DateTime dtOld = new DateTime(2020, 1, 2, 3, 4, 5);
            int intRenamedID = ServerFile(intComputerID, Disk("a.txt"), strEltaToPath, "1", dtOld);
            int intDeletedID = ServerFile(intComputerID, Disk("old"), strEltaToPath, "0", dtOld);
            // MyFiles.xml is seeded to match the two server rows, with ModifiedDate being dtOld in
            // ddMMyyyyHHmmss form. The service therefore starts out knowing a.txt and old.
            new XDocument(new XElement("MyFiles",
                new XElement("FileItem", new XElement("FileID", intRenamedID), new XElement("FileName", Disk("a.txt")), new XElement("ModifiedDate", "02012020030405"), new XElement("FileSize", 1)),
                new XElement("FileItem", new XElement("FileID", intDeletedID), new XElement("FileName", Disk("old")), new XElement("ModifiedDate", "02012020030405"), new XElement("FileSize", 0)))).Save(Config("MyFiles.xml"));
            // a.txt is never written and old is never created: on disk the rename and the delete
            // have already happened, and only the queue still reports them.
            WriteFile(Disk("c.txt"), 1500);
            Directory.CreateDirectory(Disk("sub"));
            WriteFile(Disk("a2.txt"), 10);
            // The watcher may report one creation twice: MyFiles.xml lists it once (MyFile is a SingleOrDefault).
            QueueEvents(new[] { "Created", "", Disk("c.txt"), "1" }, new[] { "Created", "", Disk("c.txt"), "1" }, new[] { "Created", "", Disk("sub"), "0" },
                new[] { "Renamed", Disk("a.txt"), Disk("a2.txt"), "1" }, new[] { "Deleted", "", Disk("old"), "0" });

            // The wait needs three things: the queue drained, the new file listed once, and the
            // deleted folder dropped from MyFiles.xml.
            RunUntil(() => QueueEmpty() && MyFile(Disk("c.txt")) != null && MyFile(Disk("old")) == null);

            var dicServer = ServerFiles(intComputerID);
            // Ordinal order fixes the expected sequence a2.txt, c.txt, sub. Neither a.txt nor old
            // may remain as a live row.
            Assert.Equal(new[] { Disk("a2.txt"), Disk("c.txt"), Disk("sub") }, dicServer.Keys.OrderBy(s => s, StringComparer.Ordinal));
            // The rename keeps the server row, so a2.txt carries the FileID that a.txt had.
            Assert.Equal(intRenamedID, Convert.ToInt32(dicServer[Disk("a2.txt")][0]));
            // 1500 bytes on disk is expected as size 2 on the server.
            Assert.Equal(2L, Convert.ToInt64(dicServer[Disk("c.txt")][1]));
            XElement xC = MyFile(Disk("c.txt"));
            Assert.Equal(dicServer[Disk("c.txt")][0].ToString(), (string)xC.Element("FileID"));
            Assert.Equal("2", (string)xC.Element("FileSize"));
            // The local ModifiedDate is the disk's last-write time in ddMMyyyyHHmmss form, not the
            // time sent to the server.
            Assert.Equal(File.GetLastWriteTime(Disk("c.txt")).ToString("ddMMyyyyHHmmss"), (string)xC.Element("ModifiedDate"));
            Assert.NotNull(MyFile(Disk("sub")));
            Assert.Equal(intRenamedID.ToString(), (string)MyFile(Disk("a2.txt")).Element("FileID"));
            Assert.Null(MyFile(Disk("a.txt")));
        }

        [Fact]
        public void OwnerFolderChanges_ReachSharedFilesXmlAndTheServer()
        {
            NewInstall();
            // arrIDs follows the item order: 0 Docs, 1 Sub, 2 Sub\c.txt, 3 Gone, 4 Gone\g.txt.
            // Only Sub is marked MyFile.
            int[] arrIDs = NewOwnerFolder("0", new[] { "\\Docs\\Sub" }, "\\Docs", "\\Docs\\Sub", "\\Docs\\Sub\\c.txt", "\\Docs\\Gone", "\\Docs\\Gone\\g.txt");
            WriteFile(strOwner + "\\Docs\\new.txt", 2000);
            // The disk already shows Sub as Sub2, and the Renamed event queued below reports that
            // move.
            Directory.Move(strOwner + "\\Docs\\Sub", strOwner + "\\Docs\\Sub2");
            // A file and a folder created and then renamed before the queue was read.
            WriteFile(strOwner + "\\Docs\\Report.txt", 10);
            Directory.CreateDirectory(strOwner + "\\Docs\\Reports");
            QueueEvents(new[] { "Created", "", strOwner + "\\Docs\\new.txt", "1" }, new[] { "Renamed", strOwner + "\\Docs\\Sub", strOwner + "\\Docs\\Sub2", "0" },
                new[] { "Deleted", "", strOwner + "\\Docs\\Gone", "0" },
                new[] { "Created", "", strOwner + "\\Docs\\New Text Document.txt", "1" }, new[] { "Renamed", strOwner + "\\Docs\\New Text Document.txt", strOwner + "\\Docs\\Report.txt", "1" },
                new[] { "Created", "", strOwner + "\\Docs\\New folder", "0" }, new[] { "Renamed", strOwner + "\\Docs\\New folder", strOwner + "\\Docs\\Reports", "0" });

            // The wait needs the queue drained, new.txt added to SharedFiles.xml, and Gone removed
            // from it.
            RunUntil(() => QueueEmpty() && SharedFile(strOwner + "\\Docs\\new.txt") != null && SharedFile(strOwner + "\\Docs\\Gone") == null);

            // The created file is stored in the owner's shared folder on the owner's computer.
            XElement xNew = SharedFile(strOwner + "\\Docs\\new.txt");
            // OwnerFileID must equal the FileID of the row created on the owner computer, which is
            // found under the C:\Owner\EltaTo form of the path.
            Assert.Equal(ServerFiles(intOwnerComputerID)["C:\\Owner\\EltaTo\\Docs\\new.txt"][0].ToString(), (string)xNew.Element("OwnerFileID"));
            // The new entry must point at the owner's map ID, be a file, be marked as made here
            // with MyFile "1", and be unblocked.
            Assert.Equal(new[] { intOwnerMapID.ToString(), "1", "1", "0" }, new[] { "UserComputerID", "IsFile", "MyFile", "Blocked" }.Select(n => (string)xNew.Element(n)));
            // The rename goes to the owner and renames the entries below it; the delete removes the item and what is under it.
            Assert.Equal(arrIDs[1].ToString(), (string)SharedFile(strOwner + "\\Docs\\Sub2").Element("OwnerFileID"));
            // c.txt keeps its OwnerFileID after its parent folder is renamed.
            Assert.Equal(arrIDs[2].ToString(), (string)SharedFile(strOwner + "\\Docs\\Sub2\\c.txt").Element("OwnerFileID"));
            Assert.Null(SharedFile(strOwner + "\\Docs\\Sub"));
            Assert.Null(SharedFile(strOwner + "\\Docs\\Gone\\g.txt"));
            // The created-then-renamed items reach the owner and SharedFiles.xml under their final names.
            var dicOwner = ServerFiles(intOwnerComputerID);
            foreach (string strName in new[] { "\\Docs\\Report.txt", "\\Docs\\Reports" })
                Assert.Equal(dicOwner["C:\\Owner\\EltaTo" + strName][0].ToString(), (string)SharedFile(strOwner + strName).Element("OwnerFileID"));
            // The temporary names "New Text Document.txt" and "New folder" must reach neither the
            // owner's server rows nor SharedFiles.xml.
            Assert.DoesNotContain(dicOwner.Keys, k => k.Contains("New "));
            Assert.DoesNotContain(XElement.Load(Config("SharedFiles.xml")).Elements("FileItem"), e => ((string)e.Element("FileName")).Contains("New "));
            // Exactly one transfer row may exist for Sub from this computer.
            var lstTransfers = TestSupport.Query("SELECT ToComputerID, FullPath, NewFullPath, ChangeType, IsFile, PrevFolderFileID FROM SharedFilesTransfer WHERE OwnerFileID = @p0 AND FromComputerID = @p1", arrIDs[1], intComputerID);
            Assert.Single(lstTransfers);
            // The columns are compared as strings in order: the destination is the owner computer,
            // the paths are relative to the owner folder, the change type is 2 for this rename,
            // IsFile is false, and PrevFolderFileID is Docs' ID arrIDs[0].
            Assert.Equal(new object[] { intOwnerComputerID, "\\Docs\\Sub", "\\Docs\\Sub2", 2, false, arrIDs[0] }.Select(o => o.ToString()), lstTransfers[0].Select(o => o.ToString()));
        }

        [Fact]
        public void OwnerFolder_CreatedThenGonePathsAddNothingAndABlockedOwnerGetsNoServerCall()
        {
            NewInstall();
            // The owner folder entry starts blocked, and Docs is the owner's only server item.
            NewOwnerFolder("1", new string[0], "\\Docs");
            WriteFile(strOwner + "\\Docs\\b.txt", 10);
            // ghost.txt is created, renamed to ghost2.txt and deleted before the queue is read, so
            // neither name exists on disk; b.txt does exist.
            QueueEvents(new[] { "Created", "", strOwner + "\\Docs\\ghost.txt", "1" }, new[] { "Renamed", strOwner + "\\Docs\\ghost.txt", strOwner + "\\Docs\\ghost2.txt", "1" },
                new[] { "Deleted", "", strOwner + "\\Docs\\ghost2.txt", "1" }, new[] { "Created", "", strOwner + "\\Docs\\b.txt", "1" });

            RunUntil(() => SharedFile(strOwner + "\\Docs\\b.txt") != null);

            Assert.Null(SharedFile(strOwner + "\\Docs\\ghost.txt"));
            Assert.Null(SharedFile(strOwner + "\\Docs\\ghost2.txt"));
            // Under a blocked owner, b.txt gets an entry with OwnerFileID 0. The server check
            // below shows the owner still has only Docs.
            Assert.Equal("0", (string)SharedFile(strOwner + "\\Docs\\b.txt").Element("OwnerFileID"));
            Assert.Equal(new[] { "C:\\Owner\\EltaTo\\Docs" }, ServerFiles(intOwnerComputerID).Keys);
        }

        [Fact]
        public void ModifiedFile_IsReportedWithItsNewSizeAndDate()
        {
            NewInstall();
            WriteFile(Disk("m.txt"), 100);
            // The server row and the MyFiles.xml entry both hold size 1 and the seeded time, so
            // only the rewrite below differs from what was recorded.
            int intFileID = ServerFile(intComputerID, Disk("m.txt"), strEltaToPath, "1", new DateTime(2020, 1, 2, 3, 4, 5));
            new XDocument(new XElement("MyFiles", new XElement("FileItem", new XElement("FileID", intFileID), new XElement("FileName", Disk("m.txt")),
                new XElement("ModifiedDate", "02012020030405"), new XElement("FileSize", 1)))).Save(Config("MyFiles.xml"));
            // No queue event is written for this rewrite.
            WriteFile(Disk("m.txt"), 3000);
            DateTime dtModified = File.GetLastWriteTime(Disk("m.txt"));

            // 3000 bytes is expected as size "3".
            RunUntil(() => (string)MyFile(Disk("m.txt")).Element("FileSize") == "3");

            Assert.Equal(dtModified.ToString("ddMMyyyyHHmmss"), (string)MyFile(Disk("m.txt")).Element("ModifiedDate"));
            object[] arrRow = ServerFiles(intComputerID)[Disk("m.txt")];
            Assert.Equal(3L, Convert.ToInt64(arrRow[1]));
            // The server date is compared to the second, the precision of the yyyy-MM-dd HH:mm:ss
            // form.
            Assert.Equal(dtModified.ToString("yyyy-MM-dd HH:mm:ss"), ((DateTime)arrRow[2]).ToString("yyyy-MM-dd HH:mm:ss"));
        }

        [Fact]
        public void DiskAndServerDifferences_AreQueuedAndSynced()
        {
            NewInstall();
            // d.txt exists on disk only, and gone.txt exists on the server only.
            WriteFile(Disk("d.txt"), 10);
            ServerFile(intComputerID, Disk("gone.txt"), strEltaToPath, "1", DateTime.Now);
            // A shared owner folder's items are not this user's own files; an own folder renamed
            // keeps its items' FileIDs under the new path.
            NewOwnerFolder("0", new string[0], "\\Docs");
            WriteFile(strOwner + "\\Docs\\s1.txt", 10);
            // f1 and f1\x.txt exist only on the server. On disk they are already f2 and f2\x.txt,
            // and the one queued rename links the two.
            int intFolderID = ServerFile(intComputerID, Disk("f1"), strEltaToPath, "0", DateTime.Now);
            int intInsideID = ServerFile(intComputerID, Disk("f1\\x.txt"), strEltaToPath, "1", DateTime.Now);
            Directory.CreateDirectory(Disk("f2"));
            WriteFile(Disk("f2\\x.txt"), 10);
            QueueEvents(new[] { "Renamed", Disk("f1"), Disk("f2"), "0" });
            string[] arrExpected = { Disk("d.txt"), Disk("f2"), Disk("f2\\x.txt") };

            // In ordinal order the expected names are d.txt, f2, f2\x.txt. gone.txt must be
            // deleted, and the owner folder's s1.txt must not show up as this computer's file.
            RunUntil(() => QueueEmpty() && ServerFiles(intComputerID).Keys.OrderBy(s => s, StringComparer.Ordinal).SequenceEqual(arrExpected));

            Assert.NotNull(MyFile(Disk("d.txt")));
            Assert.DoesNotContain(XElement.Load(Config("MyFiles.xml")).Elements("FileItem"), e => ((string)e.Element("FileName")).Contains("Own (Shared)"));
            // The rename keeps both FileIDs, the folder's and the one of the file inside it.
            Assert.Equal(new[] { intFolderID, intInsideID }, new[] { Disk("f2"), Disk("f2\\x.txt") }.Select(n => Convert.ToInt32(ServerFiles(intComputerID)[n][0])));
            // FolderPath is the parent of each item: strEltaTo for d.txt, and the new f2 path for
            // x.txt.
            Assert.Equal(new[] { strEltaTo, Disk("f2") }, new[] { Disk("d.txt"), Disk("f2\\x.txt") }.Select(n => (string)TestSupport.Query(
                "SELECT FolderPath FROM Files WHERE ComputerID = @p0 AND FileName = @p1 AND IsDeleted = 0", intComputerID, n)[0][0]));
        }

        [Fact]
        public void EmptyMyFilesXml_IsRebuiltFromTheServer()
        {
            NewInstall();
            WriteFile(Disk("e.txt"), 10);
            DateTime dtModified = File.GetLastWriteTime(Disk("e.txt"));
            int intFileID = ServerFile(intComputerID, Disk("e.txt"), strEltaToPath, "1", dtModified);
            // MyFiles.xml is present but empty, not missing.
            File.WriteAllText(Config("MyFiles.xml"), "");

            RunUntil(() => MyFile(Disk("e.txt")) != null);

            XElement xE = MyFile(Disk("e.txt"));
            // The rebuilt entry takes its FileID, date and size from the server row that
            // ServerFile recorded.
            Assert.Equal(new[] { intFileID.ToString(), dtModified.ToString("ddMMyyyyHHmmss"), "1" }, new[] { "FileID", "ModifiedDate", "FileSize" }.Select(n => (string)xE.Element(n)));
        }

        [Fact]
        public void WaitingForMailActivation_SyncsNothingUntilActivated()
        {
            // The user starts unactivated, with registration status "1".
            NewInstall("1", false);
            WriteFile(Disk("w.txt"), 10);
            QueueEvents(new[] { "Created", "", Disk("w.txt"), "1" });
            // The service is started directly rather than through RunUntil, because the test must
            // act while it runs.
            Process objService = TestSupport.StartService(strDir, "SyncFilesService.exe");
            try
            {
                // During this fixed wait the service runs. Afterwards the queued event must still
                // be waiting and the server must hold no rows for this computer.
                System.Threading.Thread.Sleep(8000);
                Assert.False(QueueEmpty());
                Assert.Empty(ServerFiles(intComputerID));

                // Once activated, the pass goes on to start the other services through the Windows
                // Service Control Manager, which Mono does not have here: the error is logged and the
                // status stays "1" for the next tick.
                new UserLogic().UpdateMailActivation(intUserID);
                // WaitFor polls until an ErrorLog row for this computer with that method name
                // appears.
                Assert.True(TestSupport.WaitFor(() => TestSupport.Query("SELECT 1 FROM ErrorLog WHERE ComputerID = @p0 AND ErrorMethod = 'SyncFilesInTableAndCloud'", intComputerID).Count > 0));
            }
            finally
            {
                // The service is stopped in finally, so a failed assert does not leave it running.
                TestSupport.StopService(objService);
            }
            // After the stop, Config.xml still holds status "1" and no file reached the server.
            Assert.Equal("1", XDocument.Load(Config("Config.xml")).Root.Element("UserRegistrationStatus").Attribute("value").Value);
            Assert.Empty(ServerFiles(intComputerID));
        }

        [Fact]
        public void QueueRules_PowerPointSaveDeleteIsSkippedAndRenamesOfACreatedPathAreMerged()
        {
            NewInstall();
            // a.pptx, b.pptx and y.txt exist on disk. c.pptx exists only on the server, and x.txt
            // was never written.
            WriteFile(Disk("a.pptx"), 10);
            WriteFile(Disk("b.pptx"), 10);
            WriteFile(Disk("y.txt"), 10);
            // b.pptx is the target of the delete that must be skipped, so its row and FileID must
            // survive.
            int intKeptID = ServerFile(intComputerID, Disk("b.pptx"), strEltaToPath, "1", DateTime.Now);
            ServerFile(intComputerID, Disk("c.pptx"), strEltaToPath, "1", DateTime.Now);
            // A delete of a .ppt* file right after a created .ppt* file is an Office save and is
            // skipped; the rename of a created path is merged into it (marked "1234"); the last
            // delete follows a rename and is reported.
            QueueEvents(new[] { "Created", "", Disk("a.pptx"), "1" }, new[] { "Deleted", "", Disk("b.pptx"), "1" },
                new[] { "Created", "", Disk("x.txt"), "1" }, new[] { "Renamed", Disk("x.txt"), Disk("y.txt"), "1" },
                new[] { "Deleted", "", Disk("c.pptx"), "1" });

            RunUntil(() => QueueEmpty() && MyFile(Disk("y.txt")) != null);

            // In ordinal order the expected names are a.pptx, b.pptx, y.txt: c.pptx is deleted and
            // x.txt is absent.
            Assert.Equal(new[] { Disk("a.pptx"), Disk("b.pptx"), Disk("y.txt") }, ServerFiles(intComputerID).Keys.OrderBy(s => s, StringComparer.Ordinal));
            Assert.Equal(intKeptID, Convert.ToInt32(ServerFiles(intComputerID)[Disk("b.pptx")][0]));
            // Here IsDeleted is not filtered, so even a deleted row for x.txt would fail the
            // check.
            Assert.Empty(TestSupport.Query("SELECT 1 FROM Files WHERE ComputerID = @p0 AND FileName = @p1", intComputerID, Disk("x.txt")));
        }

        [Fact]
        public void UnreadableQueue_ReachesTheErrorLog()
        {
            NewInstall();
            // The truncated XML makes loading Files.xml fail.
            File.WriteAllText(Config("Files.xml"), "<Files><FileItem>");

            // The error row must carry this user and computer and the class and method names
            // given.
            RunUntil(() => TestSupport.Query("SELECT 1 FROM ErrorLog WHERE ComputerID = @p0 AND UserID = @p1 AND ErrorClass = 'Service - EltaToSyncFiles.cs' AND ErrorMethod = 'SyncFilesInTableAndCloud'", intComputerID, intUserID).Count > 0);
        }
    }
}
