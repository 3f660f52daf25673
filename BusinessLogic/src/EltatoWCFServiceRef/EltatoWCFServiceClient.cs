/*
 * Client proxy for a remote file-transfer service. Each operation does one of two things. It
 * either forwards scalar arguments straight to the service channel, or it packs a flat parameter
 * list into a FileItemStream or DownloadFileRequest message, sends that message, and unpacks the
 * reply into ref and out parameters. The streaming operations carry a System.IO.Stream in the
 * message, along with a DataSet, several path strings and numeric IDs. The class keeps no state of
 * its own beyond what ClientBase holds, so the channel's open, faulted and closed lifecycle
 * governs every call made through it.
 */
namespace BusinessLogic.EltatoWCFServiceRef {
    
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    public class EltatoWCFServiceClient : System.ServiceModel.ClientBase<EltatoWCFServiceRef.IEltatoWCFService>, EltatoWCFServiceRef.IEltatoWCFService {
        
        /// <summary>
        /// Uses the endpoint configuration for this contract from the application's configuration
        /// file, so exactly one matching client endpoint must be configured there.
        /// </summary>
        public EltatoWCFServiceClient() {
        }
        
        /// <summary>
        /// Selects a named endpoint element from configuration.
        /// </summary>
        public EltatoWCFServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        /// <summary>
        /// Takes the binding and settings from the named configuration endpoint but replaces its
        /// address with the given string.
        /// </summary>
        public EltatoWCFServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public EltatoWCFServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        /// <summary>
        /// Builds the client entirely in code with no configuration lookup, so the binding and
        /// address fully determine the connection.
        /// </summary>
        public EltatoWCFServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        EltatoWCFServiceRef.UploadFileFromBSResponse EltatoWCFServiceRef.IEltatoWCFService.UploadFileFromBS(EltatoWCFServiceRef.FileItemStream request) {
            return base.Channel.UploadFileFromBS(request);
        }
        
        /// <summary>
        /// Copies each of the thirteen arguments one to one into a new FileItemStream message. The
        /// stream is placed in the message as it is and is neither read nor disposed in this
        /// method, so the caller still owns it and must keep it readable until the call returns.
        /// </summary>
        public void UploadFileFromBS(System.Data.DataSet DsData, string FileName, string HdnEltaToPath, int IntFileUploadID, int IntProceedSending, bool IsFile, long Length, string StrCloudPath, string StrFileNameWithFullPath, string StrFullPath, string StrRootFolderName, string StrServerPath, System.IO.Stream FileByteStream) {
			EltatoWCFServiceRef.FileItemStream inValue = new EltatoWCFServiceRef.FileItemStream();
			inValue.DsData = DsData;
			inValue.FileName = FileName;
			inValue.HdnEltaToPath = HdnEltaToPath;
			inValue.IntFileUploadID = IntFileUploadID;
			inValue.IntProceedSending = IntProceedSending;
			inValue.IsFile = IsFile;
			inValue.Length = Length;
			inValue.StrCloudPath = StrCloudPath;
			inValue.StrFileNameWithFullPath = StrFileNameWithFullPath;
			inValue.StrFullPath = StrFullPath;
			inValue.StrRootFolderName = StrRootFolderName;
			inValue.StrServerPath = StrServerPath;
			inValue.FileByteStream = FileByteStream;
			// The response carries no values that reach the caller, so a normal return only means
			// the service raised no fault.
			EltatoWCFServiceRef.UploadFileFromBSResponse retVal = ((EltatoWCFServiceRef.IEltatoWCFService)(this)).UploadFileFromBS(inValue);
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        EltatoWCFServiceRef.FileItemStream EltatoWCFServiceRef.IEltatoWCFService.DownloadFileToBS(EltatoWCFServiceRef.DownloadFileRequest request) {
            return base.Channel.DownloadFileToBS(request);
        }
        
        /// <summary>
        /// Only seven values go out: CopyToCloud, DownloadFileName, FileSentStatus, Length,
        /// SharedFileTransferID, StrRootFolderName and DsData. The reply fills in everything else.
        /// Length, StrRootFolderName and DsData are ref, so they are sent and then overwritten; for
        /// example, a caller passing Length 0 holds the reply's Length afterwards. The method
        /// returns the reply's FileName, and the caller receives FileByteStream and is responsible
        /// for reading and closing it.
        /// </summary>
        public string DownloadFileToBS(bool CopyToCloud, string DownloadFileName, bool FileSentStatus, ref long Length, string SharedFileTransferID, ref string StrRootFolderName, ref System.Data.DataSet DsData, out string HdnEltaToPath, out int IntFileUploadID, out int IntProceedSending, out bool IsFile, out string StrCloudPath, out string StrFileNameWithFullPath, out string StrFullPath, out string StrServerPath, out System.IO.Stream FileByteStream) {
			EltatoWCFServiceRef.DownloadFileRequest inValue = new EltatoWCFServiceRef.DownloadFileRequest();
			inValue.CopyToCloud = CopyToCloud;
			inValue.DownloadFileName = DownloadFileName;
			inValue.FileSentStatus = FileSentStatus;
			inValue.Length = Length;
			inValue.SharedFileTransferID = SharedFileTransferID;
			inValue.StrRootFolderName = StrRootFolderName;
			inValue.DsData = DsData;
			EltatoWCFServiceRef.FileItemStream retVal = ((EltatoWCFServiceRef.IEltatoWCFService)(this)).DownloadFileToBS(inValue);
			DsData = retVal.DsData;
			HdnEltaToPath = retVal.HdnEltaToPath;
			IntFileUploadID = retVal.IntFileUploadID;
			IntProceedSending = retVal.IntProceedSending;
			IsFile = retVal.IsFile;
			Length = retVal.Length;
			StrCloudPath = retVal.StrCloudPath;
			StrFileNameWithFullPath = retVal.StrFileNameWithFullPath;
			StrFullPath = retVal.StrFullPath;
			StrRootFolderName = retVal.StrRootFolderName;
			StrServerPath = retVal.StrServerPath;
			FileByteStream = retVal.FileByteStream;
			return retVal.FileName;
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        EltatoWCFServiceRef.UploadToTransitOrServerLocationResponse EltatoWCFServiceRef.IEltatoWCFService.UploadToTransitOrServerLocation(EltatoWCFServiceRef.FileItemStream request) {
            return base.Channel.UploadToTransitOrServerLocation(request);
        }
        
        /// <summary>
        /// Packs the arguments the same way as UploadFileFromBS; only the target service operation
        /// differs, and the response is likewise dropped.
        /// </summary>
        public void UploadToTransitOrServerLocation(System.Data.DataSet DsData, string FileName, string HdnEltaToPath, int IntFileUploadID, int IntProceedSending, bool IsFile, long Length, string StrCloudPath, string StrFileNameWithFullPath, string StrFullPath, string StrRootFolderName, string StrServerPath, System.IO.Stream FileByteStream) {
			EltatoWCFServiceRef.FileItemStream inValue = new EltatoWCFServiceRef.FileItemStream();
			inValue.DsData = DsData;
			inValue.FileName = FileName;
			inValue.HdnEltaToPath = HdnEltaToPath;
			inValue.IntFileUploadID = IntFileUploadID;
			inValue.IntProceedSending = IntProceedSending;
			inValue.IsFile = IsFile;
			inValue.Length = Length;
			inValue.StrCloudPath = StrCloudPath;
			inValue.StrFileNameWithFullPath = StrFileNameWithFullPath;
			inValue.StrFullPath = StrFullPath;
			inValue.StrRootFolderName = StrRootFolderName;
			inValue.StrServerPath = StrServerPath;
			inValue.FileByteStream = FileByteStream;
			EltatoWCFServiceRef.UploadToTransitOrServerLocationResponse retVal = ((EltatoWCFServiceRef.IEltatoWCFService)(this)).UploadToTransitOrServerLocation(inValue);
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        EltatoWCFServiceRef.UploadToCloudResponse EltatoWCFServiceRef.IEltatoWCFService.UploadToCloud(EltatoWCFServiceRef.FileItemStream request) {
            return base.Channel.UploadToCloud(request);
        }
        
        /// <summary>
        /// Same packing as the other upload wrappers, but sent to the UploadToCloud operation;
        /// nothing is returned to the caller.
        /// </summary>
        public void UploadToCloud(System.Data.DataSet DsData, string FileName, string HdnEltaToPath, int IntFileUploadID, int IntProceedSending, bool IsFile, long Length, string StrCloudPath, string StrFileNameWithFullPath, string StrFullPath, string StrRootFolderName, string StrServerPath, System.IO.Stream FileByteStream) {
			EltatoWCFServiceRef.FileItemStream inValue = new EltatoWCFServiceRef.FileItemStream();
			inValue.DsData = DsData;
			inValue.FileName = FileName;
			inValue.HdnEltaToPath = HdnEltaToPath;
			inValue.IntFileUploadID = IntFileUploadID;
			inValue.IntProceedSending = IntProceedSending;
			inValue.IsFile = IsFile;
			inValue.Length = Length;
			inValue.StrCloudPath = StrCloudPath;
			inValue.StrFileNameWithFullPath = StrFileNameWithFullPath;
			inValue.StrFullPath = StrFullPath;
			inValue.StrRootFolderName = StrRootFolderName;
			inValue.StrServerPath = StrServerPath;
			inValue.FileByteStream = FileByteStream;
			EltatoWCFServiceRef.UploadToCloudResponse retVal = ((EltatoWCFServiceRef.IEltatoWCFService)(this)).UploadToCloud(inValue);
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        EltatoWCFServiceRef.FileItemStream EltatoWCFServiceRef.IEltatoWCFService.DownloadFileFromServer(EltatoWCFServiceRef.DownloadFileRequest request) {
            return base.Channel.DownloadFileFromServer(request);
        }
        
        /// <summary>
        /// Same request and reply mapping as DownloadFileToBS, sent to DownloadFileFromServer. The
        /// three ref values are replaced by the server's values, and the returned string is the
        /// reply's FileName.
        /// </summary>
        public string DownloadFileFromServer(bool CopyToCloud, string DownloadFileName, bool FileSentStatus, ref long Length, string SharedFileTransferID, ref string StrRootFolderName, ref System.Data.DataSet DsData, out string HdnEltaToPath, out int IntFileUploadID, out int IntProceedSending, out bool IsFile, out string StrCloudPath, out string StrFileNameWithFullPath, out string StrFullPath, out string StrServerPath, out System.IO.Stream FileByteStream) {
			EltatoWCFServiceRef.DownloadFileRequest inValue = new EltatoWCFServiceRef.DownloadFileRequest();
			inValue.CopyToCloud = CopyToCloud;
			inValue.DownloadFileName = DownloadFileName;
			inValue.FileSentStatus = FileSentStatus;
			inValue.Length = Length;
			inValue.SharedFileTransferID = SharedFileTransferID;
			inValue.StrRootFolderName = StrRootFolderName;
			inValue.DsData = DsData;
			EltatoWCFServiceRef.FileItemStream retVal = ((EltatoWCFServiceRef.IEltatoWCFService)(this)).DownloadFileFromServer(inValue);
			DsData = retVal.DsData;
			HdnEltaToPath = retVal.HdnEltaToPath;
			IntFileUploadID = retVal.IntFileUploadID;
			IntProceedSending = retVal.IntProceedSending;
			IsFile = retVal.IsFile;
			Length = retVal.Length;
			StrCloudPath = retVal.StrCloudPath;
			StrFileNameWithFullPath = retVal.StrFileNameWithFullPath;
			StrFullPath = retVal.StrFullPath;
			StrRootFolderName = retVal.StrRootFolderName;
			StrServerPath = retVal.StrServerPath;
			FileByteStream = retVal.FileByteStream;
			return retVal.FileName;
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        EltatoWCFServiceRef.FileItemStream EltatoWCFServiceRef.IEltatoWCFService.DownloadFileFromCloud(EltatoWCFServiceRef.DownloadFileRequest request) {
            return base.Channel.DownloadFileFromCloud(request);
        }
        
        /// <summary>
        /// Same request and reply mapping as DownloadFileToBS, sent to DownloadFileFromCloud. The
        /// caller owns the out stream once the call returns.
        /// </summary>
        public string DownloadFileFromCloud(bool CopyToCloud, string DownloadFileName, bool FileSentStatus, ref long Length, string SharedFileTransferID, ref string StrRootFolderName, ref System.Data.DataSet DsData, out string HdnEltaToPath, out int IntFileUploadID, out int IntProceedSending, out bool IsFile, out string StrCloudPath, out string StrFileNameWithFullPath, out string StrFullPath, out string StrServerPath, out System.IO.Stream FileByteStream) {
			EltatoWCFServiceRef.DownloadFileRequest inValue = new EltatoWCFServiceRef.DownloadFileRequest();
			inValue.CopyToCloud = CopyToCloud;
			inValue.DownloadFileName = DownloadFileName;
			inValue.FileSentStatus = FileSentStatus;
			inValue.Length = Length;
			inValue.SharedFileTransferID = SharedFileTransferID;
			inValue.StrRootFolderName = StrRootFolderName;
			inValue.DsData = DsData;
			EltatoWCFServiceRef.FileItemStream retVal = ((EltatoWCFServiceRef.IEltatoWCFService)(this)).DownloadFileFromCloud(inValue);
			DsData = retVal.DsData;
			HdnEltaToPath = retVal.HdnEltaToPath;
			IntFileUploadID = retVal.IntFileUploadID;
			IntProceedSending = retVal.IntProceedSending;
			IsFile = retVal.IsFile;
			Length = retVal.Length;
			StrCloudPath = retVal.StrCloudPath;
			StrFileNameWithFullPath = retVal.StrFileNameWithFullPath;
			StrFullPath = retVal.StrFullPath;
			StrRootFolderName = retVal.StrRootFolderName;
			StrServerPath = retVal.StrServerPath;
			FileByteStream = retVal.FileByteStream;
			return retVal.FileName;
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        EltatoWCFServiceRef.UpdateSendFileToTransferResponse EltatoWCFServiceRef.IEltatoWCFService.UpdateSendFileToTransfer(EltatoWCFServiceRef.FileItemStream request) {
            return base.Channel.UpdateSendFileToTransfer(request);
        }
        
        /// <summary>
        /// Packs the full FileItemStream, including the stream, exactly as the upload wrappers do,
        /// and discards the response.
        /// </summary>
        public void UpdateSendFileToTransfer(System.Data.DataSet DsData, string FileName, string HdnEltaToPath, int IntFileUploadID, int IntProceedSending, bool IsFile, long Length, string StrCloudPath, string StrFileNameWithFullPath, string StrFullPath, string StrRootFolderName, string StrServerPath, System.IO.Stream FileByteStream) {
			EltatoWCFServiceRef.FileItemStream inValue = new EltatoWCFServiceRef.FileItemStream();
			inValue.DsData = DsData;
			inValue.FileName = FileName;
			inValue.HdnEltaToPath = HdnEltaToPath;
			inValue.IntFileUploadID = IntFileUploadID;
			inValue.IntProceedSending = IntProceedSending;
			inValue.IsFile = IsFile;
			inValue.Length = Length;
			inValue.StrCloudPath = StrCloudPath;
			inValue.StrFileNameWithFullPath = StrFileNameWithFullPath;
			inValue.StrFullPath = StrFullPath;
			inValue.StrRootFolderName = StrRootFolderName;
			inValue.StrServerPath = StrServerPath;
			inValue.FileByteStream = FileByteStream;
			EltatoWCFServiceRef.UpdateSendFileToTransferResponse retVal = ((EltatoWCFServiceRef.IEltatoWCFService)(this)).UpdateSendFileToTransfer(inValue);
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        EltatoWCFServiceRef.FileItemStream EltatoWCFServiceRef.IEltatoWCFService.UpdateReceiveFileFromTransfer(EltatoWCFServiceRef.FileItemStream request) {
            return base.Channel.UpdateReceiveFileFromTransfer(request);
        }
        
        /// <summary>
        /// Every parameter is ref. All thirteen values are sent, and then each is overwritten from
        /// the reply, FileName and FileByteStream included. The stream variable the caller passed
        /// in is therefore replaced by the reply's stream, so a caller that must dispose the
        /// original stream needs its own reference to it kept before the call.
        /// </summary>
        public void UpdateReceiveFileFromTransfer(ref System.Data.DataSet DsData, ref string FileName, ref string HdnEltaToPath, ref int IntFileUploadID, ref int IntProceedSending, ref bool IsFile, ref long Length, ref string StrCloudPath, ref string StrFileNameWithFullPath, ref string StrFullPath, ref string StrRootFolderName, ref string StrServerPath, ref System.IO.Stream FileByteStream) {
			EltatoWCFServiceRef.FileItemStream inValue = new EltatoWCFServiceRef.FileItemStream();
			inValue.DsData = DsData;
			inValue.FileName = FileName;
			inValue.HdnEltaToPath = HdnEltaToPath;
			inValue.IntFileUploadID = IntFileUploadID;
			inValue.IntProceedSending = IntProceedSending;
			inValue.IsFile = IsFile;
			inValue.Length = Length;
			inValue.StrCloudPath = StrCloudPath;
			inValue.StrFileNameWithFullPath = StrFileNameWithFullPath;
			inValue.StrFullPath = StrFullPath;
			inValue.StrRootFolderName = StrRootFolderName;
			inValue.StrServerPath = StrServerPath;
			inValue.FileByteStream = FileByteStream;
			EltatoWCFServiceRef.FileItemStream retVal = ((EltatoWCFServiceRef.IEltatoWCFService)(this)).UpdateReceiveFileFromTransfer(inValue);
			DsData = retVal.DsData;
			FileName = retVal.FileName;
			HdnEltaToPath = retVal.HdnEltaToPath;
			IntFileUploadID = retVal.IntFileUploadID;
			IntProceedSending = retVal.IntProceedSending;
			IsFile = retVal.IsFile;
			Length = retVal.Length;
			StrCloudPath = retVal.StrCloudPath;
			StrFileNameWithFullPath = retVal.StrFileNameWithFullPath;
			StrFullPath = retVal.StrFullPath;
			StrRootFolderName = retVal.StrRootFolderName;
			StrServerPath = retVal.StrServerPath;
			FileByteStream = retVal.FileByteStream;
        }
        
        /// <summary>
        /// From here on, most operations pass their scalar arguments straight to the channel
        /// without building a message object.
        /// </summary>
        public void DeleteReceivedFileFromTransfer(int SharedFileTransferID, bool isFileExists, int SavedFileID) {
            base.Channel.DeleteReceivedFileFromTransfer(SharedFileTransferID, isFileExists, SavedFileID);
        }
        
        public void UpdateFileExists(int SharedFileTransferID) {
            base.Channel.UpdateFileExists(SharedFileTransferID);
        }
        
        public void UpdateFileSendReceived(int SharedFileTransferID) {
            base.Channel.UpdateFileSendReceived(SharedFileTransferID);
        }
        
        public void UpdateFileReceived(int SharedFileTransferID, bool isFileExists) {
            base.Channel.UpdateFileReceived(SharedFileTransferID, isFileExists);
        }
        
        public void UpdateErrorFoundInSendSharedFile(int SharedFileTransferID) {
            base.Channel.UpdateErrorFoundInSendSharedFile(SharedFileTransferID);
        }
        
        /// <summary>
        /// Passes the path unchanged and returns the long value computed by the service.
        /// </summary>
        public long CheckFileExistsInDownloads(string strFilePath) {
            return base.Channel.CheckFileExistsInDownloads(strFilePath);
        }
        
        /// <summary>
        /// The transfer ID is passed as a string here, while the update operations above take it as
        /// an int.
        /// </summary>
        public long CheckFileExistsInTransfers(string SharedFileTransferID, string strFullPathFromFileTable) {
            return base.Channel.CheckFileExistsInTransfers(SharedFileTransferID, strFullPathFromFileTable);
        }
        
        public void UpdateBSUploadStreamStarted(int intFileUploadID) {
            base.Channel.UpdateBSUploadStreamStarted(intFileUploadID);
        }
        
        /// <summary>
        /// The Started operations take a single int ID, but the Failed operations take a string of
        /// IDs. The string is passed through untouched, so its format is decided entirely by the
        /// service.
        /// </summary>
        public void UpdateBSUploadStreamFailed(string strFileUploadIDs) {
            base.Channel.UpdateBSUploadStreamFailed(strFileUploadIDs);
        }
        
        public void UpdateBSDownloadStreamStarted(int intFileRequestID) {
            base.Channel.UpdateBSDownloadStreamStarted(intFileRequestID);
        }
        
        public void UpdateBSDownloadStreamFailed(string strFileRequestIDs) {
            base.Channel.UpdateBSDownloadStreamFailed(strFileRequestIDs);
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        EltatoWCFServiceRef.DownloadFileRequest EltatoWCFServiceRef.IEltatoWCFService.CheckFileSentStatus(EltatoWCFServiceRef.DownloadFileRequest request) {
            return base.Channel.CheckFileSentStatus(request);
        }
        
        /// <summary>
        /// All seven DownloadFileRequest fields make a round trip. Each ref argument is sent and
        /// then replaced by the reply's value, so FileSentStatus, for instance, reflects the
        /// server's answer after the call.
        /// </summary>
        public void CheckFileSentStatus(ref bool CopyToCloud, ref string DownloadFileName, ref bool FileSentStatus, ref long Length, ref string SharedFileTransferID, ref string StrRootFolderName, ref System.Data.DataSet DsData) {
			EltatoWCFServiceRef.DownloadFileRequest inValue = new EltatoWCFServiceRef.DownloadFileRequest();
			inValue.CopyToCloud = CopyToCloud;
			inValue.DownloadFileName = DownloadFileName;
			inValue.FileSentStatus = FileSentStatus;
			inValue.Length = Length;
			inValue.SharedFileTransferID = SharedFileTransferID;
			inValue.StrRootFolderName = StrRootFolderName;
			inValue.DsData = DsData;
			EltatoWCFServiceRef.DownloadFileRequest retVal = ((EltatoWCFServiceRef.IEltatoWCFService)(this)).CheckFileSentStatus(inValue);
			CopyToCloud = retVal.CopyToCloud;
			DownloadFileName = retVal.DownloadFileName;
			FileSentStatus = retVal.FileSentStatus;
			Length = retVal.Length;
			SharedFileTransferID = retVal.SharedFileTransferID;
			StrRootFolderName = retVal.StrRootFolderName;
			DsData = retVal.DsData;
        }
        
        public void UpdateBSSendStreamStarted(int intSharedFileTransferID) {
            base.Channel.UpdateBSSendStreamStarted(intSharedFileTransferID);
        }
        
        /// <summary>
        /// Mirrors UpdateBSUploadStreamFailed: despite the int prefix in its name, the parameter is
        /// a string that is forwarded unchanged.
        /// </summary>
        public void UpdateBSSendStreamFailed(string intSharedFileTransferIDs) {
            base.Channel.UpdateBSSendStreamFailed(intSharedFileTransferIDs);
        }
        
        public void UpdateBSReceiveStreamStarted(int intSharedFileTransferID) {
            base.Channel.UpdateBSReceiveStreamStarted(intSharedFileTransferID);
        }
        
        public void UpdateBSReceiveStreamFailed(string intSharedFileTransferIDs) {
            base.Channel.UpdateBSReceiveStreamFailed(intSharedFileTransferIDs);
        }
        
        /// <summary>
        /// Forwards the single delete ID to the service with no result.
        /// </summary>
        public void UpdateBSFileDeleted(int intDeleteFileID) {
            base.Channel.UpdateBSFileDeleted(intDeleteFileID);
        }
        
        /// <summary>
        /// Forwards the file request ID to the service with no result.
        /// </summary>
        public void UpdateFileRequest(int FileRequestID) {
            base.Channel.UpdateFileRequest(FileRequestID);
        }
    }
}
