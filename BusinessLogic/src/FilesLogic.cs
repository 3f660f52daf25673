/*
 * Wraps data-access calls for file records, file requests, uploads, shared folders and delete
 * requests. Each public method fixes or forwards a query type, fills the parameters it does not
 * use with 0, empty or null, and calls one FilesAccess procedure. Every method creates
 * objFileAccess when it is null and clears it after its call, and query methods store their result
 * in the shared ds field before returning it. InsertFile and OneTimeSyncFiles first parse a
 * delimited string into a DataTable, and SyncFilesInTableAndCloud builds its table from XML.
 * RemoveFileFromCloudForCloudUser follows its database update with deletes in AmazonCloudStorage
 * for each returned row.
 */
using System;
using System.Data;
using DataAccess;
using System.IO;
using System.Xml;

namespace BusinessLogic
{
    /// <summary>
    /// Holds state that all its methods share: objFileAccess, which each method sets up and clears
    /// around a single call, and ds, which each query method overwrites with its latest result.
    /// Because both are instance fields, calls made on one instance at the same time work on the
    /// same two fields.
    /// </summary>
    public class FilesLogic
    {
        /// <summary>
        /// Starts null. After a successful call each method sets it back to null, so the next call
        /// builds a new FilesAccess; if the call throws, the reset is skipped and the next method
        /// reuses that same instance.
        /// </summary>
        DataAccess.FilesAccess objFileAccess = null;
        /// <summary>
        /// Receives the DataSet of the most recent query-returning call, and that same object is
        /// returned. A later call replaces the field but not a reference the caller already holds.
        /// </summary>
        private DataSet ds;

        /// <summary>
        /// Each of these initializers builds a separate InitializationAccess and reads one setting
        /// from it when a FilesLogic is constructed.
        /// </summary>
        string AWS_ACCESS_KEY = new InitializationAccess().AWS_ACCESS_KEY;
        string AWS_SECRET_KEY = new InitializationAccess().AWS_SECRET_KEY;

        /// <summary>
        /// These public settings are read the same way at construction and can be overwritten on an
        /// instance afterwards.
        /// </summary>
        public string strBucketName = new InitializationAccess().strBucketName;
        public string strRootFolderName = new InitializationAccess().AmazonCloudRootFolderName;
        /// <summary>
        /// Only RemoveFileFromCloudForCloudUser uses this field; it creates an instance per deleted
        /// row and nulls it right after.
        /// </summary>
        public AmazonCloudStorage objAmazonCloudStorage = null;

        /// <summary>
        /// Turns the packed strAllFiles string into a table of file rows and hands it, with
        /// intQueryType, intStoreInFileTbl and OverwriteExistingFile, to Exec_usp_Insert_Files,
        /// returning that call's DataSet. ComputerID and EltaToPath are copied onto every row.
        /// </summary>
        public DataSet InsertFile(int intQueryType, string strAllFiles, int ComputerID, string EltaToPath, int intStoreInFileTbl,bool OverwriteExistingFile)
        {
            try
            {
                ////Create "Files" DataTable.
                DataTable dt = new DataTable();
                ////Define the Columns of the DataTable.
                dt.Columns.Add("tmpID", typeof(int));
                dt.Columns.Add("FileName", typeof(string));
                dt.Columns.Add("ComputerID", typeof(int));
                dt.Columns.Add("FileSize", typeof(long));
                dt.Columns.Add("FileModifiedDate", typeof(DateTime));
                dt.Columns.Add("EltaToPath", typeof(string));
                dt.Columns.Add("FolderPath", typeof(string));
                dt.Columns.Add("IsFile", typeof(int));

                // Records are separated by '?' and fields by '*'. An empty string, or one ending
                // in '?', yields an empty record, and int.Parse of its field 0 throws
                // FormatException, so no row reaches the database.
                foreach (var item in strAllFiles.Split('?'))
                {
                    // Each record needs at least five fields; fewer throws
                    // IndexOutOfRangeException, and extra fields are ignored. Example:
                    // 5*C:\Docs\a.txt*1024*<modified>*1 gives tmpID 5, FileName C:\Docs\a.txt,
                    // FileSize 1024, FolderPath C:\Docs and IsFile 1.
                    string[] arr = item.Split('*');
                    DataRow row = dt.NewRow();
                    row["tmpID"] = int.Parse(arr[0]);
                    row["FileName"] = arr[1];
                    row["ComputerID"] = ComputerID;
                    row["FileSize"] = long.Parse(arr[2]);
                    // The date stays text here, and the DataRow converts it to the DateTime column
                    // type on assignment, so text that cannot be read as a date throws at this
                    // line.
                    row["FileModifiedDate"] = arr[3];
                    row["EltaToPath"] = EltaToPath;
                    // FolderPath is the parent directory of FileName as FileInfo resolves it. A
                    // relative name is resolved against the current directory, and a root such as
                    // C:\ has no parent, so DirectoryName is null and ToString throws.
                    row["FolderPath"] = new FileInfo(arr[1]).DirectoryName.ToString();
                    row["IsFile"] = int.Parse(arr[4]);
                    ////Add the Row to DataTable.
                    dt.Rows.Add(row);
                    row = null;
                }

                if (objFileAccess == null)
                {
                    objFileAccess = new FilesAccess();
                }
                // The whole table goes to the data layer in one call, and only after every record
                // has parsed, so a bad record stops the entire batch.
                ds = objFileAccess.Exec_usp_Insert_Files(intQueryType, dt, intStoreInFileTbl,OverwriteExistingFile);
                if (objFileAccess != null)
                {
                    objFileAccess = null;
                }
                return ds;
            }
            catch (Exception ex)
            {
                // Every method uses this same catch, which passes the exception on to the caller.
                // The objFileAccess reset above is skipped when the call throws.
                throw ex;
            }
        }

