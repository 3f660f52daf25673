/*
 * Wraps SQL Server stored procedures for file records, file requests, uploads, shared-folder
 * paths, deletes, renames and cloud transfers, with one public method per procedure call. Every
 * method follows the same steps: it builds a DataConnection when none is stored, takes a
 * SqlConnection from it into the shared sqlConn field and opens it. It then binds its arguments as
 * typed parameters and runs the procedure, either filling a new DataSet through a SqlDataAdapter
 * or calling ExecuteNonQuery. Every finally block resets objDataConnect, closes and disposes
 * sqlConn and clears its connection pool, so no connection is kept between calls. Every call
 * passes a QueryType integer whose meaning the procedure decides, and errors are rethrown after
 * cleanup.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;

namespace DataAccess
{
    /// <summary>
    /// Holds no state besides the two public fields below, so an instance can be reused for any
    /// number of sequential calls.
    /// </summary>
    public class FilesAccess
    {
        /// <summary>
        /// Holds the connection of the call in progress, and each method overwrites it. After a
        /// call returns, it refers to a closed, disposed connection. Because each finally block
        /// closes whatever this field holds at that moment, calls on one instance must run one
        /// after another and must not overlap.
        /// </summary>
        public SqlConnection sqlConn = null;

        /// <summary>
        /// Created on demand at the start of each method when null and set back to null in every
        /// finally block, so each call works with its own DataConnection. A value assigned from
        /// outside is used for one call only.
        /// </summary>
        public DataConnection objDataConnect = null;

        #region Inserting Purpose Methods

        public DataSet Exec_usp_Insert_Files(int QueryType, DataTable dtFiles, int intStoreInFileTbl, bool OverwriteExistingFile)
        {
            // Declared before the try so the finally block can dispose them. They are still null
            // if the failure happens before they are created, which is why the disposal lines
            // check for null.
            SqlCommand sqlCommand = null;
            SqlDataAdapter sqlAdapter = null;
            try
            {
                // On a normal entry this is null, because the previous call's finally block reset
                // it, so a new DataConnection is built here.
                if (objDataConnect == null)
                {
                    objDataConnect = new DataConnection();
                }
                // The connection comes from DataConnection. The shared sqlConn field is
                // overwritten here, before anything is opened.
                sqlConn = objDataConnect.GetSqlConnection();
                // The connection is opened explicitly, so Fill below leaves it open afterwards and
                // closing is left to the finally block.
                sqlConn.Open();
                //pass paramters to inserting into SP              
                sqlCommand = new SqlCommand("usp_Insert_Files", sqlConn);
                // StoredProcedure makes the command text a procedure name, so each parameter must
                // match a parameter the procedure declares, by name.
                sqlCommand.CommandType = CommandType.StoredProcedure;
                sqlCommand.Parameters.Add("@QueryType", SqlDbType.Int).Value = QueryType;
                // Structured sends dtFiles as a table-valued parameter. Its columns must match, in
                // order and type, the table type the procedure declares for @dtFiles.
                sqlCommand.Parameters.Add("@dtFiles", SqlDbType.Structured).Value = dtFiles;
                // The C# name intStoreInFileTbl differs from the SQL name @InsertIntoFilestbl; the
                // SQL name is the one that must match the procedure.
                sqlCommand.Parameters.Add("@InsertIntoFilestbl", SqlDbType.Int).Value = intStoreInFileTbl;
                sqlCommand.Parameters.Add("@OverwriteExistingFile", SqlDbType.Bit).Value = OverwriteExistingFile;
                sqlAdapter = new SqlDataAdapter(sqlCommand);
                DataSet ds = new DataSet();
                // Fill without a table name stores the result sets as Table, Table1, Table2 and so
                // on, in the order the procedure returns them. For example, two SELECTs give
                // ds.Tables["Table"] and ds.Tables["Table1"]. A procedure that returns no rowset
                // gives a DataSet with zero tables.
                sqlAdapter.Fill(ds);
                return ds;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Dropping the reference makes the next call build a new DataConnection.
                if (objDataConnect != null)
                {
                    objDataConnect = null;
                }
                // Close runs only while the connection is open; Dispose on the next line releases
                // it in either state.
                if (sqlConn.State == System.Data.ConnectionState.Open)
                {
                    sqlConn.Close();
                }
                // Disposing the connection before the command and adapter still works, since
                // disposing them does not depend on the connection being open.
                sqlConn.Dispose();
                if (sqlCommand != null) sqlCommand.Dispose();
                if (sqlAdapter != null) sqlAdapter.Dispose();
                // ClearPool empties the pool tied to this connection's connection string. As a
                // result, the next call opens a new physical connection instead of taking a pooled
                // one. It runs on every path, success or failure.
                SqlConnection.ClearPool(sqlConn);
            }
        }

        /// <summary>
        /// Follows the same open, bind, fill and clean-up steps as Exec_usp_Insert_Files, but calls
        /// usp_Insert_OneTimeSyncFiles with only QueryType and the file table, and with a longer
        /// timeout.
        /// </summary>
        public DataSet Exec_usp_Insert_OneTimeSyncFiles(int QueryType, DataTable dtFiles)
        {
            SqlCommand sqlCommand = null;
            SqlDataAdapter sqlAdapter = null;
            try
            {
                if (objDataConnect == null)
                {
                    objDataConnect = new DataConnection();
                }
                sqlConn = objDataConnect.GetSqlConnection();
                sqlConn.Open();
                //pass paramters to inserting into SP              
                sqlCommand = new SqlCommand("usp_Insert_OneTimeSyncFiles", sqlConn);
                // CommandTimeout is measured in seconds. 30000 s is about 8.3 hours.
                sqlCommand.CommandTimeout = 30000;
                // The timeout set on the line above applies to each command execution that Fill
                // performs, not to opening the connection.
                sqlCommand.CommandType = CommandType.StoredProcedure;
                sqlCommand.Parameters.Add("@QueryType", SqlDbType.Int).Value = QueryType;
                // The DataTable is sent whole as a table-valued parameter, so its column layout
                // must match the procedure's table type.
                sqlCommand.Parameters.Add("@dtFiles", SqlDbType.Structured).Value = dtFiles;
                sqlAdapter = new SqlDataAdapter(sqlCommand);
                DataSet ds = new DataSet();
                // The returned DataSet holds the result sets under the default names Table, Table1
                // and so on.
                sqlAdapter.Fill(ds);
                return ds;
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
                if (sqlConn.State == System.Data.ConnectionState.Open)
                {
                    sqlConn.Close();
                }
                sqlConn.Dispose();
                if (sqlCommand != null) sqlCommand.Dispose();
                if (sqlAdapter != null) sqlAdapter.Dispose();
                SqlConnection.ClearPool(sqlConn);
            }
        }
        #endregion

        #region Select Purpose Methods

        /// <summary>
        /// Queries file rows through usp_Select_Files by computer, user, folder and file ID, or by
        /// a list of IDs in FileIDs. The results come back as Results. The command and adapter are
        /// not disposed here, only the connection.
        /// </summary>
        public DataSet Exec_usp_Select_Files(int QueryType, int ComputerID, int UserID, string FolderPath, int FileID, string FileIDs = "")
        {
            try
            {
                if (objDataConnect == null)
                {
                    objDataConnect = new DataConnection();
                }
                sqlConn = objDataConnect.GetSqlConnection();
                sqlConn.Open();
                SqlCommand sqlCommand = new SqlCommand("usp_Select_Files", sqlConn);
                sqlCommand.CommandType = CommandType.StoredProcedure;
                sqlCommand.Parameters.Add("@QueryType", SqlDbType.Int).Value = QueryType;
                sqlCommand.Parameters.Add("@ComputerID", SqlDbType.Int).Value = ComputerID;
                sqlCommand.Parameters.Add("@UserID", SqlDbType.Int).Value = UserID;
                // FolderPath is sent as varchar with a limit of 1000 characters. A null string
                // leaves the parameter unsent, so the procedure's default for it applies; if the
                // procedure has none, the call fails.
                sqlCommand.Parameters.Add("@FolderPath", SqlDbType.VarChar,1000).Value = FolderPath;
                sqlCommand.Parameters.Add("@FileID", SqlDbType.Int).Value = FileID;
                // FileIDs is a string, which lets many IDs go in one call. Its separator format is
                // set by the procedure, and it is sent whole (varchar(max)). The
                // default empty string is sent as an empty value, not as NULL.
                sqlCommand.Parameters.Add("@FileIDs", SqlDbType.VarChar, -1).Value = FileIDs;
                // CommandTimeout is in seconds, so 100000 is about 27.8 hours.
                sqlCommand.CommandTimeout = 100000;
                DataSet ds = new DataSet();
                SqlDataAdapter sqlAdapter = new SqlDataAdapter(sqlCommand);
                // Naming the table "Results" stores the first result set as ds.Tables["Results"],
                // a second as "Results1", a third as "Results2". Callers can look tables up by
                // these names.
                sqlAdapter.Fill(ds, "Results");
                return ds;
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

                if (sqlConn.State == System.Data.ConnectionState.Open)
                {
                    sqlConn.Close();
                }
                sqlConn.Dispose();

                SqlConnection.ClearPool(sqlConn);
            }
        }

        #endregion

        #region Update Purpose Methods

        /// <summary>
        /// Updates one file record through usp_Update_Files and returns the procedure's result sets
        /// as Results. EntryFrom is 0 when the caller leaves it out. With no CommandTimeout set,
        /// the 30-second default applies.
        /// </summary>
        public DataSet Exec_usp_Update_Files(int QueryType, int FileID, string EltaToPath,int ComputerID, bool AvailableOnCloud, long FileSize, DateTime ModifiedDate,int EntryFrom=0)
        {
            // Only the adapter is declared outside the try, so it is the only object besides the
            // connection that the finally block disposes.
            SqlDataAdapter sqlAdapter = null;
            try
            {
                if (objDataConnect == null)
                {
                    objDataConnect = new DataConnection();
                }
                sqlConn = objDataConnect.GetSqlConnection();
                sqlConn.Open();
                SqlCommand sqlCommand = new SqlCommand("usp_Update_Files", sqlConn);
                sqlCommand.CommandType = CommandType.StoredProcedure;
                sqlCommand.Parameters.Add("@QueryType", SqlDbType.Int).Value = QueryType;
                sqlCommand.Parameters.Add("@FileID", SqlDbType.Int).Value = FileID;
                // EltaToPath goes as varchar with a limit of 500 characters here.
                // Exec_usp_Transfer_CloudToBaseSystem sends a parameter of the same name with a
                // limit of 1000.
                sqlCommand.Parameters.Add("@EltaToPath", SqlDbType.VarChar, 500).Value = EltaToPath;
                sqlCommand.Parameters.Add("@ComputerID", SqlDbType.Int).Value = ComputerID;
                sqlCommand.Parameters.Add("@AvailableOnCloud", SqlDbType.Bit).Value = AvailableOnCloud;
                // BigInt matches the 64-bit long, so file sizes above 2 GB pass without overflow.
                sqlCommand.Parameters.Add("@FileSize", SqlDbType.BigInt).Value = FileSize;
                // SqlDbType.DateTime covers a narrower range than .NET DateTime. A value such as
                // DateTime.MinValue is rejected when the command runs, and that error reaches the
                // caller through the catch.
                sqlCommand.Parameters.Add("@ModifiedDate", SqlDbType.DateTime).Value = ModifiedDate;
                sqlCommand.Parameters.Add("@EntryFrom", SqlDbType.Int).Value = EntryFrom;
                DataSet ds = new DataSet();
                sqlAdapter = new SqlDataAdapter(sqlCommand);
                // The result sets are stored as Results, Results1 and so on, as in the other
                // select-style calls.
                sqlAdapter.Fill(ds, "Results");
                return ds;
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
                if (sqlConn.State == System.Data.ConnectionState.Open)
                {
                    sqlConn.Close();
                }
                sqlConn.Dispose();
                if (sqlAdapter != null) sqlAdapter.Dispose();
                SqlConnection.ClearPool(sqlConn);
            }
        }

        #endregion

        #region-----------------------------------TO Store Selective Synchroization Folder Path-------------------------------

        /// <summary>
        /// Stores a selective-sync folder path for a computer through usp_Insert_SharedFolderPath.
        /// Nothing is returned, so a failure shows only as the rethrown exception.
        /// </summary>
        public void Exec_usp_Insert_SharedFolderPath(int QueryType, int ComputerID, string SharedFolderPath)
        {
            try
            {
                if (objDataConnect == null)
                {
                    objDataConnect = new DataConnection();
                }
                sqlConn = objDataConnect.GetSqlConnection();
                sqlConn.Open();
                //pass paramters to inserting into SP              
                SqlCommand sqlCommand = new SqlCommand("usp_Insert_SharedFolderPath", sqlConn);
                sqlCommand.CommandType = CommandType.StoredProcedure;
                sqlCommand.Parameters.Add("@QueryType", SqlDbType.Int).Value = QueryType;
                sqlCommand.Parameters.Add("@ComputerID", SqlDbType.Int).Value = ComputerID;
                // The path is sent as varchar with a limit of 1000 characters.
                sqlCommand.Parameters.Add("@SharedFolderPath", SqlDbType.VarChar, 1000).Value = SharedFolderPath;
                // ExecuteNonQuery needs the connection already opened above. The affected-row
                // count it returns is discarded.
                sqlCommand.ExecuteNonQuery();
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

                if (sqlConn.State == System.Data.ConnectionState.Open)
                {
                    sqlConn.Close();
                }
                sqlConn.Dispose();

                SqlConnection.ClearPool(sqlConn);
            }
        }

        /// <summary>
        /// Reads the stored selective-sync folder paths for a computer. The first result set is
        /// ds.Tables["Results"]. No CommandTimeout is set, so the 30-second default applies.
        /// </summary>
        public DataSet Exec_usp_Select_SharedFolderPath(int QueryType, int ComputerID)
        {
            try
            {
                if (objDataConnect == null)
                {
                    objDataConnect = new DataConnection();
                }
                sqlConn = objDataConnect.GetSqlConnection();
                sqlConn.Open();
                SqlCommand sqlCommand = new SqlCommand("usp_Select_SharedFolderPath", sqlConn);
                sqlCommand.CommandType = CommandType.StoredProcedure;
                sqlCommand.Parameters.Add("@QueryType", SqlDbType.Int).Value = QueryType;
                sqlCommand.Parameters.Add("@ComputerID", SqlDbType.Int).Value = ComputerID;
                DataSet ds = new DataSet();
                SqlDataAdapter sqlAdapter = new SqlDataAdapter(sqlCommand);
                // Fill runs on the connection that was already opened, so it leaves that
                // connection open for the finally block to close.
                sqlAdapter.Fill(ds, "Results");
                return ds;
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

                if (sqlConn.State == System.Data.ConnectionState.Open)
                {
                    sqlConn.Close();
                }
                sqlConn.Dispose();

                SqlConnection.ClearPool(sqlConn);
            }
        }

        #endregion

        #region FileRequests and FileUpdation

        /// <summary>
        /// Records a file request through usp_Insert_FileRequest and returns the procedure's result
        /// sets as Results. The three flags go as bits, and DownloadStatus goes as an int whose
        /// values the procedure defines.
        /// </summary>
        public DataSet Exec_usp_Insert_FileRequest(int QueryType, int FromComputerID, string FilePath, string TransitDownloadPath, bool RequestProcessed, int FileID, bool FromCloud, long FileSize, int DownloadStatus, bool FromShared)
        {
            try
            {
                if (objDataConnect == null)
                {
                    objDataConnect = new DataConnection();
                }
                sqlConn = objDataConnect.GetSqlConnection();
                sqlConn.Open();
                //pass paramters to inserting into SP              
                SqlCommand sqlCommand = new SqlCommand("usp_Insert_FileRequest", sqlConn);
                sqlCommand.CommandType = CommandType.StoredProcedure;
                sqlCommand.Parameters.Add("@QueryType", SqlDbType.Int).Value = QueryType;
                sqlCommand.Parameters.Add("@FromComputerID", SqlDbType.Int).Value = FromComputerID;
                // FilePath and TransitDownloadPath are each sent as varchar with a limit of 1000
                // characters.
                sqlCommand.Parameters.Add("@FilePath", SqlDbType.VarChar, 1000).Value = FilePath;
                sqlCommand.Parameters.Add("@TransitDownloadPath", SqlDbType.VarChar, 1000).Value = TransitDownloadPath;
                sqlCommand.Parameters.Add("@RequestProcessed", SqlDbType.Bit).Value = RequestProcessed;
                sqlCommand.Parameters.Add("@FileID", SqlDbType.Int).Value = FileID;
                sqlCommand.Parameters.Add("@FromCloud", SqlDbType.Bit).Value = FromCloud;
                sqlCommand.Parameters.Add("@FileSize", SqlDbType.BigInt).Value = FileSize;
                sqlCommand.Parameters.Add("@DownloadStatus", SqlDbType.Int).Value = DownloadStatus;
                sqlCommand.Parameters.Add("@FromShared", SqlDbType.Bit).Value = FromShared;
                // 100000 seconds, about 27.8 hours, as in the other request and upload calls.
                sqlCommand.CommandTimeout = 100000;
                DataSet ds = new DataSet();
                SqlDataAdapter sqlAdapter = new SqlDataAdapter(sqlCommand);
                // The first result set is stored as ds.Tables["Results"]; later ones are Results1,
                // Results2 and so on.
                sqlAdapter.Fill(ds, "Results");
                return ds;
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

                if (sqlConn.State == System.Data.ConnectionState.Open)
                {
                    sqlConn.Close();
                }
                sqlConn.Dispose();

                SqlConnection.ClearPool(sqlConn);
            }
        }

        /// <summary>
        /// Reads file requests by request ID and computer, and returns them as Results. How the two
        /// IDs combine is decided by QueryType inside the procedure.
        /// </summary>
        public DataSet Exec_usp_Select_FileRequests(int QueryType, int FileRequestID, int ComputerID)
        {
            try
            {
                if (objDataConnect == null)
                {
                    objDataConnect = new DataConnection();
                }
                sqlConn = objDataConnect.GetSqlConnection();
                sqlConn.Open();
                SqlCommand sqlCommand = new SqlCommand("usp_Select_FileRequests", sqlConn);
                sqlCommand.CommandType = CommandType.StoredProcedure;
                sqlCommand.Parameters.Add("@QueryType", SqlDbType.Int).Value = QueryType;
                sqlCommand.Parameters.Add("@FileRequestID", SqlDbType.Int).Value = FileRequestID;
                sqlCommand.Parameters.Add("@ComputerID", SqlDbType.Int).Value = ComputerID;
                sqlCommand.CommandTimeout = 100000;
                DataSet ds = new DataSet();
                SqlDataAdapter sqlAdapter = new SqlDataAdapter(sqlCommand);
                sqlAdapter.Fill(ds, "Results");
                return ds;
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

                if (sqlConn.State == System.Data.ConnectionState.Open)
                {
                    sqlConn.Close();
                }
                sqlConn.Dispose();

                SqlConnection.ClearPool(sqlConn);
            }
        }

        /// <summary>
        /// Updates file requests through usp_Update_FileRequest, either one by FileRequestID or
        /// several through the FileRequestIDs list. It can also send attachment bytes, an error
        /// text and a download status. When the caller leaves them out, the ID list is sent as an
        /// empty string and the status as 0.
        /// </summary>
        public void Exec_usp_Update_FileRequest(int QueryType, int FileRequestID, byte[] Attachment, string ErrorMessage, string FileRequestIDs = "", int DownloadStatus = 0)
        {
            try
            {
                if (objDataConnect == null)
                {
                    objDataConnect = new DataConnection();
                }
                sqlConn = objDataConnect.GetSqlConnection();
                sqlConn.Open();
                SqlCommand sqlCommand = new SqlCommand("usp_Update_FileRequest", sqlConn);
                sqlCommand.CommandType = CommandType.StoredProcedure;
                sqlCommand.Parameters.Add("@QueryType", SqlDbType.Int).Value = QueryType;
                sqlCommand.Parameters.Add("@FileRequestID", SqlDbType.Int).Value = FileRequestID;
                // Size -1 makes this varbinary(max), so the whole byte array is sent. A null array
                // leaves the parameter unsent, so the procedure's default applies.
                sqlCommand.Parameters.Add("@Attachment", SqlDbType.VarBinary, -1).Value = Attachment;
                // The error text is sent as varchar with a limit of 1000 characters.
                sqlCommand.Parameters.Add("@ErrorMessage", SqlDbType.VarChar, 1000).Value = ErrorMessage;
                // Size -1 makes this varchar(max), so the ID list is not truncated.
                sqlCommand.Parameters.Add("@FileRequestIDs", SqlDbType.VarChar, -1).Value = FileRequestIDs;
                sqlCommand.Parameters.Add("@DownloadStatus", SqlDbType.Int).Value = DownloadStatus;
                sqlCommand.CommandTimeout = 100000;

                // No rows are returned to the caller, so success shows only as the absence of an
                // exception.
                sqlCommand.ExecuteNonQuery();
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

                if (sqlConn.State == System.Data.ConnectionState.Open)
                {
                    sqlConn.Close();
                }
                sqlConn.Dispose();

                SqlConnection.ClearPool(sqlConn);
            }
        }

        /// <summary>
        /// Inserts an upload entry through usp_Insert_FileUpload, with the file contents in
        /// Attachment, and returns the procedure's result sets as Results.
        /// </summary>
        public DataSet Exec_usp_Insert_FileUpload(int QueryType, int ToComputerID, string FileName, byte[] Attachment, bool IsFile, bool UploadProcessed, int AvailableOnServer, string ServerPath, string TransitUploadPath, int CloudStorage, long FileSize)
        {
            try
            {
                if (objDataConnect == null)
                {
                    objDataConnect = new DataConnection();
                }
                sqlConn = objDataConnect.GetSqlConnection();
                sqlConn.Open();
                //pass paramters to inserting into SP              
                SqlCommand sqlCommand = new SqlCommand("usp_Insert_FileUpload", sqlConn);
                sqlCommand.CommandType = CommandType.StoredProcedure;
                sqlCommand.Parameters.Add("@QueryType", SqlDbType.Int).Value = QueryType;
                sqlCommand.Parameters.Add("@ToComputerID", SqlDbType.Int).Value = ToComputerID;
                sqlCommand.Parameters.Add("@FileName", SqlDbType.VarChar, 250).Value = FileName;
                // As varbinary(max), the whole attachment is sent in this single command, so its
                // full size travels with the request.
                sqlCommand.Parameters.Add("@Attachment", SqlDbType.VarBinary, -1).Value = Attachment;
                sqlCommand.Parameters.Add("@IsFile", SqlDbType.Bit).Value = IsFile;
                sqlCommand.Parameters.Add("@UploadProcessed", SqlDbType.Bit).Value = UploadProcessed;
                // AvailableOnServer and CloudStorage go as ints rather than bits, so the procedure
                // can receive values other than 0 and 1.
                sqlCommand.Parameters.Add("@AvailableOnServer", SqlDbType.Int).Value = AvailableOnServer;
                sqlCommand.Parameters.Add("@ServerPath", SqlDbType.VarChar, 1000).Value = ServerPath;
                sqlCommand.Parameters.Add("@TransitUploadPath", SqlDbType.VarChar, 1000).Value = TransitUploadPath;
                sqlCommand.Parameters.Add("@CloudStorage", SqlDbType.Int).Value = CloudStorage;
                sqlCommand.Parameters.Add("@FileSize", SqlDbType.BigInt).Value = FileSize;
				// 100000 seconds, about 27.8 hours, applies to the whole insert, including sending
				// a large attachment.
				sqlCommand.CommandTimeout = 100000;
                DataSet ds = new DataSet();
                SqlDataAdapter sqlAdapter = new SqlDataAdapter(sqlCommand);
                sqlAdapter.Fill(ds, "Results");
                return ds;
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

                if (sqlConn.State == System.Data.ConnectionState.Open)
                {
                    sqlConn.Close();
                }
                sqlConn.Dispose();

                SqlConnection.ClearPool(sqlConn);
            }
        }

        /// <summary>
        /// Reads upload entries by upload ID and computer, and returns them as Results with the
        /// same long timeout.
        /// </summary>
        public DataSet Exec_usp_Select_FileUploads(int QueryType, int FileUploadID, int ComputerID)
        {
            try
            {
                if (objDataConnect == null)
                {
                    objDataConnect = new DataConnection();
                }
                sqlConn = objDataConnect.GetSqlConnection();
                sqlConn.Open();
                SqlCommand sqlCommand = new SqlCommand("usp_Select_FileUploads", sqlConn);
                sqlCommand.CommandType = CommandType.StoredProcedure;
                sqlCommand.Parameters.Add("@QueryType", SqlDbType.Int).Value = QueryType;
                sqlCommand.Parameters.Add("@FileUploadID", SqlDbType.Int).Value = FileUploadID;
                sqlCommand.Parameters.Add("@ComputerID", SqlDbType.Int).Value = ComputerID;
                sqlCommand.CommandTimeout = 100000;
                DataSet ds = new DataSet();
                SqlDataAdapter sqlAdapter = new SqlDataAdapter(sqlCommand);
                sqlAdapter.Fill(ds, "Results");
                return ds;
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

                if (sqlConn.State == System.Data.ConnectionState.Open)
                {
                    sqlConn.Close();
                }
                sqlConn.Dispose();

                SqlConnection.ClearPool(sqlConn);
            }
        }

        /// <summary>
        /// Updates uploads through usp_Update_FileUpload, one by FileUploadID or several through
        /// strFileUploadIDs. Unlike Exec_usp_Update_FileRequest, the ID list has no default here,
        /// so callers must always pass it. FileID defaults to 0.
        /// </summary>
        public void Exec_usp_Update_FileUpload(int QueryType, int FileUploadID, string FileName, string ErrorMessage, string strFileUploadIDs, int FileID = 0)
        {
            try
            {
                if (objDataConnect == null)
                {
                    objDataConnect = new DataConnection();
                }
                sqlConn = objDataConnect.GetSqlConnection();
                sqlConn.Open();
                SqlCommand sqlCommand = new SqlCommand("usp_Update_FileUpload", sqlConn);
                sqlCommand.CommandType = CommandType.StoredProcedure;
                sqlCommand.Parameters.Add("@QueryType", SqlDbType.Int).Value = QueryType;
                sqlCommand.Parameters.Add("@FileUploadID", SqlDbType.Int).Value = FileUploadID;
                sqlCommand.Parameters.Add("@FileName", SqlDbType.VarChar, 500).Value = FileName;
                sqlCommand.Parameters.Add("@ErrorMessage", SqlDbType.VarChar, 1000).Value = ErrorMessage;
                // Size -1 makes this varchar(max), so a long ID list is sent whole.
                sqlCommand.Parameters.Add("@FileUploadIDs", SqlDbType.VarChar, -1).Value = strFileUploadIDs;
                // FileID is always sent, as 0 when the caller leaves it out, so the procedure
                // receives 0 rather than its own default.
                sqlCommand.Parameters.Add("@FileID", SqlDbType.Int).Value = FileID;
                sqlCommand.CommandTimeout = 100000;

                sqlCommand.ExecuteNonQuery();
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

                if (sqlConn.State == System.Data.ConnectionState.Open)
                {
                    sqlConn.Close();
                }
                sqlConn.Dispose();

                SqlConnection.ClearPool(sqlConn);
            }
        }

        #endregion

        /// <summary>
        /// Runs usp_Delete_Files for one computer. QueryType is passed through for the procedure to
        /// interpret. Nothing is returned.
        /// </summary>
        public void Exec_usp_Delete_Files(int QueryType, int ComputerID)
        {
            try
            {
                if (objDataConnect == null)
                {
                    objDataConnect = new DataConnection();
                }
                sqlConn = objDataConnect.GetSqlConnection();
                sqlConn.Open();
                //perform a deleting into the table
                SqlCommand sqlCommand = new SqlCommand("usp_Delete_Files", sqlConn);
                sqlCommand.CommandType = CommandType.StoredProcedure;
                sqlCommand.Parameters.Add("@QueryType", SqlDbType.Int).Value = QueryType;
                sqlCommand.Parameters.Add("@ComputerID", SqlDbType.Int).Value = ComputerID;
                sqlCommand.CommandTimeout = 100000;

                // The long timeout set above also covers deletes that touch many rows.
                sqlCommand.ExecuteNonQuery();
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
                if (sqlConn.State == System.Data.ConnectionState.Open)
                {
                    sqlConn.Close();
                }
                sqlConn.Dispose();
                SqlConnection.ClearPool(sqlConn);
            }
        }

        /// <summary>
        /// Calls usp_Transfer_CloudToBaseSystem with a computer and four path values, and returns
        /// every result set under the default names Table, Table1 and so on. No CommandTimeout is
        /// set, so the 30-second default applies.
        /// </summary>
        public DataSet Exec_usp_Transfer_CloudToBaseSystem(int QueryType, int ComputerID, string EltaToPath, string ServerPath, string TransitUploadPath, string CloudPath)
        {
            try
            {
                if (objDataConnect == null)
                {
                    objDataConnect = new DataConnection();
                }
                sqlConn = objDataConnect.GetSqlConnection();
                sqlConn.Open();
                SqlCommand sqlCommand = new SqlCommand("usp_Transfer_CloudToBaseSystem", sqlConn);
                sqlCommand.CommandType = CommandType.StoredProcedure;
                sqlCommand.Parameters.Add("@QueryType", SqlDbType.Int).Value = QueryType;
                sqlCommand.Parameters.Add("@ComputerID", SqlDbType.Int).Value = ComputerID;
                // EltaToPath has a limit of 1000 characters here, while the three paths below have
                // a limit of 500 characters each.
                sqlCommand.Parameters.Add("@EltaToPath", SqlDbType.VarChar, 1000).Value = EltaToPath;
                sqlCommand.Parameters.Add("@ServerPath", SqlDbType.VarChar, 500).Value = ServerPath;
                sqlCommand.Parameters.Add("@TransitUploadPath", SqlDbType.VarChar, 500).Value = TransitUploadPath;
                sqlCommand.Parameters.Add("@CloudPath", SqlDbType.VarChar, 500).Value = CloudPath;
                SqlDataAdapter sqlAdapter = new SqlDataAdapter(sqlCommand);
                DataSet ds = new DataSet();
                // Because no table name is given, callers read ds.Tables[0] or ds.Tables["Table"]
                // rather than "Results".
                sqlAdapter.Fill(ds);
                return ds;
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
                if (sqlConn.State == System.Data.ConnectionState.Open)
                {
                    sqlConn.Close();
                }
                sqlConn.Dispose();
                SqlConnection.ClearPool(sqlConn);
            }
        }

        /// <summary>
        /// Sends a table of changes reported by a file watcher, together with the computer ID, to
        /// usp_Insert_FilesFromWatcher, and returns every result set. It disposes the command and
        /// adapter as Exec_usp_Insert_Files does.
        /// </summary>
        public DataSet Exec_usp_Insert_FilesFromWatcher(int QueryType, DataTable dtWatcherFiles, int ComputerID)
        {
            SqlCommand sqlCommand = null;
            SqlDataAdapter sqlAdapter = null;
            try
            {
                if (objDataConnect == null)
                {
                    objDataConnect = new DataConnection();
                }
                sqlConn = objDataConnect.GetSqlConnection();
                sqlConn.Open();
                //pass paramters to inserting into SP              
                sqlCommand = new SqlCommand("usp_Insert_FilesFromWatcher", sqlConn);
                sqlCommand.CommandType = CommandType.StoredProcedure;
                sqlCommand.Parameters.Add("@QueryType", SqlDbType.Int).Value = QueryType;
                // The watcher rows go as one table-valued parameter, so the whole batch travels in
                // a single call. The column layout must match the procedure's table type.
                sqlCommand.Parameters.Add("@dtWatcherFiles", SqlDbType.Structured).Value = dtWatcherFiles;
                sqlCommand.Parameters.Add("@ComputerID", SqlDbType.Int).Value = ComputerID;               
                sqlAdapter = new SqlDataAdapter(sqlCommand);
                DataSet ds = new DataSet();
                // The result sets are stored as Table, Table1 and so on.
                sqlAdapter.Fill(ds);
                return ds;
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
                if (sqlConn.State == System.Data.ConnectionState.Open)
                {
                    sqlConn.Close();
                }
                sqlConn.Dispose();
                if (sqlCommand != null) sqlCommand.Dispose();
                if (sqlAdapter != null) sqlAdapter.Dispose();
                SqlConnection.ClearPool(sqlConn);
            }
        }

        /// <summary>
        /// Renames a file or folder record through usp_Rename_File, using the old and new full
        /// paths. IsFile, sent as a bit, tells the procedure which kind of entry it is. All result
        /// sets are returned under the default table names.
        /// </summary>
        public DataSet Exec_usp_Rename_File(int QueryType, int FileID, string OldFullPath, string NewFullPath,int ComputerID,bool IsFile)
        {
            SqlCommand sqlCommand = null;
            SqlDataAdapter sqlAdapter = null;
            try
            {
                if (objDataConnect == null)
                {
                    objDataConnect = new DataConnection();
                }
                sqlConn = objDataConnect.GetSqlConnection();
                sqlConn.Open();
                sqlCommand = new SqlCommand("usp_Rename_File", sqlConn);
                sqlCommand.CommandType = CommandType.StoredProcedure;
                sqlCommand.Parameters.Add("@QueryType", SqlDbType.Int).Value = QueryType;
                sqlCommand.Parameters.Add("@FileID", SqlDbType.Int).Value = FileID;
                sqlCommand.Parameters.Add("@OldFullPath", SqlDbType.VarChar, 1000).Value = OldFullPath;
                // Both paths are sent as varchar with a limit of 1000 characters.
                sqlCommand.Parameters.Add("@NewFullPath", SqlDbType.VarChar, 1000).Value = NewFullPath;
                sqlCommand.Parameters.Add("@ComputerID", SqlDbType.Int).Value = ComputerID;
                sqlCommand.Parameters.Add("@IsFile", SqlDbType.Bit).Value = IsFile;             
                sqlAdapter = new SqlDataAdapter(sqlCommand);
                DataSet ds = new DataSet();
                // Fill stores whatever the procedure returns as Table, Table1 and so on. A rename
                // that returns nothing gives an empty DataSet.
                sqlAdapter.Fill(ds);
                return ds;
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
                if (sqlConn.State == System.Data.ConnectionState.Open)
                {
                    sqlConn.Close();
                }
                sqlConn.Dispose();
                if (sqlCommand != null) sqlCommand.Dispose();
                if (sqlAdapter != null) sqlAdapter.Dispose();
                SqlConnection.ClearPool(sqlConn);
            }
        }

        /// <summary>
        /// Lists folders and files through usp_Select_FoldersFiles for a user and computer, or for
        /// a contact's user and computer, with IsSharedByMe sent as a bit. Results come back under
        /// the default table names.
        /// </summary>
        public DataSet Exec_usp_Select_FoldersFiles(int QueryType, int UserID, int ComputerID, int ContactUserID, int ContactComputerID, string FolderPath,bool IsSharedByMe)
        {
            SqlCommand sqlCommand = null;
            SqlDataAdapter sqlAdapter = null;
            try
            {
                if (objDataConnect == null)
                {
                    objDataConnect = new DataConnection();
                }
                sqlConn = objDataConnect.GetSqlConnection();
                sqlConn.Open();
                sqlCommand = new SqlCommand("usp_Select_FoldersFiles", sqlConn);
                sqlCommand.CommandType = CommandType.StoredProcedure;
                sqlCommand.Parameters.Add("@QueryType", SqlDbType.Int).Value = QueryType;
                sqlCommand.Parameters.Add("@UserID", SqlDbType.Int).Value = UserID;
                sqlCommand.Parameters.Add("@ComputerID", SqlDbType.Int).Value = ComputerID;
                sqlCommand.Parameters.Add("@ContactUserID", SqlDbType.Int).Value = ContactUserID;
                sqlCommand.Parameters.Add("@ContactComputerID", SqlDbType.Int).Value = ContactComputerID;
                // FolderPath has a limit of 250 characters here, while Exec_usp_Select_Files sends
                // the same value with a limit of 1000.
                sqlCommand.Parameters.Add("@FolderPath", SqlDbType.VarChar, 250).Value = FolderPath;
                sqlCommand.Parameters.Add("@IsSharedByMe", SqlDbType.Bit).Value = IsSharedByMe;
                sqlAdapter = new SqlDataAdapter(sqlCommand);
                DataSet ds = new DataSet();
                // Callers read these rows from ds.Tables[0], named "Table", since no table name is
                // passed.
                sqlAdapter.Fill(ds);
                return ds;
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
                if (sqlConn.State == System.Data.ConnectionState.Open)
                {
                    sqlConn.Close();
                }
                sqlConn.Dispose();
                if (sqlCommand != null) sqlCommand.Dispose();
                if (sqlAdapter != null) sqlAdapter.Dispose();
                SqlConnection.ClearPool(sqlConn);
            }
        }

        /// <summary>
        /// Takes a DataTable and calls usp_Insert_DeleteFileRequest. It queues delete requests in
        /// bulk and returns "Results".
        /// </summary>
        public DataSet Exec_usp_Insert_DeleteFileRequest(int QueryType, DataTable dtDeleteFileRequests)
        {
            // The same open, bind, fill and clean-up steps apply here, with a 100000-second
            // timeout so that a large batch of delete requests can complete.
            try
            {
                if (objDataConnect == null)
                {
                    objDataConnect = new DataConnection();
                }
                sqlConn = objDataConnect.GetSqlConnection();
                sqlConn.Open();
                //pass paramters to inserting into SP              
                SqlCommand sqlCommand = new SqlCommand("usp_Insert_DeleteFileRequest", sqlConn);
                sqlCommand.CommandType = CommandType.StoredProcedure;
                sqlCommand.Parameters.Add("@QueryType", SqlDbType.Int).Value = QueryType;
                // The C# argument dtDeleteFileRequests is bound as @dtFileDeleteRequests; the SQL
                // name is the one the procedure's table-valued parameter must match.
                sqlCommand.Parameters.Add("@dtFileDeleteRequests", SqlDbType.Structured).Value = dtDeleteFileRequests;
                sqlCommand.CommandTimeout = 100000;
                DataSet ds = new DataSet();
                SqlDataAdapter sqlAdapter = new SqlDataAdapter(sqlCommand);
                // The first result set is stored as ds.Tables["Results"].
                sqlAdapter.Fill(ds, "Results");
                return ds;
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
                if (sqlConn.State == System.Data.ConnectionState.Open)
                {
                    sqlConn.Close();
                }
                sqlConn.Dispose();
                SqlConnection.ClearPool(sqlConn);
            }
        }

        public void Exec_usp_Update_BSFileDeleted(int QueryType,int DeletedRequestID)
        {
            try
            {
                if (objDataConnect == null)
                {
                    objDataConnect = new DataConnection();
                }
                sqlConn = objDataConnect.GetSqlConnection();
                sqlConn.Open();
                SqlCommand sqlCommand = new SqlCommand("usp_Update_FileRequest", sqlConn);
                sqlCommand.CommandType = CommandType.StoredProcedure;
                sqlCommand.Parameters.Add("@QueryType", SqlDbType.Int).Value = QueryType;
                // The ID goes under the name @FileDeleteRequestID, not @FileRequestID, so the
                // procedure must declare a parameter with that name.
                sqlCommand.Parameters.Add("@FileDeleteRequestID", SqlDbType.Int).Value = DeletedRequestID;
                sqlCommand.CommandTimeout = 100000;

                // The affected-row count is discarded, so the caller learns only whether an
                // exception was thrown.
                sqlCommand.ExecuteNonQuery();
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

                if (sqlConn.State == System.Data.ConnectionState.Open)
                {
                    sqlConn.Close();
                }
                sqlConn.Dispose();

                SqlConnection.ClearPool(sqlConn);
            }
        }
    }
}
