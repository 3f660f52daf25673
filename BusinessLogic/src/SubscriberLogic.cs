/*
 * Business layer for subscribers and file sharing. Each method creates a SubscriberAccess object
 * on demand, calls one stored-procedure wrapper with a fixed action code, drops the access object,
 * and then returns the resulting DataSet or keeps it in the ds field. Two of the methods then copy
 * S3 objects within a single bucket, one copy for each row the database returns, with keys built
 * from the configured root folder and the path columns. Every method shares the
 * objSubscriberAccess and ds fields, so ds holds the result of whichever call assigned it most
 * recently.
 */
using System;
using System.Data;
using DataAccess;
using System.Net.Sockets;
using Amazon.S3;
using Amazon.S3.Model;

namespace BusinessLogic
{
    public class SubscriberLogic
    {
        /// <summary>
        /// Created lazily by each method and set back to null after success, so every successful
        /// call starts with a fresh instance. If a call throws before the reset, the next call
        /// reuses the leftover instance.
        /// </summary>
        public DataAccess.SubscriberAccess objSubscriberAccess = null;
        public AmazonCloudStorage objAmazonCloudStorage = null;

        /// <summary>
        /// Each initializer constructs its own InitializationAccess, so these settings are read
        /// once for each SubscriberLogic instance and never refreshed afterwards.
        /// </summary>
        string AWS_ACCESS_KEY = new InitializationAccess().AWS_ACCESS_KEY;
        string AWS_SECRET_KEY = new InitializationAccess().AWS_SECRET_KEY;
        public string strBucketName = new InitializationAccess().strBucketName;

        /// <summary>
        /// Prefix for every S3 key built in the copy loops below.
        /// </summary>
        public string strRootFolderName = new InitializationAccess().AmazonCloudRootFolderName;

        /// <summary>
        /// Overwritten by most methods. RemoveSubscribers, InsertSubscriberFileMapFromAddPage and
        /// InsertContactFileMap leave it unchanged.
        /// </summary>
        public DataSet ds;
       
        public DataSet InsertPendingSubscriber(string MailID, int ComputerID)
        {
            try
            {
                #region Declaration of variables

                int intActionCode;              
                #endregion
                #region Initialization of variables

                intActionCode = 1;
               
                #endregion
                if (objSubscriberAccess == null)
                {
                    objSubscriberAccess = new DataAccess.SubscriberAccess();
                }
                // Passes MailID and ComputerID with action code 1 and keeps the returned DataSet
                // in ds as well as returning it.
                ds = objSubscriberAccess.Exec_usp_Insert_PendingSubscriber(intActionCode, MailID, ComputerID);

                if (objSubscriberAccess != null)
                {
                    objSubscriberAccess = null;
                }

                return ds;

            }

            catch (Exception e)
            {
                // Rethrows the exception to the caller. In that case objSubscriberAccess is not
                // reset.
                throw e;
            }

        }
        
        public DataSet InsertSubscribedUser(int PendingSubscriberID, string Password, string CloudPath, string FirstName, string LastName, string NickName)
        {
            try
            {
                #region Declaration of variables

                int intActionCode;              
                #endregion

                #region Initialization of variables

                intActionCode = 1;
               
                #endregion
                if (objSubscriberAccess == null)
                {
                    objSubscriberAccess = new DataAccess.SubscriberAccess();
                }
                // Passes the password as it is received to the data layer.
                ds = objSubscriberAccess.Exec_usp_Insert_SubscribedUser(intActionCode, PendingSubscriberID, Password, CloudPath, FirstName, LastName, NickName);

                if (objSubscriberAccess != null)
                {
                    objSubscriberAccess = null;
                }

                return ds;

            }

            catch (Exception e)
            {
                throw e;
            }

        }

