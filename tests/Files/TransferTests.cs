/*
 * Walks the download-request and upload queues of one computer through FilesLogic, and after each
 * step asserts which entry the queue hands out next. An entry leaves the queue when its stream
 * starts or when it is processed, and comes back when its stream fails. The order of calls in each
 * test is therefore the scenario itself. FirstID reads the first ID of a result, or 0 when the
 * queue is empty.
 */
using System;
using System.Data;
using System.Linq;
using BusinessLogic;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Download requests and uploads through FilesLogic, as the services and the web service stand-in
    /// use them: queued, taken one at a time, streamed, finished or failed.
    /// </summary>
    public class TransferTests
    {
        static int FirstID(DataSet ds, string strColumn)
        {
            return ds.Tables[0].Rows.Count == 0 ? 0 : Convert.ToInt32(ds.Tables[0].Rows[0][strColumn]);
        }

        [Fact]
        public void FileRequests_AreTakenInTurnStreamedProcessedAndRead()
        {
            int intComputerID = FileTests.NewComputer()[1];
            FilesLogic objFiles = new FilesLogic();
            // The three requests differ only in how they are inserted: plain, temp and
            // shared-file. The first one inserted is the first one handed out.
            int intFirst = FirstID(objFiles.InsertFileRequest(intComputerID, @"C:\Base\EltaTo\a.txt", @"T:\a", false, 0, false, 10), "FileRequestID");
            int intTemp = FirstID(objFiles.InsertFileRequest_Temp(intComputerID, @"C:\Base\EltaTo\b.txt", @"T:\b", false, 0, false, 10), "FileRequestID");
            int intShared = FirstID(objFiles.InsertFileRequest_ShareFile(intComputerID, @"C:\Base\EltaTo\c.txt", @"T:\c", false, 0, false, 10), "FileRequestID");
            Assert.Equal(intFirst, FirstID(objFiles.GetTopFileRequest(intComputerID), "FileRequestID"));

            // Once its stream has started, a request is no longer handed out, so the temp request
            // comes next.
            objFiles.UpdateBSDownloadStreamStarted(intFirst);
            Assert.Equal(intFirst, FirstID(objFiles.GetFileAfterStreamStarted(intFirst), "FileRequestID"));
            Assert.Equal(intTemp, FirstID(objFiles.GetTopFileRequest(intComputerID), "FileRequestID"));
            // Takes a comma-separated list of request IDs. Failing them puts both back in the
            // queue, and the first request is no longer found as started.
            objFiles.UpdateBSDownloadStreamFailed(intFirst + "," + intTemp);
            Assert.Equal(intFirst, FirstID(objFiles.GetTopFileRequest(intComputerID), "FileRequestID"));
            Assert.Empty(objFiles.GetFileAfterStreamStarted(intFirst).Tables[0].Rows);

            // Nothing is returned for processing until UpdateFileRequest has recorded a result.
            Assert.Empty(objFiles.GetFileAfterProcessing(intFirst).Tables[0].Rows);
            // Status 1 stores the file's bytes; status 3, below, stores an error message instead.
            objFiles.UpdateFileRequest(1, intFirst, new byte[] { 1, 2, 3 }, "");
            Assert.Equal(new byte[] { 1, 2, 3 }, objFiles.GetFileAfterProcessing(intFirst).Tables[0].Rows[0]["Attachment"]);
            objFiles.UpdateFileRequest(3, intTemp, null, "disk error");
            Assert.Equal("disk error", objFiles.GetFileAfterProcessing(intTemp).Tables[0].Rows[0]["ErrorMessage"]);
            // With the first two requests processed, the shared request comes next.
            Assert.Equal(intShared, FirstID(objFiles.GetTopFileRequest(intComputerID), "FileRequestID"));

            objFiles.UpdateFileRequestWhenBSOff(intShared);
            DataRow objRow = objFiles.GetParticularFileRequestDetails(intShared).Tables[0].Rows[0];
            // BSOff is set by the call just made, FromShared comes from the shared-file insert,
            // and RequestType reads 3.
            Assert.Equal(new object[] { true, true, 3 }, new[] { objRow["BSOff"], objRow["FromShared"], objRow["RequestType"] });
            // The status is applied to each ID in the list, and the two-argument call sets 5 on
            // the temp request. FetchRequests then returns the three requests in insert order.
            objFiles.UpdateFileDownloadStatus(2, 0, intFirst + "," + intShared);
            objFiles.UpdateFileDownloadStatus(5, intTemp);
            Assert.Equal(new[] { 2, 5, 2 }, objFiles.FetchRequests(intComputerID).Tables[0].Rows.Cast<DataRow>().Select(r => (int)r["DownloadStatus"]).ToArray());
        }

        [Fact]
        public void FileUploads_AreTakenInTurnStreamedFinishedOrFailed()
        {
            int intComputerID = FileTests.NewComputer()[1];
            FilesLogic objFiles = new FilesLogic();
            // The sixth argument is 1 here and 0 for the third upload. The third upload is not
            // handed out until UpdateFileAvailableOnServer is called on it.
            int intFile = FirstID(objFiles.InsertFileUpload(intComputerID, @"\docs\a.txt", null, true, false, 1, @"S:\a.txt", @"T:\a.txt", 0, 10), "FileUploadID");
            int intFolder = FirstID(objFiles.InsertFileUpload(intComputerID, @"\docs", null, false, false, 0, "", "", 0, 0), "FileUploadID");
            int intNotOnServer = FirstID(objFiles.InsertFileUpload(intComputerID, @"\b.txt", null, true, false, 0, @"S:\b.txt", @"T:\b.txt", 0, 10), "FileUploadID");

            DataRow objRow = objFiles.GetTopFileUpload(intComputerID).Tables[0].Rows[0];
            Assert.Equal(new object[] { intFile, @"\docs\a.txt", "True", @"S:\a.txt", @"T:\a.txt" },
                new object[] { objRow["FileUploadID"], objRow["FileName"], objRow["IsFile"].ToString(), objRow["ServerPath"], objRow["TransitUploadPath"] });
            // A started upload leaves the queue, so the folder comes next.
            objFiles.UpdateBSUploadStreamStarted(intFile);
            Assert.Equal(intFolder, FirstID(objFiles.GetTopFileUpload(intComputerID), "FileUploadID"));
            // Status 1 with the local path processes the folder. The queue is then empty, because
            // the third upload is not yet marked as on the server.
            objFiles.UpdateFileUpload(1, intFolder, @"C:\Base\EltaTo\docs", null);
            Assert.Equal(0, FirstID(objFiles.GetTopFileUpload(intComputerID), "FileUploadID"));
            // Failing the stream puts the file back in the queue.
            objFiles.UpdateBSUploadStreamFailed(intFile.ToString());
            Assert.Equal(intFile, FirstID(objFiles.GetTopFileUpload(intComputerID), "FileUploadID"));
            // Completing the file's stream takes it out of the queue. Marking the third upload as
            // available on the server lets that one be handed out.
            objFiles.UpdateStreamComplete(intFile);
            objFiles.UpdateFileAvailableOnServer(intNotOnServer);
            Assert.Equal(intNotOnServer, FirstID(objFiles.GetTopFileUpload(intComputerID), "FileUploadID"));
            // Status 3 records the error message and takes the last entry out of the queue.
            objFiles.UpdateFileUpload(3, intNotOnServer, "", "disk full");
            Assert.Equal(0, FirstID(objFiles.GetTopFileUpload(intComputerID), "FileUploadID"));

            // A completed stream reads back as StreamStatus 2.
            Assert.Equal(2, objFiles.GetFileUploadStatus(intFile).Tables[0].Rows[0]["StreamStatus"]);
            Assert.Equal(true, objFiles.GetFileUploadStatus(intFolder).Tables[0].Rows[0]["UploadProcessed"]);
            Assert.Equal("disk full", objFiles.GetFileUploadStatus(intNotOnServer).Tables[0].Rows[0]["ErrorMessage"]);
        }
    }
}
