// Stand-in for the WCF transfer service (EltatoWCFService): the contract with only the operations the
// code calls (same actions as BusinessLogic's client contract, BusinessLogic's message classes) and
// their work. Status changes hand on to FilesLogic; file bytes live in the storage folder (appSetting
// StoragePath); cloud calls hand on to AmazonCloudStorage. Other files of this folder add operations.
using System.Configuration;
using System.Data;
using System.IO;
using System.ServiceModel;
using BusinessLogic;
using BusinessLogic.EltatoWCFServiceRef;
using CompressAndEncrypt;

namespace EltatoWCFService
{
    [ServiceContract(Name = "IEltatoWCFService", Namespace = "http://tempuri.org/")]
    public partial interface IEltatoWCFService
    {
        [OperationContract(Action = "http://tempuri.org/IEltatoWCFService/UpdateBSUploadStreamStarted", ReplyAction = "http://tempuri.org/IEltatoWCFService/UpdateBSUploadStreamStartedResponse")]
        void UpdateBSUploadStreamStarted(int intFileUploadID);

        [OperationContract(Action = "http://tempuri.org/IEltatoWCFService/UpdateBSUploadStreamFailed", ReplyAction = "http://tempuri.org/IEltatoWCFService/UpdateBSUploadStreamFailedResponse")]
        void UpdateBSUploadStreamFailed(string strFileUploadIDs);

        [OperationContract(Action = "http://tempuri.org/IEltatoWCFService/DownloadFileToBS", ReplyAction = "http://tempuri.org/IEltatoWCFService/DownloadFileToBSResponse")]
        FileItemStream DownloadFileToBS(DownloadFileRequest request);

        [OperationContract(Action = "http://tempuri.org/IEltatoWCFService/UploadToCloud", ReplyAction = "http://tempuri.org/IEltatoWCFService/UploadToCloudResponse")]
        UploadToCloudResponse UploadToCloud(FileItemStream request);

        [OperationContract(Action = "http://tempuri.org/IEltatoWCFService/DownloadFileFromCloud", ReplyAction = "http://tempuri.org/IEltatoWCFService/DownloadFileFromCloudResponse")]
        FileItemStream DownloadFileFromCloud(DownloadFileRequest request);
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public partial class TransferService : IEltatoWCFService
    {
        /// <summary>
        /// The file of the storage folder at a server path (backslashes and a leading one allowed).
        /// </summary>
        public static string StorageFile(string strServerPath)
        {
            string strStorage = ConfigurationManager.AppSettings["StoragePath"] ?? "/tmp/eltato-wcf-storage";
            return Path.Combine(strStorage, strServerPath.Replace('\\', '/').TrimStart('/'));
        }

        public void UpdateBSUploadStreamStarted(int intFileUploadID)
        {
            new FilesLogic().UpdateBSUploadStreamStarted(intFileUploadID);
        }

        public void UpdateBSUploadStreamFailed(string strFileUploadIDs)
        {
            new FilesLogic().UpdateBSUploadStreamFailed(strFileUploadIDs);
        }

        /// <summary>
        /// Streams the upload of DsData (its ServerPath in the storage folder) from the offset Length.
        /// Uploads up to ID 2097 sent whole are compressed and encrypted, as the receiver decodes them.
        /// </summary>
        public FileItemStream DownloadFileToBS(DownloadFileRequest request)
        {
            DataRow objRow = request.DsData.Tables[0].Rows[0];
            int intFileUploadID = int.Parse(objRow["FileUploadID"].ToString());
            string strFile = StorageFile(objRow["ServerPath"].ToString());
            FileItemStream objResponse = new FileItemStream();
            objResponse.FileName = objRow["FileName"].ToString();
            objResponse.IntFileUploadID = intFileUploadID;
            objResponse.IsFile = true;
            if (intFileUploadID <= 2097 && request.Length == 0)
            {
                byte[] arrData = CompressAndEncryptUtility.CompressAndEncryptBytes(File.ReadAllBytes(strFile));
                objResponse.Length = arrData.Length;
                objResponse.FileByteStream = new MemoryStream(arrData);
            }
            else
            {
                FileStream objStream = new FileStream(strFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                objStream.Seek(request.Length, SeekOrigin.Begin);
                objResponse.Length = objStream.Length - request.Length;
                objResponse.FileByteStream = objStream;
            }
            return objResponse;
        }

        /// <summary>
        /// Puts the streamed file into S3 under the key of its full path less its cloud path.
        /// </summary>
        public UploadToCloudResponse UploadToCloud(FileItemStream request)
        {
            MemoryStream msData = new MemoryStream();
            request.FileByteStream.CopyTo(msData);
            msData.Position = 0;
            new AmazonCloudStorage().UploadFileWithStream(0, request.StrFullPath, request.StrCloudPath, msData);
            return new UploadToCloudResponse();
        }

        /// <summary>
        /// Streams the S3 object named DownloadFileName (below the root folder) back.
        /// </summary>
        public FileItemStream DownloadFileFromCloud(DownloadFileRequest request)
        {
            byte[] arrData = new AmazonCloudStorage().DownloadFile(0, request.DownloadFileName, "");
            FileItemStream objResponse = new FileItemStream();
            objResponse.FileName = request.DownloadFileName;
            objResponse.StrRootFolderName = request.StrRootFolderName;
            objResponse.Length = arrData.Length;
            objResponse.FileByteStream = new MemoryStream(arrData);
            return objResponse;
        }
    }
}
