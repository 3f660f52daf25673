/*
 * Maps local file paths to Amazon S3 object keys and uses them to upload, download, check, create,
 * delete and rename files and folders in one configured bucket. Each operation turns the full path
 * into a key with RemoveCloudPathFromFullPath, changes backslashes to forward slashes and puts the
 * configured root folder in front. Most operations use the shared client field: they call
 * InitialiseAmazonS3Client first, and their finally block sets the field back to null. The
 * TransferUtility uploads build their own connection from the same credentials. Two operations
 * skip S3 here entirely and send the data through the generated WCF service client instead.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;

using Amazon;
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.S3.Util;
using Amazon.S3.Transfer;

using BusinessLogic.EltatoWCFServiceRef;
using System.ServiceModel;

namespace BusinessLogic
{
    public class AmazonCloudStorage
    {
        /// <summary>
        /// Each field initializer creates its own InitializationAccess instance, so building this
        /// class reads the settings through four separate instances. The key pair is also passed
        /// straight to TransferUtility, which does not use the shared client.
        /// </summary>
        private string AWS_ACCESS_KEY = new DataAccess.InitializationAccess().AWS_ACCESS_KEY;
        private string AWS_SECRET_KEY = new DataAccess.InitializationAccess().AWS_SECRET_KEY;
        public string strBucketName = new DataAccess.InitializationAccess().strBucketName;
        /// <summary>
        /// Put in front of every key exactly as stored, with no separator added, so any slash
        /// between it and the relative path must come from this value.
        /// </summary>
        public string strRootFolderName = new DataAccess.InitializationAccess().AmazonCloudRootFolderName;
        /// <summary>
        /// Shared state: it stays null until InitialiseAmazonS3Client runs, and most operations
        /// null it again in finally. Calls on the same instance must therefore not overlap, or one
        /// call can clear the client while another is still using it.
        /// </summary>
        public AmazonS3Client client = null;

        /// <summary>
        /// Creates the client for the US East 1 region. Every operation that uses the client field
        /// calls this first, because the previous operation left the field null.
        /// </summary>
        public void InitialiseAmazonS3Client()
        {
            try{
                this.client = new AmazonS3Client(AWS_ACCESS_KEY, AWS_SECRET_KEY, RegionEndpoint.USEast1);
            }
            catch (Exception ex) { throw ex; }
        }

        /// <summary>
        /// Only drops the reference. A caller must call InitialiseAmazonS3Client again before using
        /// client.
        /// </summary>
        public void DisposeAmazonS3Client()
        {
            try{
                this.client = null;
            }
            catch (Exception ex) { throw ex; }
        }

        #region File operations
        /// <summary>
        /// Does not touch S3 here: the bytes are wrapped in a message contract and handed to the
        /// WCF service's UploadToCloud, which receives the raw full path, cloud path and root
        /// folder instead of a computed key.
        /// </summary>
        public void UploadFile(int intComputerID, string strFullPath, string strCloudPath, byte[] FileBytes)
        {
            IEltatoWCFService Service = null;
            try
            {
                FileItemStream fileItemStream = new FileItemStream();
                fileItemStream.IsFile = true;
                fileItemStream.StrCloudPath = strCloudPath;
                fileItemStream.StrFullPath = strFullPath;
                fileItemStream.StrRootFolderName = strRootFolderName;
                fileItemStream.FileByteStream = new MemoryStream(FileBytes);
                Service = new EltatoWCFServiceRef.EltatoWCFServiceClient();
                Service.UploadToCloud(fileItemStream);
                ((ICommunicationObject)Service).Close();
            }
            catch (Exception ex) { if (Service != null) ((ICommunicationObject)Service).Abort(); throw ex; }
            finally { this.DisposeAmazonS3Client(); }
        }

        /// <summary>
        /// Streams the caller's stream to S3 through TransferUtility, so large inputs are sent in
        /// multipart pieces of PartSize bytes (6291456 = 6 × 1024 × 1024). The stream is read but
        /// not disposed here.
        /// </summary>
        public void UploadFileWithStream(int intComputerID, string strFullPath, string strCloudPath, Stream FileByteStream)
        {
            try
            {
                using (TransferUtility transferUtility = new TransferUtility(AWS_ACCESS_KEY, AWS_SECRET_KEY, RegionEndpoint.USEast1))
                {
                
                    // Example: full path "C:\Sync\docs\a.txt" with cloud path "C:\Sync\" gives
                    // "docs\a.txt", which becomes "docs/a.txt", and the key is the root folder
                    // followed by "docs/a.txt".
                    string strUploadKey = RemoveCloudPathFromFullPath(strFullPath, strCloudPath);
                    strUploadKey = strUploadKey.Replace("\\", "/");
                
                    TransferUtilityUploadRequest transferUtilityUploadRequest = new TransferUtilityUploadRequest
                    {
                        BucketName = strBucketName,
                        InputStream = FileByteStream,
                        StorageClass = S3StorageClass.Standard,
                        PartSize = 6291456, // 6 MB.
                        Key = strRootFolderName + strUploadKey,
                        CannedACL = S3CannedACL.BucketOwnerFullControl
                    };
                    transferUtility.Upload(transferUtilityUploadRequest);
                }
            }
            catch (Exception ex) { throw ex; }
            finally { this.DisposeAmazonS3Client(); }
        }

        /// <summary>
        /// Same as UploadFileWithStream, except TransferUtility reads the content from the file at
        /// strTransitFilePath instead of from a caller stream.
        /// </summary>
        public void UploadFileUsingFilePath(int intComputerID, string strFullPath, string strCloudPath, string strTransitFilePath)
        {
            try
            {
                using (TransferUtility transferUtility = new TransferUtility(AWS_ACCESS_KEY, AWS_SECRET_KEY, RegionEndpoint.USEast1))
                {
                    string strUploadKey = RemoveCloudPathFromFullPath(strFullPath, strCloudPath);
                    strUploadKey = strUploadKey.Replace("\\", "/");

                    TransferUtilityUploadRequest transferUtilityUploadRequest = new TransferUtilityUploadRequest
                    {
                        BucketName = strBucketName,
                    
                        FilePath = strTransitFilePath,                      
                    
                        StorageClass = S3StorageClass.Standard,
                        PartSize = 6291456, // 6 MB.
                        Key = strRootFolderName + strUploadKey,
                        CannedACL = S3CannedACL.BucketOwnerFullControl
                    };
                    transferUtility.Upload(transferUtilityUploadRequest);
                }
            }
            catch (Exception ex) { throw ex; }
            finally { this.DisposeAmazonS3Client(); }
        }


        /// <summary>
        /// Reads the whole object into memory.
        /// </summary>
        public Byte[] DownloadFile(int intComputerID, string strFullPath, string strCloudPath)
        {
            try
            {
                InitialiseAmazonS3Client();
                // Returns an empty array, not null, when no object has this key.
                Byte[] bStreamArrary = new Byte[0];
                String strDownloadKey = RemoveCloudPathFromFullPath(strFullPath, strCloudPath);
                strDownloadKey = strDownloadKey.Replace("\\", "/");
                ListObjectsRequest list = new ListObjectsRequest
                {
                    BucketName = strBucketName,
                    Prefix = strRootFolderName + strDownloadKey
                };
                var response = client.ListObjects(list);
                // The listing matches by prefix, so this exact-key test stops a longer key such as
                // "a.txt.bak" from counting as the requested file.
                if (response.S3Objects.Any(o => o.Key == strRootFolderName + strDownloadKey))
                {
                    GetObjectRequest GReq = new GetObjectRequest
                    {
                        BucketName = strBucketName,
                        Key = strRootFolderName + strDownloadKey
                    };
                    using (GetObjectResponse GRes = client.GetObject(GReq))
                    using (StreamReader reader = new StreamReader(GRes.ResponseStream))
                    using (var memoryStream = new MemoryStream())
                    {
                        reader.BaseStream.CopyTo(memoryStream);
                        bStreamArrary = memoryStream.ToArray();
                    }
                }
                response = null;
                list = null;
                return bStreamArrary;
            }
            catch (Exception ex) { throw ex; }
            finally { this.DisposeAmazonS3Client(); }
        }

        /// <summary>
        /// Unlike the other client operations, this one has no finally block, so the client field
        /// is still set after it returns.
        /// </summary>
        public bool IsFileExistsInCloud(string strFullPath, string strCloudPath)
        {
            bool bFileExists = false;
            try
            {
                InitialiseAmazonS3Client();
                String strKey = RemoveCloudPathFromFullPath(strFullPath, strCloudPath);
                strKey = strKey.Replace("\\", "/");
                ListObjectsRequest list = new ListObjectsRequest
                {
                    BucketName = strBucketName,
                    Prefix = strRootFolderName + strKey
                };
                var response = client.ListObjects(list);
                // The listing is prefix-based; only an object with exactly this key counts, not a
                // longer key such as "a.txtx" or a folder "a.txt/".
                if (response.S3Objects.Any(o => o.Key == strRootFolderName + strKey))
                {
                    bFileExists = true;
                }
                return bFileExists;
            }
            catch (Exception ex) { throw ex; }
        }

        /// <summary>
        /// S3 has no real folders: this writes a zero-byte object whose key ends in "/". Example:
        /// "docs/new" is stored as the root folder followed by "docs/new/". That is the same prefix
        /// DeleteFolder and RenameFolder look for, so those methods also pick up this marker
        /// object.
        /// </summary>
        public void CreateFolder(int intComputerID, string strFullPath, string strCloudPath)
        {
            try
            {
                InitialiseAmazonS3Client();
                String strFolderName = RemoveCloudPathFromFullPath(strFullPath, strCloudPath);
                strFolderName = strFolderName.Replace("\\", "/");
                PutObjectRequest request = new PutObjectRequest();
                request.BucketName = strBucketName;
                request.Key = strRootFolderName + strFolderName + "/";
                request.InputStream = new System.IO.MemoryStream(new byte[] { });
                var response = client.PutObject(request);
                request = null;
                response = null;
            }
            catch(Exception ex) { throw ex; }
            finally { this.DisposeAmazonS3Client(); }
        }
        
        /// <summary>
        /// Deletes exactly one key and does not check first whether it exists.
        /// </summary>
        public void DeleteFile(int intComputerID, string strFullPath, string strCloudPath)
        {
            try
            {
                InitialiseAmazonS3Client();
                String strDeleteName = RemoveCloudPathFromFullPath(strFullPath, strCloudPath);
                strDeleteName = strDeleteName.Replace("\\", "/");
                DeleteObjectRequest request = new DeleteObjectRequest();
                request.BucketName = strBucketName;
                request.Key = strRootFolderName + strDeleteName;
                client.DeleteObject(request);
                request = null;
            }
            catch (Exception ex) { throw ex; }
            finally { this.DisposeAmazonS3Client(); }
        }

        /// <summary>
        /// Adding '/' to the prefix keeps a folder "docs" from also matching keys under "docs2/".
        /// The marker object "docs/" written by CreateFolder begins with that prefix, so it is
        /// deleted together with the contents.
        /// </summary>
        public void DeleteFolder(int intComputerID, string strFullPath, string strCloudPath)
        {
            try
            {
                InitialiseAmazonS3Client();
                string strKey = RemoveCloudPathFromFullPath(strFullPath, strCloudPath);
                strKey = strKey.Replace("\\", "/");
                ListObjectsRequest lstRequest = new ListObjectsRequest
                {
                    BucketName = strBucketName,
                    Prefix = strRootFolderName + strKey + '/'
                };
                ListObjectsResponse lstResponse;
                // Objects are listed one page at a time and deleted one by one. Each next page
                // starts at the marker returned with the previous page, and the loop stops once a
                // response is no longer truncated.
                do
                {
                    lstResponse = client.ListObjects(lstRequest);
                    foreach (S3Object objS3Object in lstResponse.S3Objects)
                    {
                        DeleteObjectRequest dlRequest = new DeleteObjectRequest();
                        dlRequest.BucketName = strBucketName;
                        dlRequest.Key = objS3Object.Key;
                        client.DeleteObject(dlRequest);
                        dlRequest = null;
                    }
                    lstRequest.Marker = lstResponse.NextMarker;
                } while (lstResponse.IsTruncated);
            }
            catch (Exception ex) { throw ex; }
            finally { this.DisposeAmazonS3Client(); }
        }
        #endregion

        #region Rename operations
        
        /// <summary>
        /// S3 cannot rename an object, so the object is copied to the new key and the old key is
        /// then deleted. If the old key does not exist, nothing happens.
        /// </summary>
        public void RenameFile(int intComputerID, string strOldFullPath, string strNewFullPath, string strCloudPath)
        {
            try
            {
                InitialiseAmazonS3Client();
                string strOldKey = RemoveCloudPathFromFullPath(strOldFullPath, strCloudPath);
                strOldKey = strOldKey.Replace("\\", "/");
                string strNewKey = RemoveCloudPathFromFullPath(strNewFullPath, strCloudPath);
                strNewKey = strNewKey.Replace("\\", "/");
                ListObjectsRequest list = new ListObjectsRequest
                {
                    BucketName = strBucketName,
                    Prefix = strRootFolderName + strOldKey
                };
                var response = client.ListObjects(list);
                // Only an object with exactly the old key is copied, not a longer key that shares
                // its prefix. The copy runs before the delete, so a failed copy leaves the old
                // object in place.
                if (response.S3Objects.Any(o => o.Key == strRootFolderName + strOldKey))
                {
                    CopyObjectRequest request = new CopyObjectRequest
                    {
                        SourceBucket = strBucketName,
                        SourceKey = strRootFolderName + strOldKey,
                        DestinationBucket = strBucketName,
                        DestinationKey = strRootFolderName + strNewKey,
                        CannedACL = S3CannedACL.BucketOwnerFullControl
                    };
                    client.CopyObject(request);
                    // DeleteFile runs its own initialise and dispose, so its finally nulls the
                    // shared client. Nothing after this line in RenameFile may use client.
                    DeleteFile(intComputerID, strOldFullPath, strCloudPath);
                }
                list = null;
                response = null;
            }
            catch (Exception ex) { throw ex; }
            finally { this.DisposeAmazonS3Client(); }
        }

        /// <summary>
        /// Copies every object under the old folder prefix to the same relative key under the new
        /// prefix, then deletes the old folder. A folder with no objects under its prefix, not even
        /// a marker, is left untouched.
        /// </summary>
        public void RenameFolder(int intComputerID, string strOldFullPath, string strNewFullPath, string strCloudPath)
        {
            try
            {
                InitialiseAmazonS3Client();
                int intIterationCount = 0;
                string strOldKey = RemoveCloudPathFromFullPath(strOldFullPath, strCloudPath);
                strOldKey = strOldKey.Replace("\\", "/");
                string strNewKey = RemoveCloudPathFromFullPath(strNewFullPath, strCloudPath);
                strNewKey = strNewKey.Replace("\\", "/");

                ListObjectsRequest lstRequest = new ListObjectsRequest
                {
                    BucketName = strBucketName,
                    Prefix = strRootFolderName + strOldKey + '/'
                };

                ListObjectsResponse lstResponse;
                do
                {
                    lstResponse = client.ListObjects(lstRequest);
                    foreach (S3Object objS3Object in lstResponse.S3Objects)
                    {
                        CopyObjectRequest request = new CopyObjectRequest
                        {
                            SourceBucket = strBucketName,
                            SourceKey = objS3Object.Key,
                            DestinationBucket = strBucketName,
                            DestinationKey = objS3Object.Key.Replace(strRootFolderName + strOldKey + '/', strRootFolderName + strNewKey + '/'),
                            CannedACL = S3CannedACL.BucketOwnerFullControl
                        };
                        client.CopyObject(request);
                        intIterationCount++;
                    }
                    lstRequest.Marker = lstResponse.NextMarker;
                } while (lstResponse.IsTruncated);
                // The old folder is deleted only after all pages have been copied. DeleteFolder
                // also nulls the shared client when it finishes.
                if (intIterationCount > 0) DeleteFolder(intComputerID, strOldFullPath, strCloudPath);
            }
            catch (Exception ex) { throw ex; }
            finally { this.DisposeAmazonS3Client(); }
        }

        /// <summary>
        /// Removes every occurrence of strCloudPath anywhere in strFullPath, not only a leading
        /// one, and matches case exactly. The empty-string check is needed because String.Replace
        /// throws on an empty search value, so an empty cloud path leaves the full path unchanged.
        /// </summary>
        public string RemoveCloudPathFromFullPath(string strFullPath, string strCloudPath)
        {
            try
            {
                String strNewFilePath = strFullPath;
                if (strCloudPath != "") strNewFilePath = strFullPath.Replace(strCloudPath, "");
                return strNewFilePath;
            }
            catch (Exception ex) { throw ex; }
        }

        #endregion

        #region WCF operations

        #region Normal opetrations
        /// <summary>
        /// Builds a request containing only the root folder and the normalized key. The WCF
        /// service, not this class, looks up the object and returns its content.
        /// </summary>
        public FileItemStream DownloadFileFromCloud(int intComputerID, string strFullPath, string strCloudPath)
        {
            String strCloudToDeviceFilePath = RemoveCloudPathFromFullPath(strFullPath, strCloudPath);
            strCloudToDeviceFilePath = strCloudToDeviceFilePath.Replace("\\", "/");
            DownloadFileRequest dFileRequest = new DownloadFileRequest();
            dFileRequest.StrRootFolderName = strRootFolderName;
            dFileRequest.DownloadFileName = strCloudToDeviceFilePath;

            IEltatoWCFService Service = new EltatoWCFServiceRef.EltatoWCFServiceClient();
            // The caller gets the service's stream and owns it, and the service client is never
            // closed here.
            return Service.DownloadFileFromCloud(dFileRequest);
        }

        /// <summary>
        /// Uploads the whole byte array in a single PutObject call through the shared client.
        /// Unlike the TransferUtility uploads, no canned ACL or storage class is set on this
        /// request.
        /// </summary>
        public void UploadFileFromMobile(int intComputerID, string strFullPath, string strCloudPath, Byte[] FileBytes)
        {
            try
            {
                InitialiseAmazonS3Client();
                String strUploadKey = RemoveCloudPathFromFullPath(strFullPath, strCloudPath);
                strUploadKey = strUploadKey.Replace("\\", "/");
                PutObjectRequest request = new PutObjectRequest();
                request.BucketName = strBucketName;
                request.Key = strRootFolderName + strUploadKey;
                request.InputStream = new System.IO.MemoryStream(FileBytes);
                var response = client.PutObject(request);
                request = null;
                response = null;
            }
            catch (Exception ex) { throw ex; }
            finally { this.DisposeAmazonS3Client(); }
        }
        #endregion
        #endregion
    }
}
