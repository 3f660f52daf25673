using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;
using System.IO;
using System.Threading;
using System.Timers;
using System.Security;
using System.Xml;
using System.Reflection;
using System.Management;
using BusinessLogic;
using SyncFilesService.DBWebService;
using System.Xml.Linq;


namespace SyncFilesService
{
    /// <summary>
    /// Windows service whose per-pass work runs from timer ticks; the fields below are read and
    /// changed by every pass, and ServiceName is set in InitializeComponent.
    /// </summary>
    class EltaToSyncFiles : ServiceBase
    {
        /// <summary>
        /// Created and started in OnStart and stopped and released in OnStop; with no
        /// SynchronizingObject set, its Elapsed handler runs on a thread-pool thread.
        /// </summary>
        private System.Timers.Timer timer;
        /// <summary>
        /// Set to true at the start of SyncFilesInTableAndCloud and back to false in its finally
        /// block; timer_Elapsed reads it to decide whether a tick may start a pass.
        /// </summary>
        private bool blnIsProcessRunning;
        /// <summary>
        /// Not kept between calls: each call site creates the proxy when the field is null, makes
        /// one web-service call and sets the field back to null.
        /// </summary>
        private DBOperationsService objDBWebService = null;
        /// <summary>
        /// Supplies configuration values by key (EltaToPath, ComputerID, UserID,
        /// UserRegistrationStatus) and the element names used in Files.xml and MyFiles.xml, and
        /// writes the registration status back.
        /// </summary>
        ConfigurationClass objConf = new ConfigurationClass();
        /// <summary>
        /// Supplies the element names used in shared-files entries and, through GetXMLPath, the
        /// path of that XML file.
        /// </summary>
        SharedFilesClass objSharedFilesClass = new SharedFilesClass();
        /// <summary>
        /// Passed as the first argument of every LogError call made here, together with the name of
        /// the method that failed.
        /// </summary>
        string PageName = "Service - EltaToSyncFiles.cs";
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Only sets up the component container and the service name; nothing runs until the
        /// service manager calls OnStart.
        /// </summary>
        public EltaToSyncFiles()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns as soon as the timer is started, so the first pass begins about two seconds
        /// later on a timer thread rather than inside OnStart.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            try
            {
                blnIsProcessRunning = false;
                // 1000 * 2 gives an interval of 2000 milliseconds between ticks.
                timer = new System.Timers.Timer(1000 * 2);   // 1000 = 1 second
                // With AutoReset true the timer keeps firing after each tick, so overlapping
                // passes are kept out only by the running flag.
                timer.AutoReset = true;
                timer.Elapsed += new ElapsedEventHandler(timer_Elapsed);
                timer.Start();
            }
            catch (Exception ex)
            {
                // The proxy here exists only to log the failure; ComputerID and UserID are read
                // from configuration again and converted with Convert.ToInt32, which turns a null
                // value into 0.
                if (objDBWebService == null)
                {
                    objDBWebService = new DBOperationsService();
                }
                objDBWebService.LogError(PageName, "OnStart", ex.Message.ToString(), Convert.ToInt32(objConf.GetConfigValue(objConf.ComputerID)), Convert.ToInt32(objConf.GetConfigValue(objConf.UserID)));
                if (objDBWebService != null)
                {
                    objDBWebService = null;
                }
            }
        }

