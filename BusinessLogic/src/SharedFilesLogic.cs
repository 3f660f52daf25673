/*
 * Turns each shared-file operation into one call on SharedFilesAccess: every method picks a fixed
 * status code, fills unused arguments with 0 or an empty string, and passes the rest straight to
 * one stored-procedure method. The same procedure serves several operations, told apart only by
 * StatCode, so one update call with code 1 records a file as sent and with code 2 as received.
 * Each method creates the access object when the field is null and clears the field after the
 * call, so no access object is kept between successful calls. Select methods store their result in
 * the shared ds field and return that same DataSet.
 */
using System;
using DataAccess;
using System.Data;


namespace BusinessLogic
{
    /// <summary>
    /// Holds no business rules of its own: every method maps arguments to a stored-procedure call
    /// and rethrows any exception.
    /// </summary>
    public class SharedFilesLogic
    {
       /// <summary>
       /// Created lazily at the start of a call and set back to null after it; if the call throws,
       /// the object stays assigned and the next call reuses it.
       /// </summary>
       DataAccess.SharedFilesAccess objSharedFilesAccess=null;
       /// <summary>
       /// Overwritten by every select, so a later call on this instance replaces the DataSet the
       /// field points to, though callers keep the one already returned.
       /// </summary>
       DataSet ds;

       #region Select
       /// <summary>
       /// Returns the transfer rows for a user and computer using select code 1, where the
       /// procedure reads the second and third arguments as UserID and ComputerID.
       /// </summary>
       public DataSet GetSharedFilesTransferData(int UserID, int ComputerID)
       {
           try
           {
               // Code 1 picks the user and computer lookup in the select procedure; codes 2 and 3
               // reuse the same procedure with other argument meanings.
               int StatCode = 1;
               int BSID = 0;
               if (objSharedFilesAccess == null)
               { objSharedFilesAccess = new DataAccess.SharedFilesAccess(); }
               ds = objSharedFilesAccess.Exec_usp_Select_SharedFilesTransfer(StatCode, UserID, ComputerID, BSID);
               // Always true here, since the field was assigned above; clearing it drops the
               // access object after each call.
               if (objSharedFilesAccess != null)
               { objSharedFilesAccess = null; }
               return ds;
           }
           catch (Exception ex)
           {
               throw ex;
           }
       }

       /// <summary>
       /// Update code 1 with no base-station value marks the given transfer as sent.
       /// </summary>
       public void UpdateFileSent(int SharedFileTransferID)
       {
           try
           {
               int StatCode = 1;
               int BSID = 0;
               if (objSharedFilesAccess == null)
               { objSharedFilesAccess = new DataAccess.SharedFilesAccess(); }
               objSharedFilesAccess.Exec_usp_Update_SharedFilesTransfer(StatCode, SharedFileTransferID, BSID, "");
               if (objSharedFilesAccess != null)
               { objSharedFilesAccess = null; }
           }
           catch (Exception ex)
           {
               throw ex;
           }
       }

       /// <summary>
       /// Same procedure as UpdateFileSent; only the code changes, 2 here.
       /// </summary>
       public void UpdateFileReceived(int SharedFileTransferID)
       {
           try
           {
               int StatCode = 2;
               int BSID = 0;
               if (objSharedFilesAccess == null)
               { objSharedFilesAccess = new DataAccess.SharedFilesAccess(); }
               objSharedFilesAccess.Exec_usp_Update_SharedFilesTransfer(StatCode, SharedFileTransferID, BSID, "");
               if (objSharedFilesAccess != null)
               { objSharedFilesAccess = null; }
           }
           catch (Exception ex)
           {
               throw ex;
           }
       }

       /// <summary>
       /// With code 3 the third update argument carries PrevFolderFileID instead of a base-station
       /// ID, e.g. (3, 15, 42, "") stores 42 for transfer 15.
       /// </summary>
       public void UpdatePrevFolderFileID(int SharedFileTransferID, int PrevFolderFileID)
       {
           try
           {
               int StatCode = 3;
               if (objSharedFilesAccess == null)
               { objSharedFilesAccess = new DataAccess.SharedFilesAccess(); }
               objSharedFilesAccess.Exec_usp_Update_SharedFilesTransfer(StatCode, SharedFileTransferID, PrevFolderFileID, "");
               if (objSharedFilesAccess != null)
               { objSharedFilesAccess = null; }
           }
           catch (Exception ex)
           {
               throw ex;
           }
       }

       /// <summary>
       /// Code 4 on the same update procedure; the base-station slot is 0 and the string slot
       /// empty.
       /// </summary>
       public void UpdateFileSendReceived(int SharedFileTransferID)
       {
           try
           {
               int StatCode = 4;
               int BSID = 0;
               if (objSharedFilesAccess == null)
               { objSharedFilesAccess = new DataAccess.SharedFilesAccess(); }
               objSharedFilesAccess.Exec_usp_Update_SharedFilesTransfer(StatCode, SharedFileTransferID, BSID, "");
               if (objSharedFilesAccess != null)
               { objSharedFilesAccess = null; }
           }
           catch (Exception ex)
           {
               throw ex;
           }
       }
       #endregion