        public DataSet SelectSubscribers(int ComputerID, int FileID)
        {
            try
            {
                #region Declaration of variables

                int intActionCode;
                int PendingSubscriberID;
                
                #endregion
                #region Initialization of variables

                intActionCode = 1;
                // SelectSubscribers and PendingSubscriberDetails call the same procedure. This
                // method uses action code 1 with PendingSubscriberID fixed to 0.
                PendingSubscriberID = 0;
                
                #endregion
                if (objSubscriberAccess == null)
                {
                    objSubscriberAccess = new DataAccess.SubscriberAccess();
                }
                ds = objSubscriberAccess.Exec_usp_Select_Subscribers(intActionCode, ComputerID, PendingSubscriberID, FileID);

                if (objSubscriberAccess != null)
                {
                    objSubscriberAccess = null;
                }

                return ds;

            }

            catch (Exception e)
            {
                throw e;
            }

        }

        public DataSet PendingSubscriberDetails(int PendingSubscriberID)
        {
            try
            {
                #region Declaration of variables

                int intActionCode;
                int ComputerID;
                int FileID;

                #endregion
                #region Initialization of variables

                // Action code 2 on the same procedure as SelectSubscribers, with ComputerID and
                // FileID sent as 0, so the PendingSubscriberID argument is the only real filter.
                intActionCode = 2;
                ComputerID = 0;
                FileID = 0;

                #endregion
                if (objSubscriberAccess == null)
                {
                    objSubscriberAccess = new DataAccess.SubscriberAccess();
                }
                ds = objSubscriberAccess.Exec_usp_Select_Subscribers(intActionCode, ComputerID, PendingSubscriberID, FileID);

                if (objSubscriberAccess != null)
                {
                    objSubscriberAccess = null;
                }

                return ds;

            }

            catch (Exception e)
            {
                throw e;
            }

        }

