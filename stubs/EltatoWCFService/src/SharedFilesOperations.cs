// Stand-in for the WCF transfer service (EltatoWCFService): the operations SyncSharedFilesService (008)
// calls. Status changes hand on to SharedFilesLogic/FilesLogic; the bytes of a shared file in transit
// lie in the storage folder at Transit/<SavedFileID> (the transfer that is sent once for all its
// receivers) until no receiver is left.
using System.Data;
using System.IO;
using System.ServiceModel;
using BusinessLogic;
using BusinessLogic.EltatoWCFServiceRef;

namespace EltatoWCFService
{
    public partial interface IEltatoWCFService
    {
        [OperationContract(Action = "http://tempuri.org/IEltatoWCFService/UpdateBSSendStreamStarted", ReplyAction = "http://tempuri.org/IEltatoWCFService/UpdateBSSendStreamStartedResponse")]
        void UpdateBSSendStreamStarted(int intSharedFileTransferID);

        [OperationContract(Action = "http://tempuri.org/IEltatoWCFService/UpdateBSSendStreamFailed", ReplyAction = "http://tempuri.org/IEltatoWCFService/UpdateBSSendStreamFailedResponse")]
        void UpdateBSSendStreamFailed(string intSharedFileTransferIDs);

        [OperationContract(Action = "http://tempuri.org/IEltatoWCFService/UpdateBSReceiveStreamStarted", ReplyAction = "http://tempuri.org/IEltatoWCFService/UpdateBSReceiveStreamStartedResponse")]
        void UpdateBSReceiveStreamStarted(int intSharedFileTransferID);

        [OperationContract(Action = "http://tempuri.org/IEltatoWCFService/UpdateBSReceiveStreamFailed", ReplyAction = "http://tempuri.org/IEltatoWCFService/UpdateBSReceiveStreamFailedResponse")]
        void UpdateBSReceiveStreamFailed(string intSharedFileTransferIDs);

        [OperationContract(Action = "http://tempuri.org/IEltatoWCFService/UpdateErrorFoundInSendSharedFile", ReplyAction = "http://tempuri.org/IEltatoWCFService/UpdateErrorFoundInSendSharedFileResponse")]
        void UpdateErrorFoundInSendSharedFile(int SharedFileTransferID);

        [OperationContract(Action = "http://tempuri.org/IEltatoWCFService/UpdateFileExists", ReplyAction = "http://tempuri.org/IEltatoWCFService/UpdateFileExistsResponse")]
        void UpdateFileExists(int SharedFileTransferID);

        [OperationContract(Action = "http://tempuri.org/IEltatoWCFService/UpdateFileSendReceived", ReplyAction = "http://tempuri.org/IEltatoWCFService/UpdateFileSendReceivedResponse")]
        void UpdateFileSendReceived(int SharedFileTransferID);

        [OperationContract(Action = "http://tempuri.org/IEltatoWCFService/UpdateFileReceived", ReplyAction = "http://tempuri.org/IEltatoWCFService/UpdateFileReceivedResponse")]
        void UpdateFileReceived(int SharedFileTransferID, bool isFileExists);

        [OperationContract(Action = "http://tempuri.org/IEltatoWCFService/CheckFileExistsInTransfers", ReplyAction = "http://tempuri.org/IEltatoWCFService/CheckFileExistsInTransfersResponse")]
        long CheckFileExistsInTransfers(string SharedFileTransferID, string strFullPathFromFileTable);

        [OperationContract(Action = "http://tempuri.org/IEltatoWCFService/UpdateSendFileToTransfer", ReplyAction = "http://tempuri.org/IEltatoWCFService/UpdateSendFileToTransferResponse")]
        UpdateSendFileToTransferResponse UpdateSendFileToTransfer(FileItemStream request);

        [OperationContract(Action = "http://tempuri.org/IEltatoWCFService/UpdateReceiveFileFromTransfer", ReplyAction = "http://tempuri.org/IEltatoWCFService/UpdateReceiveFileFromTransferResponse")]
        FileItemStream UpdateReceiveFileFromTransfer(FileItemStream request);

        [OperationContract(Action = "http://tempuri.org/IEltatoWCFService/DeleteReceivedFileFromTransfer", ReplyAction = "http://tempuri.org/IEltatoWCFService/DeleteReceivedFileFromTransferResponse")]
        void DeleteReceivedFileFromTransfer(int SharedFileTransferID, bool isFileExists, int SavedFileID);
    }

    public partial class TransferService
    {
        /// <summary>
        /// The transit file of the transfer that is sent for all its receivers.
        /// </summary>
        static string TransitFile(object SavedFileID)
        {
            string strFile = StorageFile("Transit\\" + SavedFileID);
            Directory.CreateDirectory(Path.GetDirectoryName(strFile));
            return strFile;
        }

