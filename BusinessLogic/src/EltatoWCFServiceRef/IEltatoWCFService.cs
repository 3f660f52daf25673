namespace BusinessLogic.EltatoWCFServiceRef {
    using System.Runtime.Serialization;
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="EltatoWCFServiceRef.IEltatoWCFService")]
    public interface IEltatoWCFService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEltatoWCFService/UploadFileFromBS", ReplyAction="http://tempuri.org/IEltatoWCFService/UploadFileFromBSResponse")]
        BusinessLogic.EltatoWCFServiceRef.UploadFileFromBSResponse UploadFileFromBS(BusinessLogic.EltatoWCFServiceRef.FileItemStream request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEltatoWCFService/DownloadFileToBS", ReplyAction="http://tempuri.org/IEltatoWCFService/DownloadFileToBSResponse")]
        BusinessLogic.EltatoWCFServiceRef.FileItemStream DownloadFileToBS(BusinessLogic.EltatoWCFServiceRef.DownloadFileRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEltatoWCFService/UploadToTransitOrServerLocation", ReplyAction="http://tempuri.org/IEltatoWCFService/UploadToTransitOrServerLocationResponse")]
        BusinessLogic.EltatoWCFServiceRef.UploadToTransitOrServerLocationResponse UploadToTransitOrServerLocation(BusinessLogic.EltatoWCFServiceRef.FileItemStream request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEltatoWCFService/UploadToCloud", ReplyAction="http://tempuri.org/IEltatoWCFService/UploadToCloudResponse")]
        BusinessLogic.EltatoWCFServiceRef.UploadToCloudResponse UploadToCloud(BusinessLogic.EltatoWCFServiceRef.FileItemStream request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEltatoWCFService/DownloadFileFromServer", ReplyAction="http://tempuri.org/IEltatoWCFService/DownloadFileFromServerResponse")]
        BusinessLogic.EltatoWCFServiceRef.FileItemStream DownloadFileFromServer(BusinessLogic.EltatoWCFServiceRef.DownloadFileRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEltatoWCFService/DownloadFileFromCloud", ReplyAction="http://tempuri.org/IEltatoWCFService/DownloadFileFromCloudResponse")]
        BusinessLogic.EltatoWCFServiceRef.FileItemStream DownloadFileFromCloud(BusinessLogic.EltatoWCFServiceRef.DownloadFileRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEltatoWCFService/UpdateSendFileToTransfer", ReplyAction="http://tempuri.org/IEltatoWCFService/UpdateSendFileToTransferResponse")]
        BusinessLogic.EltatoWCFServiceRef.UpdateSendFileToTransferResponse UpdateSendFileToTransfer(BusinessLogic.EltatoWCFServiceRef.FileItemStream request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEltatoWCFService/UpdateReceiveFileFromTransfer", ReplyAction="http://tempuri.org/IEltatoWCFService/UpdateReceiveFileFromTransferResponse")]
        BusinessLogic.EltatoWCFServiceRef.FileItemStream UpdateReceiveFileFromTransfer(BusinessLogic.EltatoWCFServiceRef.FileItemStream request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEltatoWCFService/DeleteReceivedFileFromTransfer", ReplyAction="http://tempuri.org/IEltatoWCFService/DeleteReceivedFileFromTransferResponse")]
        void DeleteReceivedFileFromTransfer(int SharedFileTransferID, bool isFileExists, int SavedFileID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEltatoWCFService/UpdateFileExists", ReplyAction="http://tempuri.org/IEltatoWCFService/UpdateFileExistsResponse")]
        void UpdateFileExists(int SharedFileTransferID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEltatoWCFService/UpdateFileSendReceived", ReplyAction="http://tempuri.org/IEltatoWCFService/UpdateFileSendReceivedResponse")]
        void UpdateFileSendReceived(int SharedFileTransferID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEltatoWCFService/UpdateFileReceived", ReplyAction="http://tempuri.org/IEltatoWCFService/UpdateFileReceivedResponse")]
        void UpdateFileReceived(int SharedFileTransferID, bool isFileExists);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEltatoWCFService/UpdateErrorFoundInSendSharedFile", ReplyAction="http://tempuri.org/IEltatoWCFService/UpdateErrorFoundInSendSharedFileResponse")]
        void UpdateErrorFoundInSendSharedFile(int SharedFileTransferID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEltatoWCFService/CheckFileExistsInDownloads", ReplyAction="http://tempuri.org/IEltatoWCFService/CheckFileExistsInDownloadsResponse")]
        long CheckFileExistsInDownloads(string strFilePath);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEltatoWCFService/CheckFileExistsInTransfers", ReplyAction="http://tempuri.org/IEltatoWCFService/CheckFileExistsInTransfersResponse")]
        long CheckFileExistsInTransfers(string SharedFileTransferID, string strFullPathFromFileTable);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEltatoWCFService/UpdateBSUploadStreamStarted", ReplyAction="http://tempuri.org/IEltatoWCFService/UpdateBSUploadStreamStartedResponse")]
        void UpdateBSUploadStreamStarted(int intFileUploadID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEltatoWCFService/UpdateBSUploadStreamFailed", ReplyAction="http://tempuri.org/IEltatoWCFService/UpdateBSUploadStreamFailedResponse")]
        void UpdateBSUploadStreamFailed(string strFileUploadIDs);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEltatoWCFService/UpdateBSDownloadStreamStarted", ReplyAction="http://tempuri.org/IEltatoWCFService/UpdateBSDownloadStreamStartedResponse")]
        void UpdateBSDownloadStreamStarted(int intFileRequestID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEltatoWCFService/UpdateBSDownloadStreamFailed", ReplyAction="http://tempuri.org/IEltatoWCFService/UpdateBSDownloadStreamFailedResponse")]
        void UpdateBSDownloadStreamFailed(string strFileRequestIDs);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEltatoWCFService/CheckFileSentStatus", ReplyAction="http://tempuri.org/IEltatoWCFService/CheckFileSentStatusResponse")]
        BusinessLogic.EltatoWCFServiceRef.DownloadFileRequest CheckFileSentStatus(BusinessLogic.EltatoWCFServiceRef.DownloadFileRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEltatoWCFService/UpdateBSSendStreamStarted", ReplyAction="http://tempuri.org/IEltatoWCFService/UpdateBSSendStreamStartedResponse")]
        void UpdateBSSendStreamStarted(int intSharedFileTransferID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEltatoWCFService/UpdateBSSendStreamFailed", ReplyAction="http://tempuri.org/IEltatoWCFService/UpdateBSSendStreamFailedResponse")]
        void UpdateBSSendStreamFailed(string intSharedFileTransferIDs);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEltatoWCFService/UpdateBSReceiveStreamStarted", ReplyAction="http://tempuri.org/IEltatoWCFService/UpdateBSReceiveStreamStartedResponse")]
        void UpdateBSReceiveStreamStarted(int intSharedFileTransferID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEltatoWCFService/UpdateBSReceiveStreamFailed", ReplyAction="http://tempuri.org/IEltatoWCFService/UpdateBSReceiveStreamFailedResponse")]
        void UpdateBSReceiveStreamFailed(string intSharedFileTransferIDs);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEltatoWCFService/UpdateBSFileDeleted", ReplyAction="http://tempuri.org/IEltatoWCFService/UpdateBSFileDeletedResponse")]
        void UpdateBSFileDeleted(int intDeleteFileID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEltatoWCFService/UpdateFileRequest", ReplyAction="http://tempuri.org/IEltatoWCFService/UpdateFileRequestResponse")]
        void UpdateFileRequest(int FileRequestID);
    }
}
