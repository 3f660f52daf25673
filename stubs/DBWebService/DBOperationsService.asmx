<%@ WebService Language="C#" Class="DBOperationsService" %>
// Stand-in for the DB web service DBOperationsService (an ASMX service not in the repo), served
// through Host.cs: only the web methods the services 006, 007 and 008 call, each handing on to the
// BusinessLogic method that does that work.
using System;
using System.Data;
using System.Web.Services;
using System.Xml;
using BusinessLogic;

[WebService(Namespace = "http://tempuri.org/")]
[WebServiceBinding(Name = "DBOperationsServiceSoap", ConformsTo = WsiProfiles.BasicProfile1_1)]
public class DBOperationsService : WebService
{
    [WebMethod]
    public void LogError(string ErrorClass, string ErrorMethod, string ErrorMessage, int ComputerID, int UserID)
    {
        new ErrorLogLogic().LogError(ErrorClass, ErrorMethod, ErrorMessage, ComputerID, UserID);
    }

    [WebMethod]
    public DataSet GetTopFileUpload(int ComputerID)
    {
        return new FilesLogic().GetTopFileUpload(ComputerID);
    }

    /// <summary>
    /// Marks the upload finished (usp_Update_FileUpload query type 1); the server and transit paths
    /// name the upload's stored copies, which stay with the transfer service.
    /// </summary>
    [WebMethod]
    public void UpdateFileUpload(int FileUploadID, string FileName, string ServerPath, string TransitUploadPath)
    {
        new FilesLogic().UpdateFileUpload(1, FileUploadID, FileName, "");
    }

    /// <summary>
    /// Records the error on the upload (usp_Update_FileUpload query type 3).
    /// </summary>
    [WebMethod]
    public void UpdateErrorFoundInFileUpload(int FileUploadID, string ErrorMessage)
    {
        new FilesLogic().UpdateFileUpload(3, FileUploadID, "", ErrorMessage);
    }

    [WebMethod]
    public void UpdateFileModified(int QueryType, int FileID, int ComputerID, long FileSize, DateTime ModifiedDate)
    {
        new FilesLogic().UpdateFileModified(QueryType, FileID, ComputerID, FileSize, ModifiedDate);
    }

    [WebMethod]
    public DataSet CheckUserMailActivationStatus(int UserID)
    {
        return new UserLogic().CheckUserMailActivationStatus(UserID);
    }

    [WebMethod]
    public DataSet SyncFilesInTableAndCloud(XmlDocument strReceiveXML, int ComputerID)
    {
        return new FilesLogic().SyncFilesInTableAndCloud(strReceiveXML, ComputerID);
    }

    /// <summary>
    /// Stores the items in the Files table (intStoreInFileTbl 1) without overwriting an existing
    /// entry of the same path.
    /// </summary>
    [WebMethod]
    public DataSet InsertFile(int intQueryType, string strAllFiles, int ComputerID, string EltaToPath)
    {
        return new FilesLogic().InsertFile(intQueryType, strAllFiles, ComputerID, EltaToPath, 1, false);
    }

    [WebMethod]
    public DataSet InsertSharedFilesTransfer(int FileID, int ComputerID, int UserComputerID, string FullPath, string NewFullPath, bool IsFile, int SharedFolderFileID, int PrevFolderFileID, int ChangeType, string strXMLFileID)
    {
        return new SharedFilesLogic().InsertSharedFilesTransfer(FileID, ComputerID, UserComputerID, FullPath, NewFullPath, IsFile, SharedFolderFileID, PrevFolderFileID, ChangeType, strXMLFileID);
    }

    /// <summary>
    /// The files of this computer (usp_Select_Files query type 1).
    /// </summary>
    [WebMethod]
    public DataSet FetchFilesForMyFilesXML(int ComputerID, int UserID)
    {
        return new FilesLogic().FetchFiles(1, ComputerID, UserID);
    }

    [WebMethod]
    public DataSet GetSharedFilesTransferData(int UserID, int ComputerID)
    {
        return new SharedFilesLogic().GetSharedFilesTransferData(UserID, ComputerID);
    }

    [WebMethod]
    public void UpdatePrevFolderFileID(int SharedFileTransferID, int PrevFolderFileID)
    {
        new SharedFilesLogic().UpdatePrevFolderFileID(SharedFileTransferID, PrevFolderFileID);
    }
}