       #region Insert
       /// <summary>
       /// Passes all ten values to the insert procedure in the given order with code 1 and returns
       /// whatever DataSet it produces; nothing is checked here, so null paths or an empty
       /// strXMLFileID reach the procedure as given.
       /// </summary>
       public DataSet InsertSharedFilesTransfer(int FileID, int ComputerID, int UserComputerID, string FullPath, string NewFullPath, bool IsFile, int SharedFolderFileID, int PrevFolderFileID, int ChangeType, string strXMLFileID)
       {
           try
           {
               int StatCode = 1;
               if (objSharedFilesAccess == null)
               { objSharedFilesAccess = new DataAccess.SharedFilesAccess(); }

               ds = objSharedFilesAccess.Exec_usp_Insert_SharedFilesTransfer(StatCode, FileID, ComputerID, UserComputerID, FullPath, NewFullPath, IsFile, SharedFolderFileID, PrevFolderFileID, ChangeType, strXMLFileID);

               if (objSharedFilesAccess != null)
               { objSharedFilesAccess = null; }
               return ds;
           }
           catch (Exception ex)
           {
               throw ex;
           }
       }
       #endregion       

       /// <summary>
       /// Runs the one-time owner and shared-folder sync procedure for the given user and computer
       /// with code 1; it returns nothing.
       /// </summary>
       public void OneTimeSyncOwnersAndSharedFolders(int UserID,int ComputerID)
        {
            try
            {
                int StatCode = 1;
                if (objSharedFilesAccess == null)
                { objSharedFilesAccess = new DataAccess.SharedFilesAccess(); }
                objSharedFilesAccess.Exec_usp_OneTimeSync_OwnersSharedFolders(StatCode, UserID, ComputerID);
                if (objSharedFilesAccess != null)
                { objSharedFilesAccess = null; }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Uses select code 2, where the fourth argument is the transfer ID and the second and
        /// third are 0.
        /// </summary>
        public int CheckPendingSubscribersToReceiveFile(int SharedFileTransferID)
        {
           try
            {
                int StatCode = 2;
                int BSID = 0;
                int intUserComputerID = 0;
                if (objSharedFilesAccess == null)
                { objSharedFilesAccess = new DataAccess.SharedFilesAccess(); }
                ds = objSharedFilesAccess.Exec_usp_Select_SharedFilesTransfer(StatCode, intUserComputerID, BSID, SharedFileTransferID);
                if (objSharedFilesAccess != null)
                { objSharedFilesAccess = null; }
                // Reads column SubscribersNotReceived of the first row of the first table; a value
                // of 3 returns 3. An empty result throws on the row index and a non-numeric or
                // DBNull value makes int.Parse throw, and both are rethrown.
                return int.Parse(ds.Tables[0].Rows[0]["SubscribersNotReceived"].ToString());
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Update code 5 with no base-station value records an error for this transfer.
        /// </summary>
        public void UpdateErrorFoundInSendSharedFile(int SharedFileTransferID)
        {
            try
            {
                int StatCode = 5;
                int BSID = 0;
                if (objSharedFilesAccess == null)
                { objSharedFilesAccess = new DataAccess.SharedFilesAccess(); }
                objSharedFilesAccess.Exec_usp_Update_SharedFilesTransfer(StatCode, SharedFileTransferID, BSID, "");
                if (objSharedFilesAccess != null)
                { objSharedFilesAccess = null; }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// Insert code 1 maps the mail ID to the file ID; neither value is checked here.
        /// </summary>
        public void InsertShareFileDetails(string MailID, int FileID)
        {
            try
            {
                int StatCode = 1;
                if (objSharedFilesAccess == null)
                { objSharedFilesAccess = new DataAccess.SharedFilesAccess(); }
                objSharedFilesAccess.Exec_usp_Insert_ShareFileMap(StatCode, MailID, FileID);
                if (objSharedFilesAccess != null)
                { objSharedFilesAccess = null; }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Select code 1 on the share-file map with the FileIDs string passed through unchanged and
        /// an empty mail ID.
        /// </summary>
        public DataSet GetSharedFileDetails(string FileIDs)
        {
            try
            {
                int StatCode = 1;
                if (objSharedFilesAccess == null)
                { objSharedFilesAccess = new DataAccess.SharedFilesAccess(); }
                ds = objSharedFilesAccess.Exec_usp_SelectShareFileMap(StatCode, FileIDs,""); 
                if (objSharedFilesAccess != null)
                { objSharedFilesAccess = null; }
                return ds;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Select code 3 with the transfer ID in the fourth slot, as in
        /// CheckPendingSubscribersToReceiveFile, but the raw DataSet is returned instead of a
        /// parsed count.
        /// </summary>
        public DataSet CheckFileSentStatus(int SharedFileTransferID)
        {
            try
            {
                int StatCode = 3;
                int BSID = 0;
                int intUserComputerID=0;
                if (objSharedFilesAccess == null)
                { objSharedFilesAccess = new DataAccess.SharedFilesAccess(); }
                ds = objSharedFilesAccess.Exec_usp_Select_SharedFilesTransfer(StatCode, intUserComputerID, BSID, SharedFileTransferID);
                if (objSharedFilesAccess != null)
                { objSharedFilesAccess = null; }
                return ds;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Code 6 takes the transfer ID in the second slot with 0 and an empty string for the rest.
        /// </summary>
        public void UpdateBSSendStreamStarted(int intSharedFileTransferID)
       {
           try
           {
               int StatCode = 6;//StatCode for UpdateBSSendStreamStarted
               if (objSharedFilesAccess == null)
               { objSharedFilesAccess = new DataAccess.SharedFilesAccess(); }
               objSharedFilesAccess.Exec_usp_Update_SharedFilesTransfer(StatCode, intSharedFileTransferID,0,"");
               if (objSharedFilesAccess != null)
               { objSharedFilesAccess = null; }
           }
           catch (Exception ex)
           {
               throw ex;
           }
       }

       /// <summary>
       /// Code 7 takes its IDs as one string in the fourth slot and passes 0 for the single-ID
       /// slot, so several transfers can be marked at once.
       /// </summary>
       public void UpdateBSSendStreamFailed(string SharedFileTransferIDs)
       {
           try
           {
               int StatCode = 7;//StatCode for UpdateBSSendStreamFailed
               if (objSharedFilesAccess == null)
               { objSharedFilesAccess = new DataAccess.SharedFilesAccess(); }
               objSharedFilesAccess.Exec_usp_Update_SharedFilesTransfer(StatCode, 0, 0, SharedFileTransferIDs);
               if (objSharedFilesAccess != null)
               { objSharedFilesAccess = null; }
           }
           catch (Exception ex)
           {
               throw ex;
           }
       }

       /// <summary>
       /// Code 8 takes a single ID, like code 6.
       /// </summary>
       public void UpdateBSReceiveStreamStarted(int intSharedFileTransferID)
       {
           try
           {
               int StatCode = 8;//StatCode for UpdateBSReceiveStreamStarted
               if (objSharedFilesAccess == null)
               { objSharedFilesAccess = new DataAccess.SharedFilesAccess(); }
               objSharedFilesAccess.Exec_usp_Update_SharedFilesTransfer(StatCode, intSharedFileTransferID, 0, "");
               if (objSharedFilesAccess != null)
               { objSharedFilesAccess = null; }
           }
           catch (Exception ex)
           {
               throw ex;
           }
       }

       /// <summary>
       /// Code 9 takes a string of IDs in the last slot, like code 7; the string is passed through
       /// unchanged.
       /// </summary>
       public void UpdateBSReceiveStreamFailed(string SharedFileTransferIDs)
       {
           try
           {
               int StatCode = 9;//StatCode for UpdateBSReceiveStreamFailed
               if (objSharedFilesAccess == null)
               { objSharedFilesAccess = new DataAccess.SharedFilesAccess(); }
               objSharedFilesAccess.Exec_usp_Update_SharedFilesTransfer(StatCode, 0, 0, SharedFileTransferIDs);
               if (objSharedFilesAccess != null)
               { objSharedFilesAccess = null; }
           }
           catch (Exception ex)
           {
               throw ex;
           }
       }

        /// <summary>
        /// Update code 1 on the share-file map for one map row; the procedure decides what changes.
        /// </summary>
        public void UpdateSharedFileMap(int ShareFileMapID)
        {
            try
            {
                int StatCode = 1;
                if (objSharedFilesAccess == null)
                { objSharedFilesAccess = new DataAccess.SharedFilesAccess(); }
                objSharedFilesAccess.Exec_usp_UpdateShareFileMap(StatCode, ShareFileMapID);
                if (objSharedFilesAccess != null)
                { objSharedFilesAccess = null; }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Select code 2 on the same procedure as GetSharedFileDetails, but looks up by mail ID
        /// with an empty FileIDs string, mirroring the empty mail ID passed there.
        /// </summary>
        public DataSet FetchSharedfileDetailsByMailID(string MailID)
        {
            try
            {
                int StatCode = 2;
                string FileIDs = string.Empty;
                if (objSharedFilesAccess == null)
                { objSharedFilesAccess = new DataAccess.SharedFilesAccess(); }
                ds = objSharedFilesAccess.Exec_usp_SelectShareFileMap(StatCode, FileIDs, MailID);
                if (objSharedFilesAccess != null)
                { objSharedFilesAccess = null; }
                return ds;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
