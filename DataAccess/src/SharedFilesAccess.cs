/*
 * Wraps the stored procedures that queue and update shared-file transfers, map shared files to
 * recipient mail addresses, and start a one-time sync of an owner's shared folders. Every method
 * follows the same path: it creates a DataConnection if the field is null, stores the connection
 * it returns in sqlConn, opens it, builds a stored-procedure command with typed parameters, and
 * then either fills a DataSet or calls ExecuteNonQuery. Each finally block resets objDataConnect
 * to null, closes and disposes the connection, and clears its pool. The two public fields are the
 * only state the methods share. No method depends on another having been called first.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace DataAccess
{
    /// <summary>
    /// Queues shared-file transfers, maps shared files to recipients, and triggers the one-time
    /// sync of an owner's shared folders.
    /// </summary>
    public class SharedFilesAccess
    {
        #region Variables

        /// <summary>
        /// Every method overwrites this with the connection it opens. After a call returns, it
        /// still holds that connection, which has been disposed by then.
        /// </summary>
        public SqlConnection sqlConn = null;
        /// <summary>
        /// Set back to null in every finally block, so each call builds a new DataConnection unless
        /// a caller assigns one beforehand.
        /// </summary>
        public DataConnection objDataConnect = null;


        #endregion


        /// <summary>
        /// Lists shared-file transfers for a user or computer, or for one transfer ID, depending on
        /// QueryType.
        /// </summary>
        public DataSet Exec_usp_Select_SharedFilesTransfer(int QueryType, int UserID, int ComputerID, int SharedFileTransferID)
        {
            SqlCommand objCommand;
            DataSet objDataSet;
            SqlDataAdapter objDataAdapter;
            try
            {
                // Because the previous call's finally block left the field null, this check
                // normally creates a fresh DataConnection.
                if (objDataConnect == null)
                    objDataConnect = new DataConnection();
                sqlConn = objDataConnect.GetSqlConnection();
                // The connection is opened before Fill, so Fill leaves it open and the finally
                // block is what closes it.
                sqlConn.Open();
                objCommand = new SqlCommand("usp_Select_SharedFilesTransfer", sqlConn);
                // Allows this query 300 seconds instead of the default 30. Removing the line would
                // make large transfer lists fail with a timeout after 30 seconds.
                objCommand.CommandTimeout = 300;
                objCommand.CommandType = CommandType.StoredProcedure;
                objCommand.Parameters.Add("@QueryType", SqlDbType.Int).Value = QueryType;
                objCommand.Parameters.Add("@UserID", SqlDbType.Int).Value = UserID;
                objCommand.Parameters.Add("@ComputerID", SqlDbType.Int).Value = ComputerID;
                objCommand.Parameters.Add("@SharedFileTransferID", SqlDbType.Int).Value = SharedFileTransferID;
                objDataSet = new DataSet();
                objDataAdapter = new SqlDataAdapter(objCommand);
                // The first result set becomes a table named "Results". Any further result sets
                // are named "Results1", "Results2" and so on.
                objDataAdapter.Fill(objDataSet, "Results");
                // The DataSet is disconnected, so it stays readable after the finally block has
                // closed and disposed the connection.
                return objDataSet;
            }
            catch (Exception ex)
            {
                // Any failure from opening the connection or running the procedure reaches the
                // caller. The finally block cleans up either way.
                throw ex;
            }
            finally
            {
                if (objDataConnect != null)
                {
                    objDataConnect = null;
                }
                // The state check skips Close when the connection never opened. Dispose runs in
                // both cases.
                if (sqlConn.State == ConnectionState.Open)
                {
                    sqlConn.Close();
                }
                sqlConn.Dispose();
                // ClearPool runs after Dispose and empties the pool for this connection, so the
                // next call from any method in this class opens a new physical connection.
                SqlConnection.ClearPool(sqlConn);

            }

        }


        /// <summary>
        /// Updates one transfer, or a batch when SharedFileTransferIDs is given. The default sends
        /// an empty string, not NULL, so the procedure receives '' when no list is passed.
        /// </summary>
        public void Exec_usp_Update_SharedFilesTransfer(int QueryType, int SharedFileTransferID, int PrevFolderFileID, string SharedFileTransferIDs = "")
        {
            SqlCommand objCommand;
            try
            {
                if (objDataConnect == null)
                    objDataConnect = new DataConnection();
                sqlConn = objDataConnect.GetSqlConnection();
                sqlConn.Open();
                // No CommandTimeout is set here, so the 30-second default applies, unlike the
                // transfer select above.
                objCommand = new SqlCommand("usp_Update_SharedFilesTransfer", sqlConn);
                objCommand.CommandType = CommandType.StoredProcedure;
                objCommand.Parameters.Add("@QueryType", SqlDbType.Int).Value = QueryType;
                objCommand.Parameters.Add("@SharedFileTransferID", SqlDbType.Int).Value = SharedFileTransferID;
                // All three scalar values are always sent. Whether the procedure uses the single
                // ID or the ID list depends on QueryType.
                objCommand.Parameters.Add("@PrevFolderFileID", SqlDbType.Int).Value = PrevFolderFileID;
                // Size -1 declares varchar(max), so a long comma- or otherwise-delimited ID list
                // is sent whole, without truncation.
                objCommand.Parameters.Add("@SharedFileTransferIDs", SqlDbType.VarChar, -1).Value = SharedFileTransferIDs;
                // The affected-row count from ExecuteNonQuery is discarded, so the caller cannot
                // tell whether any transfer row matched.
                objCommand.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (objDataConnect != null)
                {
                    objDataConnect = null;
                }
                if (sqlConn.State == ConnectionState.Open)
                {
                    sqlConn.Close();
                }
                sqlConn.Dispose();
                SqlConnection.ClearPool(sqlConn);
            }
        }


        /// <summary>
        /// Queues one file change for transfer. XMLFileID is limited to 100 characters and both
        /// path parameters to 1000, and longer values are truncated before the insert.
        /// </summary>
        public DataSet Exec_usp_Insert_SharedFilesTransfer(int QueryType, int FileID, int ComputerID, int UserComputerID, string FullPath, string NewFullPath, bool IsFile, int SharedFolderFileID, int PrevFolderFileID, int ChangeType, string XMLFileID)
        {
            SqlCommand objCommand;
            DataSet objDataSet;
            SqlDataAdapter objDataAdapter;
            try
            {
                if (objDataConnect == null)
                    objDataConnect = new DataConnection();
                sqlConn = objDataConnect.GetSqlConnection();
                sqlConn.Open();
                objCommand = new SqlCommand("usp_Insert_SharedFilesTransfer", sqlConn);
                objCommand.CommandType = CommandType.StoredProcedure;
                objCommand.Parameters.Add("@QueryType", SqlDbType.Int).Value = QueryType;
                objCommand.Parameters.Add("@FileID", SqlDbType.Int).Value = FileID;
                objCommand.Parameters.Add("@ComputerID", SqlDbType.Int).Value = ComputerID;
                objCommand.Parameters.Add("@UserComputerID", SqlDbType.Int).Value = UserComputerID;
                // Each path is truncated on its own at 1000 characters. Two different paths that
                // share their first 1000 characters would arrive as the same value.
                objCommand.Parameters.Add("@FullPath", SqlDbType.VarChar, 1000).Value = FullPath;
                objCommand.Parameters.Add("@NewFullPath", SqlDbType.VarChar, 1000).Value = NewFullPath;
                // A C# bool is sent as a bit: true becomes 1 and false becomes 0.
                objCommand.Parameters.Add("@IsFile", SqlDbType.Bit).Value = IsFile;
                objCommand.Parameters.Add("@SharedFolderFileID", SqlDbType.Int).Value = SharedFolderFileID;
                objCommand.Parameters.Add("@PrevFolderFileID", SqlDbType.Int).Value = PrevFolderFileID;
                // ChangeType is passed through unchanged as an int. Its meaning is decided inside
                // the procedure, not here.
                objCommand.Parameters.Add("@ChangeType", SqlDbType.Int).Value = ChangeType;
                objCommand.Parameters.Add("@XMLFileID", SqlDbType.VarChar, 100).Value = XMLFileID;
                objDataSet = new DataSet();
                objDataAdapter = new SqlDataAdapter(objCommand);
                // Whatever the insert procedure selects comes back in the "Results" table. Callers
                // read any new row data there.
                objDataAdapter.Fill(objDataSet, "Results");
                return objDataSet;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (objDataConnect != null)
                {
                    objDataConnect = null;
                }
                if (sqlConn.State == ConnectionState.Open)
                {
                    sqlConn.Close();
                }
                sqlConn.Dispose();
                SqlConnection.ClearPool(sqlConn);

            }

        }

        /// <summary>
        /// Runs the one-time sync of a user's shared folders for the given computer. Nothing is
        /// returned, so success can only be inferred from the absence of an exception.
        /// </summary>
        public void Exec_usp_OneTimeSync_OwnersSharedFolders(int QueryType, int UserID, int ComputerID)
        {
            SqlCommand objCommand;
            try
            {
                if (objDataConnect == null)
                    objDataConnect = new DataConnection();
                sqlConn = objDataConnect.GetSqlConnection();
                sqlConn.Open();
                objCommand = new SqlCommand("usp_OneTimeSync_OwnersSharedFolders", sqlConn);
                objCommand.CommandType = CommandType.StoredProcedure;
                objCommand.Parameters.Add("@QueryType", SqlDbType.Int).Value = QueryType;
                objCommand.Parameters.Add("@UserID", SqlDbType.Int).Value = UserID;
                // The ComputerID argument is sent under the name @SubscriberComputerID, so the
                // procedure receives it as the subscriber's computer.
                objCommand.Parameters.Add("@SubscriberComputerID", SqlDbType.Int).Value = ComputerID;
                // No result is read, and the default 30-second command timeout applies to the
                // whole sync.
                objCommand.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (objDataConnect != null)
                {
                    objDataConnect = null;
                }
                if (sqlConn.State == ConnectionState.Open)
                {
                    sqlConn.Close();
                }
                sqlConn.Dispose();
                SqlConnection.ClearPool(sqlConn);
            }
        }

        /// <summary>
        /// Maps a shared file to a recipient mail address. The mail address is varchar(50), shorter
        /// than the 100 used for mail elsewhere, so longer addresses are cut at 50 characters.
        /// </summary>
        public void Exec_usp_Insert_ShareFileMap(int QueryType, string MailID, int FileID)
        {
            SqlCommand objCommand;
            try
            {
                if (objDataConnect == null)
                    objDataConnect = new DataConnection();
                sqlConn = objDataConnect.GetSqlConnection();
                sqlConn.Open();
                objCommand = new SqlCommand("usp_Insert_ShareFileMap", sqlConn);
                objCommand.CommandType = CommandType.StoredProcedure;
                // These parameter names have no @ prefix, unlike most others in this file.
                objCommand.Parameters.Add("QueryType", SqlDbType.Int).Value = QueryType;
                // MailID is cut at 50 characters here. The lookup method below accepts ToMailID up
                // to 500, so an address longer than 50 can be searched for but is stored
                // shortened.
                objCommand.Parameters.Add("MailID", SqlDbType.VarChar, 50).Value = MailID;
                objCommand.Parameters.Add("FileID", SqlDbType.Int).Value = FileID;
                // Whether a repeated MailID and FileID pair is accepted or rejected is left to the
                // procedure, because nothing is checked here and the row count is ignored.
                objCommand.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (objDataConnect != null)
                {
                    objDataConnect = null;
                }
                if (sqlConn.State == ConnectionState.Open)
                {
                    sqlConn.Close();
                }
                sqlConn.Dispose();
                SqlConnection.ClearPool(sqlConn);
            }
        }


        /// <summary>
        /// Looks up share mappings for a list of file IDs in one string, sent whole whatever its
        /// length.
        /// </summary>
        public DataSet Exec_usp_SelectShareFileMap(int QueryType, string FileIDs, string ToMailID = "")
        {
            SqlCommand objCommand;
            DataSet objDataSet;
            SqlDataAdapter objDataAdapter;
            try
            {
                if (objDataConnect == null)
                    objDataConnect = new DataConnection();
                sqlConn = objDataConnect.GetSqlConnection();
                sqlConn.Open();
                objCommand = new SqlCommand("usp_Select_ShareFileMap", sqlConn);
                objCommand.CommandType = CommandType.StoredProcedure;
                // As in the insert above, QueryType has no @ prefix while the other two parameters
                // in this command do.
                objCommand.Parameters.Add("QueryType", SqlDbType.Int).Value = QueryType;
                // The IDs travel as one string. Splitting them into individual file IDs happens
                // inside the procedure.
                objCommand.Parameters.Add("@SelectFileIDs", SqlDbType.VarChar, -1).Value = FileIDs;
                // ToMailID defaults to an empty string. The procedure receives '' rather than NULL
                // when no recipient is given.
                objCommand.Parameters.Add("@ToMailID", SqlDbType.VarChar, 500).Value = ToMailID;
                objDataSet = new DataSet();
                objDataAdapter = new SqlDataAdapter(objCommand);
                // Mappings come back in "Results". An empty list of IDs still runs the procedure
                // and returns whatever it selects.
                objDataAdapter.Fill(objDataSet, "Results");
                return objDataSet;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (objDataConnect != null)
                {
                    objDataConnect = null;
                }
                if (sqlConn.State == ConnectionState.Open)
                {
                    sqlConn.Close();
                }
                sqlConn.Dispose();
                SqlConnection.ClearPool(sqlConn);

            }

        }

        /// <summary>
        /// Updates a single share mapping by its ID. Which change is applied depends on QueryType
        /// inside the procedure.
        /// </summary>
        public void Exec_usp_UpdateShareFileMap(int QueryType, int ShareFileMapID)
        {
            SqlCommand objCommand;
            try
            {
                if (objDataConnect == null)
                    objDataConnect = new DataConnection();
                sqlConn = objDataConnect.GetSqlConnection();
                sqlConn.Open();
                objCommand = new SqlCommand("usp_Update_ShareFileMap", sqlConn);
                objCommand.CommandType = CommandType.StoredProcedure;
                objCommand.Parameters.Add("@QueryType", SqlDbType.Int).Value = QueryType;
                // Only the mapping ID and QueryType are sent, so any other value the update needs
                // must come from the procedure itself.
                objCommand.Parameters.Add("@ShareFileMapID", SqlDbType.Int).Value = ShareFileMapID;

                // The affected-row count is discarded, so an unknown ShareFileMapID completes
                // without any error reaching the caller.
                objCommand.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (objDataConnect != null)
                {
                    objDataConnect = null;
                }
                if (sqlConn.State == ConnectionState.Open)
                {
                    sqlConn.Close();
                }
                sqlConn.Dispose();
                // As in every other method, the pool is cleared after Dispose, so the next call
                // pays for a fresh login.
                SqlConnection.ClearPool(sqlConn);
            }
        }
    }
}
