/*
 * Runs the built shared-files service end to end on one or two install copies. Each Install gets
 * its own folder, user and computer, written into its Config.xml. Other users, their items, shares
 * and queued transfers are created directly through BusinessLogic, and the bytes a sender left are
 * placed under Storage/Transit, one file per transfer ID. RunUntil starts one service per Install,
 * waits up to 120 seconds for a condition, and stops them all even when the wait fails. The checks
 * read SharedFiles.xml entries by OwnerFileID and UserComputerID, the state columns of each
 * transfer, the tracking text files in Config, and the folders under each EltaTo.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using BusinessLogic;
using Xunit;

namespace Tests
{
    /// <summary>
    /// SyncSharedFilesService (008) run as its user runs it: the built service under mono-service in
    /// its own copy of the install folder; owners, shares and transfers made through BusinessLogic as
    /// the web site and the other computers' services make them; the bytes a sender left with the WCF
    /// transfer service stand-in in its transit folder.
    /// </summary>
    public class SyncSharedFilesTests
    {
        /// <summary>
        /// Transit under this root holds one file per transfer, named by its SharedFileTransferID.
        /// </summary>
        const string Storage = "/tmp/eltato-wcf-storage";
        /// <summary>
        /// Every SharedFiles.xml element name comes from this one object, so writes and lookups
        /// agree.
        /// </summary>
        static readonly ConfigurationClass objConf = new ConfigurationClass();

        /// <summary>
        /// One computer with the service installed: a copy of out/ whose Config.xml names a new user
        /// and computer, with an EltaTo folder.
        /// </summary>
        class Install
        {
            /// <summary>
            /// EltaTo is built with a backslash below Dir/home, the same form the tests use for
            /// every path inside it.
            /// </summary>
            public string Dir, EltaTo;
            public int UserID, ComputerID;

            public Install()
            {
                Dir = TestSupport.CopyInstall();
                string strEltaToPath = Path.Combine(Dir, "home");
                EltaTo = strEltaToPath + "\\EltaTo";
                Directory.CreateDirectory(Path.Combine(strEltaToPath, "EltaTo"));
                // The third value, the install's UserComputerMapID, is not kept.
                int[] arrIDs = NewUser("me", strEltaToPath);
                UserID = arrIDs[0];
                ComputerID = arrIDs[1];
                XDocument xDoc = XDocument.Load(Config("Config.xml"));
                // Only UserID, ComputerID and EltaToPath are set; every other Config.xml value
                // stays as copied.
                xDoc.Root.Element("UserID").Attribute("value").Value = UserID.ToString();
                xDoc.Root.Element("ComputerID").Attribute("value").Value = ComputerID.ToString();
                xDoc.Root.Element("EltaToPath").Attribute("value").Value = strEltaToPath;
                xDoc.Save(Config("Config.xml"));
            }

            public string Config(string strName) { return Path.Combine(Dir, "Config", strName); }

            public void WriteSharedFiles(params XElement[] arrItems)
            {
                // The file gets a UTF-8 declaration. With no items, an empty SharedFiles root is
                // still written.
                new XDocument(new XDeclaration("1.0", "utf-8", null), new XElement("SharedFiles", arrItems)).Save(Config("SharedFiles.xml"));
            }

            public List<XElement> SharedFiles() { return XDocument.Load(Config("SharedFiles.xml")).Root.Elements("FileItem").ToList(); }

            /// <summary>The SharedFiles.xml entry of an owner's item (0: the owner folder).</summary>
            public XElement Entry(int intOwnerFileID, int intUserComputerID)
            {
                // Both IDs are compared as decimal strings. FirstOrDefault returns the first
                // match, or null when none exists.
                return SharedFiles().FirstOrDefault(e => (string)e.Element(objConf.OwnerFileID) == intOwnerFileID.ToString()
                    && (string)e.Element(objConf.UsercomputerID) == intUserComputerID.ToString());
            }

            /// <summary>
            /// A missing file and an empty one both give "", so conditions treat them alike.
            /// </summary>
            public string Text(string strName) { return File.Exists(Config(strName)) ? File.ReadAllText(Config(strName)) : ""; }
        }

        /// <summary>
        /// IsFile is written as 1 or 0; MyFile and Blocked are written as given.
        /// </summary>
        static XElement Item(int intOwnerFileID, int intUserComputerID, string strFileName, bool blnIsFile, int intMyFile, int intBlocked)
        {
            return new XElement("FileItem", new XElement(objConf.OwnerFileID, intOwnerFileID), new XElement(objConf.UsercomputerID, intUserComputerID),
                new XElement(objConf.Filename, strFileName), new XElement(objConf.Isfile, blnIsFile ? 1 : 0), new XElement(objConf.Myfile, intMyFile),
                new XElement(objConf.Blocked, intBlocked), new XElement(objConf.Xmlfileid, "1"));
        }

        /// <summary>A new user with one computer: UserID, ComputerID, UserComputerMapID.</summary>
        static int[] NewUser(string strNickName, string strEltaToPath)
        {
            // A GUID address is made on each call, so users of different tests do not share an
            // e-mail.
            int intUserID = int.Parse(new UserLogic().InsertUserFromWeb(Guid.NewGuid().ToString("N") + "@test.example", "pw", "", "F", "L", strNickName).Tables[0].Rows[0]["UserID"].ToString());
            // Returned order is UserID, ComputerID, UserComputerMapID. Tests use index 1 for
            // server rows and transfers, and index 2 for SharedFiles.xml entries.
            DataRow objRow = new ComputerLogic().RegisterComputer(intUserID, strEltaToPath, "Win").Tables[0].Rows[0];
            return new[] { intUserID, int.Parse(objRow["ComputerID"].ToString()), int.Parse(objRow["UserComputerMapID"].ToString()) };
        }

        /// <summary>Stores an item of a computer as its file list does; returns its FileID.</summary>
        static int AddItem(int intComputerID, string strFileName, bool blnIsFile)
        {
            // Only the full name and the trailing 1 or 0 for file or folder vary between calls.
            // The first table of the result holds the new FileID.
            return int.Parse(new FilesLogic().InsertFile(1, "1*" + strFileName + "*1*2026-01-02 03:04:05*" + (blnIsFile ? "1" : "0"), intComputerID, "", 1, false).Tables[0].Rows[0]["FileID"].ToString());
        }

        static void Share(int intFileID, int intUserID)
        {
            // The subscriber is passed as a one-column table of UserIDs holding a single row.
            DataTable dtSubscribers = new DataTable();
            dtSubscribers.Columns.Add("UserID", typeof(int));
            dtSubscribers.Rows.Add(intUserID);
            new SubscriberLogic().InsertSubscriberFileMap(dtSubscribers, intFileID);
        }

        /// <summary>
        /// Queues a change of a shared item made on a computer, as 007 does; returns the transfer that
        /// goes to the computer given.
        /// </summary>
        static int Queue(int intFileID, int intFromComputerID, int intToComputerID, bool blnIsFile, int intChangeType, string strFullPath = "", string strNewFullPath = "")
        {
            // Each insert gets a new GUID key. Paths default to empty, which the create transfers
            // use.
            new SharedFilesLogic().InsertSharedFilesTransfer(intFileID, intFromComputerID, 0, strFullPath, strNewFullPath, blnIsFile, 0, 0, intChangeType, Guid.NewGuid().ToString("N"));
            // One insert can make transfers to several computers: the Send test queues once and
            // then finds rows to two subscribers. The row addressed to the computer given is
            // looked up here.
            return TransferTo(intFileID, intToComputerID);
        }

        static int TransferTo(int intFileID, int intToComputerID)
        {
            // MAX picks the newest transfer of the item to that computer, so a second change of
            // the same item returns the later row.
            return Convert.ToInt32(TestSupport.Query("SELECT MAX(SharedFileTransferID) FROM SharedFilesTransfer WHERE OwnerFileID = @p0 AND ToComputerID = @p1", intFileID, intToComputerID)[0][0]);
        }

        static string Transit(int intTransferID) { return Storage + "/Transit/" + intTransferID; }

        /// <summary>What the owner's service leaves with the transfer service when it sent a file.</summary>
        static void Sent(int intTransferID, byte[] arrData)
        {
            // The Transit folder is created if missing, then the bytes are written and the
            // transfer is marked sent.
            Directory.CreateDirectory(Storage + "/Transit");
            File.WriteAllBytes(Transit(intTransferID), arrData);
            new SharedFilesLogic().UpdateFileSent(intTransferID);
        }

        /// <summary>The transfer's IsSent, IsReceived, SendStatus and ReceiveStatus.</summary>
        static int[] State(int intTransferID)
        {
            // This reads the first row and fails if the transfer ID has none. Tests poll index 0
            // for sent, 1 for received, and 2 and 3 for the statuses.
            return TestSupport.Query("SELECT IsSent, IsReceived, SendStatus, ReceiveStatus FROM SharedFilesTransfer WHERE SharedFileTransferID = @p0", intTransferID)[0]
                .Select(o => Convert.ToInt32(o)).ToArray();
        }

        static byte[] RandomBytes(int intLength)
        {
            byte[] arrData = new byte[intLength];
            // Random content lets a byte comparison catch a shifted or partial copy.
            new Random().NextBytes(arrData);
            return arrData;
        }

        static void RunUntil(Func<bool> objCondition, params Install[] arrInstalls)
        {
            List<Process> lstServices = arrInstalls.Select(i => TestSupport.StartService(i.Dir, "SyncSharedFilesService.exe")).ToList();
            try
            {
                // On timeout, the message lists every ErrorLog row of each install's computer.
                Assert.True(TestSupport.WaitFor(objCondition, 120000), "the service did not get there; errors: " + string.Join(" | ", arrInstalls.SelectMany(i =>
                    TestSupport.Query("SELECT ErrorMethod, ErrorMessage FROM ErrorLog WHERE ComputerID = @p0", i.ComputerID)).Select(r => r[0] + ": " + r[1])));
            }
            finally
            {
                // Every started service is stopped, even after a failed wait.
                lstServices.ForEach(TestSupport.StopService);
            }
        }

        [Fact]
        public void OwnerFolders_AreCreatedForActiveOwnersAndBlockedOtherwise()
        {
            // objMe subscribes to two owners; objAlone subscribes to none.
            Install objMe = new Install(), objAlone = new Install();
            int[] arrAnn = NewUser("Ann", "C:\\ann"), arrBob = NewUser("Bob", "C:\\bob");
            Share(AddItem(arrAnn[1], "C:\\ann\\EltaTo\\Docs", false), objMe.UserID);
            Share(AddItem(arrBob[1], "C:\\bob\\EltaTo\\Work", false), objMe.UserID);
            // The second owner's computer is set to status 0.
            new PreferencesLogic().UpdateUserComputerMapStatus(arrBob[0], arrBob[1], 0);
            // A folder with the first owner's plain name already exists here, so the service has
            // to choose another name.
            Directory.CreateDirectory(objMe.EltaTo + "\\Ann (Shared)");
            // Both installs start with an entry for the second owner; objAlone's file also holds
            // an item entry.
            objMe.WriteSharedFiles(Item(0, arrBob[2], objMe.EltaTo + "\\Bob (Shared)", false, 0, 0));
            objAlone.WriteSharedFiles(Item(0, arrBob[2], objAlone.EltaTo + "\\Bob (Shared)", false, 0, 0),
                Item(7, arrBob[2], objAlone.EltaTo + "\\Bob (Shared)\\Work", false, 0, 0));

            RunUntil(() => objMe.Entry(0, arrAnn[2]) != null && (string)objMe.Entry(0, arrBob[2]).Element(objConf.Blocked) == "1"
                && objAlone.SharedFiles().All(e => (string)e.Element(objConf.Blocked) == "1"), objMe, objAlone);

            XElement objAnn = objMe.Entry(0, arrAnn[2]);
            // The taken name gets the suffix _1 before " (Shared)".
            Assert.Equal(objMe.EltaTo + "\\Ann_1 (Shared)", (string)objAnn.Element(objConf.Filename));
            Assert.Equal("0", (string)objAnn.Element(objConf.Blocked));
            Assert.True(Directory.Exists(objMe.EltaTo + "\\Ann_1 (Shared)"));
            // No folder is created for the second owner.
            Assert.False(Directory.Exists(objMe.EltaTo + "\\Bob (Shared)"));
        }

        [Fact]
        public void SharedFolder_WithStatusOneAgain_IsUnblocked()
        {
            Install objMe = new Install();
            int[] arrAnn = NewUser("Ann", "C:\\ann");
            int intDocs = AddItem(arrAnn[1], "C:\\ann\\EltaTo\\Docs", false), intWork = AddItem(arrAnn[1], "C:\\ann\\EltaTo\\Work", false);
            Share(intDocs, objMe.UserID);
            Share(intWork, objMe.UserID);
            // Work's share status is set to 0 for this subscriber; Docs stays shared.
            new SubscriberLogic().UpdateSubscriberFileMapShare(objMe.UserID, objMe.ComputerID, intWork, 0);
            string strOwner = objMe.EltaTo + "\\Ann (Shared)";
            // Docs starts blocked and Work unblocked, and the wait expects the two swapped.
            objMe.WriteSharedFiles(Item(0, arrAnn[2], strOwner, false, 0, 0), Item(intDocs, arrAnn[2], strOwner + "\\Docs", false, 0, 1),
                Item(intWork, arrAnn[2], strOwner + "\\Work", false, 0, 0));

            RunUntil(() => (string)objMe.Entry(intDocs, arrAnn[2]).Element(objConf.Blocked) == "0"
                && (string)objMe.Entry(intWork, arrAnn[2]).Element(objConf.Blocked) == "1", objMe);
        }

        [Fact]
        public void Send_StreamsToTheTransferServiceResumingOrUploadsToTheCloud_AndMarksSent()
        {
            Install objMe = new Install();
            // Owner to subscriber: Docs\a.txt of this computer, to one subscriber and to one who keeps
            // his files on the cloud; the transfer service already holds 1000 bytes of it.
            string strDocs = objMe.EltaTo + "\\Docs";
            // a.txt is large, so resuming from an offset shows in the bytes.
            byte[] arrA = RandomBytes(200000), arrN = RandomBytes(3000);
            Directory.CreateDirectory(strDocs);
            File.WriteAllBytes(strDocs + "\\a.txt", arrA);
            int intDocs = AddItem(objMe.ComputerID, strDocs, false), intA = AddItem(objMe.ComputerID, strDocs + "\\a.txt", true);
            // MyFiles.xml maps intA to its local path.
            new XElement("MyFiles", new XElement("FileItem", new XElement("FileID", intA), new XElement("FileName", strDocs + "\\a.txt"))).Save(objMe.Config("MyFiles.xml"));
            int[] arrSue = NewUser("Sue", "C:\\sue"), arrCloud = NewUser("Cy", "C:\\cy");
            // This subscriber keeps its files on the cloud.
            new PreferencesLogic().UpdateCloudPref(arrCloud[0], 1);
            Share(intDocs, arrSue[0]);
            Share(intDocs, arrCloud[0]);
            // A single Queue call makes a transfer to each subscriber, and the cloud subscriber's
            // row is looked up on its own.
            int intToSue = Queue(intA, objMe.ComputerID, arrSue[1], true, 1), intToCloud = TransferTo(intA, arrCloud[1]);
            Directory.CreateDirectory(Storage + "/Transit");
            // The transit file already holds 1000 zero bytes.
            File.WriteAllBytes(Transit(intToSue), new byte[1000]);
            // Subscriber to owner: n.txt made here in Pat's shared folder Proj.
            int[] arrPat = NewUser("Pat", "C:\\pat");
            int intProj = AddItem(arrPat[1], "C:\\pat\\EltaTo\\Proj", false), intN = AddItem(arrPat[1], "C:\\pat\\EltaTo\\Proj\\n.txt", true);
            Share(intProj, objMe.UserID);
            string strOwner = objMe.EltaTo + "\\Pat (Shared)";
            Directory.CreateDirectory(strOwner + "\\Proj");
            File.WriteAllBytes(strOwner + "\\Proj\\n.txt", arrN);
            objMe.WriteSharedFiles(Item(0, arrPat[2], strOwner, false, 0, 0), Item(intProj, arrPat[2], strOwner + "\\Proj", false, 0, 0),
                Item(intN, arrPat[2], strOwner + "\\Proj\\n.txt", true, 1, 0));
            int intToPat = Queue(intN, objMe.ComputerID, arrPat[1], true, 1);
            // The transfer to the owner must start from an empty transit slot.
            File.Delete(Transit(intToPat)); // nothing of it held yet (not a file of an earlier database)

            RunUntil(() => State(intToSue)[0] == 1 && State(intToCloud)[0] == 1 && State(intToPat)[0] == 1, objMe);

            // The first 1000 bytes stay zero and the rest are a.txt from byte 1000 on, 200000
            // bytes in all, which shows the send resumed at the offset held.
            Assert.Equal(new byte[1000].Concat(arrA.Skip(1000)), File.ReadAllBytes(Transit(intToSue)));
            Assert.Equal(arrN, File.ReadAllBytes(Transit(intToPat)));
            Assert.Equal(1, State(intToCloud)[1]);
            // The cloud copy sits under the cloud subscriber's computer ID and the path relative
            // to EltaTo.
            Assert.Equal(arrA, new AmazonCloudStorage().DownloadFile(0, "\\" + arrCloud[1] + "\\Docs\\a.txt", ""));
            // That copy is recorded for the cloud subscriber's computer, not as the owner's file on the
            // cloud: a later change of a.txt waits to be streamed to Sue.
            Assert.Equal(0, Convert.ToInt32(TestSupport.Query("SELECT AvailableOnCloud FROM Files WHERE FileID = @p0", intA)[0][0]));
            Assert.Equal(1, Convert.ToInt32(TestSupport.Query("SELECT AvailableOnCloud FROM Files WHERE ComputerID = @p0 AND FileName = @p1", arrCloud[1], "C:\\cy\\EltaTo\\Docs\\a.txt")[0][0]));
            int intLater = Queue(intA, objMe.ComputerID, arrSue[1], true, 1);
            // The later transfer starts neither sent nor marked as from the cloud.
            Assert.Equal(new[] { 0, 0 }, TestSupport.Query("SELECT IsSent, FromCloud FROM SharedFilesTransfer WHERE SharedFileTransferID = @p0", intLater)[0].Select(o => Convert.ToInt32(o)));
        }

        [Fact]
        public void Receive_CreatesRenamesAndDeletesInTheSharedFolder_AndMarksReceived()
        {
            Install objMe = new Install();
            int[] arrOlga = NewUser("Olga", "C:\\olga");
            string strO = "C:\\olga\\EltaTo";
            // notes and e are files with no extension.
            int intA = AddItem(arrOlga[1], strO + "\\a.txt", true), intDocs = AddItem(arrOlga[1], strO + "\\Docs", false),
                intB = AddItem(arrOlga[1], strO + "\\Docs\\b.txt", true), intC = AddItem(arrOlga[1], strO + "\\c.txt", true),
                intNotes = AddItem(arrOlga[1], strO + "\\notes", true), intE = AddItem(arrOlga[1], strO + "\\e", true);
            foreach (int intID in new[] { intA, intDocs, intC, intNotes, intE })
                Share(intID, objMe.UserID);
            // c.txt is marked available on the cloud, so its bytes come from the upload below and
            // no Sent call is made for it.
            new FilesLogic().UpdateAvailableOnCloud(intC, true);
            string strOwner = objMe.EltaTo + "\\Olga (Shared)";
            Directory.CreateDirectory(strOwner);
            // Names taken here, with and without an extension; an older, longer copy of c.txt; e,
            // received before, is renamed to a name taken here.
            foreach (string strName in new[] { "a.txt", "notes", "f" })
                File.WriteAllText(strOwner + "\\" + strName, "mine");
            File.WriteAllBytes(strOwner + "\\c.txt", RandomBytes(8000));
            File.WriteAllText(strOwner + "\\e", "e");
            objMe.WriteSharedFiles(Item(0, arrOlga[2], strOwner, false, 0, 0), Item(intC, arrOlga[2], strOwner + "\\c.txt", true, 0, 0),
                Item(intE, arrOlga[2], strOwner + "\\e", true, 0, 0));
            byte[] arrA = RandomBytes(150000), arrB = RandomBytes(100), arrC = RandomBytes(5000);
            // The upload key is the owner's computer ID followed by the path relative to EltaTo.
            new AmazonCloudStorage().UploadFileWithStream(0, "\\" + arrOlga[1] + "\\c.txt", "", new MemoryStream(arrC));
            // Transfers in order: create a.txt, create Docs, create b.txt, rename Docs to Docs2,
            // delete b.txt under Docs2, create c.txt, create notes with b's bytes, rename e to f.
            List<int> lstIDs = new List<int>();
            lstIDs.Add(Queue(intA, arrOlga[1], objMe.ComputerID, true, 1));
            Sent(lstIDs[0], arrA);
            lstIDs.Add(Queue(intDocs, arrOlga[1], objMe.ComputerID, false, 1));
            lstIDs.Add(Queue(intB, arrOlga[1], objMe.ComputerID, true, 1));
            Sent(lstIDs[2], arrB);
            lstIDs.Add(Queue(intDocs, arrOlga[1], objMe.ComputerID, false, 2, "\\Docs", "\\Docs2"));
            lstIDs.Add(Queue(intB, arrOlga[1], objMe.ComputerID, true, 3, "\\Docs2\\b.txt"));
            lstIDs.Add(Queue(intC, arrOlga[1], objMe.ComputerID, true, 1));
            lstIDs.Add(Queue(intNotes, arrOlga[1], objMe.ComputerID, true, 1));
            Sent(lstIDs[6], arrB);
            lstIDs.Add(Queue(intE, arrOlga[1], objMe.ComputerID, true, 2, "\\e", "\\f"));

            // Every received stream, from the transfer service or the cloud, leaves the started list.
            RunUntil(() => lstIDs.All(i => State(i)[1] == 1) && objMe.Text("SharedReceiveStarted.txt") == "", objMe);

            Assert.Equal("mine", File.ReadAllText(strOwner + "\\a.txt"));
            // a.txt is taken here, so the received copy becomes a_1.txt and the entry records that
            // name.
            Assert.Equal(arrA, File.ReadAllBytes(strOwner + "\\a_1.txt"));
            Assert.Equal(strOwner + "\\a_1.txt", (string)objMe.Entry(intA, arrOlga[2]).Element(objConf.Filename));
            // The transit file is removed once received.
            Assert.False(File.Exists(Transit(lstIDs[0])));
            Assert.True(Directory.Exists(strOwner + "\\Docs2") && !Directory.Exists(strOwner + "\\Docs"));
            Assert.Equal(strOwner + "\\Docs2", (string)objMe.Entry(intDocs, arrOlga[2]).Element(objConf.Filename));
            Assert.False(File.Exists(strOwner + "\\Docs2\\b.txt"));
            Assert.Null(objMe.Entry(intB, arrOlga[2]));
            // The older, longer local c.txt is replaced by the 5000 cloud bytes.
            Assert.Equal(arrC, File.ReadAllBytes(strOwner + "\\c.txt"));
            // notes is taken, so the copy goes to notes_1; with no extension, the suffix goes at
            // the end of the name.
            Assert.Equal(arrB, File.ReadAllBytes(strOwner + "\\notes_1"));
            // The rename finds f taken, so e moves to f_1 and the local f is left untouched.
            Assert.Equal("e", File.ReadAllText(strOwner + "\\f_1"));
            Assert.Equal(strOwner + "\\f_1", (string)objMe.Entry(intE, arrOlga[2]).Element(objConf.Filename));
            Assert.Equal("mine", File.ReadAllText(strOwner + "\\f"));
        }

        [Fact]
        public void StreamsStartedBeforeTheStop_AreReportedFailedAfterTheNextStart()
        {
            Install objMe = new Install();
            int[] arrOlga = NewUser("Olga", "C:\\olga"), arrSue = NewUser("Sue", "C:\\sue");
            int intF = AddItem(arrOlga[1], "C:\\olga\\EltaTo\\f.txt", true), intD = AddItem(arrOlga[1], "C:\\olga\\EltaTo\\D", false);
            Share(intF, arrSue[0]);
            Share(intD, arrSue[0]);
            int intSend = Queue(intF, arrOlga[1], arrSue[1], true, 1), intReceive = Queue(intD, arrOlga[1], arrSue[1], false, 1);
            // Both transfers are marked started and listed in the started files, as if the service
            // had stopped mid-stream.
            new SharedFilesLogic().UpdateBSSendStreamStarted(intSend);
            new SharedFilesLogic().UpdateBSReceiveStreamStarted(intReceive);
            File.WriteAllText(objMe.Config("SharedSendStarted.txt"), intSend + ",");
            File.WriteAllText(objMe.Config("SharedReceiveStarted.txt"), intReceive + ",");

            // The wait needs SendStatus of the send and ReceiveStatus of the receive to reach 2.
            RunUntil(() => State(intSend)[2] == 2 && State(intReceive)[3] == 2, objMe);

            // All four tracking files must end empty, including the two pending lists.
            foreach (string strName in new[] { "SharedSendStarted.txt", "SharedReceiveStarted.txt", "PendingSendSharedStreams.txt", "PendingReceiveSharedStreams.txt" })
                Assert.Equal("", objMe.Text(strName));
        }

        [Theory]
        [InlineData("")]
        [InlineData("<SharedFiles><FileItem><OwnerFi")]
        public void EmptyOrCorruptSharedFilesXml_IsRewritten(string strContent)
        {
            Install objMe = new Install();
            int[] arrAnn = NewUser("Ann", "C:\\ann");
            Share(AddItem(arrAnn[1], "C:\\ann\\EltaTo\\Docs", false), objMe.UserID);
            // The content is either nothing or XML cut off inside an element name.
            File.WriteAllText(objMe.Config("SharedFiles.xml"), strContent);

            // The wait passes once the rewritten file holds the owner's folder entry.
            RunUntil(() => objMe.Entry(0, arrAnn[2]) != null, objMe);
        }

        [Fact]
        public void TransferPathOutsideTheEltaToFolder_IsRefused()
        {
            // With no owner folder (the owner is not active), the item goes under the owner's
            // nickname; a path that climbs out of the EltaTo folder is refused and logged.
            Install objMe = new Install();
            int[] arrOlga = NewUser("Olga", "C:\\olga");
            int intDocs = AddItem(arrOlga[1], "C:\\olga\\EltaTo\\Docs", false);
            Share(intDocs, objMe.UserID);
            new PreferencesLogic().UpdateUserComputerMapStatus(arrOlga[0], arrOlga[1], 0);
            int intInside = Queue(intDocs, arrOlga[1], objMe.ComputerID, false, 1);
            // The second transfer carries a relative path with two parent steps.
            int intOutside = Queue(intDocs, arrOlga[1], objMe.ComputerID, false, 1, "\\..\\..\\evil");

            RunUntil(() => State(intInside)[1] == 1 && TestSupport.Query("SELECT 1 FROM ErrorLog WHERE ComputerID = @p0 AND ErrorMethod = 'ReceiveFileFromTransferServer' AND ErrorMessage LIKE 'Path is outside the eltato%'", objMe.ComputerID).Count > 0, objMe);

            // The valid transfer lands under a folder named for the owner, without " (Shared)".
            Assert.True(Directory.Exists(objMe.EltaTo + "\\Olga\\Docs"));
            Assert.Equal(0, State(intOutside)[1]);
            // Nothing is created at home/evil, where the climbing path points.
            Assert.False(Directory.Exists(Path.Combine(objMe.Dir, "home", "evil")));
        }

        [Fact]
        public void ItemCreatedHere_IsNotReceivedBack()
        {
            Install objMe = new Install();
            int[] arrOlga = NewUser("Olga", "C:\\olga");
            int intDocs = AddItem(arrOlga[1], "C:\\olga\\EltaTo\\Docs", false), intN = AddItem(arrOlga[1], "C:\\olga\\EltaTo\\Docs\\n.txt", true);
            Share(intDocs, objMe.UserID);
            string strOwner = objMe.EltaTo + "\\Olga (Shared)";
            Directory.CreateDirectory(strOwner + "\\Docs");
            File.WriteAllText(strOwner + "\\Docs\\n.txt", "mine");
            objMe.WriteSharedFiles(Item(0, arrOlga[2], strOwner, false, 0, 0), Item(intDocs, arrOlga[2], strOwner + "\\Docs", false, 0, 0),
                Item(intN, arrOlga[2], strOwner + "\\Docs\\n.txt", true, 1, 0));
            // The received bytes differ from the local n.txt, which its entry marks as MyFile "1".
            int intID = Queue(intN, arrOlga[1], objMe.ComputerID, true, 1);
            Sent(intID, new byte[] { 1, 2, 3 });

            RunUntil(() => State(intID)[1] == 1, objMe);

            Assert.Equal("mine", File.ReadAllText(strOwner + "\\Docs\\n.txt"));
            // Only n.txt is present; no renamed copy was written beside it.
            Assert.Equal(new[] { "n.txt" }, Directory.GetFiles(strOwner + "\\Docs").Select(Path.GetFileName));
        }
    }
}
