/*
 * Drives FilesLogic against the database the way its callers do, and reads every change back
 * through the fetch methods. InsertFile and OneTimeSyncFiles take records as one string: records
 * are split by "?", and each record's fields by "*". The fields are a sequence number, the full
 * path, the size, the modified time and an IsFile flag, so "2*C:\Base\EltaTo\a.txt*12*...*1" is a
 * 12-byte file. Watcher changes go through SyncFilesInTableAndCloud as the XML list that Sync
 * builds. Each test registers its own user and computer, so rows from other tests never show up in
 * its fetches.
 */
using System;
using System.Data;
using System.Linq;
using System.Xml;
using BusinessLogic;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The file rows of a computer through FilesLogic, as the web service and the services use it:
    /// the "?"/"*" record lists, the watcher's changes, fetches, renames and modifications.
    /// </summary>
    public class FileTests
    {
        /// <summary>
        /// A new user with one new computer; returns UserID, ComputerID.
        /// </summary>
        public static int[] NewComputer(string strEltaToPath = @"C:\Base")
        {
            // A GUID in the mail ID gives each call its own user, so tests do not see each other's
            // rows.
            string strMailID = Guid.NewGuid().ToString("N") + "@test.example";
            int intUserID = Convert.ToInt32(new UserLogic().InsertUserFromWeb(strMailID, "pw", "cloud", "Ann", "Lee", "ann").Tables[0].Rows[0]["UserID"]);
            // RegisterComputer stores the base path, and the records' paths below it start with
            // that base, as in C:\Base\EltaTo\...
            int intComputerID = Convert.ToInt32(new ComputerLogic().RegisterComputer(intUserID, strEltaToPath).Tables[0].Rows[0]["ComputerID"]);
            return new[] { intUserID, intComputerID };
        }

        /// <summary>
        /// Sends one watcher change as XML. In these tests ChangeType is Created, Renamed or
        /// Deleted, and OldFullPath is filled only for a rename. The modified time and the base
        /// path are fixed. The affected FileID comes back in the result's second table.
        /// </summary>
        static DataSet Sync(int intComputerID, string strChangeType, string strOldPath, string strPath, int intIsFile, string strSize = "0")
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml("<Files><FileItem><ChangeType>" + strChangeType + "</ChangeType><OldFullPath>" + strOldPath + "</OldFullPath><FullPath>"
                + strPath + "</FullPath><FileSize>" + strSize + "</FileSize><FileModifiedDate>2026-03-04 05:06:07</FileModifiedDate><EltaToPath>C:\\Base</EltaToPath><IsFile>"
                + intIsFile + "</IsFile></FileItem></Files>");
            return new FilesLogic().SyncFilesInTableAndCloud(xmlDoc, intComputerID);
        }

        /// <summary>
        /// The FileName column of the first table in row order, used to compare whole listings at
        /// once.
        /// </summary>
        static string[] Names(DataSet ds)
        {
            return ds.Tables[0].Rows.Cast<DataRow>().Select(r => r["FileName"].ToString()).ToArray();
        }

        [Fact]
        public void InsertFile_RecordsAreFetchedByComputerUserAndFolder()
        {
            int[] arrIDs = NewComputer();
            FilesLogic objFiles = new FilesLogic();
            // Result rows follow record order: row 0 is the folder and row 1 is the file.
            DataSet ds = objFiles.InsertFile(1, @"1*C:\Base\EltaTo\docs*0*03/04/2026 05:06:07*0?2*C:\Base\EltaTo\docs\a.txt*12*03/04/2026 05:06:07*1", arrIDs[1], @"C:\Base", 1, false);
            int intFolderID = Convert.ToInt32(ds.Tables[0].Rows[0]["FileID"]);
            int intFileID = Convert.ToInt32(ds.Tables[0].Rows[1]["FileID"]);

            DataRow objRow = objFiles.FetchFiles(1, arrIDs[1], arrIDs[0]).Tables[0].Rows[1];
            // ModifiedDate comes back as a 14-digit string of day, month, four-digit year, hour,
            // minute and second, and FileSize comes back as a long.
            Assert.Equal(new object[] { intFileID, @"C:\Base\EltaTo\docs\a.txt", "04032026050607", 12L }, new[] { objRow["FileID"], objRow["FileName"], objRow["ModifiedDate"], objRow["FileSize"] });
            // Mode 2 with computer 0 still finds both rows through the user ID alone.
            Assert.Equal(2, objFiles.FetchFiles(2, 0, arrIDs[0]).Tables[0].Rows.Count);
            Assert.Equal(new[] { @"C:\Base\EltaTo\docs\a.txt" }, Names(objFiles.FetchFilesFromFolder(arrIDs[1], arrIDs[0], @"C:\Base\EltaTo\docs")));
            Assert.Equal(new[] { @"C:\Base\EltaTo\docs\a.txt" }, Names(objFiles.GetOwnerFilesForMobileService(arrIDs[1], arrIDs[0], @"C:\Base\EltaTo\docs")));
            // A different user ID gets nothing back for the same computer and folder.
            Assert.Empty(objFiles.GetOwnerFilesForMobileService(arrIDs[1], arrIDs[0] + 100000, @"C:\Base\EltaTo\docs").Tables[0].Rows);
            Assert.Equal(new[] { @"C:\Base\EltaTo\docs\a.txt" }, Names(objFiles.GetSharedFolderFiles(0, 0, arrIDs[0], arrIDs[1], @"C:\Base\EltaTo\docs", false)));
            Assert.Equal(false, objFiles.GetFileDetails(intFolderID).Tables[0].Rows[0]["IsFile"]);
            // FetchFilesDetails takes a comma-separated list of IDs and returns a row for each
            // one.
            Assert.Equal(new[] { intFolderID, intFileID }, objFiles.FetchFilesDetails(intFolderID + "," + intFileID).Tables[0].Rows.Cast<DataRow>().Select(r => (int)r["FileID"]).ToArray());
        }

        [Fact]
        public void InsertFile_KeepsOrOverwritesAKnownPathAndOnlyLooksUpWhenNotStoring()
        {
            int[] arrIDs = NewComputer();
            FilesLogic objFiles = new FilesLogic();
            // The fifth argument 1 stores the record. The last argument decides what happens when
            // the path is already known.
            int intFileID = Convert.ToInt32(objFiles.InsertFile(1, @"1*C:\Base\EltaTo\a.txt*1*03/04/2026 05:06:07*1", arrIDs[1], @"C:\Base", 1, false).Tables[0].Rows[0]["FileID"]);

            // The same path again with false returns the existing FileID, and the stored size
            // stays 1, not 5.
            Assert.Equal(intFileID, objFiles.InsertFile(1, @"1*C:\Base\EltaTo\a.txt*5*03/04/2026 05:06:07*1", arrIDs[1], @"C:\Base", 1, false).Tables[0].Rows[0]["FileID"]);
            Assert.Equal(1L, objFiles.GetFileDetails(intFileID).Tables[0].Rows[0]["FileSize"]);
            // With true the known row is overwritten, so its size becomes 5 under the same FileID.
            objFiles.InsertFile(1, @"1*C:\Base\EltaTo\a.txt*5*03/04/2026 05:06:07*1", arrIDs[1], @"C:\Base", 1, true);
            Assert.Equal(5L, objFiles.GetFileDetails(intFileID).Tables[0].Rows[0]["FileSize"]);
            // With 0 the path is only looked up. An unknown path gives a null FileID and adds no
            // row, so the computer still has exactly one row.
            Assert.Equal(DBNull.Value, objFiles.InsertFile(1, @"1*C:\Base\EltaTo\b.txt*5*03/04/2026 05:06:07*1", arrIDs[1], @"C:\Base", 0, false).Tables[0].Rows[0]["FileID"]);
            Assert.Single(objFiles.FetchFiles(1, arrIDs[1], arrIDs[0]).Tables[0].Rows);
        }

        [Fact]
        public void InsertFile_SharedFileGoesIntoItsParentFolderOnTheOwnersComputer()
        {
            int[] arrOwner = NewComputer();
            FilesLogic objFiles = new FilesLogic();
            // The owner's shared folder; its FileID is what a shared record refers to.
            int intFolderID = Convert.ToInt32(objFiles.InsertFile(1, @"1*C:\Base\EltaTo\shared\Docs*0*03/04/2026 05:06:07*0", arrOwner[1], @"C:\Base", 1, false).Tables[0].Rows[0]["FileID"]);

            // As 007 sends it: "<parent's FileID><path below the owner folder>".
            DataSet ds = objFiles.InsertFile(3, "1*" + intFolderID + @"\Docs\a.txt*2*03/04/2026 05:06:07 AM*1", 999999, "", 1, false);

            // Mode 3 resolves the parent's FileID to the owner's folder, so the row lands on the
            // owner's computer, not on the 999999 that was passed in. Its path is the parent of
            // that folder joined with \Docs\a.txt, which gives C:\Base\EltaTo\shared\Docs\a.txt.
            DataRow objRow = objFiles.GetFileDetails(Convert.ToInt32(ds.Tables[0].Rows[0]["FileID"])).Tables[0].Rows[0];
            Assert.Equal(new object[] { arrOwner[1], @"C:\Base\EltaTo\shared\Docs\a.txt", @"C:\Base\EltaTo\shared\Docs" }, new[] { objRow["ComputerID"], objRow["FileName"], objRow["FolderPath"] });
        }

        [Fact]
        public void OneTimeSyncFiles_AddsNewPathsUpdatesKnownOnesAndMarksMissingDeleted_DeleteFilesRemovesAll()
        {
            int[] arrIDs = NewComputer();
            FilesLogic objFiles = new FilesLogic();
            // gone.txt is stored now but is left out of the one-time list that follows.
            objFiles.InsertFile(1, @"1*C:\Base\EltaTo\a.txt*1*03/04/2026 05:06:07*1?2*C:\Base\EltaTo\gone.txt*1*03/04/2026 05:06:07*1", arrIDs[1], @"C:\Base", 1, false);

            // The list stands for the whole folder. a.txt is updated to 7 bytes, new.txt is added,
            // and gone.txt, which is missing from the list, no longer appears in FetchFiles.
            objFiles.OneTimeSyncFiles(1, @"1*C:\Base\EltaTo\a.txt*7*03/04/2026 05:06:07*1?2*C:\Base\EltaTo\new.txt*3*03/04/2026 05:06:07*1", arrIDs[1], @"C:\Base");

            DataTable dt = objFiles.FetchFiles(1, arrIDs[1], arrIDs[0]).Tables[0];
            Assert.Equal(new[] { @"C:\Base\EltaTo\a.txt", @"C:\Base\EltaTo\new.txt" }, dt.Rows.Cast<DataRow>().Select(r => r["FileName"].ToString()).ToArray());
            Assert.Equal(7L, dt.Rows[0]["FileSize"]);
            // Checked with a direct query on Files, so the assert covers the rows themselves and
            // not just what the fetches show.
            objFiles.DeleteFiles(arrIDs[1]);
            Assert.Empty(TestSupport.Query("SELECT FileID FROM Files WHERE ComputerID = @p0", arrIDs[1]));
        }

        [Fact]
        public void RenameFile_FileAndFolderWithWhatIsUnderIt_UpdateFileModifiedIsReadBack()
        {
            int[] arrIDs = NewComputer();
            FilesLogic objFiles = new FilesLogic();
            // A folder d, its subfolder s and the file s\a.txt; row 2 of the result is the file.
            DataSet ds = objFiles.InsertFile(1, @"1*C:\Base\EltaTo\d*0*03/04/2026 05:06:07*0?2*C:\Base\EltaTo\d\s*0*03/04/2026 05:06:07*0?3*C:\Base\EltaTo\d\s\a.txt*1*03/04/2026 05:06:07*1", arrIDs[1], @"C:\Base", 1, false);
            int intFileID = Convert.ToInt32(ds.Tables[0].Rows[2]["FileID"]);

            // A file is renamed by its FileID, with the last argument set to true.
            objFiles.RenameFile(intFileID, @"C:\Base\EltaTo\d\s\a.txt", @"C:\Base\EltaTo\d\s\b.txt", arrIDs[1], true);
            // A folder is renamed by path, with FileID 0 and false. Every row under d moves to e,
            // including the b.txt renamed just before.
            objFiles.RenameFile(0, @"C:\Base\EltaTo\d", @"C:\Base\EltaTo\e", arrIDs[1], false);
            // Sets the file's size to 9 and a new modified time, which reads back below as
            // "06052026070809".
            objFiles.UpdateFileModified(4, intFileID, arrIDs[1], 9, new DateTime(2026, 5, 6, 7, 8, 9));

            Assert.Equal(new[] { @"C:\Base\EltaTo\e", @"C:\Base\EltaTo\e\s", @"C:\Base\EltaTo\e\s\b.txt" }, Names(objFiles.FetchFiles(1, arrIDs[1], arrIDs[0])));
            Assert.Equal(new[] { @"C:\Base\EltaTo\e\s\b.txt" }, Names(objFiles.FetchFilesFromFolder(arrIDs[1], arrIDs[0], @"C:\Base\EltaTo\e\s")));
            DataRow objRow = objFiles.FetchFiles(1, arrIDs[1], arrIDs[0]).Tables[0].Rows[2];
            Assert.Equal(new object[] { 9L, "06052026070809" }, new[] { objRow["FileSize"], objRow["ModifiedDate"] });
        }

        [Fact]
        public void SyncFilesInTableAndCloud_CreatedRenamedDeleted_ReturnsTheFileIDInTheSecondTable()
        {
            int[] arrIDs = NewComputer();
            // The folder's FileID comes from the second table of the sync result.
            int intFolderID = Convert.ToInt32(Sync(arrIDs[1], "Created", "", @"C:\Base\EltaTo\d", 0).Tables[1].Rows[0]["FileID"]);
            int intFileID = Convert.ToInt32(Sync(arrIDs[1], "Created", "", @"C:\Base\EltaTo\d\a.txt", 1, "4").Tables[1].Rows[0]["FileID"]);

            // A folder rename returns the folder's own FileID and moves the file inside it along
            // with it.
            Assert.Equal(intFolderID, Sync(arrIDs[1], "Renamed", @"C:\Base\EltaTo\d", @"C:\Base\EltaTo\e", 0).Tables[1].Rows[0]["FileID"]);
            DataRow objRow = new FilesLogic().GetFileDetails(intFileID).Tables[0].Rows[0];
            // The file keeps the size and modified time sent when it was created; only its path
            // follows the folder.
            Assert.Equal(new object[] { @"C:\Base\EltaTo\e\a.txt", 4L, new DateTime(2026, 3, 4, 5, 6, 7) }, new[] { objRow["FileName"], objRow["FileSize"], objRow["ModifiedDate"] });

            // Deleting the folder hides both rows from FetchFiles and GetFileDetails.
            // GetFileDetailsForFileExists0 still returns the file's row, so the row stays in the
            // table.
            Assert.Equal(intFolderID, Sync(arrIDs[1], "Deleted", "", @"C:\Base\EltaTo\e", 0).Tables[1].Rows[0]["FileID"]);
            Assert.Empty(new FilesLogic().FetchFiles(1, arrIDs[1], arrIDs[0]).Tables[0].Rows);
            Assert.Single(new FilesLogic().GetFileDetailsForFileExists0(intFileID).Tables[0].Rows);
            Assert.Empty(new FilesLogic().GetFileDetails(intFileID).Tables[0].Rows);
        }

        [Fact]
        public void SharedFolderPaths_AndDeleteRequests_AreStoredAndReadBack()
        {
            int[] arrIDs = NewComputer();
            FilesLogic objFiles = new FilesLogic();
            int intFolderID = Convert.ToInt32(objFiles.InsertFile(1, @"1*C:\Base\EltaTo\docs*0*03/04/2026 05:06:07*0", arrIDs[1], @"C:\Base", 1, false).Tables[0].Rows[0]["FileID"]);
            objFiles.InsertSharedFolder(arrIDs[1], @"C:\Base\EltaTo\docs");
            // Adding the same path twice leaves a single shared-folder entry.
            objFiles.InsertSharedFolder(arrIDs[1], @"C:\Base\EltaTo\docs");
            Assert.Equal(new[] { @"C:\Base\EltaTo\docs" }, objFiles.FetchSharedFolder(arrIDs[1]).Tables[0].Rows.Cast<DataRow>().Select(r => r["SharedFolderPath"].ToString()).ToArray());
            // GetOwnerSharedFolders links the shared path back to the folder's FileID.
            Assert.Equal(intFolderID, objFiles.GetOwnerSharedFolders(arrIDs[1]).Tables[0].Rows[0]["FileID"]);

            // Delete requests go in as a table with FileID and ComputerID columns, one row per
            // request.
            DataTable dt = new DataTable();
            dt.Columns.Add("FileID", typeof(int));
            dt.Columns.Add("ComputerID", typeof(int));
            dt.Rows.Add(intFolderID, arrIDs[1]);
            // Each request comes back with the file's stored path and its new request ID.
            DataRow objRow = objFiles.InsertBSFileDeleteRequest(dt).Tables[0].Rows[0];
            Assert.Equal(@"C:\Base\EltaTo\docs", objRow["FilePath"]);
            int intRequestID = Convert.ToInt32(objRow["FileDeleteRequestID"]);
            // Marks the request as done; IsDeleted is then read straight from FileDeleteRequests.
            objFiles.UpdateBSFileDeleted(7, intRequestID);
            Assert.Equal(true, TestSupport.Query("SELECT IsDeleted FROM FileDeleteRequests WHERE FileDeleteRequestID = @p0", intRequestID)[0][0]);
        }
    }
}
