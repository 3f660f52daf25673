/*
 * Drives sharing, subscribers, contacts and groups through the BusinessLogic classes against the
 * database, using TestSupport.Query for direct inserts and checks on tables. NewScene builds the
 * common start for each test: an owner and a subscriber with one computer each, a folder tree
 * inserted straight into Files, and a subscriber mapping on the top folder. Tests queue
 * SharedFilesTransfer rows and read them back through GetSharedFilesTransferData, where table 2
 * holds what a computer must send and table 3 what it must receive. Update calls then mark those
 * rows started, failed, sent or received. One test also needs cloud storage on a local port and
 * returns early without it.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using BusinessLogic;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Shared files, subscribers, contacts and groups through BusinessLogic, as the web site and the
    /// sync services call it. Each test makes its own owner, subscriber, computers and shared files.
    /// </summary>
    public class SharedFilesTests
    {
        /// <summary>
        /// Path segment placed between a cloud subscriber's computer ID and the owner's source key
        /// when a shared cloud file is copied; one test builds that key by hand to read the copy.
        /// </summary>
        const string Marker = "20ABC855-AC95-4B43-91A7-39E5EF0A8F10_SHAREDFOLDERROOT";

        /// <summary>
        /// An owner whose folder Wörk\Docs (with Docs\Sub and Docs\Sub\a.txt) is shared with a
        /// subscriber; the non-ASCII name checks that paths are cut by characters, not bytes.
        /// </summary>
        class Scene
        {
            /// <summary>
            /// OwnerMapID is the owner's UserComputerMapID, which transfer rows report under
            /// UserComputerID.
            /// </summary>
            public int OwnerID, OwnerComputerID, OwnerMapID, SubscriberID, SubscriberComputerID, FolderID, SubFolderID, FileID;
            /// <summary>
            /// EltaTo is the owner's Windows-style root, C:\Data&lt;OwnerComputerID&gt;\EltaTo, and
            /// the shared tree lies below it.
            /// </summary>
            public string OwnerNick, EltaTo;
        }

        /// <summary>
        /// Random hex local part, so each call gives a different address.
        /// </summary>
        static string NewMail() { return Guid.NewGuid().ToString("N") + "@test.example"; }

        /// <summary>
        /// Returns the new UserID; a mail is generated unless one is passed.
        /// </summary>
        static int NewUser(string strNick, string strMail = null)
        {
            return Convert.ToInt32(new UserLogic().InsertUserFromWeb(strMail ?? NewMail(), "pw", "", "First", "Last", strNick).Tables[0].Rows[0]["UserID"]);
        }

        /// <summary>
        /// Registers the computer with a random short root path. The whole row is returned because
        /// callers need both ComputerID and UserComputerMapID.
        /// </summary>
        static DataRow NewComputer(int intUserID)
        {
            return new ComputerLogic().RegisterComputer(intUserID, "C:\\T" + Guid.NewGuid().ToString("N").Substring(0, 8)).Tables[0].Rows[0];
        }

        /// <summary>
        /// Inserts the Files row directly instead of through sync. LAST_INSERT_ID in the same batch
        /// returns the ID of this insert on this connection.
        /// </summary>
        static int NewFile(int intComputerID, string strFileName, bool blnIsFile, bool blnOnCloud = false)
        {
            return Convert.ToInt32(TestSupport.Query("INSERT INTO Files (ComputerID, FileName, IsFile, AvailableOnCloud, CreatedDate) VALUES (@p0, @p1, @p2, @p3, NOW()); SELECT LAST_INSERT_ID()",
                intComputerID, strFileName, blnIsFile, blnOnCloud)[0][0]);
        }

        /// <summary>
        /// A table-valued parameter: int columns c1..cN, one row per array.
        /// </summary>
        static DataTable Tvp(params int[][] arrRows)
        {
            // The column count comes from the first row, so at least one row must be passed and
            // every row must have that length.
            DataTable dt = new DataTable();
            for (int i = 0; i < arrRows[0].Length; i++)
                dt.Columns.Add("c" + (i + 1), typeof(int));
            foreach (int[] arrRow in arrRows)
                dt.Rows.Add(arrRow.Cast<object>().ToArray());
            return dt;
        }

        /// <summary>
        /// The subscriber is mapped to the top folder Docs only; Sub and a.txt are expected to be
        /// shared through it.
        /// </summary>
        static Scene NewScene()
        {
            Scene s = new Scene();
            s.OwnerNick = "Owner" + Guid.NewGuid().ToString("N").Substring(0, 8);
            s.OwnerID = NewUser(s.OwnerNick);
            DataRow drOwner = NewComputer(s.OwnerID);
            s.OwnerComputerID = Convert.ToInt32(drOwner["ComputerID"]);
            s.OwnerMapID = Convert.ToInt32(drOwner["UserComputerMapID"]);
            // Including the owner's computer ID keeps roots apart between scenes.
            s.EltaTo = "C:\\Data" + s.OwnerComputerID + "\\EltaTo";
            s.SubscriberID = NewUser("Subscriber");
            s.SubscriberComputerID = Convert.ToInt32(NewComputer(s.SubscriberID)["ComputerID"]);
            // Wörk sits above the shared folder, so transfer paths start at \Docs; the one-time
            // sync test checks where that cut falls.
            s.FolderID = NewFile(s.OwnerComputerID, s.EltaTo + "\\Wörk\\Docs", false);
            s.SubFolderID = NewFile(s.OwnerComputerID, s.EltaTo + "\\Wörk\\Docs\\Sub", false);
            s.FileID = NewFile(s.OwnerComputerID, s.EltaTo + "\\Wörk\\Docs\\Sub\\a.txt", true);
            new SubscriberLogic().InsertSubscriberFileMapFromAddPage(Tvp(new[] { s.SubscriberID }), s.FolderID);
            return s;
        }

        /// <summary>
        /// Each call fetches the whole transfer data again, so a check sees the state after the
        /// last update. Table 2 is what the computer must send; table 3 is what it must receive.
        /// </summary>
        static DataTable ToSend(int intUserID, int intComputerID) { return new SharedFilesLogic().GetSharedFilesTransferData(intUserID, intComputerID).Tables[2]; }
        static DataTable ToReceive(int intUserID, int intComputerID) { return new SharedFilesLogic().GetSharedFilesTransferData(intUserID, intComputerID).Tables[3]; }
        /// <summary>
        /// Reads the first row's transfer ID and throws when the table is empty.
        /// </summary>
        static int ID(DataTable dt) { return int.Parse(dt.Rows[0]["SharedFileTransferID"].ToString()); }

        [Fact]
        public void OneTimeSync_QueuesTheSharedItemsParentsFirst_AndTheTransferDataHasFourResultSets()
        {
            Scene s = NewScene();
            SharedFilesLogic objLogic = new SharedFilesLogic();
            // Called twice on purpose: the count of three below shows that the second call queued
            // nothing new.
            objLogic.OneTimeSyncOwnersAndSharedFolders(s.SubscriberID, s.SubscriberComputerID);
            objLogic.OneTimeSyncOwnersAndSharedFolders(s.SubscriberID, s.SubscriberComputerID);
            // Three rows, one each for Docs, Sub and a.txt, all addressed to the subscriber's
            // computer.
            Assert.Equal(3L, TestSupport.Query("SELECT COUNT(*) FROM SharedFilesTransfer WHERE ToComputerID = @p0", s.SubscriberComputerID)[0][0]);

            DataSet ds = objLogic.GetSharedFilesTransferData(s.SubscriberID, s.SubscriberComputerID);
            // Table 0 lists the owner, table 1 the shared item, and table 2 is empty because the
            // subscriber has nothing to send.
            Assert.Equal(4, ds.Tables.Count);
            DataRow drOwner = Assert.Single(ds.Tables[0].Rows.Cast<DataRow>());
            Assert.Equal(s.OwnerMapID.ToString(), drOwner["UserComputerMapID"].ToString());
            Assert.Equal("1", drOwner["Status"].ToString());
            Assert.Equal(s.OwnerNick, drOwner["NickName"].ToString());
            DataRow drShared = Assert.Single(ds.Tables[1].Rows.Cast<DataRow>());
            Assert.Equal(s.FolderID.ToString(), drShared["FileID"].ToString());
            Assert.Equal("1", drShared["SharedStatus"].ToString());
            Assert.Empty(ds.Tables[2].Rows);

            // Only the top of the tree is offered at first: Docs, with PrevFolderFileID 0 and
            // FullPath cut to \Docs, while FullPathFromFileTable keeps the owner's full path.
            DataRow dr = ds.Tables[3].Rows[0];
            Assert.Equal("1", dr["ChangeType"].ToString());
            Assert.Equal("False", dr["IsFile"].ToString());
            Assert.Equal("1", dr["IsOwnerToSubscriber"].ToString());
            Assert.Equal(s.FolderID.ToString(), dr["OwnerFileID"].ToString());
            Assert.Equal("0", dr["PrevFolderFileID"].ToString());
            Assert.Equal("\\Docs", dr["FullPath"].ToString());
            Assert.Equal(s.EltaTo + "\\Wörk\\Docs", dr["FullPathFromFileTable"].ToString());
            Assert.Equal(s.OwnerMapID.ToString(), dr["UserComputerID"].ToString());
            Assert.Equal(s.OwnerNick, dr["Nickname"].ToString());
            Assert.Equal(s.OwnerComputerID.ToString(), dr["FromComputerID"].ToString());
            Assert.Equal(s.SubscriberComputerID.ToString(), dr["ToComputerID"].ToString());
            Assert.Equal("0", dr["FromCloud"].ToString());

            // Marking Docs received releases Sub, whose PrevFolderFileID is Docs' FileID, so a
            // child waits until its parent folder is received.
            objLogic.UpdateFileReceived(ID(ds.Tables[3]));
            DataTable dtNext = ToReceive(s.SubscriberID, s.SubscriberComputerID);
            Assert.Equal("\\Docs\\Sub", dtNext.Rows[0]["FullPath"].ToString());
            Assert.Equal(s.FolderID.ToString(), dtNext.Rows[0]["PrevFolderFileID"].ToString());
            objLogic.UpdateFileReceived(ID(dtNext));

            // The file waits for the owner's computer to send it.
            Assert.Empty(ToReceive(s.SubscriberID, s.SubscriberComputerID).Rows);
            // a.txt waits in the owner's send table rather than the subscriber's receive table;
            // its parent is Sub.
            DataTable dtSend = ToSend(s.OwnerID, s.OwnerComputerID);
            Assert.Equal(s.FileID.ToString(), dtSend.Rows[0]["OwnerFileID"].ToString());
            Assert.Equal("True", dtSend.Rows[0]["IsFile"].ToString());
            Assert.Equal("\\Docs\\Sub\\a.txt", dtSend.Rows[0]["FullPath"].ToString());
            Assert.Equal(s.SubFolderID.ToString(), dtSend.Rows[0]["PrevFolderFileID"].ToString());
        }

        [Fact]
        public void SendAndReceive_StreamsStartedAndFailed_SentStatus_PendingSubscribers()
        {
            Scene s = NewScene();
            SharedFilesLogic objLogic = new SharedFilesLogic();
            objLogic.OneTimeSyncOwnersAndSharedFolders(s.SubscriberID, s.SubscriberComputerID);
            // Receives Docs and then Sub, which leaves a.txt as the owner's only pending send.
            objLogic.UpdateFileReceived(ID(ToReceive(s.SubscriberID, s.SubscriberComputerID)));
            objLogic.UpdateFileReceived(ID(ToReceive(s.SubscriberID, s.SubscriberComputerID)));
            int intID = ID(ToSend(s.OwnerID, s.OwnerComputerID));

            // A started send stream hides the row from the send table until the stream is reported
            // failed.
            objLogic.UpdateBSSendStreamStarted(intID);
            Assert.Empty(ToSend(s.OwnerID, s.OwnerComputerID).Rows);
            // Failed send streams are passed as a comma-separated string, here the row's ID
            // followed by 0.
            objLogic.UpdateBSSendStreamFailed(intID + ",0");
            Assert.Equal(intID, ID(ToSend(s.OwnerID, s.OwnerComputerID)));
            // A failed stream does not count as sent.
            Assert.Equal("False", objLogic.CheckFileSentStatus(intID).Tables[0].Rows[0]["FileSentStatus"].ToString());

            // Once the row is sent, it moves from the owner's send table to the subscriber's
            // receive table, with one subscriber still pending.
            objLogic.UpdateFileSent(intID);
            Assert.Empty(ToSend(s.OwnerID, s.OwnerComputerID).Rows);
            Assert.Equal("True", objLogic.CheckFileSentStatus(intID).Tables[0].Rows[0]["FileSentStatus"].ToString());
            Assert.Equal(intID, ID(ToReceive(s.SubscriberID, s.SubscriberComputerID)));
            Assert.Equal(1, objLogic.CheckPendingSubscribersToReceiveFile(intID));

            // Receive streams go through the same started and failed cycle; this failed list is a
            // single ID.
            objLogic.UpdateBSReceiveStreamStarted(intID);
            Assert.Empty(ToReceive(s.SubscriberID, s.SubscriberComputerID).Rows);
            objLogic.UpdateBSReceiveStreamFailed(intID.ToString());
            Assert.Equal(intID, ID(ToReceive(s.SubscriberID, s.SubscriberComputerID)));

            // Receiving brings the pending count to zero and empties the receive table.
            objLogic.UpdateFileReceived(intID);
            Assert.Equal(0, objLogic.CheckPendingSubscribersToReceiveFile(intID));
            Assert.Empty(ToReceive(s.SubscriberID, s.SubscriberComputerID).Rows);
        }

        [Fact]
        public void InsertTransfer_OwnerChangesGoToEveryActiveSubscriberComputer_SubscriberChangesToTheOwner()
        {
            Scene s = NewScene();
            SharedFilesLogic objLogic = new SharedFilesLogic();
            // Adds a second subscriber computer and a user who is mapped to Docs and then set to
            // share 0; that user's computer must get no row.
            int intSecondComputer = Convert.ToInt32(NewComputer(s.SubscriberID)["ComputerID"]);
            int intBlockedID = NewUser("Blocked");
            NewComputer(intBlockedID);
            new SubscriberLogic().InsertSubscriberFileMapFromAddPage(Tvp(new[] { intBlockedID }), s.FolderID);
            new SubscriberLogic().UpdateSubscriberFileMapShare(intBlockedID, s.OwnerComputerID, s.FolderID, 0);

            // Created on the owner's computer: one upload for both computers of the subscriber.
            int intNewFile = NewFile(s.OwnerComputerID, s.EltaTo + "\\Wörk\\Docs\\b.txt", true);
            // ChangeType 1 from the owner's computer with empty paths: the logic derives
            // \Docs\b.txt from the Files row and writes one row per active subscriber computer.
            objLogic.InsertSharedFilesTransfer(intNewFile, s.OwnerComputerID, 0, "", "", true, 0, 0, 1, "1");
            // The first row is the one the owner sends; every row, including this one, carries its
            // ID as SavedFileID.
            int intMaster = ID(ToSend(s.OwnerID, s.OwnerComputerID));
            var lstRows = TestSupport.Query("SELECT ToComputerID, FullPath, PrevFolderFileID, SavedFileID, IsOwnerToSubscriber FROM SharedFilesTransfer WHERE OwnerFileID = @p0 ORDER BY SharedFileTransferID", intNewFile);
            // In ID order the rows go to the subscriber's first and then second computer, and none
            // goes to the blocked user's computer.
            Assert.Equal(new[] { s.SubscriberComputerID, intSecondComputer }, lstRows.Select(r => (int)r[0]));
            Assert.All(lstRows, r => Assert.Equal(new object[] { "\\Docs\\b.txt", s.FolderID, intMaster, 1 }, r.Skip(1).ToArray()));
            objLogic.UpdateFileSent(intMaster);
            // With the sent row marked, both subscriber computers are counted as pending through
            // that row's ID.
            Assert.Equal(2, objLogic.CheckPendingSubscribersToReceiveFile(intMaster));
            Assert.Equal(intNewFile.ToString(), ToReceive(s.SubscriberID, s.SubscriberComputerID).Rows[0]["OwnerFileID"].ToString());

            // Renamed on the subscriber's computer, as 007 sends it: only the owner's computer applies it.
            objLogic.InsertSharedFilesTransfer(s.FileID, s.SubscriberComputerID, s.OwnerMapID, "\\Docs\\Sub\\a.txt", "\\Docs\\Sub\\c.txt", true, 0, s.SubFolderID, 2, "2");
            DataTable dtOwner = ToReceive(s.OwnerID, s.OwnerComputerID);
            Assert.Equal("2", dtOwner.Rows[0]["ChangeType"].ToString());
            Assert.Equal("0", dtOwner.Rows[0]["IsOwnerToSubscriber"].ToString());
            Assert.Equal("\\Docs\\Sub\\c.txt", dtOwner.Rows[0]["NewFullPath"].ToString());
            // FullPathFromFileTable still holds the owner's current a.txt path, while NewFullPath
            // holds the renamed relative path.
            Assert.Equal(s.EltaTo + "\\Wörk\\Docs\\Sub\\a.txt", dtOwner.Rows[0]["FullPathFromFileTable"].ToString());
            // UpdatePrevFolderFileID overwrites the stored value, which is then read straight back
            // from the table.
            objLogic.UpdatePrevFolderFileID(ID(dtOwner), 77);
            Assert.Equal(77, TestSupport.Query("SELECT PrevFolderFileID FROM SharedFilesTransfer WHERE SharedFileTransferID = @p0", ID(dtOwner))[0][0]);

            // Deleted on the owner's computer: nothing to send, the path taken from the file row.
            objLogic.InsertSharedFilesTransfer(s.SubFolderID, s.OwnerComputerID, 0, "", "", false, 0, 0, 3, "3");
            var lstDelete = TestSupport.Query("SELECT FullPath, IsSent FROM SharedFilesTransfer WHERE OwnerFileID = @p0 AND ChangeType = 3", s.SubFolderID);
            Assert.Equal(2, lstDelete.Count);
            Assert.All(lstDelete, r => Assert.Equal(new object[] { "\\Docs\\Sub", true }, r));
        }

        [Fact]
        public void Receive_WaitsForTheEarlierFileToBeSent_AndASendErrorSkipsIt()
        {
            Scene s = NewScene();
            SharedFilesLogic objLogic = new SharedFilesLogic();
            int intNewFile = NewFile(s.OwnerComputerID, s.EltaTo + "\\Wörk\\Docs\\b.txt", true);
            // b.txt is queued first and needs sending; the folder New is queued after it.
            objLogic.InsertSharedFilesTransfer(intNewFile, s.OwnerComputerID, 0, "", "", true, 0, 0, 1, "1");
            int intNewFolder = NewFile(s.OwnerComputerID, s.EltaTo + "\\Wörk\\Docs\\New", false);
            objLogic.InsertSharedFilesTransfer(intNewFolder, s.OwnerComputerID, 0, "", "", false, 0, 0, 1, "2");

            // The folder is held back while the earlier file is unsent, so the subscriber has
            // nothing to receive yet.
            Assert.Empty(ToReceive(s.SubscriberID, s.SubscriberComputerID).Rows);
            // Flagging a send error on b.txt drops it from the owner's send table and unblocks the
            // folder behind it.
            objLogic.UpdateErrorFoundInSendSharedFile(ID(ToSend(s.OwnerID, s.OwnerComputerID)));
            Assert.Empty(ToSend(s.OwnerID, s.OwnerComputerID).Rows);
            Assert.Equal(intNewFolder.ToString(), ToReceive(s.SubscriberID, s.SubscriberComputerID).Rows[0]["OwnerFileID"].ToString());
        }

        [Fact]
        public void CloudTransfers_ToACloudSubscriberAreSentAndReceivedAtOnce_FromTheOwnersCloudCopyNeedNoSending()
        {
            Scene s = NewScene();
            SharedFilesLogic objLogic = new SharedFilesLogic();
            // With the subscriber's cloud preference on, the send row is flagged ToCloud.
            new PreferencesLogic().UpdateCloudPref(s.SubscriberID, 1);
            int intNewFile = NewFile(s.OwnerComputerID, s.EltaTo + "\\Wörk\\Docs\\b.txt", true);
            objLogic.InsertSharedFilesTransfer(intNewFile, s.OwnerComputerID, 0, "", "", true, 0, 0, 1, "1");
            DataTable dtSend = ToSend(s.OwnerID, s.OwnerComputerID);
            Assert.Equal("1", dtSend.Rows[0]["ToCloud"].ToString());
            // UpdateFileSendReceived sets IsSent and IsReceived together in one call.
            objLogic.UpdateFileSendReceived(ID(dtSend));
            Assert.Equal(new object[] { true, true }, TestSupport.Query("SELECT IsSent, IsReceived FROM SharedFilesTransfer WHERE SharedFileTransferID = @p0", ID(dtSend))[0]);

            // Preference off again; c.txt is inserted with AvailableOnCloud set.
            new PreferencesLogic().UpdateCloudPref(s.SubscriberID, 0);
            int intCloudFile = NewFile(s.OwnerComputerID, s.EltaTo + "\\Wörk\\Docs\\c.txt", true, true);
            objLogic.InsertSharedFilesTransfer(intCloudFile, s.OwnerComputerID, 0, "", "", true, 0, 0, 1, "2");
            // A file already on the cloud does not show in the owner's send table; the subscriber
            // receives it with FromCloud 1.
            Assert.Empty(ToSend(s.OwnerID, s.OwnerComputerID).Rows);
            DataTable dtReceive = ToReceive(s.SubscriberID, s.SubscriberComputerID);
            Assert.Equal("1", dtReceive.Rows[0]["FromCloud"].ToString());
            Assert.Equal("\\Docs\\c.txt", dtReceive.Rows[0]["FullPath"].ToString());
        }

        [Fact]
        public void ShareFileMap_ShareWithAMailID_ReadByFilesAndByMailID_MarkDone()
        {
            Scene s = NewScene();
            SharedFilesLogic objLogic = new SharedFilesLogic();
            string strMail = NewMail();
            // The same mail and folder are shared twice and the file once. Both lookups below
            // still return two rows, so the duplicate did not add a row.
            objLogic.InsertShareFileDetails(strMail, s.FolderID);
            objLogic.InsertShareFileDetails(strMail, s.FolderID);
            objLogic.InsertShareFileDetails(strMail, s.FileID);

            // GetSharedFileDetails takes a comma-separated FileID list.
            DataTable dtByFiles = objLogic.GetSharedFileDetails(s.FolderID + "," + s.FileID).Tables[0];
            Assert.Equal(2, dtByFiles.Rows.Count);
            Assert.Equal(s.OwnerNick, dtByFiles.Rows[0]["OwnerNickName"].ToString());
            DataTable dtByMail = objLogic.FetchSharedfileDetailsByMailID(strMail).Tables[0];
            Assert.Equal(2, dtByMail.Rows.Count);

            // Marks the first mail row done. The remaining row must be a.txt, so the first was the
            // folder's, whose row now reports IsDone True.
            objLogic.UpdateSharedFileMap(int.Parse(dtByMail.Rows[0]["ShareFileMapID"].ToString()));
            Assert.Equal(s.FileID.ToString(), Assert.Single(objLogic.FetchSharedfileDetailsByMailID(strMail).Tables[0].Rows.Cast<DataRow>())["FileID"].ToString());
            Assert.Equal("True", objLogic.GetSharedFileDetails(s.FolderID.ToString()).Tables[0].Rows[0]["IsDone"].ToString());
        }

        [Fact]
        public void Invite_NewPendingOrAlreadyAUser_ThenSubscribeOnce()
        {
            Scene s = NewScene();
            SubscriberLogic objLogic = new SubscriberLogic();
            string strMail = NewMail();
            // ReturnFlag separates three cases: 1 for a new invite, 2 for a mail already pending
            // (same PendingSubscriberID, even from another computer), and 3 for a mail that
            // belongs to a user, with that UserID.
            DataRow drNew = objLogic.InsertPendingSubscriber(strMail, s.OwnerComputerID).Tables[0].Rows[0];
            Assert.Equal("1", drNew["ReturnFlag"].ToString());
            int intPendingID = int.Parse(drNew["PendingSubscriberID"].ToString());
            DataRow drAgain = objLogic.InsertPendingSubscriber(strMail, s.SubscriberComputerID).Tables[0].Rows[0];
            Assert.Equal(new[] { "2", intPendingID.ToString() }, new[] { drAgain["ReturnFlag"].ToString(), drAgain["PendingSubscriberID"].ToString() });
            string strUserMail = TestSupport.Query("SELECT MailID FROM Users WHERE UserID = @p0", s.SubscriberID)[0][0].ToString();
            DataRow drUser = objLogic.InsertPendingSubscriber(strUserMail, s.OwnerComputerID).Tables[0].Rows[0];
            Assert.Equal(new[] { "3", s.SubscriberID.ToString() }, new[] { drUser["ReturnFlag"].ToString(), drUser["UserID"].ToString() });

            // InvitedByUserID is the owner of the first inviting computer, not of the later one.
            DataRow drDetails = objLogic.PendingSubscriberDetails(intPendingID).Tables[0].Rows[0];
            Assert.Equal(strMail, drDetails["MailID"].ToString());
            Assert.Equal(s.OwnerID.ToString(), drDetails["InvitedByUserID"].ToString());

            // Subscribing turns the pending invite into a user who can log in with the given
            // password. A second attempt returns 2, and pending ID 0 returns 0.
            DataRow drSubscribed = objLogic.InsertSubscribedUser(intPendingID, "secret", "", "New", "Subscriber", "Newbie").Tables[0].Rows[0];
            Assert.Equal("1", drSubscribed["ReturnFlag"].ToString());
            Assert.Equal(drSubscribed["UserID"].ToString(), new UserLogic().VerifyUserFromWeb(strMail, "secret").Tables[0].Rows[0]["UserID"].ToString());
            Assert.Equal("2", objLogic.InsertSubscribedUser(intPendingID, "other", "", "", "", "").Tables[0].Rows[0]["ReturnFlag"].ToString());
            Assert.Equal("0", objLogic.InsertSubscribedUser(0, "x", "", "", "", "").Tables[0].Rows[0]["ReturnFlag"].ToString());
        }

        [Fact]
        public void Subscribers_ListBlockAndRemove()
        {
            Scene s = NewScene();
            SubscriberLogic objLogic = new SubscriberLogic();
            // SelectSubscribers is keyed by the owner's computer; asked with the subscriber's
            // computer, it finds no one.
            DataRow dr = Assert.Single(objLogic.SelectSubscribers(s.OwnerComputerID, s.FolderID).Tables[0].Rows.Cast<DataRow>());
            Assert.Equal(s.SubscriberID.ToString(), dr["UserID"].ToString());
            Assert.Empty(objLogic.SelectSubscribers(s.SubscriberComputerID, s.FolderID).Tables[0].Rows);

            // Share 0 shows up as SharedStatus 0 in the subscriber's transfer data.
            objLogic.UpdateSubscriberFileMapShare(s.SubscriberID, s.OwnerComputerID, s.FolderID, 0);
            Assert.Equal("0", new SharedFilesLogic().GetSharedFilesTransferData(s.SubscriberID, s.SubscriberComputerID).Tables[1].Rows[0]["SharedStatus"].ToString());

            // RemoveSubscribers takes rows of UserID and FileID. Afterwards the owner list in
            // table 0 of the subscriber's transfer data is empty.
            objLogic.RemoveSubscribers(Tvp(new[] { s.SubscriberID, s.FolderID }));
            Assert.Empty(objLogic.SelectSubscribers(s.OwnerComputerID, s.FolderID).Tables[0].Rows);
            Assert.Empty(new SharedFilesLogic().GetSharedFilesTransferData(s.SubscriberID, s.SubscriberComputerID).Tables[0].Rows);
        }

        [Fact]
        public void SubscriberFileMap_CopiesTheOwnersCloudFileToCloudSubscribersInS3()
        {
            // Returns early, and so passes, when nothing accepts a TCP connection on that local
            // port within two seconds.
            if (!new System.Net.Sockets.TcpClient().ConnectAsync("127.0.0.1", 4569).Wait(2000)) return;
            Scene s = NewScene();
            int intCloudUser = NewUser("Cloud");
            int intCloudComputer = Convert.ToInt32(NewComputer(intCloudUser)["ComputerID"]);
            new PreferencesLogic().UpdateCloudPref(intCloudUser, 1);
            TestSupport.Query("UPDATE Files SET AvailableOnCloud = 1 WHERE FileID = @p0", s.FileID);
            AmazonCloudStorage objCloud = new AmazonCloudStorage();
            // The source key starts with the owner's computer ID and keeps the path below EltaTo.
            string strSource = "\\" + s.OwnerComputerID + "\\Wörk\\Docs\\Sub\\a.txt";
            objCloud.UploadFileWithStream(0, strSource, "", new MemoryStream(Encoding.UTF8.GetBytes("shared " + s.FileID)));
            byte[] arrBytes = new AmazonCloudStorage().DownloadFile(0, strSource, "");
            Assert.NotEmpty(arrBytes);
            // Expected copy key: the cloud user's computer ID, then the marker, then the owner's
            // source key.
            string strCopy = "\\" + intCloudComputer + "\\" + Marker + "\\" + s.OwnerComputerID + "\\Wörk\\Docs\\Sub\\a.txt";

            // Mapping a normal subscriber and a cloud subscriber copies the file only for the
            // cloud one; nothing appears under the normal subscriber's computer.
            new SubscriberLogic().InsertSubscriberFileMap(Tvp(new[] { s.SubscriberID }, new[] { intCloudUser }), s.FileID);
            Assert.Equal(arrBytes, new AmazonCloudStorage().DownloadFile(0, strCopy, ""));
            Assert.False(new AmazonCloudStorage().IsFileExistsInCloud("\\" + s.SubscriberComputerID + "\\", ""));

            // After the copy is deleted, share 0 leaves it absent and share 1 copies it again.
            new AmazonCloudStorage().DeleteFile(0, strCopy, "");
            new SubscriberLogic().UpdateSubscriberFileMapShare(intCloudUser, s.OwnerComputerID, s.FileID, 0);
            Assert.False(new AmazonCloudStorage().IsFileExistsInCloud(strCopy, ""));
            new SubscriberLogic().UpdateSubscriberFileMapShare(intCloudUser, s.OwnerComputerID, s.FileID, 1);
            Assert.Equal(arrBytes, new AmazonCloudStorage().DownloadFile(0, strCopy, ""));
        }

        [Fact]
        public void ContactsAndGroups_CreateRenameMembersListShareDelete()
        {
            Scene s = NewScene();
            ContactsGroupsLogic objLogic = new ContactsGroupsLogic();
            string strName = "Team" + s.OwnerComputerID;
            // CreateGroup returns GroupID 0 when that computer already has a group with this name.
            int intGroupID = int.Parse(objLogic.CreateGroup(strName, s.OwnerComputerID).Tables[0].Rows[0]["GroupID"].ToString());
            Assert.True(intGroupID > 0);
            Assert.Equal("0", objLogic.CreateGroup(strName, s.OwnerComputerID).Tables[0].Rows[0]["GroupID"].ToString());
            Assert.Equal("Renamed", objLogic.EditGroupName(s.OwnerComputerID, intGroupID, "Renamed").Tables[0].Rows[0]["GroupName"].ToString());

            string strContactMail = NewMail();
            int intContactID = NewUser("Contact", strContactMail);
            // ManageGroupMembers adds both users. UpdateGroupMembers with only the contact then
            // leaves the contact as the single member.
            objLogic.ManageGroupMembers(intGroupID, Tvp(new[] { s.SubscriberID }, new[] { intContactID }));
            objLogic.UpdateGroupMembers(intGroupID, Tvp(new[] { intContactID }));
            DataSet dsGroup = objLogic.FetchGroupDetails(intGroupID);
            Assert.Equal("Renamed", dsGroup.Tables[0].Rows[0]["GroupName"].ToString());
            Assert.Equal(intContactID.ToString(), Assert.Single(dsGroup.Tables[1].Rows.Cast<DataRow>())["UserID"].ToString());

            // Each row holds the owner's UserID, the contact's UserID and a FileID.
            new SubscriberLogic().InsertContactFileMap(Tvp(new[] { s.OwnerID, intContactID, s.FolderID }));
            DataSet dsContacts = objLogic.FetchContactsGroups(s.OwnerID, s.OwnerComputerID);
            // The owner's contacts are the scene's subscriber and the new contact; both sides are
            // sorted because row order is not fixed.
            Assert.Equal(new[] { s.SubscriberID, intContactID }.OrderBy(i => i), dsContacts.Tables[0].Rows.Cast<DataRow>().Select(r => int.Parse(r["UserID"].ToString())).OrderBy(i => i));
            DataRow drGroup = Assert.Single(dsContacts.Tables[1].Rows.Cast<DataRow>());
            Assert.Equal("1", drGroup["Members"].ToString());

            // Sharing a.txt with the group returns one row per member mail, here the contact, who
            // can then find the share by mail.
            DataRow drShared = Assert.Single(objLogic.InsertShareFileMap(Tvp(new[] { intGroupID, s.FileID })).Tables[0].Rows.Cast<DataRow>());
            Assert.Equal(strContactMail, drShared["MailID"].ToString());
            Assert.Single(new SharedFilesLogic().FetchSharedfileDetailsByMailID(strContactMail).Tables[0].Rows);

            // Deleting the group removes both its details and its member rows.
            objLogic.DeleteGroup(s.OwnerComputerID, intGroupID);
            dsGroup = objLogic.FetchGroupDetails(intGroupID);
            Assert.Empty(dsGroup.Tables[0].Rows);
            Assert.Empty(dsGroup.Tables[1].Rows);
        }
    }
}