        /// <summary>
        /// Builds the same table as InsertFile from the same '?' and '*' format, with the same
        /// parsing rules and failures. It sends the table to Exec_usp_Insert_OneTimeSyncFiles with
        /// only the query type, without store or overwrite flags.
        /// </summary>
        public DataSet OneTimeSyncFiles(int intQueryType, string strAllFiles, int ComputerID, string EltaToPath)
        {
            try
            {
                ////Create "Files" DataTable.
                DataTable dt = new DataTable();
                ////Define the Columns of the DataTable.
                dt.Columns.Add("tmpID", typeof(int));
                dt.Columns.Add("FileName", typeof(string));
                dt.Columns.Add("ComputerID", typeof(int));
                dt.Columns.Add("FileSize", typeof(long));
                dt.Columns.Add("FileModifiedDate", typeof(DateTime));
                dt.Columns.Add("EltaToPath", typeof(string));
                dt.Columns.Add("FolderPath", typeof(string));
                dt.Columns.Add("IsFile", typeof(int));

                foreach (var item in strAllFiles.Split('?'))
                {
                    string[] arr = item.Split('*');
                    DataRow row = dt.NewRow();
                    row["tmpID"] = int.Parse(arr[0]);
                    row["FileName"] = arr[1];
                    row["ComputerID"] = ComputerID;
                    row["FileSize"] = long.Parse(arr[2]);
                    row["FileModifiedDate"] = arr[3];
                    row["EltaToPath"] = EltaToPath;
                    row["FolderPath"] = new FileInfo(arr[1]).DirectoryName.ToString();
                    row["IsFile"] = int.Parse(arr[4]);
                    ////Add the Row to DataTable.
                    dt.Rows.Add(row);
                    row = null;
                }

                if (objFileAccess == null)
                {
                    objFileAccess = new FilesAccess();
                }
                ds = objFileAccess.Exec_usp_Insert_OneTimeSyncFiles(intQueryType, dt);
                if (objFileAccess != null)
                {
                    objFileAccess = null;
                }
                return ds;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Passes the caller's intQueryType with a null folder path, file ID 0 and an empty ID
        /// string, so only ComputerID and UserID carry values.
        /// </summary>
        public DataSet FetchFiles(int intQueryType, int ComputerID,int UserID)
        {
            try
            {
                string FolderPath = null;
                int FileID = 0;
                if (objFileAccess == null)
                {
                    objFileAccess = new FilesAccess();
                }
                ds = objFileAccess.Exec_usp_Select_Files(intQueryType, ComputerID,UserID, FolderPath, FileID, "");
                if (objFileAccess != null)
                {
                    objFileAccess = null;
                }
                return ds;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Same procedure as FetchFiles, with query type 3 fixed and FolderPath passed through,
        /// where FetchFiles leaves it null.
        /// </summary>
        public DataSet FetchFilesFromFolder(int ComputerID,int UserID, string FolderPath)
        {
            try
            {
                int QueryType = 3;
                int FileID = 0;
                if (objFileAccess == null)
                {
                    objFileAccess = new FilesAccess();
                }
                ds = objFileAccess.Exec_usp_Select_Files(QueryType, ComputerID,UserID, FolderPath, FileID, "");
                if (objFileAccess != null)
                {
                    objFileAccess = null;
                }
                return ds;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Stores SharedFolderPath for ComputerID through query type 1. Nothing is returned and ds
        /// is left untouched.
        /// </summary>
        public void InsertSharedFolder(int ComputerID, string SharedFolderPath)
        {
            try
            {
                int intQueryType = 1;
                if (objFileAccess == null)
                {
                    objFileAccess = new FilesAccess();
                }
                objFileAccess.Exec_usp_Insert_SharedFolderPath(intQueryType, ComputerID, SharedFolderPath);
                if (objFileAccess != null)
                {
                    objFileAccess = null;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns what Exec_usp_Select_SharedFolderPath gives for ComputerID under query type 1.
        /// </summary>
        public DataSet FetchSharedFolder(int ComputerID)
        {
            try
            {
                int intQueryType = 1;

                if (objFileAccess == null)
                {
                    objFileAccess = new FilesAccess();
                }
                ds = objFileAccess.Exec_usp_Select_SharedFolderPath(intQueryType, ComputerID);
                if (objFileAccess != null)
                {
                    objFileAccess = null;
                }
                return ds;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Query type 1 of Exec_usp_Insert_FileRequest. InsertFileRequest_Temp and
        /// InsertFileRequest_ShareFile take identical parameters and defaults and differ only in
        /// sending query types 2 and 3. When omitted, DownloadStatus is 0 and FromShared is false.
        /// </summary>
        public DataSet InsertFileRequest(int FromComputerID, string FilePath, string TransitDownloadPath, bool RequestProcessed, int FileID
            ,bool FromCloud,long FileSize,int DownloadStatus=0,bool FromShared=false)
        {
            try
            {
                int intQueryType = 1;

                if (objFileAccess == null)
                {
                    objFileAccess = new FilesAccess();
                }
                ds = objFileAccess.Exec_usp_Insert_FileRequest(intQueryType, FromComputerID, FilePath, TransitDownloadPath, RequestProcessed, FileID
                    ,FromCloud,FileSize,DownloadStatus,FromShared);
                if (objFileAccess != null)
                {
                    objFileAccess = null;
                }
                return ds;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Same arguments as InsertFileRequest, sent with query type 2.
        /// </summary>
        public DataSet InsertFileRequest_Temp(int FromComputerID, string FilePath, string TransitDownloadPath, bool RequestProcessed, int FileID
            , bool FromCloud, long FileSize, int DownloadStatus = 0, bool FromShared = false)
        {
            try
            {
                int intQueryType = 2;

                if (objFileAccess == null)
                {
                    objFileAccess = new FilesAccess();
                }
                ds = objFileAccess.Exec_usp_Insert_FileRequest(intQueryType, FromComputerID, FilePath, TransitDownloadPath, RequestProcessed, FileID
                    , FromCloud, FileSize, DownloadStatus,FromShared);
                if (objFileAccess != null)
                {
                    objFileAccess = null;
                }
                return ds;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Same arguments as InsertFileRequest, sent with query type 3.
        /// </summary>
        public DataSet InsertFileRequest_ShareFile(int FromComputerID, string FilePath, string TransitDownloadPath, bool RequestProcessed, int FileID
            , bool FromCloud, long FileSize, int DownloadStatus = 0, bool FromShared = false)
        {
            try
            {
                int intQueryType = 3;

                if (objFileAccess == null)
                {
                    objFileAccess = new FilesAccess();
                }
                ds = objFileAccess.Exec_usp_Insert_FileRequest(intQueryType, FromComputerID, FilePath, TransitDownloadPath, RequestProcessed, FileID
                    , FromCloud, FileSize, DownloadStatus, FromShared);
                if (objFileAccess != null)
                {
                    objFileAccess = null;
                }
                return ds;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Query type 1 of Exec_usp_Select_FileRequests, keyed by ComputerID with FileRequestID
        /// sent as 0. Most of the request lookups below use the same procedure the other way round,
        /// passing a FileRequestID with ComputerID 0.
        /// </summary>
        public DataSet GetTopFileRequest(int ComputerID)
        {
            try
            {
                int intQueryType = 1;
                int FileRequestID = 0;

                if (objFileAccess == null)
                {
                    objFileAccess = new FilesAccess();
                }
                ds = objFileAccess.Exec_usp_Select_FileRequests(intQueryType, FileRequestID, ComputerID);
                if (objFileAccess != null)
                {
                    objFileAccess = null;
                }
                return ds;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Query type 2 looks up by FileRequestID alone; ComputerID is sent as 0.
        /// </summary>
        public DataSet GetFileAfterProcessing(int FileRequestID)
        {
            try
            {
                int intQueryType = 2;
                int ComputerID = 0;

                if (objFileAccess == null)
                {
                    objFileAccess = new FilesAccess();
                }
                ds = objFileAccess.Exec_usp_Select_FileRequests(intQueryType, FileRequestID, ComputerID);
                if (objFileAccess != null)
                {
                    objFileAccess = null;
                }
                return ds;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Query type 3, again by FileRequestID with ComputerID 0; it differs from
        /// GetFileAfterProcessing only in the type.
        /// </summary>
        public DataSet GetFileAfterStreamStarted(int FileRequestID)
        {
            try
            {
                int intQueryType = 3;
                int ComputerID = 0;

                if (objFileAccess == null)
                {
                    objFileAccess = new FilesAccess();
                }
                ds = objFileAccess.Exec_usp_Select_FileRequests(intQueryType, FileRequestID, ComputerID);
                if (objFileAccess != null)
                {
                    objFileAccess = null;
                }
                return ds;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Forwards the caller's query type, request ID, attachment bytes and error text. The ID
        /// string is sent empty and the download status as 0.
        /// </summary>
        public void UpdateFileRequest(int intQueryType, int FileRequestID, byte[] Attachment, string ErrorMessage)
        {
            try
            {
                if (objFileAccess == null)
                {
                    objFileAccess = new FilesAccess();
                }
                objFileAccess.Exec_usp_Update_FileRequest(intQueryType, FileRequestID, Attachment, ErrorMessage,"",0);
                if (objFileAccess != null)
                {
                    objFileAccess = null;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Fixes query type 2 and sends an empty byte array and empty error text where an
        /// attachment and message would go.
        /// </summary>
        public void UpdateFileRequestWhenBSOff(int FileRequestID)
        {
            try
            {
                int intQueryType = 2;
                byte[] Attachment = new byte[]{};
                string ErrorMessage = string.Empty;              

                if (objFileAccess == null)
                {
                    objFileAccess = new FilesAccess();
                }
                objFileAccess.Exec_usp_Update_FileRequest(intQueryType, FileRequestID, Attachment, ErrorMessage,"",0);
                if (objFileAccess != null)
                {
                    objFileAccess = null;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Passes every argument unchanged to Exec_usp_Insert_FileUpload under query type 1 and
        /// returns its DataSet. IsFile and UploadProcessed are booleans, while intAvailableOnServer
        /// and CloudStorage are ints.
        /// </summary>
        public DataSet InsertFileUpload(int ToComputerID, string FileName, byte[] Attachment, bool IsFile, bool UploadProcessed,
            int intAvailableOnServer, string ServerPath,string TransitUploadPath,int CloudStorage,long FileSize)
        {
            try
            {
                int intQueryType = 1;

                if (objFileAccess == null)
                {
                    objFileAccess = new FilesAccess();
                }
                ds = objFileAccess.Exec_usp_Insert_FileUpload(intQueryType, ToComputerID, FileName, Attachment, IsFile, UploadProcessed,
                    intAvailableOnServer, ServerPath, TransitUploadPath,CloudStorage,FileSize);
                if (objFileAccess != null)
                {
                    objFileAccess = null;
                }
                return ds;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Query type 1 of Exec_usp_Select_FileUploads keyed by ComputerID with FileUploadID 0.
        /// GetFileUploadStatus mirrors it with type 2, the upload ID and ComputerID 0.
        /// </summary>
        public DataSet GetTopFileUpload(int ComputerID)
        {
            try
            {
                int intQueryType = 1;
                int FileUploadID = 0;

                if (objFileAccess == null)
                {
                    objFileAccess = new FilesAccess();
                }
                ds = objFileAccess.Exec_usp_Select_FileUploads(intQueryType, FileUploadID, ComputerID);
                if (objFileAccess != null)
                {
                    objFileAccess = null;
                }
                return ds;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public DataSet GetFileUploadStatus(int FileUploadID)
        {
            try
            {
                int intQueryType = 2;
                int ComputerID = 0;

                if (objFileAccess == null)
                {
                    objFileAccess = new FilesAccess();
                }
                ds = objFileAccess.Exec_usp_Select_FileUploads(intQueryType, FileUploadID, ComputerID);
                if (objFileAccess != null)
                {
                    objFileAccess = null;
                }
                return ds;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Passes the caller's query type, upload ID, file name and error text; the ID string is
        /// empty and the trailing file ID is 0. The fixed-type upload updates below, using types 2,
        /// 4, 5 and 6, call the same procedure.
        /// </summary>
        public void UpdateFileUpload(int intQueryType, int FileUploadID, string FileName, string ErrorMessage)
        {
            try
            {
                if (objFileAccess == null)
                {
                    objFileAccess = new FilesAccess();
                }
                objFileAccess.Exec_usp_Update_FileUpload(intQueryType, FileUploadID, FileName, ErrorMessage,"",0);
                if (objFileAccess != null)
                {
                    objFileAccess = null;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Query type 2 with only FileUploadID filled in; file name, error text and ID string are
        /// all empty.
        /// </summary>
        public void UpdateFileAvailableOnServer(int FileUploadID)
        {
            try
            {
                int intQueryType = 2;
                string FileName = string.Empty;
                string ErrorMessage = string.Empty;
                string FileUploadIDs = string.Empty;

                if (objFileAccess == null)
                {
                    objFileAccess = new FilesAccess();
                }
                objFileAccess.Exec_usp_Update_FileUpload(intQueryType, FileUploadID, FileName, ErrorMessage, FileUploadIDs,0);
                if (objFileAccess != null)
                {
                    objFileAccess = null;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Same as UpdateFileAvailableOnServer but with query type 4.
        /// </summary>
        public void UpdateStreamComplete(int FileUploadID)
        {
            try
            {
                int intQueryType = 4;
                string FileName = string.Empty;
                string ErrorMessage = string.Empty;
                string FileUploadIDs = string.Empty;

                if (objFileAccess == null)
                {
                    objFileAccess = new FilesAccess();
                }
                objFileAccess.Exec_usp_Update_FileUpload(intQueryType, FileUploadID, FileName, ErrorMessage, FileUploadIDs,0);
                if (objFileAccess != null)
                {
                    objFileAccess = null;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Runs query type 1 of Exec_usp_Delete_Files for ComputerID. It returns nothing and does
        /// not touch ds.
        /// </summary>
        public void DeleteFiles(int ComputerID)
        {
            try
            {
                int intQueryType = 1;

                if (objFileAccess == null)
                {
                    objFileAccess = new FilesAccess();
                }
                objFileAccess.Exec_usp_Delete_Files(intQueryType, ComputerID);
                if (objFileAccess != null)
                {
                    objFileAccess = null;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Query type 1 transfers the cloud-held entries for ComputerID back to its eltato
        /// with the paths given.
        /// </summary>
        public DataSet TransferFilesFromCloudToBaseSystem(int ComputerID, string EltaToPath, string ServerPath,
            string TransitUploadPath, string CloudPath)
        {
            try
            {
                int intQueryType = 1;

                if (objFileAccess == null)
                {
                    objFileAccess = new FilesAccess();
                }
                ds = objFileAccess.Exec_usp_Transfer_CloudToBaseSystem(intQueryType, ComputerID, EltaToPath,
                    ServerPath, TransitUploadPath, CloudPath);
                if (objFileAccess != null)
                {
                    objFileAccess = null;
                }
                return ds;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Query type 1 only sets the cloud flag. EltaToPath, ComputerID, FileSize and
        /// ModifiedDate are passed as blanks that this type ignores.
        /// </summary>
        public void UpdateAvailableOnCloud(int FileID, bool AvailableOnCloud)
        {
            try
            {
                int QueryType = 1;
                string EltaToPath = string.Empty;
                int ComputerID = 0;
                Int64 FileSize = 0;
                DateTime ModifiedDate = DateTime.Now;

                if (objFileAccess == null)
                {
                    objFileAccess = new FilesAccess();
                }
                objFileAccess.Exec_usp_Update_Files(QueryType, FileID, EltaToPath, ComputerID, AvailableOnCloud, FileSize, ModifiedDate,0);
                if (objFileAccess != null)
                {
                    objFileAccess = null;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Runs query type 2 of Exec_usp_Update_Files for FileID, then walks the rows of the first
        /// returned table and deletes each one from cloud storage, returning the DataSet.
        /// DeleteComputerID defaults to 0 and becomes part of each storage path.
        /// </summary>
        public DataSet RemoveFileFromCloudForCloudUser(int FileID,int DeleteComputerID=0)
        {
            try
            {
                int QueryType = 2;
                string EltaToPath = string.Empty;
                int ComputerID = 0;
                bool AvailableOnCloud = false;
                Int64 FileSize = 0;
                DateTime ModifiedDate = DateTime.Now;

                if (objFileAccess == null)
                {
                    objFileAccess = new FilesAccess();
                }
                // The database call comes first. If a later cloud delete throws, the update has
                // already run and the rows after the failing one are not deleted from storage.
                ds = objFileAccess.Exec_usp_Update_Files(QueryType, FileID, EltaToPath, ComputerID, AvailableOnCloud, FileSize, ModifiedDate,0);
                if (objFileAccess != null)
                {
                    objFileAccess = null;
                }

                // The procedure must return at least one table, or ds.Tables[0] throws. An empty
                // first table means no storage calls.
                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    // A row counts as a file only when IsFile turns into the text "True", as a
                    // Boolean true does. False, null or any other value sends the row to
                    // DeleteFolder.
                    if (ds.Tables[0].Rows[i]["IsFile"].ToString() == "True")
                    {
                        if (objAmazonCloudStorage == null)
                            objAmazonCloudStorage = new AmazonCloudStorage();

                        // The storage path is "/" + tocomputerid + a fixed root segment +
                        // DeleteComputerID + pathfromsharedfolder with backslashes turned into
                        // slashes. Example: tocomputerid 12, DeleteComputerID 0 and \Docs\a.txt
                        // give /12/<fixed segment>/0/Docs/a.txt. DeleteComputerID and the path are
                        // joined with no separator, so the slash after 0 comes from the stored
                        // path.
                        objAmazonCloudStorage.DeleteFile(0,"/" + ds.Tables[0].Rows[i]["tocomputerid"].ToString()
                            + "/20ABC855-AC95-4B43-91A7-39E5EF0A8F10_SHAREDFOLDERROOT/"+DeleteComputerID+ ds.Tables[0].Rows[i]["pathfromsharedfolder"].ToString().Replace("\\", "/")
                            ,"");

                        // A new AmazonCloudStorage is made and dropped for every row.
                        if (objAmazonCloudStorage != null)
                            objAmazonCloudStorage = null;
                    }
                    else
                    {
                        if (objAmazonCloudStorage == null)
                            objAmazonCloudStorage = new AmazonCloudStorage();

                        // Folders get a path built the same way as files but go to DeleteFolder.
                        objAmazonCloudStorage.DeleteFolder(0,"/" + ds.Tables[0].Rows[i]["tocomputerid"].ToString()
                            + "/20ABC855-AC95-4B43-91A7-39E5EF0A8F10_SHAREDFOLDERROOT/"+DeleteComputerID+ ds.Tables[0].Rows[i]["pathfromsharedfolder"].ToString().Replace("\\", "/")
                            ,"");

                        if (objAmazonCloudStorage != null)
                            objAmazonCloudStorage = null;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            // Reached only when every row has been handled; ds still holds the rows returned by
            // the update.
            return ds;
        }

        public void UpdateBFPathForCloudUser(string EltaToPath, int ComputerID)
        {
            try
            {
                // Query type 3 rewrites the eltato path for every file of ComputerID. FileID
                // 0 means no single file is targeted.
                int QueryType = 3;
                int FileID = 0;
                bool AvailableOnCloud = false;
                Int64 FileSize = 0;
                DateTime ModifiedDate = DateTime.Now;

                if (objFileAccess == null)
                {
                    objFileAccess = new FilesAccess();
                }
                objFileAccess.Exec_usp_Update_Files(QueryType, FileID, EltaToPath, ComputerID, AvailableOnCloud, FileSize, ModifiedDate,0);
                if (objFileAccess != null)
                {
                    objFileAccess = null;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// ComputerID, FileSize and ModifiedDate go through as given, AvailableOnCloud is sent as
        /// false and the trailing argument as 0.
        /// </summary>
        public void UpdateFileModified(int QueryType, int FileID, int ComputerID, Int64 FileSize, DateTime ModifiedDate)
        {
            try
            {
                // A null EltaToPath leaves the eltato out of this update. The caller's
                // query type decides which modified fields apply.
                string EltaToPath =null;
                bool AvailableOnCloud = false;

                if (objFileAccess == null)
                {
                    objFileAccess = new FilesAccess();
                }
                objFileAccess.Exec_usp_Update_Files(QueryType, FileID, EltaToPath, ComputerID, AvailableOnCloud, FileSize, ModifiedDate,0);
                if (objFileAccess != null)
                {
                    objFileAccess = null;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Query type 5 puts SharedFileTransferID in the slot the other Exec_usp_Update_Files
        /// callers use for FileID. Every other argument is a filler value.
        /// </summary>
        public void UpdateFileExists(int SharedFileTransferID)
        {
            try
            {
                int QueryType = 5;
                bool AvailableOnCloud = false;
                string EltaToPath = null;
                int ComputerID = 0;
                Int64 FileSize = 0;
                DateTime ModifiedDate = DateTime.Now;

                if (objFileAccess == null)
                {
                    objFileAccess = new FilesAccess();
                }
                objFileAccess.Exec_usp_Update_Files(QueryType, SharedFileTransferID, EltaToPath, ComputerID, AvailableOnCloud, FileSize, ModifiedDate,0);
                if (objFileAccess != null)
                {
                    objFileAccess = null;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Loads strReceiveXML into a new DataSet, letting ReadXml infer the schema. It sends only
        /// the first table, with ComputerID, to Exec_usp_Insert_FilesFromWatcher under query type
        /// 1.
        /// </summary>
        public DataSet SyncFilesInTableAndCloud(XmlDocument strReceiveXML, int ComputerID)
        {
            try
            {
                int intQueryType = 1;
                DataTable dt = new DataTable();
                XmlReader xmlReader = new XmlNodeReader(strReceiveXML);
                // This local ds hides the field, which is why the procedure's result is written to
                // this.ds below. The parsed DataSet is dropped after its first table is taken.
                DataSet ds = new DataSet();
                ds.ReadXml(xmlReader);
                // XML with no data elements yields no tables, and Tables[0] then throws. Any
                // further tables ReadXml infers are ignored.
                dt = ds.Tables[0];

                if (objFileAccess == null)
                {
                    objFileAccess = new FilesAccess();
                }
                this.ds = objFileAccess.Exec_usp_Insert_FilesFromWatcher(intQueryType, dt, ComputerID);
                if (objFileAccess != null)
                {
                    objFileAccess = null;
                }
                return this.ds;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Sends both the old and the new full path with IsFile under query type 1 of
        /// Exec_usp_Rename_File; nothing is returned.
        /// </summary>
        public void RenameFile(int FileID, string OldFullPath, string NewFullPath, int ComputerID, bool IsFile)
        {
            try
            {
                int intQueryType = 1;
                if (objFileAccess == null)
                {
                    objFileAccess = new FilesAccess();
                }
                objFileAccess.Exec_usp_Rename_File(intQueryType, FileID, OldFullPath, NewFullPath, ComputerID, IsFile);
                if (objFileAccess != null)
                {
                    objFileAccess = null;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Query type 5 of Exec_usp_Select_Files with ComputerID, UserID and FolderPath, the same
        /// argument shape as FetchFilesFromFolder.
        /// </summary>
        public DataSet GetOwnerFilesForMobileService(int ComputerID, int UserID, string FolderPath)
        {
            try
            {
                int QueryType = 5;
                int FileID = 0;
                if (objFileAccess == null)
                {
                    objFileAccess = new FilesAccess();
                }
                ds = objFileAccess.Exec_usp_Select_Files(QueryType, ComputerID, UserID, FolderPath, FileID, "");
                if (objFileAccess != null)
                {
                    objFileAccess = null;
                }
                return ds;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Query type 6 looks up a single FileID; UserID and ComputerID are both sent as 0.
        /// </summary>
        public DataSet GetFileDetails(int FileID)
        {
            try
            {
                int QueryType = 6;
                int UserID = 0, ComputerID = 0;
                string FolderPath = null;
                if (objFileAccess == null)
                {
                    objFileAccess = new FilesAccess();
                }
                ds = objFileAccess.Exec_usp_Select_Files(QueryType, UserID, ComputerID, FolderPath, FileID, "");
                if (objFileAccess != null)
                {
                    objFileAccess = null;
                }
                return ds;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Same as GetFileDetails but with query type 7.
        /// </summary>
        public DataSet GetFileDetailsForFileExists0(int FileID)
        {
            try
            {
                int QueryType = 7;
                int UserID = 0, ComputerID = 0;
                string FolderPath = null;
                if (objFileAccess == null)
                {
                    objFileAccess = new FilesAccess();
                }
                ds = objFileAccess.Exec_usp_Select_Files(QueryType, UserID, ComputerID, FolderPath, FileID, "");
                if (objFileAccess != null)
                {
                    objFileAccess = null;
                }
                return ds;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Query type 5 of the upload update with one upload ID. The ID string is null here rather
        /// than empty.
        /// </summary>
        public void UpdateBSUploadStreamStarted(int intFileUploadID)
        {
            try
            {
                int intQueryType = 5;
                string FileUploadIDs = null;

                if (objFileAccess == null)
                {
                    objFileAccess = new FilesAccess();
                }
                objFileAccess.Exec_usp_Update_FileUpload(intQueryType, intFileUploadID, "", "", FileUploadIDs,0);
                if (objFileAccess != null)
                {
                    objFileAccess = null;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Query type 6 passes strFileUploadIDs as the ID string, with the single upload ID set to
        /// 0.
        /// </summary>
        public void UpdateBSUploadStreamFailed(string strFileUploadIDs)
        {
            try
            {
                int intQueryType = 6;

                if (objFileAccess == null)
                {
                    objFileAccess = new FilesAccess();
                }
                objFileAccess.Exec_usp_Update_FileUpload(intQueryType, 0, "", "", strFileUploadIDs,0);
                if (objFileAccess != null)
                {
                    objFileAccess = null;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Query type 4 of the request update for one request ID, with an empty attachment and
        /// empty error text and ID string.
        /// </summary>
        public void UpdateBSDownloadStreamStarted(int intFileRequestID)
        {
            try
            {
                int intQueryType = 4;

                if (objFileAccess == null)
                {
                    objFileAccess = new FilesAccess();
                }
                objFileAccess.Exec_usp_Update_FileRequest(intQueryType, intFileRequestID, new byte[] { }, "","",0);
                if (objFileAccess != null)
                {
                    objFileAccess = null;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Query type 5 with request ID 0 and strFileRequestIDs as the ID string, the download-side
        /// match of UpdateBSUploadStreamFailed.
        /// </summary>
        public void UpdateBSDownloadStreamFailed(string strFileRequestIDs)
        {
            try
            {
                int intQueryType = 5;

                if (objFileAccess == null)
                {
                    objFileAccess = new FilesAccess();
                }
                objFileAccess.Exec_usp_Update_FileRequest(intQueryType, 0, new byte[] { }, "", strFileRequestIDs,0);
                if (objFileAccess != null)
                {
                    objFileAccess = null;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Query type 4 of Exec_usp_Select_FileRequests by ComputerID with FileRequestID 0.
        /// </summary>
        public DataSet FetchRequests(int ComputerID)
        {
            try
            {
                int intQueryType = 4;
                int FileRequestID = 0;

                if (objFileAccess == null)
                {
                    objFileAccess = new FilesAccess();
                }
                ds = objFileAccess.Exec_usp_Select_FileRequests(intQueryType, FileRequestID, ComputerID);
                if (objFileAccess != null)
                {
                    objFileAccess = null;
                }
                return ds;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// The only request update here that sends a non-zero download status. Callers pass
        /// FileRequestID or FileRequestIDs, which default to 0 and an empty string, and
        /// ErrorMessage is sent as null.
        /// </summary>
        public void UpdateFileDownloadStatus(int DownloadStatus, int FileRequestID = 0, string FileRequestIDs = "")
        {
            try
            {
                int intQueryType = 6;
                string ErrorMessage = null;

                if (objFileAccess == null)
                {
                    objFileAccess = new FilesAccess();
                }
                objFileAccess.Exec_usp_Update_FileRequest(intQueryType, FileRequestID, new byte[] { }, ErrorMessage, 
                    FileRequestIDs, DownloadStatus);
                if (objFileAccess != null)
                {
                    objFileAccess = null;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Query type 8 by ComputerID; user ID and file ID are sent as 0 and the folder path as
        /// null.
        /// </summary>
        public DataSet GetOwnerSharedFolders(int ComputerID)
        {
            try
            {
                int QueryType = 8;
                int UserID = 0;
                int FileID = 0;
                string FolderPath = null;
                if (objFileAccess == null)
                {
                    objFileAccess = new FilesAccess();
                }
                ds = objFileAccess.Exec_usp_Select_Files(QueryType, ComputerID, FileID, FolderPath, UserID, "");
                if (objFileAccess != null)
                {
                    objFileAccess = null;
                }
                return ds;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Passes all six filters unchanged to query type 1 of Exec_usp_Select_FoldersFiles and
        /// returns its DataSet.
        /// </summary>
        public DataSet GetSharedFolderFiles(int UserID, int ComputerID, int ContactUserID, 
            int ContactComputerID, string FolderPath,bool IsSharedByMe)
        {
            try
            {
                int intQueryType = 1;

                if (objFileAccess == null)
                {
                    objFileAccess = new FilesAccess();
                }
                ds = objFileAccess.Exec_usp_Select_FoldersFiles(intQueryType, UserID, ComputerID,ContactUserID,
                    ContactComputerID,FolderPath,IsSharedByMe);
                if (objFileAccess != null)
                {
                    objFileAccess = null;
                }
                return ds;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Unlike UpdateFileUpload, this passes every argument of Exec_usp_Update_FileUpload
        /// through, including the ID string and FileID.
        /// </summary>
        public void UpdateFileUploadErrorFoundFromMobService(int intQueryType, int FileUploadID, string FileName, string ErrorMessage,string FileUploadIDs,int FileID)
        {
            try
            {
                if (objFileAccess == null)
                {
                    objFileAccess = new FilesAccess();
                }
                objFileAccess.Exec_usp_Update_FileUpload(intQueryType, FileUploadID, FileName, ErrorMessage, FileUploadIDs, FileID);
                if (objFileAccess != null)
                {
                    objFileAccess = null;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Query type 9 carries the files to look up in the FileIDs string. User and file IDs are 0
        /// and the folder path is null.
        /// </summary>
        public DataSet FetchFilesDetails(string FileIDs)
        {
            try
            {
                int QueryType = 9;
                int UserID = 0;
                int FileID = 0;
                string FolderPath = null;
                if (objFileAccess == null)
                {
                    objFileAccess = new FilesAccess();
                }
                ds = objFileAccess.Exec_usp_Select_Files(QueryType, UserID, FileID, FolderPath, FileID, FileIDs);
                if (objFileAccess != null)
                {
                    objFileAccess = null;
                }
                return ds;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Query type 6 of Exec_usp_Update_Files, and the only call to that procedure here that
        /// sends EntryFrom instead of 0.
        /// </summary>
        public void InsertSharedFileTransfer(int FileID, int ComputerID, Int64 FileSize, int EntryFrom)
        {
            try
            {
                int QueryType = 6;
                string EltaToPath = null;
                bool AvailableOnCloud = false;
                DateTime ModifiedDate = DateTime.Now;
                if (objFileAccess == null)
                {
                    objFileAccess = new FilesAccess();
                }
                objFileAccess.Exec_usp_Update_Files(QueryType, FileID, EltaToPath, ComputerID, AvailableOnCloud, FileSize, ModifiedDate, EntryFrom);
                if (objFileAccess != null)
                {
                    objFileAccess = null;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Hands the caller's table to query type 1 of Exec_usp_Insert_DeleteFileRequest unchanged.
        /// Nothing here builds or checks its columns, so the caller must shape it for the
        /// procedure.
        /// </summary>
        public DataSet InsertBSFileDeleteRequest(DataTable dtDeleteFileRequests)
        {
            try
            {
                int intQueryType = 1;

                if (objFileAccess == null)
                {
                    objFileAccess = new FilesAccess();
                }
                ds = objFileAccess.Exec_usp_Insert_DeleteFileRequest(intQueryType, dtDeleteFileRequests);
                if (objFileAccess != null)
                {
                    objFileAccess = null;
                }
                return ds;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Passes the caller's query type and DeleteRequestID straight through and returns nothing.
        /// </summary>
        public void UpdateBSFileDeleted(int QueryType, int DeleteRequestID)
        {
            try
            {
                if (objFileAccess == null)
                {
                    objFileAccess = new FilesAccess();
                }
                objFileAccess.Exec_usp_Update_BSFileDeleted(QueryType, DeleteRequestID);
                if (objFileAccess != null)
                {
                    objFileAccess = null;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Query type 5 of the request select by FileRequestID with ComputerID 0.
        /// </summary>
        public DataSet GetParticularFileRequestDetails(int FileRequestID)
        {
            try
            {
                int intQueryType = 5;
                int ComputerID = 0;
                if (objFileAccess == null)
                {
                    objFileAccess = new FilesAccess();
                }
                ds = objFileAccess.Exec_usp_Select_FileRequests(intQueryType, FileRequestID, ComputerID);
                if (objFileAccess != null)
                {
                    objFileAccess = null;
                }
                return ds;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