        /// <summary>
        /// Stopping the timer prevents further ticks but does not wait for a pass already inside
        /// SyncFilesInTableAndCloud to finish.
        /// </summary>
        protected override void OnStop()
        {
            try
            {
                // If OnStart failed before the timer was created, timer is null here and the
                // resulting NullReferenceException goes to the catch below and is logged.
                timer.Stop();
                timer = null;
            }
            catch (Exception ex)
            {
                if (objDBWebService == null)
                {
                    objDBWebService = new DBOperationsService();
                }
                objDBWebService.LogError(PageName, "OnStop", ex.Message.ToString(), Convert.ToInt32(objConf.GetConfigValue(objConf.ComputerID)), Convert.ToInt32(objConf.GetConfigValue(objConf.UserID)));
                if (objDBWebService != null)
                {
                    objDBWebService = null;
                }

            }
        }
        private void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The timer fires every two seconds whether or not a pass has finished. This flag
            // makes overlapping ticks return at once, and the finally block in
            // SyncFilesInTableAndCloud always clears it. Nothing runs until the EltaTo
            // directory exists.
            if (blnIsProcessRunning == false)
                if (Directory.Exists(objConf.GetConfigValue(objConf.EltaToPath) + "\\EltaTo") == true)
                {
                    SyncFilesInTableAndCloud();
                }
        }

        /// <summary>
        /// Does one pass of the work chosen by UserRegistrationStatus; any value other than "1" or
        /// "2" makes the pass do nothing. Exceptions are logged and not rethrown, so the next tick
        /// still runs. Queue entries are removed only after the loop over them completes, so a
        /// failure partway through leaves every entry in Files.xml, including ones already handled,
        /// and the next pass reads them all again.
        /// </summary>
        public void SyncFilesInTableAndCloud()
        {
            try
            {
                DataSet ds = null;
                // Set before any work so that a tick arriving two seconds later returns at once
                // while this pass is still running.
                blnIsProcessRunning = true;
                // Status "1": the pass only asks the server whether the user's mail is activated;
                // nothing from Files.xml is processed yet.
                if (objConf.GetConfigValue(objConf.UserRegistrationStatus) == "1")
                {
                    if (objDBWebService == null)
                    {
                        objDBWebService = new DBOperationsService();
                    }
                    // int.Parse throws FormatException on a non-numeric UserID; the catch below
                    // logs it and the check is repeated on the next tick.
                    ds = objDBWebService.CheckUserMailActivationStatus(int.Parse(objConf.GetConfigValue(objConf.UserID)));
                    if (objDBWebService != null)
                    {
                        objDBWebService = null;
                    }
                    // Only a positive ReturnFlag in the first row moves registration on; zero, a
                    // negative value or an empty table leaves the status at "1", so the same check
                    // runs again two seconds later.
                    if (ds.Tables[0].Rows.Count > 0)
                    {
                        if (int.Parse(ds.Tables[0].Rows[0]["ReturnFlag"].ToString()) > 0)
                        {
                            // If one StartService call throws, the ones after it are skipped and
                            // the status stays "1"; on the retry, services that are already
                            // running are not started again because StartService only starts a
                            // stopped service.
                            StartService("EltaTo - Process Downloads");
                            StartService("EltaTo - Process Uploads");
                            StartService("EltaTo - System Time");
                            StartService("EltaTo - Sync Shared Files");
                            // Written only after all four services were handled without an
                            // exception, so the next tick takes the status "2" branch.
                            objConf.WriteConfigValue(objConf.UserRegistrationStatus, "2");
                        }
                    }
                }
                else if (objConf.GetConfigValue(objConf.UserRegistrationStatus) == "2")
                {
                    // MyFiles.xml has to be readable before the queue is handled, because
                    // WriteToMyFiles and CheckAndUpdateFileModification load it; if the file is
                    // missing, this call throws and the pass ends in the catch below.
                    CheckIfMyFilesXMLBlankAndWrite();
                    // Files.xml sits in a Config folder beside the running assembly, not under the
                    // configured base path.
                    string strFilesXmlLocation = new System.IO.FileInfo(Assembly.GetExecutingAssembly().Location).DirectoryName + "\\Config\\Files.xml";
                    // A blank queue file is replaced by an empty Files root so that XDocument.Load
                    // below can parse it.
                    if (File.ReadAllText(strFilesXmlLocation).ToString().Trim().Length == 0)
                    {
                        System.IO.File.WriteAllText(strFilesXmlLocation, "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + Environment.NewLine + "<Files />");
                    }
                    else
                    {
                        string strFileContent = File.ReadAllText(strFilesXmlLocation).ToString().Trim();
                        // When the trimmed content does not end in one of these closing or
                        // empty-root forms, "</Files>" is appended; for example, content ending in
                        // "</FileItem>" becomes a complete document.
                        if (strFileContent.EndsWith("<Files />") == true || strFileContent.EndsWith("<Files/>") == true || strFileContent.EndsWith("<Files / >") == true || strFileContent.EndsWith("<MyFiles/ >") == true || strFileContent.EndsWith("</Files>") == true || strFileContent.EndsWith("< /Files>") == true || strFileContent.EndsWith("</ Files>") == true || strFileContent.EndsWith("< / Files>") == true)
                        {
                        }
                        else
                        {
                            System.IO.File.AppendAllText(strFilesXmlLocation, "</Files>");
                        }
                    }

                    // The queue is loaded once into doc1; files is a lazy query over doc1 that
                    // runs again both in the foreach and in the removal loop after it.
                    var doc1 = XDocument.Load(strFilesXmlLocation);
                    var files = from el in doc1.Descendants("Files").Elements("FileItem")
                                select el;

                    // Together with the next field, this holds the extension and event type of the
                    // previous queue entry so that the check below can compare each entry with the
                    // one before it.
                    string strPrevFileExtension = string.Empty;
                    string strPrevEventType = string.Empty;

                    foreach (XElement el in files)
                    {
                        // To skip the process if office file is saved - for automatic saving or copy paste image process in Office 2007 
                        bool blnIterateProcess = true;
                        // The first entry has no previous entry and is processed.
                        if (strPrevFileExtension == string.Empty && strPrevEventType == string.Empty)
                            blnIterateProcess = true;
                        else
                        {
                            // For example, a Created entry for "a.pptx" followed by a Deleted
                            // entry for "b.ppt" makes the Deleted entry skipped;
                            // StartsWith(".ppt") also matches ".pptx" and ".pptm", and only the
                            // entry directly after a Created one is affected.
                            if (strPrevFileExtension.ToLower().StartsWith(".ppt") && strPrevEventType.ToLower() == "created")
                            {
                                if ((string)el.Element(objConf.EventType) == "Deleted" && new System.IO.FileInfo((string)el.Element(objConf.NewName)).Extension.ToLower().StartsWith(".ppt"))
                                {
                                    blnIterateProcess = false;
                                }

                            }
                        }
                        // Updated for skipped entries too, so a skipped Deleted entry becomes the
                        // previous entry for the next comparison.
                        strPrevFileExtension = new System.IO.FileInfo((string)el.Element(objConf.NewName)).Extension;
                        strPrevEventType = (string)el.Element(objConf.EventType);

                        // GetIsFileValueFromXmlFile loads Files.xml again from disk, so it sees
                        // the "1234" IsFile values saved earlier in this pass by doc2.Save and
                        // QuickCreateAndRenameDeleteCheck, which the in-memory doc1 does not have;
                        // it also returns "1234" when no entry on disk matches.
                        var IsFileValueFromXmlFile = GetIsFileValueFromXmlFile((string)el.Element(objConf.EventType), (string)el.Element(objConf.OldName), (string)el.Element(objConf.NewName));
                        if (blnIterateProcess == true)
                        {
                            // Entries whose IsFile value on disk is "1234" are passed over
                            // entirely, neither reported nor written to the shared-files XML.
                            if (IsFileValueFromXmlFile != "1234")
                            {
                                // Paths outside any owner folder go to the server and to
                                // MyFiles.xml; paths inside an owner folder take the else branch
                                // and are kept in the shared-files XML.
                                if (IsPathFromOwnerFolder((string)el.Element(objConf.NewName)) == false)
                                {
                                    // For Deleted entries, and for paths that no longer exist,
                                    // size stays 0 and the date stays at the current time.
                                    Int64 fileSize = 0;
                                    DateTime fileModifiedDate = DateTime.Now;

                                    if ((string)el.Element(objConf.EventType) != "Deleted")
                                    {
                                        // A Created or Renamed path may already have been renamed
                                        // by a later queue entry; each entry whose OldName equals
                                        // this path gives its NewName, and the last such NewName
                                        // becomes this entry's path.
                                        string strCreatedFilePath = (string)el.Element(objConf.NewName);
                                        var doc2 = XDocument.Load(strFilesXmlLocation);
                                        var fileNames = from el2 in doc2.Descendants("Files").Elements("FileItem")
                                                        where (string)el2.Element(objConf.OldName) == strCreatedFilePath
                                                        select el2;
                                        // For example, Created "X\New folder" followed by Renamed
                                        // "X\New folder" to "X\Docs" reports "X\Docs" as created,
                                        // and the rename entry, now holding "1234" on disk, is
                                        // skipped when the loop reaches it.
                                        if (fileNames.Count() > 0)
                                        {
                                            foreach (XElement el2 in fileNames)
                                            {
                                                strCreatedFilePath = (string)el2.Element(objConf.NewName);
                                                el2.SetElementValue(objConf.IsFile, "1234");
                                            }
                                            // el belongs to doc1, so only the in-memory entry is
                                            // changed; doc2.Save writes the "1234" marks, not this
                                            // new path.
                                            el.SetElementValue(objConf.NewName, strCreatedFilePath);
                                            doc2.Save(strFilesXmlLocation);
                                        }

                                        var strFileDirPath = (string)el.Element(objConf.NewName);
                                        // For folder or file
                                        if ((string)el.Element(objConf.IsFile) == "1")
                                        {
                                            // For file
                                            if (File.Exists(strFileDirPath) == true)
                                            {
                                                fileSize = new FileInfo(strFileDirPath).Length;
                                                // Size is sent in kilobytes rounded up: 1024 bytes
                                                // gives 1, 1025 gives 2 and an empty file gives 0.
                                                fileSize = (long)Math.Ceiling((decimal)fileSize / 1024);
                                                // LastWriteTime is local time and is later formatted
                                                // both for the server and for MyFiles.xml.
                                                fileModifiedDate = new FileInfo(strFileDirPath).LastWriteTime;
                                            }
                                        }
                                        else
                                        {
                                            //  For Folder
                                            if (Directory.Exists(strFileDirPath) == true)
                                            {
                                                // Folders are reported with size 0 and their own
                                                // last write time.
                                                fileSize = 0;
                                                fileModifiedDate = new DirectoryInfo(strFileDirPath).LastWriteTime;
                                            }
                                        }
                                    }
                                    // The server gets a 24-hour, year-first form such as
                                    // "2000-01-31 14:05:09".
                                    string strfileModifiedDate = fileModifiedDate.ToString("yyyy-MM-dd HH:mm:ss");
                                    // The one-item request is built as text;
                                    // SecurityElement.Escape turns &, <, >, " and ' in paths into
                                    // entities so that LoadXml below can parse names such as
                                    // "a&b.txt".
                                    string XMLData = "<Files>";
                                    XMLData = XMLData + "<FileItem>";
                                    XMLData = XMLData + "<ChangeType>" + SecurityElement.Escape((string)el.Element(objConf.EventType)) + "</ChangeType>";
                                    XMLData = XMLData + "<OldFullPath>" + SecurityElement.Escape((string)el.Element(objConf.OldName)) + "</OldFullPath>";
                                    XMLData = XMLData + "<FullPath>" + SecurityElement.Escape((string)el.Element(objConf.NewName)) + "</FullPath>";
                                    XMLData = XMLData + "<FileSize>" + SecurityElement.Escape(fileSize.ToString()) + "</FileSize>";
                                    XMLData = XMLData + "<FileModifiedDate>" + SecurityElement.Escape(strfileModifiedDate) + "</FileModifiedDate>";
                                    // Each item carries the configured base path alongside its
                                    // full path.
                                    XMLData = XMLData + "<EltaToPath>" + SecurityElement.Escape(objConf.GetConfigValue(objConf.EltaToPath)) + "</EltaToPath>";
                                    XMLData = XMLData + "<IsFile>" + SecurityElement.Escape((string)el.Element(objConf.IsFile)) + "</IsFile>";
                                    XMLData = XMLData + "</FileItem>";
                                    XMLData = XMLData + "</Files>";

                                    XmlDocument xmlFilesDoc = new XmlDocument();
                                    // A string that does not parse throws here and ends the pass
                                    // with the queue left in place.
                                    xmlFilesDoc.LoadXml(XMLData);

                                    if (objDBWebService == null)
                                    {
                                        objDBWebService = new DBOperationsService();
                                    }
                                    // The server call takes the one-item document and this
                                    // computer's ID parsed from configuration.
                                    DataSet dsSyncFilesInTableAndCloud = objDBWebService.SyncFilesInTableAndCloud(xmlFilesDoc, int.Parse(objConf.GetConfigValue(objConf.ComputerID)));
                                    if (objDBWebService != null)
                                    {
                                        objDBWebService = null;
                                    }

                                    // FileID is read from the first row of the second result
                                    // table; the date is passed in the "ddMMyyyyHHmmss" form that
                                    // CheckAndUpdateFileModification later compares against.
                                    WriteToMyFiles(int.Parse(dsSyncFilesInTableAndCloud.Tables[1].Rows[0]["FileID"].ToString()), (string)el.Element(objConf.EventType), (string)el.Element(objConf.NewName), fileModifiedDate.ToString("ddMMyyyyHHmmss"), fileSize.ToString());
                                }
                                else
                                {
                                    // Inside an owner folder only Created, Renamed and Deleted are
                                    // handled; any other event type is dropped with the rest of
                                    // the queue.
                                    if ((string)el.Element(objConf.EventType) == "Created")
                                    {
                                        // Stamp made of day, month, year and a 12-hour clock down
                                        // to milliseconds, so 02:05 and 14:05 give the same hour
                                        // digits; it is stored as Xmlfileid and sent with renames.
                                        string strTransXmlFileGUID = System.DateTime.Now.ToString("ddMMyyyyhhmmssfff");
                                        string strCreatedFilePath = (string)el.Element(objConf.NewName);
                                        int intInTableFileID = 0;
                                        bool blnQCheckCreatedFile = false;
                                        // If the created path is gone from disk,
                                        // QuickCreateAndRenameDeleteCheck follows any queued
                                        // rename to the final path and reports whether a Deleted
                                        // entry for that path is also queued.
                                        if (File.Exists(strCreatedFilePath) == true || Directory.Exists(strCreatedFilePath) == true)
                                        {
                                        }
                                        else
                                        {
                                            // A true result means the item was created and removed
                                            // again before this pass, so nothing is recorded for
                                            // it; the helper can also change el's NewName, which
                                            // is why the path is read again on the next line.
                                            blnQCheckCreatedFile = QuickCreateAndRenameDeleteCheck(strFilesXmlLocation, strCreatedFilePath, el, doc1);
                                            strCreatedFilePath = (string)el.Element(objConf.NewName);
                                        }

                                        if (blnQCheckCreatedFile == false)
                                        {
                                            // An entry whose FileName already equals this path
                                            // leaves the shared-files XML unchanged, so a path is
                                            // not added twice.
                                            var docSharedFilesXML = XDocument.Load(objConf.GetSharedFilesXMLPath());
                                            var dbFiles = from elem in docSharedFilesXML.Descendants("SharedFiles").Elements("FileItem")
                                                          where (string)elem.Element(objConf.FileName) == strCreatedFilePath
                                                          select elem;

                                            if (dbFiles.Count() > 0)
                                            {

                                            }
                                            else
                                            {

                                                // When the owner is inactive or no active
                                                // shared-folder record matches, intInTableFileID
                                                // stays 0 and the entry below is still added with
                                                // OwnerFileID 0.
                                                if (CheckIsOwnerActive(strCreatedFilePath) == true)
                                                {
                                                    // Returns the shared-folder entries for the owner
                                                    // folder plus the next folder level that have a
                                                    // non-zero OwnerFileID and are not blocked.
                                                    var records = ActiveSharedFolderInfo(strCreatedFilePath);
                                                    if (records.Count() > 0)
                                                    {
                                                        int ownerFileID = 0;
                                                        string strSharedPath = null;
                                                        int intUserComputerID = 0;
                                                        // When several records match, the values of the last
                                                        // one are used.
                                                        foreach (XElement rec in records)
                                                        {
                                                            ownerFileID = int.Parse((string)rec.Element(objSharedFilesClass.OwnerFileID));
                                                            // This keeps the part after the owner folder. With
                                                            // base "C:\Data",
                                                            // "C:\Data\EltaTo\Owner1\Docs\a.txt" gives
                                                            // "\Docs\a.txt".
                                                            strSharedPath = strCreatedFilePath.Replace(GetPathUptoOwnerFolder(strCreatedFilePath), "");
                                                            intUserComputerID = int.Parse((string)rec.Element(objSharedFilesClass.UsercomputerID));
                                                        }

                                                        // The parent folder's OwnerFileID is joined directly
                                                        // to the path below the owner folder: a parent ID of
                                                        // 57 and "\Docs\a.txt" give "57\Docs\a.txt".
                                                        string strFilePath = GetPrevFolderFileId(strCreatedFilePath) + strSharedPath;
                                                        string strFileRecord = null;
                                                        // The record always carries 1 as its temporary ID,
                                                        // since one record is sent per call.
                                                        int intTmpID = 1;
                                                        Int64 fileSize = 0;
                                                        DateTime fileModifiedDate = DateTime.Now;
                                                        int isFile = 0;
                                                        // Only files are measured; for folders the size
                                                        // stays 0 and isFile stays 0.
                                                        if ((string)el.Element(objConf.IsFile) == "1")
                                                        {
                                                            fileSize = new FileInfo(strCreatedFilePath).Length;
                                                            fileSize = (long)Math.Ceiling((decimal)fileSize / 1024);
                                                            fileModifiedDate = new FileInfo(strCreatedFilePath).LastWriteTime;
                                                            isFile = 1;
                                                        }
                                                        else
                                                        {
                                                        }

                                                        // The fields are star-separated: tmpID, the
                                                        // id-prefixed path, size in KB, the current time as
                                                        // "MM/dd/yyyy hh:mm:ss tt", and 1 for a file or 0
                                                        // for a folder.
                                                        strFileRecord = intTmpID + "*" + strFilePath + "*" + fileSize + "*" + DateTime.Now.ToString("MM/dd/yyyy hh:mm:ss tt") + "*" + isFile;

                                                        if (objDBWebService == null)
                                                        {
                                                            objDBWebService = new DBOperationsService();
                                                        }
                                                        // The record is inserted under the user-computer ID
                                                        // taken from the matching shared-folder entry.
                                                        DataSet dsInsertFile = objDBWebService.InsertFile(3, strFileRecord, intUserComputerID, "");
                                                        if (objDBWebService != null)
                                                        {
                                                            objDBWebService = null;
                                                        }
                                                        // intInTableFileID becomes the new server FileID
                                                        // only when the first result table has a row;
                                                        // otherwise it stays 0.
                                                        if (dsInsertFile.Tables[0].Rows.Count > 0)
                                                            intInTableFileID = int.Parse(dsInsertFile.Tables[0].Rows[0]["FileID"].ToString());
                                                    }
                                                }

                                                // The shared-files XML is loaded fresh here and the
                                                // new entry is saved straight away.
                                                var dd = XDocument.Load(objSharedFilesClass.GetXMLPath());

                                                XElement nn = dd.Element("SharedFiles");
                                                // Myfile "1" and Blocked "0" mark the new entry;
                                                // GetUserComputerIDOfPath is given the owner folder
                                                // path, which GetPathUptoOwnerFolder maps onto
                                                // itself, so the entry gets the owner folder's
                                                // UserComputerID.
                                                nn.Add(new XElement("FileItem",
                                                    new XElement(objSharedFilesClass.OwnerFileID, intInTableFileID),
                                                    new XElement(objSharedFilesClass.UsercomputerID, GetUserComputerIDOfPath(GetPathUptoOwnerFolder(strCreatedFilePath))),
                                                    new XElement(objSharedFilesClass.Filename, strCreatedFilePath),
                                                    new XElement(objSharedFilesClass.Isfile, IsFile(strCreatedFilePath)),
                                                    new XElement(objSharedFilesClass.Myfile, "1"),
                                                    new XElement(objSharedFilesClass.Blocked, "0"),
                                                    new XElement(objSharedFilesClass.Xmlfileid, strTransXmlFileGUID))
                                                    );

                                                dd.Save(objSharedFilesClass.GetXMLPath());
                                            }
                                        }
                                    }
                                    else if ((string)el.Element(objConf.EventType) == "Renamed")
                                    {
                                        string strTransXmlFileGUID = System.DateTime.Now.ToString("ddMMyyyyhhmmssfff");
                                        string strOldFullPath = (string)el.Element(objConf.OldName);
                                        string strNewFullPath = (string)el.Element(objConf.NewName);
                                        var docSharedFilesXML = XDocument.Load(objSharedFilesClass.GetXMLPath());

                                        // Matches the renamed item and everything beneath it; the
                                        // trailing backslash keeps "C:\Data\EltaTo\Owner1\Docs2"
                                        // from matching a rename of "C:\Data\EltaTo\Owner1\Docs".
                                        var dbFiles = from elem in docSharedFilesXML.Descendants("SharedFiles").Elements("FileItem")
                                                      where ((string)elem.Element("FileName") == strOldFullPath || ((string)elem.Element("FileName")).StartsWith(strOldFullPath + "\\"))
                                                      select elem;
                                        // done to check if current path in shared files

                                        int isInSharedFile = 0;
                                        int ownerFileID = 0;
                                        foreach (XElement elem in dbFiles)
                                        {
                                            // Only the entry for the renamed path itself, and only
                                            // when its Myfile is "1", sets the flag and supplies
                                            // the OwnerFileID sent to the server.
                                            if ((string)elem.Element("FileName") == strOldFullPath)
                                            {
                                                if ((string)elem.Element(objSharedFilesClass.Myfile) == "1")
                                                {
                                                    isInSharedFile = 1;
                                                    ownerFileID = int.Parse((string)elem.Element("OwnerFileID"));
                                                }
                                            }
                                            // done to modify all sub records within shared file
                                            elem.SetElementValue("FileName", ((string)elem.Element("FileName")).Replace(strOldFullPath, strNewFullPath));
                                            // The file is saved after every changed entry, so a
                                            // failure partway through still leaves the earlier
                                            // renames on disk.
                                            docSharedFilesXML.Save(objSharedFilesClass.GetXMLPath());
                                        }


                                        // The server hears of the rename only when the owner
                                        // folder is active, an unblocked shared folder covers the
                                        // new path, and the old path was an entry with Myfile "1".
                                        if (CheckIsOwnerActive(strNewFullPath) == true)
                                        {
                                            var records = ActiveSharedFolderInfo(strNewFullPath);
                                            if (records.Count() > 0)
                                            {
                                                if (isInSharedFile == 1)
                                                {
                                                    if (objDBWebService == null)
                                                    {
                                                        objDBWebService = new DBOperationsService();
                                                    }
                                                    // Both paths are sent relative to their owner
                                                    // folder, the IsFile text is turned into a bool
                                                    // through Int16 ("1" gives 1 and then true), and the
                                                    // parent folder's ID comes from GetPrevFolderFileId
                                                    // on the new path.
                                                    objDBWebService.InsertSharedFilesTransfer(ownerFileID, int.Parse(objConf.GetConfigValue(objConf.ComputerID)), GetUserComputerIDOfPath(strNewFullPath), strOldFullPath.Replace(GetPathUptoOwnerFolder(strOldFullPath), ""), strNewFullPath.Replace(GetPathUptoOwnerFolder(strNewFullPath), ""), Convert.ToBoolean(Convert.ToInt16(IsFile(strNewFullPath))) , 0, GetPrevFolderFileId(strNewFullPath), (int)Common.ChangeType.Rename, strTransXmlFileGUID);
                                                    if (objDBWebService != null)
                                                    {
                                                        objDBWebService = null;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else if ((string)el.Element(objConf.EventType) == "Deleted")
                                    {
                                        // Deletes inside an owner folder only remove the item and
                                        // everything beneath it from the shared-files XML; nothing
                                        // is sent to the server.
                                        string strFilePath = (string)el.Element(objConf.NewName);
                                        var doc4 = XDocument.Load(objSharedFilesClass.GetXMLPath());
                                        var dbFiles = from elm in doc4.Descendants("SharedFiles").Elements("FileItem")
                                                      where ((string)elm.Element("FileName") == strFilePath || elm.Element("FileName").Value.StartsWith(strFilePath + "\\"))
                                                      select elm;

                                        // The matches are listed first: removing while the lazy
                                        // query runs would end it after the first match.
                                        foreach (XElement elem in dbFiles.ToList())
                                            elem.Remove();
                                        // The file is saved even when no entry matched.
                                        doc4.Save(objSharedFilesClass.GetXMLPath());
                                    }
                                }
                            }
                        }

                    }

                    // Entries are removed from last to first because ElementAt runs the lazy query
                    // over doc1 again; removing from the end keeps the lower indices unchanged, so
                    // with three entries the indices are 2, 1, then 0.
                    for (int i = files.Count() - 1; i >= 0; i--)
                    {
                        files.ElementAt(i).Remove();
                        doc1.Save(strFilesXmlLocation);
                    }

                    // Both calls come after the queue has been emptied and saved, so the Created
                    // and Deleted entries that SyncUnsyncedFiles writes to Files.xml are not
                    // overwritten by doc1 and are handled on the next pass.
                    CheckAndUpdateFileModification();
                    SyncUnsyncedFiles();
                }
            }
            catch (Exception ex)
            {
                if (objDBWebService == null)
                {
                    objDBWebService = new DBOperationsService();
                }
                objDBWebService.LogError(PageName, "SyncFilesInTableAndCloud", ex.Message.ToString(), Convert.ToInt32(objConf.GetConfigValue(objConf.ComputerID)), Convert.ToInt32(objConf.GetConfigValue(objConf.UserID)));
                if (objDBWebService != null)
                {
                    objDBWebService = null;
                }
            }
            finally
            {
                blnIsProcessRunning = false;
            }
        }

        /// <summary>
        /// Keeps MyFiles.xml in step with one reported change: Created adds an entry for a FileID
        /// not yet listed, Renamed rewrites the stored path of that FileID and of everything
        /// beneath it, and Deleted removes the same set. Other event types change nothing, and
        /// errors are logged without being rethrown, so the caller's loop goes on.
        /// </summary>
        protected void WriteToMyFiles(int FileID, string EventType, string FileName, string ModifiedDate, string FileSize)
        {
            try
            {
                // Built from the assembly folder, like the Files.xml path in
                // SyncFilesInTableAndCloud.
                string strMyFilesXMLPath = new System.IO.FileInfo(Assembly.GetExecutingAssembly().Location).DirectoryName + "\\Config\\MyFiles.xml";
                CheckIfMyFilesXMLBlankAndWrite();
                XElement rec = null;
                DataSet ds = null;
                if (EventType == "Created")
                {
                    var myFilesDoc = XDocument.Load(strMyFilesXMLPath);
                    var recordsInMyFilesXml = from el in myFilesDoc.Descendants("MyFiles").Elements("FileItem")
                                              where (int)el.Element("FileID") == FileID
                                              select el;

                    // A FileID already in the catalogue is not added a second time, so a Created
                    // entry read again after a failed pass does not add a duplicate.
                    if (recordsInMyFilesXml.Count() == 0)
                    {
                        // for blank xml files also
                        myFilesDoc.Element("MyFiles").Add(
                            new XElement("FileItem",
                                new XElement("FileID", FileID),
                                new XElement("FileName", FileName),
                                new XElement("ModifiedDate", ModifiedDate),
                                new XElement("FileSize", FileSize)
                            )
                        );
                        myFilesDoc.Save(strMyFilesXMLPath);
                    }
                }
                if (EventType == "Renamed")
                {
                    rec = XElement.Load(strMyFilesXMLPath);
                    string strFilePath = string.Empty;
                    // The old path is looked up by FileID, because the FileName passed in is
                    // already the new path; an unknown FileID gives an empty string.
                    strFilePath = GetFileNameOfFileIdFromXML(FileID, strMyFilesXMLPath);

                    var myFilesDoc = XDocument.Load(strMyFilesXMLPath);
                    var recordsInMyFilesXml = from el in myFilesDoc.Descendants("MyFiles").Elements("FileItem")
                                              where (string)el.Element("FileName") == strFilePath || ((string)el.Element("FileName")).StartsWith(strFilePath + "\\")
                                              select el;

                    foreach (XElement el in recordsInMyFilesXml)
                    {
                        // With old path "C:\Data\EltaTo\A" and new path "C:\Data\EltaTo\B",
                        // "C:\Data\EltaTo\A\x.txt" becomes "C:\Data\EltaTo\B\x.txt"; the file is
                        // saved after each changed entry.
                        el.SetElementValue("FileName", ((string)el.Element("FileName")).Replace(strFilePath, FileName));
                        myFilesDoc.Save(strMyFilesXMLPath);
                    }
                }

                if (EventType == "Deleted")
                {
                    rec = XElement.Load(strMyFilesXMLPath);
                    string strFilePath = string.Empty;
                    strFilePath = GetFileNameOfFileIdFromXML(FileID, strMyFilesXMLPath);

                    var myFilesDoc = XDocument.Load(strMyFilesXMLPath);
                    var recordsInMyFilesXml = from el in myFilesDoc.Descendants("MyFiles").Elements("FileItem")
                                              where (string)el.Element("FileName") == strFilePath || ((string)el.Element("FileName")).StartsWith(strFilePath + "\\")
                                              select el;
                    // Removal runs backwards because ElementAt runs the query again each time and
                    // a removed entry drops out of its results, which leaves the lower indices
                    // unchanged.
                    for (int i = recordsInMyFilesXml.Count() - 1; i >= 0; i--)
                    {
                        recordsInMyFilesXml.ElementAt(i).Remove();
                        myFilesDoc.Save(strMyFilesXMLPath);
                    }
                }
            }
            catch (Exception ex)
            {
                if (objDBWebService == null)
                {
                    objDBWebService = new DBOperationsService();
                }
                objDBWebService.LogError(PageName, "WriteToMyFiles", ex.Message.ToString(), Convert.ToInt32(objConf.GetConfigValue(objConf.ComputerID)), Convert.ToInt32(objConf.GetConfigValue(objConf.UserID)));
                if (objDBWebService != null)
                {
                    objDBWebService = null;
                }
            }
        }

        /// <summary>
        /// Compares what is on disk under EltaTo with the server's file list and queues the
        /// difference in Files.xml: paths only on disk become Created entries and paths only on the
        /// server become Deleted entries, unless a matching event is already queued. After logging,
        /// errors are rethrown, so the caller logs them again and the pass ends.
        /// </summary>
        private void SyncUnsyncedFiles()
        {
            try
            {
                DataSet ds = null;
                int intUserComputerID = int.Parse(objConf.GetConfigValue(objConf.ComputerID));
                int intUserID = int.Parse(objConf.GetConfigValue(objConf.UserID));
                string strFilesXMLPath = new System.IO.FileInfo(Assembly.GetExecutingAssembly().Location).DirectoryName + "\\Config\\Files.xml";
                string EltaToPath = objConf.GetConfigValue(objConf.EltaToPath) + "\\EltaTo";

                if (objDBWebService == null)
                {
                    objDBWebService = new DBOperationsService();
                }
                // The server's list for this computer and user is the reference for what is
                // already synced.
                ds = objDBWebService.FetchFilesForMyFilesXML(intUserComputerID, intUserID);
                if (objDBWebService != null)
                {
                    objDBWebService = null;
                }

                CheckIfMyFilesXMLBlankAndWrite();
                // The listed paths are brought to the form the rest of the code uses, "\" below EltaToPath.
                List<string> entries = Directory.GetFileSystemEntries(EltaToPath, "*.*", SearchOption.AllDirectories).Select(e => EltaToPath + e.Substring(EltaToPath.Length).Replace(Path.DirectorySeparatorChar, '\\')).ToList();
                // Walking backwards lets RemoveAt drop items without skipping any; owner-folder
                // paths are left out of the comparison unless MyFiles.xml already lists them.
                for (int i = entries.Count() - 1; i >= 0; i--)
                {
                    if (IsPathAvailableInMyFiles(entries[i].ToString()) == false)
                    {
                        if (IsPathFromOwnerFolder(entries[i].ToString()))
                            entries.RemoveAt(i);
                    }
                }

                // Except uses the default ordinal string comparison, so "C:\a.txt" and "c:\a.txt"
                // count as different paths, and it also drops duplicates.
                List<string> syncedDBFiles = ds.Tables[0].AsEnumerable().Select(r => r.Field<string>("FileName")).ToList();
                var UnSyncedFiles = entries.Except(syncedDBFiles);
                var UnSyncedDBFiles = syncedDBFiles.Except(entries);

                string[] UnSyncedFolderFiles = UnSyncedFiles.ToArray();
                string[] UnSyncedDBFilesArray = UnSyncedDBFiles.ToArray();


                // A disk-only path is skipped when the queue already holds a Created entry for it
                // or a Renamed entry whose old name it is.
                for (int intCnt = 0; intCnt < UnSyncedFolderFiles.Count(); intCnt++)
                {
                    var doc2 = XDocument.Load(strFilesXMLPath);
                    var records = from el in doc2.Descendants("Files").Elements("FileItem")
                                  where ((string)el.Element(objConf.NewName) == UnSyncedFolderFiles[intCnt] && (string)el.Element(objConf.EventType) == "Created") || ((string)el.Element(objConf.OldName) == UnSyncedFolderFiles[intCnt] && (string)el.Element(objConf.EventType) == "Renamed")
                                  select el;

                    if (records.Count() == 0)
                    {
                        var doc3 = XDocument.Load(strFilesXMLPath);
                        XElement nn = doc3.Element("Files");
                        // IsFile is guessed from the name: "report.txt" gives 1 and "Docs" gives
                        // 0, while a folder named "v1.2" gives 1.
                        nn.Add(new XElement("FileItem",
                         new XElement("EventType", "Created"),
                         new XElement("OldName", ""),
                         new XElement("NewName", UnSyncedFolderFiles[intCnt]),
                         new XElement("IsFile", (System.IO.Path.HasExtension(UnSyncedFolderFiles[intCnt]) == true ? 1 : 0))
                        ));

                        // Files.xml is loaded and saved again for every path, so each check sees
                        // the entries added for earlier paths.
                        doc3.Save(strFilesXMLPath);
                    }
                }


                // A server-only path is skipped when the queue already holds a Renamed entry whose
                // old name it is or a Deleted entry for it.
                for (int intCnt = 0; intCnt < UnSyncedDBFilesArray.Count(); intCnt++)
                {
                    var doc2 = XDocument.Load(strFilesXMLPath);
                    var records = from el in doc2.Descendants("Files").Elements("FileItem")
                                  where ((string)el.Element(objConf.OldName) == UnSyncedDBFilesArray[intCnt] && (string)el.Element(objConf.EventType) == "Renamed") || ((string)el.Element(objConf.NewName) == UnSyncedDBFilesArray[intCnt] && (string)el.Element(objConf.EventType) == "Deleted")
                                  select el;
                    if (records.Count() == 0)
                    {
                        // Single quotes are doubled for the RowFilter expression, so "O'Brien.txt"
                        // becomes FileName = 'O''Brien.txt', and a null name is filtered as an
                        // empty string.
                        ds.Tables[0].DefaultView.RowFilter = "FileName = '" + (UnSyncedDBFilesArray[intCnt] ?? string.Empty).Replace("'", "''") + "'";
                        if (ds.Tables[0].DefaultView.Count > 0)
                        {
                            var doc3 = XDocument.Load(strFilesXMLPath);
                            XElement nn = doc3.Element("Files");
                            nn.Add(new XElement("FileItem",
                             new XElement("EventType", "Deleted"),
                             new XElement("OldName", ""),
                             new XElement("NewName", UnSyncedDBFilesArray[intCnt]),
                             new XElement("IsFile", (System.IO.Path.HasExtension(UnSyncedDBFilesArray[intCnt]) == true ? 1 : 0))
                            ));

                            doc3.Save(strFilesXMLPath);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                if (objDBWebService == null)
                {
                    objDBWebService = new DBOperationsService();
                }
                objDBWebService.LogError(PageName, "SyncUnsyncedFiles", ex.Message.ToString(), Convert.ToInt32(objConf.GetConfigValue(objConf.ComputerID)), Convert.ToInt32(objConf.GetConfigValue(objConf.UserID)));
                if (objDBWebService != null)
                {
                    objDBWebService = null;
                }
                throw ex;
            }
        }

        /// <summary>
        /// Makes MyFiles.xml usable: a blank file is rebuilt from the server's list and a non-blank
        /// file without its closing root is given "&lt;/MyFiles&gt;". A missing file makes
        /// ReadAllText throw, and that error is logged and rethrown.
        /// </summary>
        private void CheckIfMyFilesXMLBlankAndWrite()
        {
            try
            {
                string strMyFilesXMLPath = new System.IO.FileInfo(Assembly.GetExecutingAssembly().Location).DirectoryName + "\\Config\\MyFiles.xml";
                int intUserComputerID = int.Parse(objConf.GetConfigValue(objConf.ComputerID));
                int intUserID = int.Parse(objConf.GetConfigValue(objConf.UserID));
                if (File.ReadAllText(strMyFilesXMLPath).ToString().Trim().Length == 0)
                {
                    DataSet ds = null;
                    if (objDBWebService == null)
                    {
                        objDBWebService = new DBOperationsService();
                    }
                    ds = objDBWebService.FetchFilesForMyFilesXML(intUserComputerID, intUserID);
                    if (objDBWebService != null)
                    {
                        objDBWebService = null;
                    }
                    // An empty root is written first so that each row below can be loaded, added
                    // and saved; N rows mean N loads and N saves, and zero rows leave just
                    // "<MyFiles />".
                    System.IO.File.WriteAllText(strMyFilesXMLPath, "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + Environment.NewLine + "<MyFiles />");

                    for (int intCount = 0; intCount < ds.Tables[0].Rows.Count; intCount++)
                    {
                        var myFilesDoc = XDocument.Load(strMyFilesXMLPath);
                        // for blank xml files also
                        myFilesDoc.Element("MyFiles").Add(
                            new XElement("FileItem",
                                new XElement("FileID", ds.Tables[0].Rows[intCount]["FileID"]),
                                new XElement("FileName", ds.Tables[0].Rows[intCount]["FileName"]),
                                new XElement("ModifiedDate", ds.Tables[0].Rows[intCount]["ModifiedDate"]),
                                new XElement("FileSize", ds.Tables[0].Rows[intCount]["FileSize"])
                            )
                        );
                        myFilesDoc.Save(strMyFilesXMLPath);
                    }
                }
                else
                {
                    string strFileContent = File.ReadAllText(strMyFilesXMLPath).ToString().Trim();
                    // For example, content ending in "</FileItem>" gets "</MyFiles>" appended so
                    // that later loads can parse it.
                    if (strFileContent.EndsWith("<MyFiles />") == true || strFileContent.EndsWith("<MyFiles/>") == true || strFileContent.EndsWith("<MyFiles / >") == true || strFileContent.EndsWith("<MyFiles/ >") == true || strFileContent.EndsWith("</MyFiles>") == true || strFileContent.EndsWith("< /MyFiles>") == true || strFileContent.EndsWith("</ MyFiles>") == true || strFileContent.EndsWith("< / MyFiles>") == true)
                    {
                    }
                    else
                    {
                        System.IO.File.AppendAllText(strMyFilesXMLPath, "</MyFiles>");
                    }
                }
            }
            catch (Exception ex)
            {
                if (objDBWebService == null)
                {
                    objDBWebService = new DBOperationsService();
                }
                objDBWebService.LogError(PageName, "CheckIfMyFilesXMLBlankAndWrite", ex.Message.ToString(), Convert.ToInt32(objConf.GetConfigValue(objConf.ComputerID)), Convert.ToInt32(objConf.GetConfigValue(objConf.UserID)));
                if (objDBWebService != null)
                {
                    objDBWebService = null;
                }
                throw ex;
            }
        }

        /// <summary>
        /// For each MyFiles entry that names an existing file, compares the stored ModifiedDate
        /// with the file's current write time and, when they differ, reports the new size and time
        /// to the server and stores them. Folders fail File.Exists and are skipped. Errors are
        /// logged and not rethrown, so SyncUnsyncedFiles still runs afterwards.
        /// </summary>
        protected void CheckAndUpdateFileModification()
        {
            try
            {
                CheckIfMyFilesXMLBlankAndWrite();
                var doc = XDocument.Load(objConf.GetMyFilesXMLPath());

                var records = from el in doc.Descendants("MyFiles").Elements("FileItem")
                              select el;

                foreach (XElement rec in records)
                {
                    string strFilePath = (string)rec.Element(objConf.FileName);

                    if (File.Exists(strFilePath) == true)
                    {
                        // The comparison is on text in "ddMMyyyyHHmmss", so changes within the
                        // same second go unnoticed, and a stored value in any other format counts
                        // as changed and is replaced in this format.
                        if (fnGetLatestModDate(strFilePath) != new FileInfo(strFilePath).LastWriteTime.ToString("ddMMyyyyHHmmss"))
                        {
                            Int64 fileSize = 0;
                            DateTime fileModifiedDate = DateTime.Now;

                            fileSize = new FileInfo(strFilePath).Length;
                            fileSize = (long)Math.Ceiling((decimal)fileSize / 1024);
                            fileModifiedDate = new FileInfo(strFilePath).LastWriteTime;

                            if (objDBWebService == null)
                            {
                                objDBWebService = new DBOperationsService();
                            }
                            // The size goes in kilobytes rounded up, as in the Created path, and
                            // the FileID is cast from the entry's FileID element.
                            objDBWebService.UpdateFileModified(4, (int)rec.Element(objConf.FileID), int.Parse(objConf.GetConfigValue(objConf.ComputerID)), fileSize, fileModifiedDate);
                            if (objDBWebService != null)
                            {
                                objDBWebService = null;
                            }

                            rec.SetElementValue(objConf.FileSize, fileSize);
                            rec.SetElementValue(objConf.ModifiedDate, fileModifiedDate.ToString("ddMMyyyyHHmmss"));
                            // The catalogue is saved after each updated entry.
                            doc.Save(objConf.GetMyFilesXMLPath());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (objDBWebService == null)
                {
                    objDBWebService = new DBOperationsService();
                }
                objDBWebService.LogError(PageName, "CheckAndUpdateFileModification", ex.Message.ToString(), Convert.ToInt32(objConf.GetConfigValue(objConf.ComputerID)), Convert.ToInt32(objConf.GetConfigValue(objConf.UserID)));
                if (objDBWebService != null)
                {
                    objDBWebService = null;
                }
            }
        }
        /// <summary>
        /// Returns the ModifiedDate of the last MyFiles.xml entry with this exact path, or an empty
        /// string when none matches, which never equals a formatted write time and so counts as a
        /// change.
        /// </summary>
        private string fnGetLatestModDate(string strPath)
        {
            string strMyFileLocation = new System.IO.FileInfo(Assembly.GetExecutingAssembly().Location).DirectoryName + "\\Config\\MyFiles.xml";

            XElement element;
            element = null;
            element = XElement.Load(strMyFileLocation);

            var rec = from el in element.Elements("FileItem")
                      where (string)el.Element("FileName") == strPath
                      select el;

            string strModifiedDate = string.Empty;
            foreach (XElement el in rec)
            {
                strModifiedDate = (string)el.Element("ModifiedDate");
            }
            return strModifiedDate;
        }



        /// <summary>
        /// Adds every file path under the folder recursively; a folder whose listing throws
        /// UnauthorizedAccessException is skipped along with its subfolders, and files added before
        /// the throw are kept.
        /// </summary>
        private static void GetAllFiles(string path, IList<string> files)
        {
            try
            {
                Directory.GetFiles(path).ToList().ForEach(f => files.Add(f));
                Directory.GetDirectories(path).ToList().ForEach(f => GetAllFiles(f, files));
            }
            catch (UnauthorizedAccessException) { }
        }

        /// <summary>
        /// Looks up the service by the given name, sets its start mode to Automatic through WMI,
        /// starts it only if it is Stopped, so a running or starting service is left alone, and
        /// then sets its failure actions; any exception is passed on to the caller.
        /// </summary>
        private void StartService(string serviceDisplayName)
        {
            try
            {
                ServiceController controller = new ServiceController(serviceDisplayName);
                string serviceName = controller.ServiceName.ToString();

                string serviceStartMode = "Automatic";
                ManagementPath path = new ManagementPath();
                ManagementBaseObject outParam = null;

                path.Server = Environment.MachineName;
                path.NamespacePath = "root\\CIMV2";
                // The WMI path needs the service's key name, which is why it is read from the
                // controller rather than using the display name passed in.
                path.RelativePath = "Win32_Service.Name='" + serviceName + "'";

                using (ManagementObject m = new ManagementObject(path))
                {
                    ManagementBaseObject inParams = m.GetMethodParameters("ChangeStartMode");

                    inParams["startmode"] = serviceStartMode;
                    outParam = m.InvokeMethod("ChangeStartMode", inParams, null);
                }
                if (controller.Status == ServiceControllerStatus.Stopped)
                    controller.Start();
                SetRecoveryOptions(serviceName);
                controller = null;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Runs "sc failure" so that the service manager restarts the service after 60000 ms, or 60
        /// seconds, with reset= 0; sc needs the space after each "=". A non-zero exit code is
        /// turned into an InvalidOperationException.
        /// </summary>
        private void SetRecoveryOptions(string serviceName)
        {
            try
            {
                int exitCode;
                using (Process process = new Process())
                {
                    ProcessStartInfo startInfo = process.StartInfo;
                    startInfo.FileName = "sc";
                    startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    startInfo.Arguments = string.Format("failure \"{0}\" reset= 0 actions= restart/60000", serviceName);
                    process.Start();
                    process.WaitForExit();

                    exitCode = process.ExitCode;
                }
                if (exitCode != 0)
                    throw new InvalidOperationException();
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        /// <summary>
        /// Reads the whole file into one array; Convert.ToInt32 throws OverflowException for files
        /// over int.MaxValue bytes. The finally block forces two full collections with a finalizer
        /// wait between them after every call, whether or not the read succeeded.
        /// </summary>
        private byte[] GetFileAsBytes(string strFilePath)
        {
            try
            {
                using (FileStream fs = new FileStream(strFilePath, FileMode.Open, FileAccess.Read))
                {
                    int fileLength = Convert.ToInt32(fs.Length);
                    Byte[] content = new Byte[fileLength];
                    fs.Read(content, 0, fileLength);
                    fs.Close();

                    return content;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                GC.GetTotalMemory(false);
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
                GC.GetTotalMemory(true);
            }
        }


        /// <summary>
        /// An owner folder is a shared-files entry whose FileName is the first folder under
        /// EltaTo and whose OwnerFileID is "0". If the file cannot be loaded, the helper
        /// returns null, the query throws, and the exception is rethrown.
        /// </summary>
        public bool IsPathFromOwnerFolder(string strFullPath)
        {
            bool blnStatus = false;
            XElement records;
            try
            {
                records = LoadXElementUsingFileStream(objConf.GetSharedFilesXMLPath());

                // For example, "C:\Data\EltaTo\Owner1\Docs\a.txt" counts as inside an owner folder
                // when an entry for "C:\Data\EltaTo\Owner1" has OwnerFileID "0"; the file is
                // opened with FileShare.ReadWrite so it can be read while other code has it open.
                var result = from el in records.Elements("FileItem")
                             where (string)el.Element(objSharedFilesClass.FileName) == GetPathUptoOwnerFolder(strFullPath) && (string)el.Element("OwnerFileID") == "0"
                             select el;
                if (result.Count() > 0)
                    blnStatus = true;
                records = null;
                return blnStatus;

            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// True only for an exact, case-sensitive match of the full path against a FileName in
        /// MyFiles.xml.
        /// </summary>
        public bool IsPathAvailableInMyFiles(string strFullPath)
        {
            bool blnStatus = false;
            XElement records;
            try
            {
                records = XElement.Load(objConf.GetMyFilesXMLPath());

                var result = from el in records.Elements("FileItem")
                             where (string)el.Element("FileName") == strFullPath
                             select el;
                if (result.Count() > 0)
                    blnStatus = true;
                records = null;
                return blnStatus;

            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// With EltaToPath "C:\Data", "C:\Data\EltaTo\Owner1\Docs\a.txt" gives
        /// "C:\Data\EltaTo\Owner1". A path outside the base keeps its drive as the first
        /// segment, e.g. "C:\Data\EltaTo\C:".
        /// </summary>
        public string GetPathUptoOwnerFolder(string strFullPath)
        {
            try
            {
                string strEltaToPath = objConf.GetConfigValue(objConf.EltaToPath).ToString() + "\\EltaTo";
                string[] arrPathSplit = strFullPath.Replace(strEltaToPath + "\\", "").Split('\\');
                string strOwnerFolderPath = strEltaToPath + "\\" + arrPathSplit[0].ToString();
                return strOwnerFolderPath;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Same test as IsPathFromOwnerFolder but also requires Blocked "0", so an owner entry with
        /// no Blocked element counts as inactive.
        /// </summary>
        public bool CheckIsOwnerActive(string strFullPath)
        {
            bool blnStatus = false;
            XElement element;
            try
            {

                element = XElement.Load(objConf.GetSharedFilesXMLPath());

                var result = from el in element.Elements("FileItem")
                             where (string)el.Element(objSharedFilesClass.FileName) == GetPathUptoOwnerFolder(strFullPath) && (string)el.Element("OwnerFileID") == "0" && (string)el.Element("Blocked") == "0"
                             select el;

                if (result.Count() > 0)
                    blnStatus = true;

                return blnStatus;

            }
            catch (Exception e)
            {
                throw e;
            }
        }
        /// <summary>
        /// Returns a lazy query over the loaded element, so its filter runs again at each Count()
        /// or foreach by the caller, and errors inside it surface there rather than in this try. A
        /// missing Blocked or OwnerFileID element passes the filter.
        /// </summary>
        public IEnumerable<XElement> ActiveSharedFolderInfo(string strFullPath)
        {
            XElement doc;
            try
            {
                doc = XElement.Load(objConf.GetSharedFilesXMLPath());

                var records = from el in doc.Elements("FileItem")
                              where (string)el.Element(objSharedFilesClass.FileName) == GetPathUptoOwnerAndNextSharedFolder(strFullPath) && (string)el.Element("OwnerFileID") != "0" && (string)el.Element("Blocked") != "1"
                              select el;

                return records;

            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// The example path from GetPathUptoOwnerFolder gives "C:\Data\EltaTo\Owner1\Docs".
        /// Split always returns at least one element, so the owner folder is always appended.
        /// </summary>
        public string GetPathUptoOwnerAndNextSharedFolder(string strFullPath)
        {
            try
            {
                string strEltaToPath = objConf.GetConfigValue(objConf.EltaToPath).ToString() + "\\EltaTo";
                string[] arrPathSplit = strFullPath.Replace(strEltaToPath + "\\", "").Split('\\');

                string strOwnerFolderPath = strEltaToPath;
                if (arrPathSplit.Length > 0)
                    strOwnerFolderPath += "\\" + arrPathSplit[0].ToString();
                // A file directly in the owner folder has no subfolder level, so
                // "C:\Data\EltaTo\Owner1\a.txt" returns the file path itself.
                if (arrPathSplit.Length > 1)
                    strOwnerFolderPath += "\\" + arrPathSplit[1].ToString();
                return strOwnerFolderPath;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Returns the UserComputerID of the first shared-files entry for the path's owner folder,
        /// whatever its OwnerFileID, or 0 when there is none; a missing or non-numeric value makes
        /// the cast throw.
        /// </summary>
        public int GetUserComputerIDOfPath(string strFullPath)
        {
            int intUserComputerID;
            XElement element;
            try
            {
                intUserComputerID = 0;

                element = XElement.Load(objSharedFilesClass.GetXMLPath());

                var records = from el in element.Elements("FileItem")
                              where (string)el.Element(objSharedFilesClass.FileName) == GetPathUptoOwnerFolder(strFullPath)
                              select el;
                foreach (XElement rec in records)
                {
                    intUserComputerID = (int)rec.Element("UserComputerID");
                    break;
                }
                return intUserComputerID;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// An existing path is classed by its Directory attribute; a missing one by its name, so
        /// "a.txt" gives "1" and "Docs" gives "0"; any exception gives "0".
        /// </summary>
        string IsFile(string path)
        {
            try
            {

                if (File.Exists(path) == true || Directory.Exists(path) == true)
                {
                    if ((File.GetAttributes(path) & FileAttributes.Directory) == FileAttributes.Directory)
                        return "0";
                    else
                        return "1";
                }
                else
                {
                    if (new FileInfo(path).Extension == string.Empty)
                        return "0";
                    else
                        return "1";
                }

            }
            catch (Exception)
            {
                return "0";
            }
        }

        /// <summary>
        /// Looks up the parent folder, the text before the last backslash, so
        /// "C:\Data\EltaTo\Owner1\Docs\a.txt" uses "C:\Data\EltaTo\Owner1\Docs", and returns the
        /// first match's OwnerFileID or 0. A path with no backslash makes Substring throw.
        /// </summary>
        public int GetPrevFolderFileId(string strFullPath)
        {
            int intPrevFolderFileId;
            string[] arrFolderNames;
            XElement element;
            try
            {
                intPrevFolderFileId = 0;
                arrFolderNames = strFullPath.Split(new char[] { '\\' });

                element = XElement.Load(objSharedFilesClass.GetXMLPath());
                var records = from el in element.Elements("FileItem")
                              where (string)el.Element("FileName") == strFullPath.Substring(0, strFullPath.LastIndexOf("\\"))
                              select el;
                foreach (XElement rec in records)
                {
                    intPrevFolderFileId = (int)rec.Element("OwnerFileID");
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
        /// Works on Files.xml as it is on disk: each entry that renames the created path supplies
        /// the final path and is marked "1234", and el's NewName is set to that path. A Deleted
        /// entry for the final path is also marked "1234" and makes the result true. On an error
        /// the result stays false after logging.
        /// </summary>
        public bool QuickCreateAndRenameDeleteCheck(string strXMLLocation, string strCreatedFilePath, XElement el, XDocument doc)
        {
            bool blnStatus = false;
            try
            {
                var docFilesXML = XDocument.Load(strXMLLocation);
                var fileNames = from element in docFilesXML.Descendants("Files").Elements("FileItem")
                                where (string)element.Element(objConf.OldName) == strCreatedFilePath
                                select element;
                if (fileNames.Count() > 0)
                {
                    foreach (XElement element in fileNames)
                    {
                        strCreatedFilePath = (string)element.Element(objConf.NewName);
                        element.SetElementValue(objConf.IsFile, "1234");
                    }
                    el.SetElementValue(objConf.NewName, strCreatedFilePath);
                    docFilesXML.Save(strXMLLocation);
                }
                // Runs over the in-memory document after the rename step, using the final path.
                var deleteFileNames = from element in docFilesXML.Descendants("Files").Elements("FileItem")
                                      where (string)element.Element(objConf.NewName) == strCreatedFilePath && (string)element.Element(objConf.EventType) == "Deleted"
                                      select element;
                if (deleteFileNames.Count() > 0)
                {
                    blnStatus = true;
                    foreach (XElement element in deleteFileNames)
                    {
                        element.SetElementValue(objConf.IsFile, "1234");
                    }
                    docFilesXML.Save(strXMLLocation);
                }

            }
            catch (Exception ex)
            {
                if (objDBWebService == null)
                {
                    objDBWebService = new DBOperationsService();
                }
                objDBWebService.LogError(PageName, "CheckAndUpdateFileModification", ex.Message.ToString(), Convert.ToInt32(objConf.GetConfigValue(objConf.ComputerID)), Convert.ToInt32(objConf.GetConfigValue(objConf.UserID)));
                if (objDBWebService != null)
                {
                    objDBWebService = null;
                }
            }
            return blnStatus;
        }

        /// <summary>
        /// Matches on event type, old name and new name together and returns the IsFile of the last
        /// match, or "1234" when nothing matches; a match with no IsFile element returns null,
        /// which the caller does not treat as "1234".
        /// </summary>
        public string GetIsFileValueFromXmlFile(string EventType, string OldName, string NewName)
        {
            string strFilesXmlLocation = new System.IO.FileInfo(Assembly.GetExecutingAssembly().Location).DirectoryName + "\\Config\\Files.xml";
            XDocument doc;
            IEnumerable<XElement> recCurrentFile;
            string strIsFile;

            try
            {
                doc = XDocument.Load(strFilesXmlLocation);
                recCurrentFile = from el in doc.Descendants("Files").Elements("FileItem")
                                 where ((string)el.Element(objConf.EventType) == EventType && (string)el.Element(objConf.OldName) == OldName && (string)el.Element(objConf.NewName) == NewName)
                                 select el;

                strIsFile = "1234";
                if (recCurrentFile.Count() > 0)
                {
                    foreach (XElement element in recCurrentFile)
                        strIsFile = (string)element.Element(objConf.IsFile);
                }
                return strIsFile;
            }
            catch (Exception e)
            {
                throw e;
            }
        }


        /// <summary>
        /// Compares FileID as text, so 42 matches "42" but not "042"; returns the last matching
        /// FileName or an empty string.
        /// </summary>
        protected string GetFileNameOfFileIdFromXML(int FileID, string strMyFilesXMLPath)
        {
            XElement element;
            IEnumerable<XElement> recCurrentFile;
            string strFilePath;
            try
            {
                element = XElement.Load(strMyFilesXMLPath);
                recCurrentFile = from el in element.Elements("FileItem")
                                 where (string)el.Element("FileID") == FileID.ToString()
                                 select el;

                strFilePath = string.Empty;
                foreach (XElement rec in recCurrentFile)
                {
                    strFilePath = (string)rec.Element("FileName");
                }
                return strFilePath;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Opens the file with FileShare.ReadWrite so it can be read while other code has it open
        /// for writing; on failure the error is logged and null is returned.
        /// </summary>
        protected XElement LoadXElementUsingFileStream(string strPath)
        {
            XElement rootElement = null;
            try
            {
                using (var fileStream = new FileStream(strPath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
                {
                    rootElement = XElement.Load(fileStream);
                }
            }
            catch (Exception ex)
            {
                if (objDBWebService == null)
                {
                    objDBWebService = new DBOperationsService();
                }
                objDBWebService.LogError(PageName, "LoadXElementUsingFileStream", ex.Message.ToString(), Convert.ToInt32(objConf.GetConfigValue(objConf.ComputerID)), Convert.ToInt32(objConf.GetConfigValue(objConf.UserID)));
                if (objDBWebService != null)
                {
                    objDBWebService = null;
                }
            }
            return rootElement;
        }

        /// <summary>
        /// Disposes the component container when called from Dispose, then lets ServiceBase release
        /// its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The ServiceName set here is the name under which this service runs and which it reports
        /// in its own start and stop handling.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.ServiceName = "EltaToSyncFiles";
        }
    }
}
