/*
 * Runs a Windows service that every five seconds, if the EltaTo folder under the configured path
 * exists and no pass is running, fetches a four-table DataSet from a database web service and
 * applies it to the local SharedFiles.xml index and the shared folders on disk. Table 0 drives
 * creating, blocking and unblocking the owners' "(Shared)" root folders, table 1 unblocks entries,
 * and tables 2 and 3 each carry one transfer to send or receive. File transfers run on their own
 * threads through a WCF service or Amazon S3, tracking transfer IDs in comma-terminated text lists
 * under one lock. Failed IDs go to pending lists, which the next pass reports as failed and then
 * empties.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.ServiceProcess;
using System.Threading;
using System.Xml.Linq;
using System.Timers;
using DataAccess;
using BusinessLogic;

namespace SyncSharedFilesService
{
    using EltatoWCFServiceRef = BusinessLogic.EltatoWCFServiceRef;

    partial class EltaToSyncSharedFiles : ServiceBase
    {
        /// <summary>
        /// Web service proxy for logging and data fetches. Each use creates it when null and sets
        /// it back to null right after the call, so every call works on a fresh proxy.
        /// </summary>
        private DBWebService.DBOperationsService objDBWebService = null;
        /// <summary>
        /// Supplies the config keys and XML element names used throughout, and reads values such as
        /// EltaToPath, UserID and ComputerID from Config.xml through GetConfigValue(key, path).
        /// </summary>
        private ConfigurationClass objConf = new ConfigurationClass();
        private MyFilesClass objMyFilesClass = new MyFilesClass();
        /// <summary>
        /// Passed as the first argument of every LogError call so logged errors can be traced to
        /// this service.
        /// </summary>
        private string PageName = "Service - EltaToSyncSharedFiles.cs";
        private System.Timers.Timer timer;
        /// <summary>
        /// Set to true when FetchSharedFilesTransferData starts and back to false in its finally
        /// block. timer_Elapsed skips any tick while it is true, so a slow pass is never overlapped
        /// by the next 5-second tick. Send and receive threads started by a pass keep running after
        /// the flag is cleared.
        /// </summary>
        private bool blnIsProcessRunning = false;
        private AmazonCloudStorage objAmazonCloudStorage = null;
        /// <summary>
        /// Every path below sits in the Config folder next to the running assembly, so the service
        /// finds its files no matter what the working directory is.
        /// </summary>
        private string strConfigXMLPath = new System.IO.FileInfo(Assembly.GetExecutingAssembly().Location).DirectoryName + "\\Config\\Config.xml";
        /// <summary>
        /// Holds send transfer IDs as "id," entries, for example "7,9,". An ID lands here when its
        /// send thread fails or was still listed as started at OnStart. The next fetch reports
        /// these IDs to UpdateBSSendStreamFailed and then empties the file.
        /// </summary>
        private string strPendingSendStreamPath = new System.IO.FileInfo(Assembly.GetExecutingAssembly().Location).DirectoryName + "\\Config\\PendingSendSharedStreams.txt";
        /// <summary>
        /// Same as the send list, for receive transfers; the next fetch reports these IDs through
        /// UpdateBSReceiveStreamFailed.
        /// </summary>
        private string strPendingReceiveStreamPath = new System.IO.FileInfo(Assembly.GetExecutingAssembly().Location).DirectoryName + "\\Config\\PendingReceiveSharedStreams.txt";
        /// <summary>
        /// MyFiles.xml is searched by FileID when a subscriber-to-owner receive needs to learn
        /// whether the owner file already has a local path.
        /// </summary>
        private string strMyFilesXMLPath = new System.IO.FileInfo(Assembly.GetExecutingAssembly().Location).DirectoryName + "\\Config\\MyFiles.xml";
        /// <summary>
        /// Lists the IDs of send threads that have started and not yet finished, in the same "id,"
        /// format. SendFileToTransferServer adds an ID before starting its thread, and SendThread
        /// removes it on success.
        /// </summary>
        private string strSendSharedStartedPath = new System.IO.FileInfo(Assembly.GetExecutingAssembly().Location).DirectoryName + "\\Config\\SharedSendStarted.txt";
        /// <summary>
        /// Lists the IDs of receive threads that have started and not yet finished.
        /// ReceiveFileFromTransferServer adds an ID before starting its thread, and ReceiveThread
        /// removes it only once the file has been received.
        /// </summary>
        private string strReceiveSharedStartedPath = new System.IO.FileInfo(Assembly.GetExecutingAssembly().Location).DirectoryName + "\\Config\\SharedReceiveStarted.txt";
        // The timer thread and the send and receive threads read and rewrite the started and
        // pending lists one at a time.
        private readonly object objListLock = new object();
        /// <summary>
        /// The access key and secret key are used only by ReceiveThread, to build the S3 client for
        /// direct downloads. Each of these four initializers creates its own InitializationAccess
        /// instance.
        /// </summary>
        private string AWS_ACCESS_KEY = new DataAccess.InitializationAccess().AWS_ACCESS_KEY;
        private string AWS_SECRET_KEY = new DataAccess.InitializationAccess().AWS_SECRET_KEY;
        /// <summary>
        /// The bucket and the root folder name make up the S3 object key in ReceiveThread: the key
        /// is the root folder name followed by the slash-separated path.
        /// </summary>
        public string strBucketName = new DataAccess.InitializationAccess().strBucketName;
        public string strRootFolderName = new DataAccess.InitializationAccess().AmazonCloudRootFolderName;
        
        public EltaToSyncSharedFiles()
        {
            // InitializeComponent sets ServiceName and creates the components container that
            // Dispose releases.
            InitializeComponent();
        }

        /// <summary>
        /// Recovers from an earlier run, then starts polling. Any ID still in a started list
        /// belonged to a thread that did not finish before the process stopped. OnStart appends
        /// that whole list to the matching pending list and empties the started list, so the next
        /// fetch reports those transfers as failed.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            try
            {
                //Send Files Start
                if (File.Exists(strSendSharedStartedPath))
                {
                    // For example, a started file holding "7,9," adds "7,9," to the pending file.
                    // A file that holds only whitespace is left untouched.
                    string AllFileTransferIds = File.ReadAllText(strSendSharedStartedPath);
                    if (AllFileTransferIds.Trim().Length != 0)
                    {
                        // Appending, not overwriting, keeps any IDs already pending from an
                        // earlier run that had not yet been reported.
                        File.AppendAllText(strPendingSendStreamPath, AllFileTransferIds);
                        File.WriteAllText(strSendSharedStartedPath, "");
                    }

                }
                //Send Files End

                //Receive Files Start
                if (File.Exists(strReceiveSharedStartedPath))
                {
                    // Same recovery as for sends, moving unfinished receive IDs into
                    // PendingReceiveSharedStreams.txt.
                    string AllFileTransferIds = File.ReadAllText(strReceiveSharedStartedPath);
                    if (AllFileTransferIds.Trim().Length != 0)
                    {
                        File.AppendAllText(strPendingReceiveStreamPath, AllFileTransferIds);
                        File.WriteAllText(strReceiveSharedStartedPath, "");
                    }

                }
                //Receive Files End

                blnIsProcessRunning = false;
                // With a 5000 ms interval and AutoReset set, Elapsed fires every five seconds on a
                // thread-pool thread until the process ends. OnStop does not stop it.
                timer = new System.Timers.Timer(5000);
                timer.AutoReset = true;
                timer.Elapsed += new ElapsedEventHandler(timer_Elapsed);
                timer.Start();
            }
            catch (Exception ex)
            {
                // Errors are logged with ComputerID and UserID converted from Config.xml and are
                // not rethrown, so the service still starts. If the failure came before
                // timer.Start, however, no polling happens in this run.
                if (objDBWebService == null)
                {
                    objDBWebService = new DBWebService.DBOperationsService();
                }
                objDBWebService.LogError(PageName, "OnStart", ex.Message.ToString() , Convert.ToInt32(objConf.GetConfigValue(objConf.ComputerID, strConfigXMLPath)), Convert.ToInt32(objConf.GetConfigValue(objConf.UserID, strConfigXMLPath)));
                if (objDBWebService != null)
                {
                    objDBWebService = null;
                }
            }
        }

        /// <summary>
        /// Entry point for each poll. It does nothing while a pass is still running or while the
        /// EltaTo folder is missing under the configured EltaToPath. Errors from the check or the
        /// pass are logged and swallowed, so the timer keeps firing.
        /// </summary>
        protected void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                if (blnIsProcessRunning == false)
                {
                    // The EltaTo folder is the root under which every shared folder is created or
                    // resolved, so the pass waits until it exists.
                    if (Directory.Exists(objConf.GetConfigValue(objConf.EltaToPath, strConfigXMLPath) + "\\EltaTo"))
                    {
                        FetchSharedFilesTransferData();
                    }
                }
            }
            catch (Exception ex)
            {
                if (objDBWebService == null)
                {
                    objDBWebService = new DBWebService.DBOperationsService();
                }
                objDBWebService.LogError(PageName, "timer_Elapsed", ex.Message.ToString(), Convert.ToInt32(objConf.GetConfigValue(objConf.ComputerID, strConfigXMLPath)), Convert.ToInt32(objConf.GetConfigValue(objConf.UserID, strConfigXMLPath)));
                if (objDBWebService != null)
                {
                    objDBWebService = null;
                }
            }
        }

        /// <summary>
        /// Runs one sync pass in a fixed order. First it makes sure SharedFiles.xml parses. Then it
        /// reports and clears the pending failure lists, and fetches the four tables. It then
        /// applies owner folders, share statuses, one send and one receive. An exception at any
        /// step logs the error and skips the remaining steps until the next tick.
        /// </summary>
        protected void FetchSharedFilesTransferData()
        {
            try
            {
                // Set before any work so a tick arriving during the long web-service call sees the
                // pass as running.
                blnIsProcessRunning = true;
                DataSet dsSharedFilesGetData = null;

                string strSharedFilesXMLPath = new System.IO.FileInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).DirectoryName + "\\Config\\SharedFiles.xml";
                // This local has the same value as the field it hides, so methods that receive it
                // as an argument read the same Config.xml.
                string strConfigXMLPath = new System.IO.FileInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).DirectoryName + "\\Config\\Config.xml";
                string strXmlContent = string.Empty;
                // The file is opened with FileShare.ReadWrite so that send and receive threads
                // reading or writing SharedFiles.xml at the same moment do not block this read.
                // NUL characters and whitespace at either end are trimmed before the content is
                // checked.
                using (FileStream fsSource = new FileStream(strSharedFilesXMLPath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
                {
                    using (StreamReader sr = new StreamReader(fsSource))
                    {
                        strXmlContent = sr.ReadToEnd().Trim(new char[] { '\0' }).Trim();
                    }
                }
                // If the content is empty or does not start with an XML declaration, the file is
                // rewritten as an empty SharedFiles root. FileMode.Create truncates it first, so
                // every later XDocument load in this pass has a root element to work with.
                if (strXmlContent.Length == 0 || (strXmlContent.StartsWith("<?xml") == false))
                {
                    using (FileStream fsSource = new FileStream(strSharedFilesXMLPath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
                    {
                        using (StreamWriter sw = new StreamWriter(fsSource))
                        {
                            sw.Write("<?xml version=\"1.0\" encoding=\"utf-8\"?>" + Environment.NewLine + "<SharedFiles>" + Environment.NewLine + "</SharedFiles>");
                        }
                    }
                }

                // Lock objListLock so that no thread appends a failed or started ID while a list
                // is read, reported and emptied here.
                lock (objListLock)
                {
                    if (File.Exists(strPendingSendStreamPath))
                    {
                        // Drops the trailing comma before the IDs are sent: "7,9," becomes "7,9".
                        // The file is emptied only after the service call returns. If the call
                        // throws, the IDs stay in the file and are reported again on a later tick.
                        string AllFileTransferIds = File.ReadAllText(strPendingSendStreamPath);
                        if (AllFileTransferIds.Trim().Length != 0)
                        {
                            AllFileTransferIds = AllFileTransferIds.Substring(0, AllFileTransferIds.Length - 1);
                            EltatoWCFServiceRef.IEltatoWCFService objService = new EltatoWCFServiceRef.EltatoWCFServiceClient();
                            objService.UpdateBSSendStreamFailed(AllFileTransferIds);
                            ((ICommunicationObject)objService).Close();
                            File.WriteAllText(strPendingSendStreamPath, "");
                        }
                    }
                    if (File.Exists(strPendingReceiveStreamPath))
                    {
                        // Same reporting and clearing for failed receives.
                        string AllFileTransferIds = File.ReadAllText(strPendingReceiveStreamPath);
                        if (AllFileTransferIds.Trim().Length != 0)
                        {
                            AllFileTransferIds = AllFileTransferIds.Substring(0, AllFileTransferIds.Length - 1);
                            EltatoWCFServiceRef.IEltatoWCFService objService = new EltatoWCFServiceRef.EltatoWCFServiceClient();
                            objService.UpdateBSReceiveStreamFailed(AllFileTransferIds);
                            ((ICommunicationObject)objService).Close();
                            File.WriteAllText(strPendingReceiveStreamPath, "");
                        }
                    }
                }

                if (objDBWebService == null)
                {
                    objDBWebService = new DBWebService.DBOperationsService();
                }
                objDBWebService.Timeout = 600000; //Set to 10 minutes
                // UserID and ComputerID are parsed with int.Parse, so a missing or non-numeric
                // config value throws here, and the pass stops at the outer catch. The DataSet
                // that comes back must have at least four tables, because indexes 0 to 3 are read
                // below.
                dsSharedFilesGetData = objDBWebService.GetSharedFilesTransferData(int.Parse(objConf.GetConfigValue(objConf.UserID, strConfigXMLPath)), int.Parse(objConf.GetConfigValue(objConf.ComputerID, strConfigXMLPath)));

                if (objDBWebService != null)
                {
                    objDBWebService = null;
                }

                // Table 0 holds the owner computers that share with this user. When it is empty,
                // every FileItem in SharedFiles.xml is marked Blocked = 1.
                if (dsSharedFilesGetData.Tables[0].Rows.Count > 0)
                {
                    CreateOwnerFoldersAndAddtoXML(strConfigXMLPath, strSharedFilesXMLPath, dsSharedFilesGetData.Tables[0]);
                }
                else
                {
                    XDocument xdrCheckIsBlockedExists = LoadXDocumentUsingFileStream(strSharedFilesXMLPath);

                    // In this empty-table branch the whole document is saved again after each
                    // element is changed; the file ends up the same as with a single save at the
                    // end.
                    var childElementsxdrCheckIsBlockedExists = from innerElement in xdrCheckIsBlockedExists.Descendants("SharedFiles").Elements("FileItem") select innerElement;

                    if (childElementsxdrCheckIsBlockedExists.Count() > 0)
                    {
                        foreach (XElement el in childElementsxdrCheckIsBlockedExists)
                        {
                            XElement objChildElement = el;
                            objChildElement.SetElementValue(objConf.Blocked, "1");
                            SaveXDocumentUsingFileStream(strSharedFilesXMLPath, xdrCheckIsBlockedExists);
                        }
                    }
                }

                // Table 1 carries folder IDs with a SharedStatus, which
                // CheckSharedFoldersBlockedStatusAndUpdate uses to unblock matching entries.
                if (dsSharedFilesGetData.Tables[1].Rows.Count > 0)
                {
                    CheckSharedFoldersBlockedStatusAndUpdate(strConfigXMLPath, strSharedFilesXMLPath, dsSharedFilesGetData.Tables[1]);
                }

                // Table 2 describes a transfer to send. Only its first row is used.
                if (dsSharedFilesGetData.Tables[2].Rows.Count > 0)
                {
                    SendFileToTransferServer(strConfigXMLPath, strSharedFilesXMLPath, dsSharedFilesGetData.Tables[2]);
                }

                // Table 3 describes a change to apply locally: a create, rename or delete. Only
                // its first row is used.
                if (dsSharedFilesGetData.Tables[3].Rows.Count > 0)
                {
                    ReceiveFileFromTransferServer(strConfigXMLPath, strSharedFilesXMLPath, dsSharedFilesGetData.Tables[3]);
                }
                
            }
            catch (Exception ex)
            {
                // Logs the failure. It does not rethrow, because this method runs from
                // timer_Elapsed and the next tick should try again.
                if (objDBWebService == null)
                {
                    objDBWebService = new DBWebService.DBOperationsService();
                }
                objDBWebService.LogError(PageName, "FetchSharedFilesTransferData", ex.Message.ToString(), Convert.ToInt32(objConf.GetConfigValue(objConf.ComputerID, strConfigXMLPath)), Convert.ToInt32(objConf.GetConfigValue(objConf.UserID, strConfigXMLPath)));
                if (objDBWebService != null)
                {
                    objDBWebService = null;
                }
            }
            finally
            {
                // Always clears the running flag, even after a failure, so that later ticks can
                // start a new pass.
                blnIsProcessRunning = false;
            }
        }

        /// <summary>
        /// Keeps one "(Shared)" root entry (OwnerFileID "0") per owner computer in SharedFiles.xml
        /// in step with table 0. For each row, the direct children of that computer's existing
        /// roots are blocked. Then, for Status "1", a missing root is created on disk and in the
        /// XML, and an existing root is unblocked. Any other Status blocks the root.
        /// </summary>
        protected void CreateOwnerFoldersAndAddtoXML(string strConfigXMLPath, string strSharedFilesXMLPath , DataTable dtOwnerComputers)
        {
            try
            {
                if (File.Exists(strSharedFilesXMLPath))
                {
                    XDocument xdrTotalContent;
                    IEnumerable<XElement> childElements;
                    IEnumerable<XElement> childElementsTemp;

                    for (int i = 0; i < dtOwnerComputers.Rows.Count; i++)
                    {
                        // The XML is reloaded for every row so each row starts from the file as
                        // saved by the row before it.
                        xdrTotalContent = LoadXDocumentUsingFileStream(strSharedFilesXMLPath);

                        // This LINQ query is lazy. Count() and each foreach run it again against
                        // the in-memory document, so the later childElements.Count() still sees
                        // these roots, because only their Blocked value changes.
                        childElements = from innerElement in xdrTotalContent.Descendants("SharedFiles").Elements("FileItem")
                                        where (string)innerElement.Element("UserComputerID") == dtOwnerComputers.Rows[i]["UserComputerMapID"].ToString() && (string)innerElement.Element("OwnerFileID") == "0"
                                        select innerElement;

                        if (childElements.Count() > 0)
                        {
                            foreach (XElement elOwner in childElements)
                            {
                                XElement objOwnerElement = elOwner;
                                // Selects the entries of the same computer that are exactly one
                                // path level deeper than the root, whatever their parent is. For
                                // example, a root of "D:\Data\EltaTo\Ann (Shared)" splits into 4
                                // parts on '\', so an entry like "D:\Data\EltaTo\Ann
                                // (Shared)\a.txt", with 5 parts, is selected.
                                childElementsTemp = from innerElement in xdrTotalContent.Descendants("SharedFiles").Elements("FileItem")
                                                    where (string)innerElement.Element("UserComputerID") == dtOwnerComputers.Rows[i]["UserComputerMapID"].ToString()
                                                    && ((string)innerElement.Element(objConf.Filename)).Split(new char[] { '\\' }).Length == ((string)objOwnerElement.Element(objConf.Filename)).Split(new char[] { '\\' }).Length + 1
                                                    select innerElement;

                                if (childElementsTemp.Count() > 0)
                                {
                                    foreach (XElement el in childElementsTemp)
                                    {
                                        XElement objChildElement = el;
                                        objChildElement.SetElementValue(objConf.Blocked, "1");
                                        SaveXDocumentUsingFileStream(strSharedFilesXMLPath, xdrTotalContent);
                                    }
                                }
                            }
                        }

                        // Status "1" means the owner computer is sharing. A new root is created if
                        // there is none, otherwise the existing roots are unblocked.
                        if (dtOwnerComputers.Rows[i]["Status"].ToString() == "1")
                        {
                            if (childElements.Count() == 0)
                            {
                                string NickName = dtOwnerComputers.Rows[i]["NickName"].ToString();
                                string tempFolderName = NickName;
                                int j = 0;
                                // Picks a folder name that is not yet taken. If "Ann (Shared)" and
                                // "Ann_1 (Shared)" both exist, the loop ends at j = 2 and the new
                                // folder is "Ann_2 (Shared)".
                                while (Directory.Exists(objConf.GetConfigValue(objConf.EltaToPath, strConfigXMLPath) + "\\EltaTo\\" + tempFolderName + " (Shared)"))
                                {
                                    j = j + 1;
                                    tempFolderName = NickName + "_" + j.ToString();
                                }
                                NickName = tempFolderName;

                                Directory.CreateDirectory(objConf.GetConfigValue(objConf.EltaToPath, strConfigXMLPath) + "\\EltaTo\\" + NickName + " (Shared)");
                                // The new root records OwnerFileID 0, the owner's
                                // UserComputerMapID, the full folder path, IsFile 0, MyFile 0 and
                                // Blocked 0. XmlFileID is a timestamp in "ddMMyyyyhhmmssfff" form,
                                // whose hour is on the 12-hour clock.
                                xdrTotalContent.Element("SharedFiles").Add(new XElement("FileItem",
                                                   new XElement(objConf.OwnerFileID, "0"),
                                                   new XElement(objConf.UsercomputerID, dtOwnerComputers.Rows[i]["UserComputerMapID"].ToString()),
                                                   new XElement(objConf.Filename, objConf.GetConfigValue(objConf.EltaToPath, strConfigXMLPath) + "\\EltaTo\\" + NickName + " (Shared)"),
                                                   new XElement(objConf.Isfile, "0"),
                                                    new XElement(objConf.Myfile, "0"),
                                                   new XElement(objConf.Blocked, "0"),
                                                   new XElement(objConf.Xmlfileid, DateTime.Now.ToString("ddMMyyyyhhmmssfff"))));
                                SaveXDocumentUsingFileStream(strSharedFilesXMLPath, xdrTotalContent);
                            }
                            else
                            {
                                foreach (XElement el in childElements)
                                {
                                    XElement objChildElement = el;
                                    objChildElement.SetElementValue(objConf.Blocked, "0");
                                    SaveXDocumentUsingFileStream(strSharedFilesXMLPath, xdrTotalContent);
                                }
                            }
                            
                        }
                        else
                        {
                            // Any Status other than "1" blocks the roots, which keeps
                            // GetFileNameOfFileIdFromXML from returning them.
                            foreach (XElement el in childElements)
                            {
                                XElement objChildElement = el;
                                objChildElement.SetElementValue(objConf.Blocked, "1");
                                SaveXDocumentUsingFileStream(strSharedFilesXMLPath, xdrTotalContent);
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // Logs and rethrows. FetchSharedFilesTransferData logs the error again and skips
                // tables 1 to 3 for this tick.
                if (objDBWebService == null)
                {
                    objDBWebService = new DBWebService.DBOperationsService();
                }
                objDBWebService.LogError(PageName, "CreateOwnerFoldersAndAddtoXML", ex.Message.ToString(), Convert.ToInt32(objConf.GetConfigValue(objConf.ComputerID, strConfigXMLPath)), Convert.ToInt32(objConf.GetConfigValue(objConf.UserID, strConfigXMLPath)));
                if (objDBWebService != null)
                {
                    objDBWebService = null;
                }
                throw ex;
            }
        }

        /// <summary>
        /// Starts a send only for a Create change where IsFile is true. Every other row is left
        /// alone. The transfer ID is parsed outside the try block, so a bad ID goes to the caller's
        /// catch without the error report below.
        /// </summary>
        protected void SendFileToTransferServer(string strConfigXMLPath, string strSharedFilesXMLPath, DataTable dtFileToTransfer)
        {
            int SharedFileTransferID = 0;
            SharedFileTransferID = int.Parse(dtFileToTransfer.Rows[0]["SharedFileTransferID"].ToString());
            try
            {
                ThreadStart oDelegateMethod = null;
                int intChangeType = int.Parse(dtFileToTransfer.Rows[0]["ChangeType"].ToString());
                bool blnIsFile = bool.Parse(dtFileToTransfer.Rows[0]["IsFile"].ToString());
                if (intChangeType == (int)Common.ChangeType.Create && blnIsFile == true)
                {
                    // The service is told the stream has started, and the ID is added to the
                    // started list under the lock, before the thread is created. That way
                    // SendThread always finds its own ID when it removes it, and a crash
                    // afterwards leaves the ID for OnStart to recover.
                    EltatoWCFServiceRef.IEltatoWCFService objService = new EltatoWCFServiceRef.EltatoWCFServiceClient();
                    objService.UpdateBSSendStreamStarted(SharedFileTransferID);
                    ((ICommunicationObject)objService).Close();
                    lock (objListLock) File.AppendAllText(strSendSharedStartedPath, SharedFileTransferID + ",");
                    // The lambda captures the row table and the parsed values. A thread made with
                    // new Thread is a foreground thread by default, so the process waits for an
                    // unfinished send before it exits.
                    oDelegateMethod = () => SendThread(dtFileToTransfer, intChangeType, blnIsFile, SharedFileTransferID);
                    Thread oThread = new Thread(oDelegateMethod);
                    oThread.Start();
                }
            }
            catch (Exception ex)
            {
                if (objDBWebService == null)
                {
                    objDBWebService = new DBWebService.DBOperationsService();
                }
                objDBWebService.LogError(PageName, "SendFileToTransferServer", ex.Message.ToString(), Convert.ToInt32(objConf.GetConfigValue(objConf.ComputerID, strConfigXMLPath)), Convert.ToInt32(objConf.GetConfigValue(objConf.UserID, strConfigXMLPath)));
                if (objDBWebService != null)
                {
                    objDBWebService = null;
                }
                // Logs the error, and then, unless the message is exactly this stream-reading
                // text, reports the transfer through UpdateErrorFoundInSendSharedFile before
                // rethrowing to the pass.
                if (ex.Message.ToString() != "An exception has been thrown when reading the stream.")
                {
                    EltatoWCFServiceRef.IEltatoWCFService objService = new EltatoWCFServiceRef.EltatoWCFServiceClient();
                    objService.UpdateErrorFoundInSendSharedFile(SharedFileTransferID);
                    ((ICommunicationObject)objService).Close();
                }
                throw ex;
            }
        }

        /// <summary>
        /// Sends one file on its own thread. It first resolves the local path of the owner's file,
        /// then either uploads it to S3 (ToCloud = 1) or streams it to the WCF service from the
        /// offset the service already holds. On success it removes its ID from the started list. On
        /// any exception it appends the ID to the pending list instead.
        /// </summary>
        private void SendThread(DataTable dtFileToTransfer, int intChangeType, bool blnIsFile, int SharedFileTransferID)
        {
            // This thread's own cloud storage: the receive thread resets the shared field.
            AmazonCloudStorage objAmazonCloudStorage = null;
            try
            {
                string strOwnerFilePath = string.Empty;

                // Owner-to-subscriber sends look up the path in MyFiles.xml by FileID. The other
                // direction looks it up in SharedFiles.xml by OwnerFileID. In both cases the last
                // matching entry wins, and the path stays empty when nothing matches.
                if (int.Parse(dtFileToTransfer.Rows[0]["IsOwnerToSubscriber"].ToString()) == (int)Common.SharedToOrder.OwnerToSubscriber)
                {
                    XElement xdr = XElement.Load(objMyFilesClass.GetMyFilesXMLPath());

                    var childElements = from el in xdr.Elements("FileItem")
                                        where (string)el.Element(objMyFilesClass.FileID) == dtFileToTransfer.Rows[0]["OwnerFileID"].ToString()
                                        select el;
                    foreach (XElement el in childElements)
                    {
                        XElement objChildElement = el;
                        strOwnerFilePath = (string)objChildElement.Element(objMyFilesClass.FileName);
                    } 
                }
                else
                {
                    XElement xdrSharedFilesXml = LoadXElementUsingFileStream(objConf.GetSharedFilesXMLPath());
                    var childElementsSharedFilesXml = from el in xdrSharedFilesXml.Elements("FileItem")
                                        where (string)el.Element(objConf.OwnerFileID) == dtFileToTransfer.Rows[0]["OwnerFileID"].ToString()
                                        select el;
                    foreach (XElement el in childElementsSharedFilesXml)
                    {
                        XElement objChildElement = el;
                        strOwnerFilePath = (string)objChildElement.Element(objConf.Filename);
                    }
                }

                // ToCloud selects the transport. Only the value 1 uploads to S3; any other value
                // streams through the WCF service.
                int ToCloud = int.Parse(dtFileToTransfer.Rows[0]["ToCloud"].ToString());
                string FullPathFromFileTable = dtFileToTransfer.Rows[0]["FullPathFromFileTable"].ToString();
                string EltaToPath = dtFileToTransfer.Rows[0]["EltaToPath"].ToString();


                if (ToCloud == 1)
                {
                    string FullPath = dtFileToTransfer.Rows[0]["FullPath"].ToString();

                        // A Create uploads a file, or creates a folder in the cloud, and then
                        // reports UpdateFileExists. Every cloud send ends with
                        // UpdateFileSendReceived.
                        if (intChangeType == Convert.ToInt32(Common.ChangeType.Create))
                        {
                            if (blnIsFile)
                            {
                                if (objAmazonCloudStorage == null)
                                {
                                    objAmazonCloudStorage = new AmazonCloudStorage();
                                }
                                // The cloud path is a backslash, the receiving computer's ID, then
                                // FullPath. For example, ToComputerID 42 and FullPath
                                // "\Docs\a.txt" give "\42\Docs\a.txt". The source is the owner
                                // file path resolved above.
                                objAmazonCloudStorage.UploadFileUsingFilePath(int.Parse(dtFileToTransfer.Rows[0]["FromComputerID"].ToString()), "\\" + int.Parse(dtFileToTransfer.Rows[0]["ToComputerID"].ToString()) + FullPath, "", strOwnerFilePath);
                                if (objAmazonCloudStorage != null)
                                {
                                    objAmazonCloudStorage = null;
                                }
                            }
                            else if (blnIsFile == false)
                            {
                                if (objAmazonCloudStorage == null)
                                {
                                    objAmazonCloudStorage = new AmazonCloudStorage();
                                }
                                // The folder path comes from FullPathFromFileTable, and 0 is
                                // passed in place of a computer ID.
                                objAmazonCloudStorage.CreateFolder(0,FullPathFromFileTable, "");
                                if (objAmazonCloudStorage != null)
                                {
                                    objAmazonCloudStorage = null;
                                }
                            }
                            EltatoWCFServiceRef.IEltatoWCFService objService1 = new EltatoWCFServiceRef.EltatoWCFServiceClient();
                            objService1.UpdateFileExists(SharedFileTransferID);
                            ((ICommunicationObject)objService1).Abort();
                            ((ICommunicationObject)objService1).Close();
                        }

                        EltatoWCFServiceRef.IEltatoWCFService objService = new EltatoWCFServiceRef.EltatoWCFServiceClient();
                        objService.UpdateFileSendReceived(SharedFileTransferID);
                        ((ICommunicationObject)objService).Abort();
                        ((ICommunicationObject)objService).Close();

                }
                else
                {
                    // The owner file is opened read-only for the length of the upload. An empty
                    // resolved path makes the FileStream constructor throw, which sends the ID to
                    // the pending list.
                    using (FileStream fs = new FileStream(strOwnerFilePath, FileMode.Open, FileAccess.Read))
                    {
                        int IntProceedSending = 1;
                        DataSet ds = new DataSet();
                        // The row table is copied into a new DataSet because it already belongs to
                        // the fetched DataSet, and a DataTable can be in only one DataSet at a
                        // time.
                        ds.Tables.Add(dtFileToTransfer.Copy());

                        EltatoWCFServiceRef.FileItemStream objFileItemStream = new EltatoWCFServiceRef.FileItemStream();
                        objFileItemStream.DsData = ds;
                        objFileItemStream.IntProceedSending = IntProceedSending;
                        objFileItemStream.StrFullPath = strOwnerFilePath;

                        EltatoWCFServiceRef.IEltatoWCFService objService = new EltatoWCFServiceRef.EltatoWCFServiceClient();
                        // CheckFileExistsInTransfers returns how many bytes the service already
                        // holds for this transfer. The stream is moved to that offset, and Length
                        // carries it. For example, with 4096 bytes already held, only the bytes
                        // from 4096 onward are sent.
                        long SeekPosition = objService.CheckFileExistsInTransfers(dtFileToTransfer.Rows[0]["SharedFileTransferID"].ToString(), dtFileToTransfer.Rows[0]["FullPathFromFileTable"].ToString());
                        fs.Seek(SeekPosition, SeekOrigin.Begin);
                        objFileItemStream.Length = SeekPosition;
                        objFileItemStream.FileByteStream = fs;
                        ((ICommunicationObject)objService).Close();
                        objService = new EltatoWCFServiceRef.EltatoWCFServiceClient();
                        // UpdateSendFileToTransfer reads the file through FileByteStream. The
                        // using block closes the file once the call returns.
                        objService.UpdateSendFileToTransfer(objFileItemStream);
                        ((ICommunicationObject)objService).Abort();
                        ((ICommunicationObject)objService).Close();
                        objFileItemStream = null;
                        objService = null;
                    }
                }

                // Removes this ID from the started list after a successful send. For example,
                // "7,9,12," with ID 9 becomes "7,9,12", then the list 7, 9, 12, then 7, 12, and is
                // written back as "7,12,". Blank entries and duplicates are dropped first, so one
                // Remove clears every copy of the ID.
                lock (objListLock)
                {
                    if (File.Exists(strSendSharedStartedPath))
                    {
                        string AllFileTransferIds = File.ReadAllText(strSendSharedStartedPath);
                        if (AllFileTransferIds.Trim().Length != 0)
                        {
                            AllFileTransferIds = AllFileTransferIds.Substring(0, AllFileTransferIds.Length - 1);
                            List<string> strList = AllFileTransferIds.Split(',').ToList();

                            strList = strList.Where(s => !String.IsNullOrWhiteSpace(s)).Distinct().ToList();


                            string strNewString = string.Empty;
                            strList.Remove(SharedFileTransferID.ToString());

                            // When no IDs are left the file is emptied, so that the next read
                            // gives whitespace and is skipped.
                            if (strList.Count == 0)
                            {
                                File.WriteAllText(strSendSharedStartedPath, "");
                            }
                            else
                            {
                                strNewString = strList.Aggregate((a, x) => a + "," + x) + ",";
                                File.WriteAllText(strSendSharedStartedPath, strNewString);
                            }
                        }

                    }
                }
                
            }
            catch (Exception)
            {
                // Any failure records the ID as pending, for the next pass to report as failed.
                // The ID also stays in the started list.
                lock (objListLock) File.AppendAllText(strPendingSendStreamPath, SharedFileTransferID + ",");
            }
        }

        /// <summary>
        /// Applies one change from table 3 to the local copy. It first resolves the local path,
        /// then handles a Create (a file receive thread or a new folder), a Rename or a Delete on
        /// disk and in SharedFiles.xml, and finally reports every case except a threaded file
        /// create as received.
        /// </summary>
        protected void ReceiveFileFromTransferServer(string strConfigXMLPath, string strSharedFilesXMLPath, DataTable dtRecFileFromTransfer)
        {
            try
            {
                ThreadStart oDelegateMethod = null;
                string strFinalPathToSave = string.Empty;
                string strSharedOwnerPath = null;
                // IsOwnerToSubscriber is read as a number ("0" or "1") and converted to a bool.
                bool blnIsOwnerToSubscriber = System.Convert.ToBoolean(System.Convert.ToInt16(dtRecFileFromTransfer.Rows[0]["IsOwnerToSubscriber"].ToString()));
                bool blnIsFileExists = true;
                int SharedFileTransferID = int.Parse(dtRecFileFromTransfer.Rows[0]["SharedFileTransferID"].ToString());
                bool blnCopyToSubscriberAtOwner = false;
                // For owner-to-subscriber changes the local path comes from SharedFiles.xml. A
                // Create goes under the owner root (PrevFolderFileID "0") or under the parent
                // folder's entry, followed by the file name. Other changes use the entry of
                // OwnerFileID, which is empty when the entry is missing or blocked.
                // Subscriber-to-owner changes take FullPathFromFileTable as they stand.
                if (blnIsOwnerToSubscriber)
                {
                    if (int.Parse(dtRecFileFromTransfer.Rows[0]["ChangeType"].ToString()) == (int)Common.ChangeType.Create)
                    {
                        if (dtRecFileFromTransfer.Rows[0]["PrevFolderFileID"].ToString() == "0")
                            strSharedOwnerPath = GetOwnerFolderOfUserComputerID(int.Parse(dtRecFileFromTransfer.Rows[0]["UserComputerID"].ToString())) + "\\" + new FileInfo(dtRecFileFromTransfer.Rows[0]["FullPath"].ToString()).Name;
                        else
                        {
                            strSharedOwnerPath = GetFileNameOfFileIdFromXML(int.Parse(dtRecFileFromTransfer.Rows[0]["PrevFolderFileID"].ToString()), strSharedFilesXMLPath) + "\\" + new FileInfo(dtRecFileFromTransfer.Rows[0]["FullPath"].ToString()).Name;
                        }
                    }
                    else
                        strSharedOwnerPath = GetFileNameOfFileIdFromXML(int.Parse(dtRecFileFromTransfer.Rows[0]["OwnerFileID"].ToString()), strSharedFilesXMLPath);
                }
                else
                    strSharedOwnerPath = dtRecFileFromTransfer.Rows[0]["FullPathFromFileTable"].ToString();
		
		      // A path that starts with a backslash is relative, so it is rebuilt under the EltaTo
		      // folder from Nickname and FullPath, and checked to stay inside that folder. For
		      // example, EltaToPath "D:\Data", Nickname "Ann" and FullPath "\Docs\a.txt" give the
		      // folder "D:\Data\EltaTo\Ann\Docs" and the path "D:\Data\EltaTo\Ann\Docs\a.txt".
		      if (strSharedOwnerPath.StartsWith("\\"))
                {

                    string strFullPath = dtRecFileFromTransfer.Rows[0]["FullPath"].ToString();
                    string strCorrectPath = objConf.GetConfigValue(objConf.EltaToPath, strConfigXMLPath) + "\\EltaTo";
                    string strFolderToSave = GetPathInsideFolder(strCorrectPath, strCorrectPath + "\\" + dtRecFileFromTransfer.Rows[0]["Nickname"].ToString() + Path.GetDirectoryName(strFullPath));
                    if (!Directory.Exists(strFolderToSave))
                    {
                        Directory.CreateDirectory(strFolderToSave);
                    }
                    strSharedOwnerPath = strFolderToSave + "\\" + new FileInfo(dtRecFileFromTransfer.Rows[0]["FullPath"].ToString()).Name;
                }

                if (int.Parse(dtRecFileFromTransfer.Rows[0]["ChangeType"].ToString()) == (int)Common.ChangeType.Create)
                {
                        string strNewPathToCheckIfCreatedByMeExists = strSharedOwnerPath;
                        int intfileId = int.Parse(dtRecFileFromTransfer.Rows[0]["OwnerFileID"].ToString());
                        // The match uses only OwnerFileID and MyFile equal to CreatedByMe, not the
                        // path. A match means this machine made the item itself, so no copy is
                        // made and the change is only reported as received further down.
                        var childElements = CheckIfCreatedByMeInShared(strNewPathToCheckIfCreatedByMeExists, intfileId);

                        if (childElements.Count() > 0)
                        {
                            blnCopyToSubscriberAtOwner = true;
                        }
                        else
                        {
                            string strTempSharedOwnerPath = string.Empty;
                            // For owner-to-subscriber, a file ID with no unblocked entry in
                            // SharedFiles.xml gets a collision-free name and a new entry. An ID
                            // that has an entry reuses the resolved path. Subscriber-to-owner does
                            // the same check against MyFiles.xml but adds no XML entry.
                            if (blnIsOwnerToSubscriber)
                            {
                                strTempSharedOwnerPath = string.Empty;
                                strTempSharedOwnerPath = GetFileNameOfFileIdFromXML(int.Parse(dtRecFileFromTransfer.Rows[0]["OwnerFileID"].ToString()), strSharedFilesXMLPath);
                                if (strTempSharedOwnerPath == string.Empty)
                                {
                                    strFinalPathToSave = GetUniqueNameOfPath(strSharedOwnerPath, dtRecFileFromTransfer.Rows[0]["IsFile"].ToString());
                                    CreateInXML(dtRecFileFromTransfer, strFinalPathToSave, strSharedFilesXMLPath);
                                }
                                else
                                    strFinalPathToSave = strSharedOwnerPath;
                            }
                            else
                            {
                                string tempFilePath = string.Empty;
                                tempFilePath = GetFileNameOfFileIdFromMyFilesXML(int.Parse(dtRecFileFromTransfer.Rows[0]["OwnerFileID"].ToString()), strMyFilesXMLPath);
                                if (tempFilePath == string.Empty)
                                    strFinalPathToSave = GetUniqueNameOfPath(strSharedOwnerPath, dtRecFileFromTransfer.Rows[0]["IsFile"].ToString());
                                else
                                    strFinalPathToSave = strSharedOwnerPath;
                            }



                            // A DataRow bool turns into "True" or "False" with ToString, so this
                            // compares against "True". Files are received on a thread registered
                            // in the started list, in the same way as sends. Folders are created
                            // at once, and CreateDirectory does nothing if the folder already
                            // exists.
                            if (dtRecFileFromTransfer.Rows[0]["IsFile"].ToString() == "True")
                            {

                                EltatoWCFServiceRef.IEltatoWCFService objService = new EltatoWCFServiceRef.EltatoWCFServiceClient();
                                objService.UpdateBSReceiveStreamStarted(SharedFileTransferID);
                                ((ICommunicationObject)objService).Close();
                                lock (objListLock) File.AppendAllText(strReceiveSharedStartedPath, SharedFileTransferID + ",");

                                oDelegateMethod = () => ReceiveThread(dtRecFileFromTransfer, SharedFileTransferID, strFinalPathToSave, blnIsFileExists);
                                Thread oThread = new Thread(oDelegateMethod);
                                oThread.Start();
                            }
                            else
                            {
                                Directory.CreateDirectory(strFinalPathToSave);
                            }
                        }
                }

                if (int.Parse(dtRecFileFromTransfer.Rows[0]["ChangeType"].ToString()) == (int)Common.ChangeType.Rename)
                {
                    // The old and new names are placed under the parent of the resolved path. For
                    // example, with the resolved path "...\Ann (Shared)\a.txt", FullPath "\a.txt"
                    // and NewFullPath "\b.txt", the old path is "...\Ann (Shared)\a.txt" and the
                    // new one is "...\Ann (Shared)\b.txt".
                    string strOldPathToCheckExists = strSharedOwnerPath.Substring(0, strSharedOwnerPath.LastIndexOf('\\')) + "\\" + new FileInfo(dtRecFileFromTransfer.Rows[0]["FullPath"].ToString()).Name;
                    string strNewPathToCheckIfCreatedByMeExists = strSharedOwnerPath.Substring(0, strSharedOwnerPath.LastIndexOf('\\')) + "\\" + new FileInfo(dtRecFileFromTransfer.Rows[0]["NewFullPath"].ToString()).Name;
                    int intfileId = int.Parse(dtRecFileFromTransfer.Rows[0]["OwnerFileID"].ToString());
                    // A match on file ID, exact new path and CreatedByMe means this machine made
                    // the rename itself, so the disk and the XML are left as they are. The change
                    // is still reported as received below.
                    var childElements = CheckIfRenamedByMeInShared(strNewPathToCheckIfCreatedByMeExists, intfileId);
                    if (childElements.Count() > 0)
                    {
                    }
                    else
                    {
                        // Uses the case-sensitive check. A rename from "a.txt" to "A.txt" then
                        // does not count as colliding with the file being renamed, and gets no
                        // "_1" suffix.
                        strNewPathToCheckIfCreatedByMeExists = GetUniqueNameOfPath_CaseSensitive(strNewPathToCheckIfCreatedByMeExists, dtRecFileFromTransfer.Rows[0]["IsFile"].ToString());


                        if (dtRecFileFromTransfer.Rows[0]["IsFile"].ToString() == "True")
                        {
                            if (File.Exists(strOldPathToCheckExists))
                            {
                                // The rename happens only when the old item exists and nothing
                                // answers to the new path. The XML is updated in either case.
                                if (File.Exists(strNewPathToCheckIfCreatedByMeExists) == false)
                                    Microsoft.VisualBasic.FileIO.FileSystem.RenameFile(strOldPathToCheckExists, new FileInfo(strNewPathToCheckIfCreatedByMeExists).Name);
                            }
                        }
                        else
                        {
                            if (Directory.Exists(strOldPathToCheckExists))
                            {
                                if (Directory.Exists(strNewPathToCheckIfCreatedByMeExists) == false)
                                    Microsoft.VisualBasic.FileIO.FileSystem.RenameDirectory(strOldPathToCheckExists, new FileInfo(strNewPathToCheckIfCreatedByMeExists).Name);
                            }
                        }
                        RenameInXML(dtRecFileFromTransfer, strNewPathToCheckIfCreatedByMeExists, strSharedFilesXMLPath);
                    }
                }

                if (int.Parse(dtRecFileFromTransfer.Rows[0]["ChangeType"].ToString()) == (int)Common.ChangeType.Delete)
                {
                    // Changes with OwnerFileID 0 refer to owner roots, and those are never deleted
                    // here. Otherwise the XML entries are removed first, then the file, or the
                    // folder together with everything in it.
                    if (int.Parse(dtRecFileFromTransfer.Rows[0]["OwnerFileID"].ToString()) != 0)
                    {
                        DeleteInXML(dtRecFileFromTransfer, strSharedFilesXMLPath);
                        if (dtRecFileFromTransfer.Rows[0]["IsFile"].ToString() == "True")
                        {
                            if (File.Exists(strSharedOwnerPath))
                                File.Delete(strSharedOwnerPath);
                        }
                        else
                        {
                            if (Directory.Exists(strSharedOwnerPath))
                                Directory.Delete(strSharedOwnerPath, true);

                        }
                    }
                }

                // Reports receipt straight away for renames, deletes, folders and items this
                // machine made itself. File creates that started a thread are reported by
                // ReceiveThread once the data has arrived.
                if (int.Parse(dtRecFileFromTransfer.Rows[0]["ChangeType"].ToString()) == (int)Common.ChangeType.Rename || int.Parse(dtRecFileFromTransfer.Rows[0]["ChangeType"].ToString()) == (int)Common.ChangeType.Delete || dtRecFileFromTransfer.Rows[0]["IsFile"].ToString().ToLower() == "false" || blnCopyToSubscriberAtOwner)
                {
                    //Update Value as Received True
                    EltatoWCFServiceRef.IEltatoWCFService objService = new EltatoWCFServiceRef.EltatoWCFServiceClient();
                    objService.UpdateFileReceived(SharedFileTransferID, blnIsFileExists);
                    ((ICommunicationObject)objService).Abort();
                    ((ICommunicationObject)objService).Close();
                    objService = null;
                }
            }
            catch (Exception ex)
            {
                if (objDBWebService == null)
                {
                    objDBWebService = new DBWebService.DBOperationsService();
                }
                objDBWebService.LogError(PageName, "ReceiveFileFromTransferServer", ex.Message.ToString(), Convert.ToInt32(objConf.GetConfigValue(objConf.ComputerID, strConfigXMLPath)), Convert.ToInt32(objConf.GetConfigValue(objConf.UserID, strConfigXMLPath)));
                if (objDBWebService != null)
                {
                    objDBWebService = null;
                }
                throw ex;
            }
        }

        /// <summary>
        /// Receives one file on its own thread, either by downloading it from S3 (FromCloud = 1) or
        /// by resuming a WCF stream from the local file's current length. The ID leaves the started
        /// list only after a successful receive. An exception puts it in the pending list. A file
        /// missing from the cloud, or an empty stream response, changes neither list.
        /// </summary>
        private void ReceiveThread(DataTable dtRecFileFromTransfer,int SharedFileTransferID, string strFinalPathToSave,bool IsFileExists)
        {
            byte[] abData = new byte[0];
            DataSet dsData = null;
            // This thread's own cloud storage: the send thread resets the shared field.
            AmazonCloudStorage objAmazonCloudStorage = null;
            // Set once the file is received, from the cloud or from the transfer service.
            bool blnIsReceived = false;
            try
            {
                string CorrectLocalPath = objConf.GetConfigValue(objConf.EltaToPath, strConfigXMLPath) + "\\EltaTo";
                if (int.Parse(dtRecFileFromTransfer.Rows[0]["FromCloud"].ToString()) == 1)
                {
                    // The cloud key uses the sender's computer ID. For example, FromComputerID 42
                    // and FullPath "\Docs\a.txt" give "\42\Docs\a.txt".
                    bool isFileExistsInCloud = true;

                    string strFilePathInCloud = dtRecFileFromTransfer.Rows[0]["FullPathFromFileTable"].ToString();
                    string strFilePathInCloudWithComputerID = "\\" + dtRecFileFromTransfer.Rows[0]["FromComputerID"].ToString() + dtRecFileFromTransfer.Rows[0]["FullPath"].ToString();

                    if (objAmazonCloudStorage == null)
                    {
                        objAmazonCloudStorage = new AmazonCloudStorage();
                    }
                    isFileExistsInCloud = objAmazonCloudStorage.IsFileExistsInCloud(strFilePathInCloudWithComputerID, "");
                    if (objAmazonCloudStorage != null)
                    {
                        objAmazonCloudStorage = null;
                    }

                    if (isFileExistsInCloud == true)
                    {
                        // When the sending and receiving computer is the same one, the target path
                        // is rebuilt as EltaTo plus FullPath and checked to stay inside EltaTo,
                        // and its folder is created if it is missing.
                        if (dtRecFileFromTransfer.Rows[0]["FromComputerID"].ToString() == dtRecFileFromTransfer.Rows[0]["ToComputerID"].ToString())
                        {
                            strFinalPathToSave = GetPathInsideFolder(CorrectLocalPath, CorrectLocalPath + dtRecFileFromTransfer.Rows[0]["FullPath"].ToString());
                            if (Directory.Exists(new FileInfo(strFinalPathToSave).DirectoryName) == false)
                                Directory.CreateDirectory(new FileInfo(strFinalPathToSave).DirectoryName);
                        }

                        // S3 keys use forward slashes, so the key becomes strRootFolderName
                        // followed by "/42/Docs/a.txt".
                        strFilePathInCloudWithComputerID = strFilePathInCloudWithComputerID.Replace("\\", "/");

                        //Code to download files, file by file
                        using (Amazon.S3.AmazonS3Client amazonS3Client = new Amazon.S3.AmazonS3Client(AWS_ACCESS_KEY, AWS_SECRET_KEY, Amazon.RegionEndpoint.USEast1))
                        {
                            // The client is built for the US East 1 region with the configured
                            // keys and reads the object from the configured bucket.
                            Amazon.S3.Model.GetObjectRequest objRequest = new Amazon.S3.Model.GetObjectRequest();
                            objRequest.BucketName = strBucketName;
                            objRequest.Key = strRootFolderName + strFilePathInCloudWithComputerID;
                            using (Amazon.S3.Model.GetObjectResponse responseStream = amazonS3Client.GetObject(objRequest))
                            {
                                // FileMode.Create replaces any existing local file, so a cloud
                                // download always writes the whole file again from the start.
                                using (FileStream Saveraw = new FileStream(strFinalPathToSave, FileMode.Create, FileAccess.Write))
                                {
                                    int bytesRead;
                                    int bufferSize = 65000; //65kb
                                    byte[] buffer = new byte[bufferSize];
                                    while ((bytesRead = responseStream.ResponseStream.Read(buffer, 0, bufferSize)) != 0)
                                    {
                                        Saveraw.Write(buffer, 0, bytesRead);
                                    }
                                }
                            }
                        }
                        // Only after the download has completed is the transfer reported received,
                        // with the IsFileExists value passed in by the caller.
                        EltatoWCFServiceRef.IEltatoWCFService objService = new EltatoWCFServiceRef.EltatoWCFServiceClient();
                        objService.UpdateFileReceived(SharedFileTransferID, IsFileExists);
                        ((ICommunicationObject)objService).Abort();
                        ((ICommunicationObject)objService).Close();
                        objService = null;
                        blnIsReceived = true;
                    }
                }
                else
                {
                    // A copy of the row goes into a new DataSet because the original table belongs
                    // to the fetched DataSet.
                    DataSet dsSrcData = new DataSet();
                    dsSrcData.Tables.Add(dtRecFileFromTransfer.Copy());
                    EltatoWCFServiceRef.FileItemStream objFIS = new EltatoWCFServiceRef.FileItemStream();
                    objFIS.DsData = dsSrcData;
                    objFIS.FileByteStream = new MemoryStream(new byte[0]);
                    // Length carries the number of bytes already on disk: 0 for a new file, or for
                    // example 4096 after an interrupted receive. The request stream itself is
                    // empty.
                    long intFileInitialLength = 0;
                    if (File.Exists(strFinalPathToSave))
                        intFileInitialLength = new FileInfo(strFinalPathToSave).Length;

                    objFIS.Length = intFileInitialLength;

                    EltatoWCFServiceRef.IEltatoWCFService objService = new EltatoWCFServiceRef.EltatoWCFServiceClient();

                    EltatoWCFServiceRef.FileItemStream objFileItemStream = objService.UpdateReceiveFileFromTransfer(objFIS);


                    // An empty FileName in the response means nothing was delivered. Nothing is
                    // written or reported, and the ID stays in the started list.
                    if (objFileItemStream.FileName != "")
                    {
                        dsData = objFileItemStream.DsData;
                        // The service's IsFileExists replaces the caller's value. Only when it is
                        // true is data written, and the value is passed on to
                        // DeleteReceivedFileFromTransfer.
                        IsFileExists = bool.Parse(dsData.Tables[0].Rows[0]["IsFileExists"].ToString());
                        if (bool.Parse(dsData.Tables[0].Rows[0]["IsFileExists"].ToString()))
                        {
                            abData = (byte[])dsData.Tables[0].Rows[0]["objData"];
                        }

                        if (bool.Parse(dsData.Tables[0].Rows[0]["IsFileExists"].ToString()))
                        {
                            // A file that started at 0 bytes is written from the start. Otherwise
                            // the bytes are appended after the existing ones, for example after
                            // byte 4096.
                            if (intFileInitialLength == 0)
                            {
                                using (FileStream fs = new FileStream(strFinalPathToSave, FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite))
                                {
                                    int bytesRead;
                                    int bufferSize = 65000; //65kb
                                    byte[] buffer = new byte[bufferSize];
                                    while ((bytesRead = objFileItemStream.FileByteStream.Read(buffer, 0, bufferSize)) != 0)
                                    {
                                        fs.Write(buffer, 0, bytesRead);
                                    }
                                    fs.Close();

                                }
                            }
                            else
                            {
                                using (FileStream fs = new FileStream(strFinalPathToSave, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                                {
                                    int bytesRead;
                                    int bufferSize = 65000; //65kb
                                    byte[] buffer = new byte[bufferSize];
                                    while ((bytesRead = objFileItemStream.FileByteStream.Read(buffer, 0, bufferSize)) != 0)
                                    {
                                        fs.Write(buffer, 0, bytesRead);
                                    }
                                    fs.Close();
                                }
                            }
                        }

                        ((ICommunicationObject)objService).Abort();
                        ((ICommunicationObject)objService).Close();
                        objFIS = null;
                        objFileItemStream = null;
                        objService = null;

                        objService = new EltatoWCFServiceRef.EltatoWCFServiceClient();
                        // Tells the service that the transfer has been received, passing the row's
                        // SavedFileID along with IsFileExists.
                        objService.DeleteReceivedFileFromTransfer(SharedFileTransferID, IsFileExists, int.Parse(dtRecFileFromTransfer.Rows[0]["SavedFileID"].ToString()));
                        ((ICommunicationObject)objService).Abort();
                        ((ICommunicationObject)objService).Close();
                        objService = null;
                        blnIsReceived = true;
                    } 
                }

                lock (objListLock)
                {
                    // The ID is removed as in SendThread, but only when the file was actually
                    // received, so a missing cloud file or an empty response leaves it listed.
                    if (blnIsReceived && File.Exists(strReceiveSharedStartedPath))
                    {
                        string AllFileTransferIds = File.ReadAllText(strReceiveSharedStartedPath);
                        if (AllFileTransferIds.Trim().Length != 0)
                        {
                            AllFileTransferIds = AllFileTransferIds.Substring(0, AllFileTransferIds.Length - 1);
                            List<string> strList = AllFileTransferIds.Split(',').ToList();

                            strList = strList.Where(s => !String.IsNullOrWhiteSpace(s)).Distinct().ToList();


                            string strNewString = string.Empty;
                            strList.Remove(SharedFileTransferID.ToString());

                            if (strList.Count == 0)
                            {
                                File.WriteAllText(strReceiveSharedStartedPath, "");
                            }
                            else
                            {
                                strNewString = strList.Aggregate((a, x) => a + "," + x) + ",";
                                File.WriteAllText(strReceiveSharedStartedPath, strNewString);
                            }
                        }

                    }
                }
            }
            catch (Exception)
            {
                lock (objListLock) File.AppendAllText(strPendingReceiveStreamPath, SharedFileTransferID + ",");
            }
        }

        /// <summary>
        /// Returns strPath unchanged when, once fully resolved, it is the folder itself or lies
        /// beneath it, comparing without regard to case. Otherwise it throws
        /// UnauthorizedAccessException. Adding the separator keeps "D:\Data\EltaTo2" from counting
        /// as inside "D:\Data\EltaTo", and "D:\Data\EltaTo\..\Other" resolves outside the folder
        /// and throws.
        /// </summary>
        private static string GetPathInsideFolder(string strFolder, string strPath)
        {
            string strFullFolder = Path.GetFullPath(strFolder).TrimEnd('\\');
            string strFullPath = Path.GetFullPath(strPath).TrimEnd('\\');
            if (!strFullPath.Equals(strFullFolder, StringComparison.OrdinalIgnoreCase)
                && !strFullPath.StartsWith(strFullFolder + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
            {
                throw new UnauthorizedAccessException("Path is outside the eltato: " + strPath);
            }
            return strPath;
        }

        /// <summary>
        /// Finds a name not yet used on disk. For files, "_i" goes before the extension: "a.txt"
        /// becomes "a_1.txt", then "a_2.txt". For folders it goes at the end: "Docs" becomes
        /// "Docs_1". Every try is built from the original name, so suffixes never stack up as in
        /// "a_1_2". A file without an extension gets "a_1".
        /// </summary>
        protected string GetUniqueNameOfPath(string strPath, string strIsFile)
        {
            try
            {
                string fulName = strPath;
                string uniquePath = fulName;
                int i = 0;
                string extension = new FileInfo(uniquePath).Extension;
                if (strIsFile.ToLower() == "true")
                {
                    while (File.Exists(uniquePath))
                    {
                        ++i;
                        uniquePath = fulName.Substring(0, fulName.Length - extension.Length) + "_" + i + extension;
                    }
                }
                else
                {
                    while (Directory.Exists(uniquePath))
                    {
                        ++i;
                        uniquePath = fulName + "_" + i;
                    }
                }
                fulName = uniquePath;
                return fulName;
            }
            catch (Exception ex)
            {
                if (objDBWebService == null)
                {
                    objDBWebService = new DBWebService.DBOperationsService();
                }
                objDBWebService.LogError(PageName, "GetUniqueNameOfPath", ex.Message.ToString(), Convert.ToInt32(objConf.GetConfigValue(objConf.ComputerID, strConfigXMLPath)), Convert.ToInt32(objConf.GetConfigValue(objConf.UserID, strConfigXMLPath)));
                if (objDBWebService != null)
                {
                    objDBWebService = null;
                }
                throw ex;
            }
        }

        /// <summary>
        /// Same naming as GetUniqueNameOfPath, but an existing name counts only if its case matches
        /// exactly, through FileExists and DirectoryExists.
        /// </summary>
        protected string GetUniqueNameOfPath_CaseSensitive(string strPath, string strIsFile)
        {
            try
            {

                string fulName = strPath;
                string uniquePath = fulName;
                int i = 0;
                string extension = new FileInfo(uniquePath).Extension;
                if (strIsFile.ToLower() == "true")
                {
                    while (FileExists(uniquePath))
                    {
                        ++i;
                        uniquePath = fulName.Substring(0, fulName.Length - extension.Length) + "_" + i + extension;
                    }
                }
                else
                {
                    while (DirectoryExists(uniquePath))
                    {
                        ++i;
                        uniquePath = fulName + "_" + i;
                    }
                }
                fulName = uniquePath;
                return fulName;
            }
            catch (Exception ex)
            {
                if (objDBWebService == null)
                {
                    objDBWebService = new DBWebService.DBOperationsService();
                }
                objDBWebService.LogError(PageName, "GetUniqueNameOfPath_CaseSensitive", ex.Message.ToString(), Convert.ToInt32(objConf.GetConfigValue(objConf.ComputerID, strConfigXMLPath)), Convert.ToInt32(objConf.GetConfigValue(objConf.UserID, strConfigXMLPath)));
                if (objDBWebService != null)
                {
                    objDBWebService = null;
                }
                throw ex;
            }
        }

        /// <summary>
        /// Searches the parent directory using the name as a pattern, which Windows matches without
        /// regard to case, then compares the first hit's name exactly. "A.txt" therefore returns
        /// false when only "a.txt" exists.
        /// </summary>
        public bool FileExists(string Filename)
        {
            FileInfo fi = new FileInfo(Filename);
            FileInfo[] Files = fi.Directory.GetFiles(fi.Name, SearchOption.TopDirectoryOnly);

            if (Files.Count() > 0)
            {
                if (Files[0].Name == fi.Name)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Same exact-case check as FileExists, for a folder inside its parent directory.
        /// </summary>
        public bool DirectoryExists(string Foldername)
        {
            DirectoryInfo di = new DirectoryInfo(Foldername);
            DirectoryInfo[] Dirs = di.Parent.GetDirectories(di.Name, SearchOption.TopDirectoryOnly);

            if (Dirs.Count() > 0)
            {
                if (Dirs[0].Name == di.Name)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// For each row whose SharedStatus is "1", unblocks every FileItem whose OwnerFileID equals
        /// the row's FileID. Rows with any other status change nothing, and the XML is reloaded for
        /// each row.
        /// </summary>
        protected void CheckSharedFoldersBlockedStatusAndUpdate(string strConfigXMLPath, string strSharedFilesXMLPath, DataTable dtSharedfoldersWithStatus)
        {
            try
            {
                if (File.Exists(strSharedFilesXMLPath))
                {
                    XDocument xdrTotalContent;
                    IEnumerable<XElement> childElements;

                    for (int i = 0; i < dtSharedfoldersWithStatus.Rows.Count; i++)
                    {
                        xdrTotalContent = LoadXDocumentUsingFileStream(strSharedFilesXMLPath);

                        childElements = from innerElement in xdrTotalContent.Descendants("SharedFiles").Elements("FileItem")
                                        where (string)innerElement.Element("OwnerFileID") == dtSharedfoldersWithStatus.Rows[i]["FileID"].ToString()
                                        select innerElement;

                        if (dtSharedfoldersWithStatus.Rows[i]["SharedStatus"].ToString() == "1")
                        {
                            foreach (XElement el in childElements)
                            {
                                XElement objChildElement = el;
                                objChildElement.SetElementValue(objConf.Blocked, "0");
                                SaveXDocumentUsingFileStream(strSharedFilesXMLPath, xdrTotalContent);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (objDBWebService == null)
                {
                    objDBWebService = new DBWebService.DBOperationsService();
                }
                objDBWebService.LogError(PageName, "CheckSharedFoldersBlockedStatusAndUpdate", ex.Message.ToString(), Convert.ToInt32(objConf.GetConfigValue(objConf.ComputerID, strConfigXMLPath)), Convert.ToInt32(objConf.GetConfigValue(objConf.UserID, strConfigXMLPath)));
                if (objDBWebService != null)
                {
                    objDBWebService = null;
                }
                throw ex;
            }
        }

        /// <summary>
        /// Builds the local path by adding FullPath to the owner root of the row's UserComputerID,
        /// looks up the ID of its parent folder, and sends it to the web service.
        /// GetPrevFolderFileId gives 0 when no parent entry matches, and that value is sent too.
        /// </summary>
        protected void UpdatePrevFolderFileID(string strConfigXMLPath, string strSharedFilesXMLPath, DataTable dtUpdatePrevFolderFileID)
        {
            try
            {
                XElement xdrSharedFilesXml = LoadXElementUsingFileStream(strSharedFilesXMLPath);

                var childElements = from el in xdrSharedFilesXml.Elements("FileItem")
                                    where (string)el.Element("UserComputerID") == dtUpdatePrevFolderFileID.Rows[0]["UserComputerID"].ToString()
                                    && (string)el.Element("OwnerFileID") == "0"
                                    select el;
                string strPath = string.Empty;
                foreach (XElement el in childElements)
                {
                    strPath = (string)el.Element("FileName");
                    break;
                }
                // For example, the root "D:\Data\EltaTo\Ann (Shared)" and FullPath "\Docs\a.txt"
                // give "D:\Data\EltaTo\Ann (Shared)\Docs\a.txt". Its parent, "...\Ann
                // (Shared)\Docs", is then looked up.
                strPath = strPath + dtUpdatePrevFolderFileID.Rows[0]["FullPath"].ToString();
                int PrevFolderFileId = GetPrevFolderFileId(strPath, strSharedFilesXMLPath);
                if (PrevFolderFileId != -1)
                {
                    if (objDBWebService == null)
                    {
                        objDBWebService = new DBWebService.DBOperationsService();
                    }
                    objDBWebService.UpdatePrevFolderFileID(int.Parse(dtUpdatePrevFolderFileID.Rows[0]["SharedFileTransferID"].ToString()), PrevFolderFileId);
                    if (objDBWebService != null)
                    {
                        objDBWebService = null;
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Adds one FileItem for a received item. IsFile becomes 1 or 0 from the row's bool, MyFile
        /// and Blocked are 0, and XmlFileID is the same 12-hour timestamp used for roots.
        /// </summary>
        protected void CreateInXML(DataTable dtRecFileFromTransfer, string strSharedOwnerPath, string strSharedFilesXMLPath)
        {
            XDocument xdr;
            try
            {
                xdr = LoadXDocumentUsingFileStream(strSharedFilesXMLPath);
                
                xdr.Element("SharedFiles").Add(new XElement("FileItem",
                                             new XElement(objConf.OwnerFileID, dtRecFileFromTransfer.Rows[0]["OwnerFileID"].ToString()),
                                             new XElement(objConf.UsercomputerID, dtRecFileFromTransfer.Rows[0]["UserComputerID"].ToString()),
                                              new XElement(objConf.Filename, strSharedOwnerPath),
                                               new XElement(objConf.Isfile, Convert.ToInt32(bool.Parse(dtRecFileFromTransfer.Rows[0]["IsFile"].ToString()))),
                                               new XElement(objConf.Myfile, "0"),
                                                new XElement(objConf.Blocked, "0"),
                                                 new XElement(objConf.Xmlfileid, DateTime.Now.ToString("ddMMyyyyhhmmssfff"))
                                             ));
                SaveXDocumentUsingFileStream(strSharedFilesXMLPath, xdr);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Finds the current path of OwnerFileID, then rewrites that entry and every entry below it
        /// (the path followed by a backslash) so the old path is replaced by the new one. For
        /// example, "...\Old" becomes "...\New", and "...\Old\a.txt" becomes "...\New\a.txt".
        /// </summary>
        protected void RenameInXML(DataTable dtRecFileFromTransfer, string strSharedOwnerPath_New, string strSharedFilesXMLPath)
        {
            try
            {
                string strSharedOwnerPath = string.Empty;
                strSharedOwnerPath = GetFileNameOfFileIdFromXML(int.Parse(dtRecFileFromTransfer.Rows[0]["OwnerFileID"].ToString()), strSharedFilesXMLPath);

                XDocument xdrTotalContent;

                xdrTotalContent = LoadXDocumentUsingFileStream(strSharedFilesXMLPath);

                var childElements = from innerElement in xdrTotalContent.Descendants("SharedFiles").Elements("FileItem")
                                    where (string)innerElement.Element("FileName") == strSharedOwnerPath || ((string)innerElement.Element("FileName")).StartsWith(strSharedOwnerPath + "\\")
                                    select innerElement;

                foreach (XElement el in childElements)
                {
                    XElement objChildElement = el;
                    objChildElement.SetElementValue("FileName", ((string)objChildElement.Element("FileName")).Replace(strSharedOwnerPath, strSharedOwnerPath_New));
                    SaveXDocumentUsingFileStream(strSharedFilesXMLPath, xdrTotalContent);
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Removes the entry for OwnerFileID and every entry below its path from SharedFiles.xml.
        /// </summary>
        protected void DeleteInXML(DataTable dtRecFileFromTransfer, string strSharedFilesXMLPath)
        {
            try
            {
                string strSharedOwnerPath = string.Empty;
                strSharedOwnerPath = GetFileNameOfFileIdFromXML(int.Parse(dtRecFileFromTransfer.Rows[0]["OwnerFileID"].ToString()), strSharedFilesXMLPath);

                XDocument xdrTotalContent;

                xdrTotalContent = LoadXDocumentUsingFileStream(strSharedFilesXMLPath);

                var childElements = from innerElement in xdrTotalContent.Descendants("SharedFiles").Elements("FileItem")
                                    where (string)innerElement.Element("FileName") == strSharedOwnerPath || ((string)innerElement.Element("FileName")).StartsWith(strSharedOwnerPath + "\\")
                                    select innerElement;
                
                // The lazy query runs again at each ElementAt. Removing from the last index down
                // keeps i pointing at the current last match as the results shrink by one each
                // time.
                for (int i = childElements.Count() - 1; i >= 0; i--)
                {
                    childElements.ElementAt(i).Remove();
                    SaveXDocumentUsingFileStream(strSharedFilesXMLPath, xdrTotalContent);
                }

            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Nothing is stopped or saved here. IDs left in the started lists are handled by the next
        /// OnStart.
        /// </summary>
        protected override void OnStop()
        {
        }

        /// <summary>
        /// Returns the path of the last unblocked FileItem with this OwnerFileID, or an empty
        /// string when none matches. Blocked entries are never returned.
        /// </summary>
        protected string GetFileNameOfFileIdFromXML(int FileID, string strSharedFilesXMLPath)
        {
            string strPath;
            XElement xdrSharedFilesXml;
            try
            {
                strPath = string.Empty;
                xdrSharedFilesXml = LoadXElementUsingFileStream(strSharedFilesXMLPath);

                var childElements = from el in xdrSharedFilesXml.Elements("FileItem")
                                    where (string)el.Element("OwnerFileID") == FileID.ToString()
                                    && (string)el.Element(objConf.Blocked) == "0"
                                    select el;

                if (childElements.Count() > 0)
                {
                    foreach (XElement el in childElements)
                    {
                        strPath = (string)el.Element("FileName");
                    }
                }

                xdrSharedFilesXml = null;
                return strPath;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Returns the FileName of the last MyFiles.xml item with this FileID, or an empty string
        /// when none matches. No Blocked flag is checked here.
        /// </summary>
        protected string GetFileNameOfFileIdFromMyFilesXML(int FileID, string strMyFilesXMLPath)
        {
            string strPath;
            XElement xdrMyFilesXml;
            try
            {
                strPath = string.Empty;
                xdrMyFilesXml = LoadXElementUsingFileStream(strMyFilesXMLPath);

                var childElements = from el in xdrMyFilesXml.Elements("FileItem")
                                    where (string)el.Element("FileID") == FileID.ToString()
                                    select el;

                if (childElements.Count() > 0)
                {
                    foreach (XElement el in childElements)
                    {
                        strPath = (string)el.Element("FileName");
                    }
                }

                xdrMyFilesXml = null;
                return strPath;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        #region "XML Files Operations"

        /// <summary>
        /// Returns the OwnerFileID of the first entry whose FileName is the parent of strFullPath
        /// (the text before the last backslash), or 0 when none matches. A path with no backslash
        /// makes Substring throw.
        /// </summary>
        public int GetPrevFolderFileId(string strFullPath, string strSharedFilesXMLPath)
        {
            int intPrevFolderFileId;
            string[] arrSubDirectories;
            try
            {
                intPrevFolderFileId = 0;
                arrSubDirectories = strFullPath.Split(new char[] { '\\' });

                XElement xdrSharedFilesXml = LoadXElementUsingFileStream(strSharedFilesXMLPath);

                var childElements = from el in xdrSharedFilesXml.Elements("FileItem")
                                    where (string)el.Element("FileName") == strFullPath.Substring(0, strFullPath.LastIndexOf("\\"))
                                    select el;

                foreach (XElement el in childElements)
                {
                    intPrevFolderFileId = (int)el.Element("OwnerFileID");
                    break;
                }
                return intPrevFolderFileId;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Returns the path of the first root entry (OwnerFileID 0) for this computer mapping, read
        /// from objConf's SharedFiles path, or null when there is none. The Blocked flag is not
        /// checked.
        /// </summary>
        public string GetOwnerFolderOfUserComputerID(int UserComputerID)
        {
            string strSharedOwnerPath;
            XElement xdrTotalContent;
            try
            {
                strSharedOwnerPath = null;
                xdrTotalContent = LoadXElementUsingFileStream(objConf.GetSharedFilesXMLPath());

                var childElements = from innerElement in xdrTotalContent.Elements("FileItem")
                                    where ((int)innerElement.Element(objConf.UsercomputerID)) == UserComputerID && ((int)innerElement.Element(objConf.OwnerFileID)) == 0
                                    select innerElement;
                foreach (XElement el in childElements)
                {
                    strSharedOwnerPath = (string)el.Element(objConf.Filename);
                    break;
                }
                return strSharedOwnerPath;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Matches entries on file ID and MyFile equal to CreatedByMe only. The XML is loaded here,
        /// and the query runs when the caller enumerates the result.
        /// </summary>
        public IEnumerable<XElement> CheckIfCreatedByMeInShared(string strPath, int FileID)
        {
            XElement xdrTotalContent;
            IEnumerable<XElement> childElements;
            try
            {
                xdrTotalContent = LoadXElementUsingFileStream(objConf.GetSharedFilesXMLPath());

                childElements = from innerElement in xdrTotalContent.Elements("FileItem")
                                where ((int)innerElement.Element(objConf.OwnerFileID)) == FileID
                                && ((int)innerElement.Element(objConf.Myfile)) == (int)Common.CreatedByOption.CreatedByMe
                                select innerElement;
                return childElements;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Same as CheckIfCreatedByMeInShared, but FileName must also equal strPath exactly,
        /// including case.
        /// </summary>
        public IEnumerable<XElement> CheckIfRenamedByMeInShared(string strPath, int FileID)
        {
            XElement xdrTotalContent;
            IEnumerable<XElement> childElements;
            try
            {
                xdrTotalContent = LoadXElementUsingFileStream(objConf.GetSharedFilesXMLPath());

                childElements = from innerElement in xdrTotalContent.Elements("FileItem")
                                where ((int)innerElement.Element(objConf.OwnerFileID)) == FileID
                                && ((string)innerElement.Element(objConf.Filename)) == strPath
                                && ((int)innerElement.Element(objConf.Myfile)) == (int)Common.CreatedByOption.CreatedByMe
                                select innerElement;
                return childElements;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Removes every occurrence of strCloudPath from strFullPath. An empty strCloudPath skips
        /// Replace, which throws on an empty old value.
        /// </summary>
        public string RemoveCloudPathFromFullPath(string strFullPath, string strCloudPath)
        {
            try
            {
                string strRemovedCloudPath = strFullPath;
                if (strCloudPath != "")
                    strRemovedCloudPath = strFullPath.Replace(strCloudPath, "");
                return strRemovedCloudPath;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Opens the file for shared read and write so that concurrent saves do not block the load.
        /// A failure is logged and null is returned, so callers that go on to query the result then
        /// fail with a null reference.
        /// </summary>
        protected XElement LoadXElementUsingFileStream(string strPath)
        {
            XElement xRetElement = null;
            try
            {
                using (FileStream fsSource = new FileStream(strPath,
                FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
                {
                    xRetElement = XElement.Load(fsSource);
                }
            }
            catch (Exception ex)
            {
                if (objDBWebService == null)
                {
                    objDBWebService = new DBWebService.DBOperationsService();
                }
                objDBWebService.LogError(PageName, "LoadXElementUsingFileStream", ex.Message.ToString(), Convert.ToInt32(objConf.GetConfigValue(objConf.ComputerID, strConfigXMLPath)), Convert.ToInt32(objConf.GetConfigValue(objConf.UserID, strConfigXMLPath)));
                if (objDBWebService != null)
                {
                    objDBWebService = null;
                }
            }

            return xRetElement;
        }

        /// <summary>
        /// XDocument version of the loader, with the same sharing, logging and null result on
        /// failure.
        /// </summary>
        protected XDocument LoadXDocumentUsingFileStream(string strPath)
        {
            XDocument xRetElement = null;
            try
            {
                using (FileStream fsSource = new FileStream(strPath,
                FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
                {
                    xRetElement = XDocument.Load(fsSource);
                }
            }
            catch (Exception ex)
            {
                if (objDBWebService == null)
                {
                    objDBWebService = new DBWebService.DBOperationsService();
                }
                objDBWebService.LogError(PageName, "LoadXDocumentUsingFileStream", ex.Message.ToString(), Convert.ToInt32(objConf.GetConfigValue(objConf.ComputerID, strConfigXMLPath)), Convert.ToInt32(objConf.GetConfigValue(objConf.UserID, strConfigXMLPath)));
                if (objDBWebService != null)
                {
                    objDBWebService = null;
                }
            }
            return xRetElement;
        }

        /// <summary>
        /// Skips the write when the serialized element is empty after trimming whitespace and NUL
        /// characters. Otherwise Save overwrites the file. Failures are logged and rethrown.
        /// </summary>
        protected void SaveXElementUsingFileStream(string strPath, XElement xElem)
        {
            try
            {
                    string strData = xElem.ToString().Trim();
                    if (strData.Trim(new char[] { '\0' }).Length != 0)
                    {
                        xElem.Save(strPath);
                    }
            }
            catch (Exception ex)
            {
                if (objDBWebService == null)
                {
                    objDBWebService = new DBWebService.DBOperationsService();
                }
                objDBWebService.LogError(PageName, "SaveXElementUsingFileStream", ex.Message.ToString(), Convert.ToInt32(objConf.GetConfigValue(objConf.ComputerID, strConfigXMLPath)), Convert.ToInt32(objConf.GetConfigValue(objConf.UserID, strConfigXMLPath)));
                if (objDBWebService != null)
                {
                    objDBWebService = null;
                }
                throw ex;
            }
        }

        /// <summary>
        /// XDocument version of the saver. It is called after each change made in the loops above,
        /// so every intermediate state reaches the disk.
        /// </summary>
        protected void SaveXDocumentUsingFileStream(string strPath, XDocument xDoc)
        {
            try
            {
                    string strData = xDoc.ToString().Trim();
                    if (strData.Trim(new char[] { '\0' }).Length != 0)
                    {
                        xDoc.Save(strPath);
                    }
            }
            catch (Exception ex)
            {
                if (objDBWebService == null)
                {
                    objDBWebService = new DBWebService.DBOperationsService();
                }
                objDBWebService.LogError(PageName, "SaveXDocumentUsingFileStream", ex.Message.ToString(), Convert.ToInt32(objConf.GetConfigValue(objConf.ComputerID, strConfigXMLPath)), Convert.ToInt32(objConf.GetConfigValue(objConf.UserID, strConfigXMLPath)));
                if (objDBWebService != null)
                {
                    objDBWebService = null;
                }
                throw ex;
            }
        }

        #endregion

        /// <summary>
        /// Appends a WCF stream to the local file, starting at its current length. When the stream
        /// runs dry, it asks CheckFileSentStatus whether the sender has finished. It finishes when
        /// the sender is done and the reported length equals the file size. Otherwise it closes
        /// both proxies, waits a minute and calls itself again to resume, adding one level of
        /// recursion for every retry.
        /// </summary>
        protected void GetStreamAndAppend(DataSet dsData, string strFinalPathToSave, int SharedFileTransferID)
        {
            EltatoWCFServiceRef.IEltatoWCFService objService1 = new EltatoWCFServiceRef.EltatoWCFServiceClient();
            EltatoWCFServiceRef.IEltatoWCFService objService2 = new EltatoWCFServiceRef.EltatoWCFServiceClient();
            try
            {
                EltatoWCFServiceRef.FileItemStream objFIS = new EltatoWCFServiceRef.FileItemStream();
                objFIS.DsData = dsData;
                objFIS.FileByteStream = new MemoryStream(new byte[0]);

                long intFileInitialLength = 0;
                if (File.Exists(strFinalPathToSave))
                    intFileInitialLength = new FileInfo(strFinalPathToSave).Length;

                objFIS.Length = intFileInitialLength;
                EltatoWCFServiceRef.FileItemStream objFileItemStream = objService1.UpdateReceiveFileFromTransfer(objFIS);

                using (FileStream fs = new FileStream(strFinalPathToSave, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                {
                    int bytesRead;
                    int bufferSize = 65000; //65kb
                    byte[] buffer = new byte[bufferSize];
                    while (true)
                    {
                        bytesRead = objFileItemStream.FileByteStream.Read(buffer, 0, bufferSize);
                        int intIsComplete = 0;
                        if (bytesRead == 0)
                        {
                            EltatoWCFServiceRef.DownloadFileRequest request = new EltatoWCFServiceRef.DownloadFileRequest();
                            request.SharedFileTransferID = SharedFileTransferID.ToString();
                            EltatoWCFServiceRef.DownloadFileRequest response = objService2.CheckFileSentStatus(request);
                            if (response.FileSentStatus)
                            {
                                // The file size seen through FileInfo includes every chunk so far,
                                // because each write is flushed at once.
                                if (response.Length == new FileInfo(strFinalPathToSave).Length)
                                {
                                    ((ICommunicationObject)objService1).Close();
                                    ((ICommunicationObject)objService2).Close();
                                    ((IDisposable)objService1).Dispose();
                                    ((IDisposable)objService2).Dispose();
                                    fs.Close();
                                    intIsComplete=1;
                                }
                                else
                                {
                                    ((ICommunicationObject)objService1).Close();
                                    ((ICommunicationObject)objService2).Close();
                                    ((ICommunicationObject)objService1).Abort();
                                    ((ICommunicationObject)objService2).Abort();
                                    ((IDisposable)objService1).Dispose();
                                    ((IDisposable)objService2).Dispose();
                                    // 60000 ms is one minute. The call that follows sends a new
                                    // request from the file's current length.
                                    Thread.Sleep(60000);
                                    GetStreamAndAppend(dsData, strFinalPathToSave, SharedFileTransferID);
                                    return;
                                }
                            }
                            else
                            {
                                ((ICommunicationObject)objService1).Close();
                                ((ICommunicationObject)objService2).Close();
                                ((ICommunicationObject)objService1).Abort();
                                ((ICommunicationObject)objService2).Abort();
                                ((IDisposable)objService1).Dispose();
                                ((IDisposable)objService2).Dispose();
                                Thread.Sleep(60000);
                                GetStreamAndAppend(dsData, strFinalPathToSave, SharedFileTransferID);
                                return;
                            }
                        }
                        // intIsComplete is set only in the matching-length branch. A read of 0
                        // bytes that reaches this point without it set has already returned
                        // through a retry above.
                        if(intIsComplete==1)
                        {
                            ((ICommunicationObject)objService2).Close();
                            ((ICommunicationObject)objService1).Close();
                            ((ICommunicationObject)objService1).Abort();
                            ((ICommunicationObject)objService2).Abort();
                            ((IDisposable)objService1).Dispose();
                            ((IDisposable)objService2).Dispose();
                            break;
                        }
                        else
                        {
                            fs.Write(buffer, 0, bytesRead);
                            // Flushing after each chunk keeps the file size on disk current for
                            // the length comparison above.
                            fs.Flush();
                        }
                    }
                }                
            }
            catch (Exception ex)
            {
                ((ICommunicationObject)objService2).Close();
                ((ICommunicationObject)objService1).Close();
                ((ICommunicationObject)objService1).Abort();
                ((ICommunicationObject)objService2).Abort();
                ((IDisposable)objService1).Dispose();
                ((IDisposable)objService2).Dispose();
                throw ex;
            }
        }
    }
}