        public void RemoveSubscribers(DataTable dtSubscribers)
        {
            try
            {
                #region Declaration of variables

                int intActionCode;

                #endregion

                #region Initialization of variables

                intActionCode = 1;

                #endregion

                if (objSubscriberAccess == null)
                {
                    objSubscriberAccess = new DataAccess.SubscriberAccess();
                }
                // Sends the whole table in one call and keeps no result.
                objSubscriberAccess.Exec_usp_Remove_Subscriber(intActionCode, dtSubscribers);

                if (objSubscriberAccess != null)
                {
                    objSubscriberAccess = null;
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public void InsertSubscriberFileMap(DataTable dtSubscriberFiles, int FileID)
        {
            try
            {
                #region Declaration of variables

                int intActionCode;

                #endregion

                #region Initialization of variables

                intActionCode = 1;

                #endregion

                if (objSubscriberAccess == null)
                {
                    objSubscriberAccess = new DataAccess.SubscriberAccess();
                }
                // The database insert runs first and its result set drives the S3 copies. If the
                // insert succeeds but the DataSet has no tables, reading Tables[0] throws after
                // the rows are already written.
                ds = objSubscriberAccess.Exec_usp_Insert_SubscriberFileMap(intActionCode, dtSubscriberFiles, FileID);

                if (objSubscriberAccess != null)
                {
                    objSubscriberAccess = null;
                }

                // With zero returned rows, no objects are copied.
                if (ds.Tables[0].Rows.Count > 0)
                {
                    for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                    {
                        // Backslashes become slashes, the fixed literal segment is removed, and
                        // the root folder is prefixed with no separator added. For example, root
                        // "files" with fullpath "\docs\a.txt" gives "files/docs/a.txt".
                        string strSourceKey = strRootFolderName + ds.Tables[0].Rows[0]["fullpath"].ToString().Replace("\\", "/").Replace("20ABC855-AC95-4B43-91A7-39E5EF0A8F10_SHAREDFOLDERROOT/", "");
                        string strDestinationKey = ds.Tables[0].Rows[i]["TocomputerID"].ToString() + ds.Tables[0].Rows[i]["FullPath"].ToString();
                        // For example, root "files", TocomputerID 12 and FullPath "\docs\a.txt"
                        // give "12\docs\a.txt", which becomes "files/12/docs/a.txt".
                        strDestinationKey = strRootFolderName + '/' + strDestinationKey.Replace("\\", "/");

                        // A new client is created and disposed for each row, always in the USEast1
                        // region, and the source and destination are both in the same bucket.
                        using (AmazonS3Client client = new AmazonS3Client(AWS_ACCESS_KEY, AWS_SECRET_KEY, Amazon.RegionEndpoint.USEast1))
                        {
                            CopyObjectRequest request = new CopyObjectRequest();
                            request.SourceBucket = strBucketName;
                            request.SourceKey = strSourceKey;
                            request.DestinationBucket = strBucketName;
                            request.DestinationKey = strDestinationKey;
                            // A failed copy throws and ends the loop. The database changes and any
                            // copies already made stay in place.
                            CopyObjectResponse response = client.CopyObject(request);
                        }
                    }
                }

                

            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public void InsertSubscriberFileMapFromAddPage(DataTable dtSubscriberFiles, int FileID)
        {
            try
            {
                #region Declaration of variables

                int intActionCode;

                #endregion

                #region Initialization of variables

                intActionCode = 2;

                #endregion

                if (objSubscriberAccess == null)
                {
                    objSubscriberAccess = new DataAccess.SubscriberAccess();
                }
                // Uses action code 2. The returned DataSet is discarded and no S3 copies are made,
                // unlike InsertSubscriberFileMap.
                objSubscriberAccess.Exec_usp_Insert_SubscriberFileMap(intActionCode, dtSubscriberFiles, FileID);

                if (objSubscriberAccess != null)
                {
                    objSubscriberAccess = null;
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public void UpdateSubscriberFileMapShare(int UserID, int ComputerID, int FileID, int SharedStatus)
        {
            try
            {
                #region Declaration of variables

                int intActionCode;

                #endregion

                #region Initialization of variables

                intActionCode = 1;

                #endregion

                if (objSubscriberAccess == null)
                {
                    objSubscriberAccess = new DataAccess.SubscriberAccess();
                }
                // Updates the shared status first. Every row returned then drives one S3 copy,
                // using the same key rules as InsertSubscriberFileMap.
                ds = objSubscriberAccess.Exec_usp_Update_SubscriberFileMap(intActionCode, UserID, ComputerID, FileID,SharedStatus);

                if (objSubscriberAccess != null)
                {
                    objSubscriberAccess = null;
                }

                if (ds.Tables[0].Rows.Count > 0)
                {
                    for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                    {
                        string strSourceKey = strRootFolderName + ds.Tables[0].Rows[0]["fullpath"].ToString().Replace("\\", "/").Replace("20ABC855-AC95-4B43-91A7-39E5EF0A8F10_SHAREDFOLDERROOT/", "");
                        string strDestinationKey = ds.Tables[0].Rows[i]["TocomputerID"].ToString() + ds.Tables[0].Rows[i]["FullPath"].ToString();
                        strDestinationKey = strRootFolderName + '/' + strDestinationKey.Replace("\\", "/");

                        // Creates one client for each row, fixed to USEast1, and copies within the
                        // configured bucket.
                        using (AmazonS3Client client = new AmazonS3Client(AWS_ACCESS_KEY, AWS_SECRET_KEY, Amazon.RegionEndpoint.USEast1))
                        {
                            CopyObjectRequest request = new CopyObjectRequest();
                            request.SourceBucket = strBucketName;
                            request.SourceKey = strSourceKey;
                            request.DestinationBucket = strBucketName;
                            request.DestinationKey = strDestinationKey;
                            CopyObjectResponse response = client.CopyObject(request);
                        }
                    }
                }

            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public void InsertContactFileMap(DataTable dtContactShareFolder)
        {
            try
            {
                #region Declaration of variables

                int intActionCode;

                #endregion

                #region Initialization of variables

                intActionCode = 1;

                #endregion

                if (objSubscriberAccess == null)
                {
                    objSubscriberAccess = new DataAccess.SubscriberAccess();
                }
                // Sends the whole contact share-folder table with action code 1 and keeps no
                // result.
                objSubscriberAccess.Exec_usp_Insert_ContactShareFolder(intActionCode, dtContactShareFolder);

                if (objSubscriberAccess != null)
                {
                    objSubscriberAccess = null;
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }
    }
}
