/*
 * Runs as a Windows service that polls every five seconds for the next upload assigned to this
 * computer and writes it under the configured EltaTo folder. A directory entry is created and
 * marked finished straight away. A file entry is marked started, recorded in a started-IDs list
 * and downloaded on its own thread, so polling continues while downloads run. A download that
 * succeeds removes its ID from the started list. One that fails adds its ID to a pending list,
 * which the next poll reports as failed and then clears. The polling thread and the download
 * threads share the config object, the web service field and those list files.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;
using System.Timers;

using System.IO;
using System.Threading;
using System.ServiceModel;
using System.ServiceModel.Description;
using SyncSharedFilesService.DBWebService;
using System.Data;
using SyncSharedFilesService;
using ProcessUploadsService;

using System.Xml.Linq;
using CompressAndEncrypt;
using SyncSharedFilesService.FileWatcherService;
using BusinessLogic;

namespace ProcessUploadsService
{
    partial class EltaToProcessUploads : ServiceBase
    {
        /// <summary>
        /// Created in OnStart and set to null in OnStop; with AutoReset each tick raises Elapsed on
        /// a thread-pool thread.
        /// </summary>
        private System.Timers.Timer timer;
        private ConfigurationClass objConf = new ConfigurationClass();
        /// <summary>
        /// Shared by every method: each use creates it when null, makes one call and sets it back
        /// to null.
        /// </summary>
        private DBOperationsService objDBWebService = null;
        /// <summary>
        /// True only while ProcessUpload runs, so a tick that arrives during a poll is skipped; it
        /// is cleared before the started download thread finishes.
        /// </summary>
        bool blnIsProcessRunning;
        public string PageName = "Service - EltaToProcessUploads.cs";
        /// <summary>
        /// Holds upload IDs whose downloads failed, each written as "id," (for example "12,15,"),
        /// until the next poll reports them.
        /// </summary>
        string strPendingStreamPath = new FileInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).DirectoryName + "\\Config\\PendingUploadStreams.txt";
        /// <summary>
        /// Holds upload IDs whose downloads have begun but not finished, in the same "id," form.
        /// </summary>
        string strUploadStreamStartedPath = new FileInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).DirectoryName + "\\Config\\UploadStartedStreams.txt";
        // The polling thread and the download threads read and rewrite the started and pending
        // lists and MyFiles.xml one at a time.
        private readonly object objListLock = new object();
        public EltaToProcessUploads()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The started list is moved into the pending list before the timer starts. Any download
        /// that was still running when the service last stopped is then reported as failed on the
        /// first poll, and the started list begins empty.
        /// </summary>
        protected override void OnStart(string[] args)
        {

            if (File.Exists(strUploadStreamStartedPath))
            {
                string strFileRead = File.ReadAllText(strUploadStreamStartedPath);
                if (strFileRead.Trim().Length > 0)
                {
                    File.AppendAllText(strPendingStreamPath, strFileRead);
                    File.WriteAllText(strUploadStreamStartedPath, "");
                }
            }
            blnIsProcessRunning = false;
            // The interval is 5000 ms.
            timer = new System.Timers.Timer(5000D);
            timer.AutoReset = true;
            timer.Elapsed += new ElapsedEventHandler(timer_Elapsed);
            timer.Start();

        }

        protected override void OnStop()
        {
            // Running download threads are not waited for; their IDs stay in the started list for
            // the next OnStart to move.
            timer.Stop();
            timer = null;
        }

        private void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (!blnIsProcessRunning)
            {
                // Nothing is polled until the EltaTo directory exists under the configured
                // base path.
                if (Directory.Exists(objConf.GetConfigValue(objConf.EltaToPath) + "\\EltaTo"))
                {
                    ProcessUpload();
                }
            }

        }
        /// <summary>
        /// Each call reports pending failures, then handles at most one upload row. Any exception
        /// is logged and, except for the stream-reading message, recorded against the upload's ID.
        /// That ID is still 0 if the failure came before the row was read.
        /// </summary>
        private void ProcessUpload()
        {
            int intFileUploadID = 0;
            string strTargetPath = string.Empty;
            try
            {
                blnIsProcessRunning = true;
                string strPath = objConf.GetConfigValue(objConf.EltaToPath) + "\\EltaTo";
                lock (objListLock)
                {
                    if (File.Exists(strPendingStreamPath))
                    {
                        string strFileRead = File.ReadAllText(strPendingStreamPath);
                        if (strFileRead.Trim().Length > 0)
                        {
                            // Drops the trailing comma so the service receives a plain list;
                            // "12,15," is sent as "12,15". The file is cleared only after the call
                            // returns, so a failed call leaves the IDs to be reported on the next
                            // poll.
                            strFileRead = strFileRead.Substring(0, strFileRead.Length - 1);
                            BusinessLogic.EltatoWCFServiceRef.EltatoWCFServiceClient oEltatoWCFClient = new BusinessLogic.EltatoWCFServiceRef.EltatoWCFServiceClient();
                            oEltatoWCFClient.UpdateBSUploadStreamFailed(strFileRead);
                            oEltatoWCFClient.Close();
                            File.WriteAllText(strPendingStreamPath, "");
                        }
                    }
                }
                if (objDBWebService == null)
                {
                    objDBWebService = new DBOperationsService();
                }
                // The first table of the result holds the candidate uploads for this computer's
                // configured ID; only its first row is used per poll.
                DataSet ds = objDBWebService.GetTopFileUpload(int.Parse(objConf.GetConfigValue(objConf.ComputerID)));

                if (objDBWebService != null)
                {
                    objDBWebService = null;
                }

                if (ds.Tables[0].Rows.Count > 0)
                {
                    //upload the file
                    strTargetPath = strPath + ds.Tables[0].Rows[0]["FileName"];
                    // IsFile, FileUploadID, FileName, ServerPath and TransitUploadPath are read
                    // from that row; a missing or unparsable value throws into the catch below.
                    bool blnIsFile = Boolean.Parse(ds.Tables[0].Rows[0]["IsFile"].ToString());
                    intFileUploadID = Int32.Parse(ds.Tables[0].Rows[0]["FileUploadID"].ToString());
                    // FileName comes from the database and is appended to the base path, so it
                    // must resolve inside EltaTo before anything is created or written.
                    if (!IsWithinFolder(strPath, strTargetPath))
                    {
                        throw new InvalidOperationException("The file name resolves to a location outside the eltato.");
                    }
                    if (blnIsFile)
                    {
                        BusinessLogic.EltatoWCFServiceRef.EltatoWCFServiceClient oEltatoWCFClient = new BusinessLogic.EltatoWCFServiceRef.EltatoWCFServiceClient();
                        oEltatoWCFClient.UpdateBSUploadStreamStarted(intFileUploadID);
                        oEltatoWCFClient.Close();
                        // The ID is recorded only after the service accepts the start, so the list
                        // matches what the service was told.
                        lock (objListLock) File.AppendAllText(strUploadStreamStartedPath, intFileUploadID + ",");
                        // The delegate captures this call's locals, which are not changed
                        // afterwards, so the thread gets this row's path, data and ID.
                        ThreadStart thrStart = new ThreadStart(delegate { UploadThread(strTargetPath, ds, intFileUploadID); });
                        Thread t = new Thread(thrStart);
                        t.Start();
                    }
                    else
                    {
                        //it is a directory create the directory in the target path
                        Directory.CreateDirectory(strTargetPath);
                        //update as download finished
                        if (objDBWebService == null)
                        {
                            objDBWebService = new DBOperationsService();
                        }
                        // A directory has nothing to download, so it is marked finished in the
                        // same poll.
                        objDBWebService.UpdateFileUpload(intFileUploadID, strTargetPath, ds.Tables[0].Rows[0]["ServerPath"].ToString(), ds.Tables[0].Rows[0]["TransitUploadPath"].ToString());

                        if (objDBWebService != null)
                        {
                            objDBWebService = null;
                        }

                    }

                }

            }
            catch(Exception ex)
            {
                if (objDBWebService == null)
                {
                    objDBWebService = new DBOperationsService();
                }
                objDBWebService.LogError(PageName, "ProcessUpload", ex.Message.ToString(), Convert.ToInt32(objConf.GetConfigValue(objConf.ComputerID)), Convert.ToInt32(objConf.GetConfigValue(objConf.UserID)));

                if (objDBWebService != null)
                {
                    objDBWebService = null;
                }
                //update as error occured
                if (ex.Message.ToString() != "An exception has been thrown when reading the stream.")
                {
                    if (objDBWebService == null)
                    {
                        objDBWebService = new DBOperationsService();
                    }
                    objDBWebService.UpdateErrorFoundInFileUpload(intFileUploadID, ex.Message.ToString());

                    if (objDBWebService != null)
                    {
                        objDBWebService = null;
                    }
                }

            }
            finally
            {
                blnIsProcessRunning = false;
                // Forces a full collection, waits for finalizers and collects again after every
                // poll, whatever the outcome.
                GC.GetTotalMemory(false);
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
                GC.GetTotalMemory(true);
            }
        }

        /// <summary>
        /// The length of any existing file is sent with the request. The response stream is then
        /// written to a new file or appended to the existing one. Afterwards the file's date is
        /// recorded in MyFiles.xml when the file is listed there, the upload is marked finished and
        /// its ID is removed from the started list.
        /// </summary>
        private  void UploadThread(string strPath, DataSet ds,int intFileUploadID)
        {
            // This thread's own web service client: the polling thread and other downloads reset
            // the shared field.
            DBOperationsService objDBWebService = null;
            BusinessLogic.EltatoWCFServiceRef.DownloadFileRequest reqDownload = new BusinessLogic.EltatoWCFServiceRef.DownloadFileRequest();
            BusinessLogic.EltatoWCFServiceRef.EltatoWCFServiceClient objWcfClient = new BusinessLogic.EltatoWCFServiceRef.EltatoWCFServiceClient();
            BusinessLogic.EltatoWCFServiceRef.FileItemStream response = new BusinessLogic.EltatoWCFServiceRef.FileItemStream();
            try
            {
                reqDownload.DsData = ds;
                long longlength = 0;
                // A file that already has content is treated as partly downloaded, and its length
                // is sent as the resume point.
                if (File.Exists(strPath))
                    longlength = new FileInfo(strPath).Length;

                reqDownload.Length = longlength;

                response = ((BusinessLogic.EltatoWCFServiceRef.IEltatoWCFService)objWcfClient).DownloadFileToBS(reqDownload);

                // A zero length covers both a missing file and an empty one; OpenOrCreate handles
                // both.
                if (longlength==0)
                {
                    using (FileStream writeStream = new FileStream(strPath, FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite))
                    {

                        // Uploads with IDs up to 2097 are read whole into memory and passed
                        // through DecryptAndDecompress; higher IDs are copied as they arrive.
                        if (intFileUploadID <= 2097)
                        {
                            byte[] bytesArray = CompressAndEncrypt.CompressAndEncryptUtility.DecryptAndDecompress(StreamToByteArray(response.FileByteStream));
                            writeStream.Write(bytesArray, 0, bytesArray.Length);
                            writeStream.Flush();
                            writeStream.Close();
                        }
                        else
                        {

                            // The stream is copied 65000 bytes at a time until Read returns 0, so
                            // large files are never held in memory whole.
                            int chunkSize = 65000;
                            byte[] buffer = new byte[chunkSize];


                            while (true)
                            {
                                int bytesRead = response.FileByteStream.Read(buffer, 0, chunkSize);
                                if (bytesRead == 0)
                                {
                                    // that's all the data
                                    break;
                                }
                                // read some bytes, let's write them to the file
                                writeStream.Write(buffer, 0, bytesRead);
                            }
                        }
                    }
                }
                else
                {
                    // Append mode adds the response after the bytes already on disk.
                    using (FileStream writeStream = new FileStream(strPath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                    {

                        // This whole-buffer path runs only when the ID is zero or negative;
                        // positive IDs take the chunked copy below.
                        if (intFileUploadID <= 0)
                        {
                            byte[] bytesArray = CompressAndEncrypt.CompressAndEncryptUtility.DecryptAndDecompress(StreamToByteArray(response.FileByteStream));
                            writeStream.Write(bytesArray, 0, bytesArray.Length);
                            writeStream.Flush();
                            writeStream.Close();
                        }
                        else
                        {

                            int chunkSize = 65000;
                            byte[] buffer = new byte[chunkSize];


                            while (true)
                            {
                                int bytesRead = response.FileByteStream.Read(buffer, 0, chunkSize);
                                if (bytesRead == 0)
                                {
                                    // that's all the data
                                    break;
                                }
                                // read some bytes, let's write them to the file
                                writeStream.Write(buffer, 0, bytesRead);
                            }
                        }
                    }
                }
                
                objWcfClient.Abort();
                objWcfClient.Close();
                reqDownload = null;
                objWcfClient = null;
                response = null;

                // MyFiles.xml sits in the Config folder next to the service assembly.
                string strMyFilesPath = new FileInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).DirectoryName + "\\Config\\MyFiles.xml";

                // The load, edit and save of MyFiles.xml and the update that follows happen under
                // the same lock as the list files, so two threads never rewrite it at once.
                lock (objListLock)
                {
                    XElement myFiles = null;
                    myFiles=LoadXElementUsingFileStream(strMyFilesPath);

                    // Only files listed in MyFiles.xml (when it loads) get their size and date
                    // recorded; every downloaded file is marked finished.
                    var selItems = (myFiles ?? new XElement("MyFiles")).Elements("FileItem")
                         .Where(el => ((string)el.Element("FileName")) == strPath);

                    // selItems is a deferred query, evaluated again by Count, First and foreach.
                    // It can only match when myFiles loaded, so myFiles is not null at the Save
                    // below.
                    if (selItems.Count() > 0)
                    {
                        selItems.First().SetElementValue("ModifiedDate", new FileInfo(strPath).LastWriteTime.ToString("ddMMyyyyHHmmss"));
                        myFiles.Save(strMyFilesPath);
                        string strFileId = string.Empty;
                        // When several entries share the path, the last entry's FileID is used; a
                        // missing or non-numeric FileID makes int.Parse throw into the catch.
                        foreach (XElement item in selItems)
                        {
                            strFileId = (string)item.Element("FileID");
                        }
                        long longFileSize = new FileInfo(strPath).Length;

                        // Rounds up to whole kilobytes: 1500 bytes becomes 1.46 and then 2; 0
                        // stays 0.
                        longFileSize = (long)Math.Ceiling(((decimal)longFileSize / 1024));//in KB
                    
                        //update file watcher
                        if (objDBWebService == null)
                        {
                            objDBWebService = new DBOperationsService();
                        }
                        objDBWebService.UpdateFileModified(FileWatcherUpdateTypes.FileDownloadModified, int.Parse(strFileId), int.Parse(objConf.GetConfigValue(objConf.ComputerID)), longFileSize, new FileInfo(strPath).LastWriteTime);

                        if (objDBWebService != null)
                        {
                            objDBWebService = null;
                        }

                    }
                }
                //update as download finished

                if (objDBWebService == null)
                {
                    objDBWebService = new DBOperationsService();
                }
                // Runs for every successful download, whether or not the file is listed in
                // MyFiles.xml.
                objDBWebService.UpdateFileUpload(intFileUploadID, strPath, ds.Tables[0].Rows[0]["ServerPath"].ToString(), ds.Tables[0].Rows[0]["TransitUploadPath"].ToString());

                if (objDBWebService != null)
                {
                    objDBWebService = null;
                }


                lock (objListLock)
                {
                    if (File.Exists(strUploadStreamStartedPath))
                    {
                        string strFileRead = File.ReadAllText(strUploadStreamStartedPath);
                        if (strFileRead.Trim().Length > 0)
                        {
                            // Removes this ID and any duplicates of it: "12,15,12," becomes
                            // ["12","15","12"], then ["12","15"], then ["15"], and is written back
                            // as "15,".
                            strFileRead = strFileRead.Substring(0, strFileRead.Length - 1);
                            List<string> lststr = strFileRead.Split(',').ToList();
                            lststr = lststr.Where(s=>!string.IsNullOrWhiteSpace(s)).Distinct().ToList();
                            lststr.Remove(intFileUploadID.ToString());

                            // An empty list is written as an empty file instead of a lone comma.
                            if (lststr.Count == 0)
                            {
                                File.WriteAllText(strUploadStreamStartedPath, "");
                            }
                            else
                            {
                                File.WriteAllText(strUploadStreamStartedPath, lststr.Aggregate((a, x) => a + "," + x)+",");
                            }
                        }
                    }
                }

            }
            catch (Exception)
            {
                // Any failure in download, file writing or status updates puts the ID on the
                // pending list for the next poll to report.
                if (objWcfClient != null) objWcfClient.Abort();
                lock (objListLock) File.AppendAllText(strPendingStreamPath, intFileUploadID + ",");
            }

        }

        /// <summary>
        /// The folder and the candidate are both resolved to full paths, so ".." segments count.
        /// For a root of C:\d\EltaTo, C:\d\EltaTo\a.txt passes and C:\d\EltaToX\a.txt fails because
        /// a separator is added after the root. A FileName with no leading separator, such as
        /// "a.txt", gives C:\d\EltaToa.txt and fails. The comparison ignores case.
        /// </summary>
        private static bool IsWithinFolder(string strFolder, string strCandidate)
        {
            string strRoot = Path.GetFullPath(strFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string strFull = Path.GetFullPath(strCandidate).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            return string.Equals(strFull, strRoot, StringComparison.OrdinalIgnoreCase)
                || strFull.StartsWith(strRoot + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Copies the rest of the stream into memory and returns it as one array.
        /// </summary>
        public static byte[] StreamToByteArray(System.IO.Stream input)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                input.CopyTo(ms);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Returns null after logging when the file cannot be opened or parsed. The file is opened
        /// with FileShare.ReadWrite so other handles on it do not block the load.
        /// </summary>
        protected XElement LoadXElementUsingFileStream(string strPath)
        {
            XElement myFiles = null;
            try
            {
                using (FileStream fileStream = new FileStream(strPath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
                {
                    myFiles = XElement.Load(fileStream);
                }
            }
            catch (Exception ex)
            {
                if (objDBWebService == null)
                {
                    objDBWebService = new DBOperationsService();
                }
                // Logs through the shared field, which both the polling thread and download
                // threads use.
                objDBWebService.LogError(PageName, "LoadXElementUsingFileStream", ex.Message.ToString(), Convert.ToInt32(objConf.GetConfigValue(objConf.ComputerID)), Convert.ToInt32(objConf.GetConfigValue(objConf.UserID)));

                if (objDBWebService != null)
                {
                    objDBWebService = null;
                }
            }

            return myFiles;
        }
        
    }
}