        public void UpdateBSSendStreamStarted(int intSharedFileTransferID)
        {
            new SharedFilesLogic().UpdateBSSendStreamStarted(intSharedFileTransferID);
        }

        public void UpdateBSSendStreamFailed(string intSharedFileTransferIDs)
        {
            new SharedFilesLogic().UpdateBSSendStreamFailed(intSharedFileTransferIDs);
        }

        public void UpdateBSReceiveStreamStarted(int intSharedFileTransferID)
        {
            new SharedFilesLogic().UpdateBSReceiveStreamStarted(intSharedFileTransferID);
        }

        public void UpdateBSReceiveStreamFailed(string intSharedFileTransferIDs)
        {
            new SharedFilesLogic().UpdateBSReceiveStreamFailed(intSharedFileTransferIDs);
        }

        public void UpdateErrorFoundInSendSharedFile(int SharedFileTransferID)
        {
            new SharedFilesLogic().UpdateErrorFoundInSendSharedFile(SharedFileTransferID);
        }

        public void UpdateFileExists(int SharedFileTransferID)
        {
            new FilesLogic().UpdateFileExists(SharedFileTransferID);
        }

        public void UpdateFileSendReceived(int SharedFileTransferID)
        {
            new SharedFilesLogic().UpdateFileSendReceived(SharedFileTransferID);
        }

        public void UpdateFileReceived(int SharedFileTransferID, bool isFileExists)
        {
            new SharedFilesLogic().UpdateFileReceived(SharedFileTransferID);
        }

        /// <summary>
        /// How many bytes of the transfer's file the transit folder holds already.
        /// </summary>
        public long CheckFileExistsInTransfers(string SharedFileTransferID, string strFullPathFromFileTable)
        {
            string strFile = TransitFile(SharedFileTransferID);
            return File.Exists(strFile) ? new FileInfo(strFile).Length : 0;
        }

        /// <summary>
        /// Appends the streamed rest of the file (from Length) to its transit file and marks the
        /// transfer sent.
        /// </summary>
        public UpdateSendFileToTransferResponse UpdateSendFileToTransfer(FileItemStream request)
        {
            string strID = request.DsData.Tables[0].Rows[0]["SharedFileTransferID"].ToString();
            using (FileStream fs = new FileStream(TransitFile(strID), FileMode.OpenOrCreate, FileAccess.Write))
            {
                fs.SetLength(request.Length);
                fs.Seek(0, SeekOrigin.End);
                request.FileByteStream.CopyTo(fs);
            }
            new SharedFilesLogic().UpdateFileSent(int.Parse(strID));
            return new UpdateSendFileToTransferResponse();
        }

        /// <summary>
        /// Streams the transit file of the transfer in DsData from Length, with its name and a row
        /// saying whether it is there (IsFileExists; objData, the bytes kept with it, stays empty).
        /// </summary>
        public FileItemStream UpdateReceiveFileFromTransfer(FileItemStream request)
        {
            DataRow objRow = request.DsData.Tables[0].Rows[0];
            string strFile = TransitFile(objRow["SavedFileID"]);
            DataTable dtData = new DataTable("FileData");
            dtData.Columns.Add("IsFileExists", typeof(bool));
            dtData.Columns.Add("objData", typeof(byte[]));
            dtData.Rows.Add(File.Exists(strFile), new byte[0]);
            FileItemStream objResponse = new FileItemStream();
            objResponse.DsData = new DataSet();
            objResponse.DsData.Tables.Add(dtData);
            objResponse.FileName = objRow["FullPath"].ToString().Substring(objRow["FullPath"].ToString().LastIndexOf('\\') + 1);
            if (File.Exists(strFile))
            {
                FileStream objStream = new FileStream(strFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                objStream.Seek(request.Length, SeekOrigin.Begin);
                objResponse.Length = objStream.Length - request.Length;
                objResponse.FileByteStream = objStream;
            }
            else
                objResponse.FileByteStream = new MemoryStream();
            return objResponse;
        }

        /// <summary>
        /// Marks the transfer received and removes the transit file once no receiver is left.
        /// </summary>
        public void DeleteReceivedFileFromTransfer(int SharedFileTransferID, bool isFileExists, int SavedFileID)
        {
            SharedFilesLogic objSharedFilesLogic = new SharedFilesLogic();
            objSharedFilesLogic.UpdateFileReceived(SharedFileTransferID);
            if (objSharedFilesLogic.CheckPendingSubscribersToReceiveFile(SharedFileTransferID) == 0)
                File.Delete(TransitFile(SavedFileID));
        }
    }
}
