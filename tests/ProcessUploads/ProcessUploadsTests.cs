/*
 * Runs the built upload-processing service end to end against the database and the transfer
 * service's storage folder, then checks the files it writes and the rows it updates. Each test
 * first calls NewInstall, which copies the install folder, registers a fresh user and computer,
 * and points the copy's Config.xml at them. Queue then writes an upload's bytes under Storage and
 * inserts its FileUploads row. RunUntil, or StartService with WaitFor, runs the service over that
 * copy until a condition holds. The assertions then read back files, Config text files and table
 * rows.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using BusinessLogic;
using BusinessLogic.EltatoWCFServiceRef;
using Xunit;

namespace Tests
{
    /// <summary>
    /// ProcessUploadsService (006) run as its user runs it: the built service under mono-service in
    /// its own copy of the install folder, a computer registered through BusinessLogic, uploads queued
    /// through FilesLogic with their bytes in the WCF transfer service stand-in's storage folder.
    /// </summary>
    public class ProcessUploadsTests
    {
        /// <summary>
        /// Root of the folder holding uploaded bytes; Stored appends /uploads/, strRun and the file
        /// name with its backslashes turned into slashes.
        /// </summary>
        const string Storage = "/tmp/eltato-wcf-storage";
        /// <summary>
        /// strRun is a fresh hex GUID for each test class instance, so the stored bytes of
        /// different tests land in different folders. strEltaTo is joined with a backslash, the
        /// same form the tests use for file names and paths sent to the service.
        /// </summary>
        string strDir, strEltaToPath, strEltaTo, strRun = Guid.NewGuid().ToString("N");
        /// <summary>
        /// Computer registered by NewInstall; Queue inserts uploads for it and RunUntil passes it
        /// to the service runner.
        /// </summary>
        int intComputerID;

        /// <summary>
        /// Must run before Queue, Config or RunUntil, since they all rely on strDir and
        /// intComputerID. It signs a user up through the web path, registers a computer with the
        /// EltaTo parent path, and rewrites three settings in the copied Config.xml so the service
        /// acts for that computer.
        /// </summary>
        void NewInstall()
        {
            strDir = TestSupport.CopyInstall();
            strEltaToPath = Path.Combine(strDir, "home");
            strEltaTo = strEltaToPath + "\\EltaTo";
            Directory.CreateDirectory(Path.Combine(strEltaToPath, "EltaTo"));
            int intUserID = int.Parse(new UserLogic().InsertUserFromWeb(Guid.NewGuid().ToString("N") + "@test.example", "pw", "", "F", "L", "up").Tables[0].Rows[0]["UserID"].ToString());
            intComputerID = int.Parse(new ComputerLogic().RegisterComputer(intUserID, strEltaToPath, "Win").Tables[0].Rows[0]["ComputerID"].ToString());
            XDocument xDoc = XDocument.Load(Config("Config.xml"));
            // Each named element must already exist in Config.xml with a value attribute;
            // otherwise Element or Attribute returns null and the assignment throws.
            foreach (var objSetting in new[] { Tuple.Create("UserID", intUserID.ToString()), Tuple.Create("ComputerID", intComputerID.ToString()), Tuple.Create("EltaToPath", strEltaToPath) })
                xDoc.Root.Element(objSetting.Item1).Attribute("value").Value = objSetting.Item2;
            xDoc.Save(Config("Config.xml"));
        }

        string Config(string strName) { return Path.Combine(strDir, "Config", strName); }

        /// <summary>Where the transfer service keeps the bytes of an upload of this test.</summary>
        string Stored(string strFileName) { return Storage + "/uploads/" + strRun + strFileName.Replace('\\', '/'); }

        /// <summary>
        /// Unseeded Random, so contents differ per call; tests only compare files against the
        /// returned array.
        /// </summary>
        static byte[] RandomBytes(int intLength)
        {
            byte[] arrData = new byte[intLength];
            new Random().NextBytes(arrData);
            return arrData;
        }

        /// <summary>
        /// Queues an upload to this computer as the server does (bytes stored unless null); returns its
        /// FileUploadID. Uploads up to ID 2097 travel compressed and encrypted: blnEncoded moves the row
        /// into the range asked for.
        /// </summary>
        int Queue(string strFileName, bool blnIsFile, byte[] arrData, bool? blnEncoded = null)
        {
            // The storage folder is created even when arrData is null, so bytes written later, as
            // in FailedDownload, have a folder to go into.
            Directory.CreateDirectory(Path.GetDirectoryName(Stored(strFileName)));
            if (arrData != null)
                File.WriteAllBytes(Stored(strFileName), arrData);
            int intID = int.Parse(new FilesLogic().InsertFileUpload(intComputerID, strFileName, null, blnIsFile, false, 1,
                "\\uploads\\" + strRun + strFileName, "\\transit" + strFileName, 0, 0).Tables[0].Rows[0]["FileUploadID"].ToString());
            // Renumbers only when blnEncoded is given and the new ID is on the wrong side of 2097.
            // For example, ID 2500 with blnEncoded true moves to the highest unused ID in 1..2097,
            // and ID 40 with blnEncoded false moves to max(2098, current highest ID + 1).
            if (blnEncoded.HasValue && (intID <= 2097) != blnEncoded.Value)
            {
                HashSet<int> setUsed = new HashSet<int>(TestSupport.Query("SELECT FileUploadID FROM FileUploads WHERE FileUploadID <= 2097").Select(r => Convert.ToInt32(r[0])));
                // Last throws when every ID from 1 to 2097 is already taken.
                int intNewID = blnEncoded.Value ? Enumerable.Range(1, 2097).Last(i => !setUsed.Contains(i))
                    : Math.Max(2098, Convert.ToInt32(TestSupport.Query("SELECT MAX(FileUploadID) FROM FileUploads")[0][0]) + 1);
                // The target ID was picked as unused (or above every existing one), so the key
                // update does not collide with another row.
                TestSupport.Query("UPDATE FileUploads SET FileUploadID = @p0 WHERE FileUploadID = @p1", intNewID, intID);
                intID = intNewID;
            }
            return intID;
        }

        /// <summary>The upload's UploadProcessed, StreamStatus and ErrorMessage.</summary>
        static object[] Upload(int intID)
        {
            // Indexing the first row throws when no row has that ID, so callers must pass an
            // upload that exists.
            return TestSupport.Query("SELECT UploadProcessed, StreamStatus, ErrorMessage FROM FileUploads WHERE FileUploadID = @p0", intID)[0];
        }

        static bool SameBytes(string strPath, byte[] arrData)
        {
            // False while the file is missing, so it can serve as a RunUntil condition before the
            // service has written anything.
            return File.Exists(strPath) && File.ReadAllBytes(strPath).SequenceEqual(arrData);
        }

        /// <summary>
        /// A missing Config file reads as empty text, so a wait for a list file to be empty also
        /// holds when it was never created.
        /// </summary>
        string Text(string strName) { return File.Exists(Config(strName)) ? File.ReadAllText(Config(strName)) : ""; }

        void RunUntil(Func<bool> objCondition)
        {
            // Runs ProcessUploadsService.exe from this install's copy for intComputerID until
            // objCondition returns true.
            TestSupport.RunServiceUntil(strDir, "ProcessUploadsService.exe", intComputerID, objCondition);
        }

        [Fact]
        public void QueuedFileAndFolder_AreWrittenRecordedAndFinished()
        {
            NewInstall();
            string strTarget = strEltaTo + "\\docs\\a.bin";
            XmlDocument xmlDoc = new XmlDocument();
            // The FileItem XML describes a newly created file, so the sync call gives the target a
            // Files row; its FileID comes from the second result table.
            xmlDoc.LoadXml(new XElement("Files", new XElement("FileItem", new XElement("ChangeType", "Created"), new XElement("OldFullPath", ""),
                new XElement("FullPath", strTarget), new XElement("FileSize", "1"), new XElement("FileModifiedDate", "2020-01-02 03:04:05"),
                new XElement("EltaToPath", strEltaToPath), new XElement("IsFile", "1"))).ToString());
            int intFileID = int.Parse(new FilesLogic().SyncFilesInTableAndCloud(xmlDoc, intComputerID).Tables[1].Rows[0]["FileID"].ToString());
            // MyFiles.xml lists that FileID with a stale ModifiedDate in ddMMyyyyHHmmss form,
            // which the service is expected to replace.
            new XElement("MyFiles", new XElement("FileItem", new XElement("FileID", intFileID), new XElement("FileName", strTarget),
                new XElement("ModifiedDate", "02012020030405"), new XElement("FileSize", 1))).Save(Config("MyFiles.xml"));
            byte[] arrData = RandomBytes(150000);
            // The folder upload carries no bytes. The file upload is moved above 2097, so its
            // stored bytes are fetched as they are.
            int intFolderID = Queue("\\docs", false, null);
            int intUploadID = Queue("\\docs\\a.bin", true, arrData, false);

            // Waits only on the file upload; the folder's UploadProcessed is asserted afterwards,
            // so the folder must already be finished by then.
            RunUntil(() => Convert.ToInt32(Upload(intUploadID)[0]) == 1);

            Assert.True(SameBytes(strTarget, arrData));
            Assert.Equal(1, Convert.ToInt32(Upload(intFolderID)[0]));
            DateTime dtWritten = File.GetLastWriteTime(strTarget);
            // The MyFiles.xml entry must now carry the written file's last-write time in the same
            // format.
            Assert.Equal(dtWritten.ToString("ddMMyyyyHHmmss"), (string)XElement.Load(Config("MyFiles.xml")).Element("FileItem").Element("ModifiedDate"));
            object[] arrServer = TestSupport.Query("SELECT FileSize, ModifiedDate FROM Files WHERE FileID = @p0", intFileID)[0];
            Assert.Equal(147L, Convert.ToInt64(arrServer[0]));
            // The server's Files row must also be updated, with a ModifiedDate within one second
            // of the local write time.
            Assert.True(Math.Abs((Convert.ToDateTime(arrServer[1]) - dtWritten).TotalSeconds) < 1);
        }

        [Fact]
        public void PartialFile_IsResumedWithTheRestOnly()
        {
            NewInstall();
            byte[] arrData = RandomBytes(100000);
            // Leaves the first 30000 of the 100000 bytes on disk, as a partly downloaded file
            // would be.
            File.WriteAllBytes(strEltaTo + "\\b.bin", arrData.Take(30000).ToArray());
            int intUploadID = Queue("\\b.bin", true, arrData);

            // Not listed in MyFiles.xml, the downloaded file is still marked finished.
            RunUntil(() => new FileInfo(strEltaTo + "\\b.bin").Length >= arrData.Length && Text("UploadStartedStreams.txt") == "" && Convert.ToInt32(Upload(intUploadID)[0]) == 1);

            Assert.True(SameBytes(strEltaTo + "\\b.bin", arrData));
        }

        [Fact]
        public void EarlyUpload_ArrivesEncodedAndIsWrittenDecoded()
        {
            NewInstall();
            byte[] arrData = RandomBytes(70000);
            // blnEncoded true moves the row to an ID of 2097 or below, where the bytes travel
            // compressed and encrypted, yet the file on disk must still equal arrData.
            Queue("\\c.bin", true, arrData, true);

            RunUntil(() => SameBytes(strEltaTo + "\\c.bin", arrData));
        }

        [Fact]
        public void StreamsStartedBeforeStop_AreReportedFailedAfterStartAndTakenAgain()
        {
            NewInstall();
            byte[] arrData = RandomBytes(1000);
            int intFirstID = Queue("\\d1.bin", true, arrData);
            int intSecondID = Queue("\\d2.bin", true, arrData);
            // Both streams are marked started on the server and listed, comma-terminated, in
            // UploadStartedStreams.txt, as a service stopped mid-download would leave them.
            new FilesLogic().UpdateBSUploadStreamStarted(intFirstID);
            new FilesLogic().UpdateBSUploadStreamStarted(intSecondID);
            File.WriteAllText(Config("UploadStartedStreams.txt"), intFirstID + "," + intSecondID + ",");
            // A started stream is not handed out again until it is reported failed.
            Assert.Empty(new FilesLogic().GetTopFileUpload(intComputerID).Tables[0].Rows);

            // After starting, the service must report the listed streams failed, empty the list
            // and download both files again.
            RunUntil(() => SameBytes(strEltaTo + "\\d1.bin", arrData) && SameBytes(strEltaTo + "\\d2.bin", arrData) && Text("UploadStartedStreams.txt") == "");

            // Neither upload may remain in the pending list once both have been written.
            Assert.Equal("", Text("PendingUploadStreams.txt"));
        }

        [Fact]
        public void CloudUploadAndDownload_GoThroughTheTransferService()
        {
            // No NewInstall here: the test goes through AmazonCloudStorage alone, under a fresh
            // cloud root so its paths differ between runs.
            string strCloudPath = "C:\\Cloud\\" + Guid.NewGuid().ToString("N");
            byte[] arrData = RandomBytes(80000);

            new AmazonCloudStorage().UploadFile(0, strCloudPath + "\\docs\\e.bin", strCloudPath, arrData);
            FileItemStream objItem = new AmazonCloudStorage().DownloadFileFromCloud(0, strCloudPath + "\\docs\\e.bin", strCloudPath);

            MemoryStream msData = new MemoryStream();
            // FileByteStream is copied out in full before it is compared with the uploaded bytes.
            objItem.FileByteStream.CopyTo(msData);
            Assert.Equal(arrData, msData.ToArray());
            Assert.True(new AmazonCloudStorage().IsFileExistsInCloud(strCloudPath + "\\docs\\e.bin", strCloudPath));
        }

        [Fact]
        public void FileNameOutsideEltaTo_IsRefusedAndItsErrorRecorded()
        {
            NewInstall();
            // The name climbs two levels above EltaTo. No bytes are stored, because the upload is
            // expected to be refused.
            int intUploadID = Queue("\\..\\..\\f.bin", true, null);

            // ErrorMessage reads as DBNull until the service records an error, and DBNull is not a
            // string, so the wait ends only once the message is written.
            RunUntil(() => Upload(intUploadID)[2] is string);

            Assert.Equal("The file name resolves to a location outside the eltato.", Upload(intUploadID)[2]);
            // Two levels above home\EltaTo is strDir, so that is where a file escaping EltaTo
            // would appear.
            Assert.False(File.Exists(Path.Combine(strDir, "f.bin")));
            // Exactly one ErrorLog row for this computer must name the upload class and method.
            Assert.Single(TestSupport.Query("SELECT 1 FROM ErrorLog WHERE ComputerID = @p0 AND ErrorClass = 'Service - EltaToProcessUploads.cs' AND ErrorMethod = 'ProcessUpload'", intComputerID));
        }

        [Fact]
        public void FailedDownload_IsPendingThenReportedAndTakenAgain()
        {
            NewInstall();
            byte[] arrData = RandomBytes(1000);
            // Queued with no stored bytes, so the service's first download attempt fails.
            int intUploadID = Queue("\\g.bin", true, null);
            // The service is started directly, not through RunUntil, because the bytes must be
            // added while it runs; finally stops it even when an assertion throws.
            Process objService = TestSupport.StartService(strDir, "ProcessUploadsService.exe");
            try
            {
                // The bytes are missing on the server, so the download fails into the pending list.
                Assert.True(TestSupport.WaitFor(() => Text("PendingUploadStreams.txt") == intUploadID + ","));
                // Supplying the bytes now lets the retry of the pending upload succeed.
                File.WriteAllBytes(Stored("\\g.bin"), arrData);

                Assert.True(TestSupport.WaitFor(() => SameBytes(strEltaTo + "\\g.bin", arrData)));
            }
            finally
            {
                TestSupport.StopService(objService);
            }
        }
    }
}
