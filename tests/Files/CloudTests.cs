/*
 * Exercises the S3-backed cloud storage end to end: files and folders are written through
 * AmazonCloudStorage, and then the bucket is listed directly to see which keys exist. A local path
 * under a base folder becomes a key below "Production/", with backslashes turned into slashes.
 * Each test therefore works in a fresh GUID-named folder and lists only that prefix. The
 * FilesLogic tests first create file rows through InsertFile, then check both the bucket and the
 * rows after the cloud updates.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Amazon;
using Amazon.S3;
using Amazon.S3.Model;
using BusinessLogic;
using DataAccess;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The cloud jobs: AmazonCloudStorage's S3 calls and FilesLogic's cloud updates, checked on the
    /// S3 stand-in by listing its objects.
    /// </summary>
    public class CloudTests
    {
        /// <summary>
        /// Base folder that is cut from the front of each local path before the path becomes a key.
        /// </summary>
        const string strCloudPath = @"C:\Base\EltaTo";

        /// <summary>
        /// The keys in the stand-in's bucket under the prefix.
        /// </summary>
        static string[] Keys(string strPrefix)
        {
            // Builds its own client from InitializationAccess's credentials and bucket name, so
            // the listing reads the bucket directly rather than through the class under test.
            InitializationAccess objInit = new InitializationAccess();
            // Keys are sorted ordinally so the asserts can compare whole arrays in a fixed order,
            // for example "g/" before "g/x.txt".
            using (AmazonS3Client objClient = new AmazonS3Client(objInit.AWS_ACCESS_KEY, objInit.AWS_SECRET_KEY, RegionEndpoint.USEast1))
                return objClient.ListObjects(new ListObjectsRequest { BucketName = objInit.strBucketName, Prefix = strPrefix })
                    .S3Objects.Select(o => o.Key).OrderBy(k => k, StringComparer.Ordinal).ToArray();
        }

        [Fact]
        public void AmazonCloudStorage_UploadsDownloadsChecksRenamesAndDeletesFiles()
        {
            // A new folder on each run keeps keys left by earlier runs out of the listing.
            string strFolder = Guid.NewGuid().ToString("N");
            string strFull = strCloudPath + @"\" + strFolder + @"\";
            // The expected key prefix: strCloudPath + "\abc\a.txt" is expected to appear as
            // "Production/abc/a.txt".
            string strPrefix = "Production/" + strFolder + "/";
            string strTransit = Path.Combine(TestSupport.NewTempDir(), "b.txt");
            File.WriteAllText(strTransit, "from a path");
            AmazonCloudStorage objCloud = new AmazonCloudStorage();

            // Three upload routes (a stream, a file on disk and a byte array) must each land as a
            // plain key under the same prefix.
            objCloud.UploadFileWithStream(0, strFull + "a.txt", strCloudPath, new MemoryStream(new byte[] { 1, 2, 3 }));
            objCloud.UploadFileUsingFilePath(0, strFull + "b.txt", strCloudPath, strTransit);
            objCloud.UploadFileFromMobile(0, strFull + "c.txt", strCloudPath, new byte[] { 4 });
            Assert.Equal(new[] { strPrefix + "a.txt", strPrefix + "b.txt", strPrefix + "c.txt" }, Keys(strPrefix));
            Assert.Equal(new byte[] { 1, 2, 3 }, objCloud.DownloadFile(0, strFull + "a.txt", strCloudPath));
            Assert.Equal("from a path", System.Text.Encoding.UTF8.GetString(objCloud.DownloadFile(0, strFull + "b.txt", strCloudPath)));
            // A key that does not exist downloads as an empty array rather than throwing.
            Assert.Empty(objCloud.DownloadFile(0, strFull + "x.txt", strCloudPath));

            // Only the exact key counts: a longer key "a.txt" does not count for "a.tx".
            Assert.True(objCloud.IsFileExistsInCloud(strFull + "a.txt", strCloudPath));
            Assert.False(objCloud.IsFileExistsInCloud(strFull + "a.tx", strCloudPath));
            Assert.False(objCloud.IsFileExistsInCloud(strFull + "x.txt", strCloudPath));

            // RenameFile keeps the content: d.txt later downloads the bytes that were written to
            // a.txt.
            objCloud.RenameFile(0, strFull + "a.txt", strFull + "d.txt", strCloudPath);
            objCloud.DeleteFile(0, strFull + "b.txt", strCloudPath);
            Assert.Equal(new[] { strPrefix + "c.txt", strPrefix + "d.txt" }, Keys(strPrefix));
            Assert.Equal(new byte[] { 1, 2, 3 }, objCloud.DownloadFile(0, strFull + "d.txt", strCloudPath));
        }

        [Fact]
        public void AmazonCloudStorage_CreatesRenamesAndDeletesFolders()
        {
            string strFolder = Guid.NewGuid().ToString("N");
            string strFull = strCloudPath + @"\" + strFolder + @"\";
            string strPrefix = "Production/" + strFolder + "/";
            AmazonCloudStorage objCloud = new AmazonCloudStorage();

            // An empty folder is stored as a key ending in "/", which is why "g/" appears after
            // the rename.
            objCloud.CreateFolder(0, strFull + "f", strCloudPath);
            objCloud.UploadFileFromMobile(0, strFull + @"f\x.txt", strCloudPath, new byte[] { 5 });
            // fx.txt shares the leading "f" with the folder's name but sits beside the folder. The
            // asserts show that rename and delete touch only keys under "f/" or "g/" and leave
            // fx.txt in place.
            objCloud.UploadFileFromMobile(0, strFull + "fx.txt", strCloudPath, new byte[] { 6 });
            objCloud.RenameFolder(0, strFull + "f", strFull + "g", strCloudPath);
            Assert.Equal(new[] { strPrefix + "fx.txt", strPrefix + "g/", strPrefix + "g/x.txt" }, Keys(strPrefix));
            objCloud.DeleteFolder(0, strFull + "g", strCloudPath);
            Assert.Equal(new[] { strPrefix + "fx.txt" }, Keys(strPrefix));
        }

        [Fact]
        public void RemoveFileFromCloudForCloudUser_FileAndFolderLeaveTheBucket()
        {
            // NewComputer returns UserID and ComputerID, so arrIDs[1] is the computer that owns
            // the rows.
            int[] arrIDs = FileTests.NewComputer();
            FilesLogic objFiles = new FilesLogic();
            // Three records: the folder docs, then docs\a.txt, then b.txt. The FileIDs come back
            // in record order, so arrFileIDs is [docs, a.txt, b.txt].
            DataSet ds = objFiles.InsertFile(1, @"1*C:\Base\docs*0*03/04/2026 05:06:07*0?2*C:\Base\docs\a.txt*1*03/04/2026 05:06:07*1?3*C:\Base\b.txt*1*03/04/2026 05:06:07*1", arrIDs[1], @"C:\Base", 1, false);
            int[] arrFileIDs = ds.Tables[0].Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["FileID"])).ToArray();
            foreach (int intFileID in arrFileIDs)
                objFiles.UpdateAvailableOnCloud(intFileID, true);
            Assert.Equal(true, objFiles.GetFileDetails(arrFileIDs[1]).Tables[0].Rows[0]["AvailableOnCloud"]);
            // The cloud user's copies, as shared from another (owner) computer.
            int intOwnerID = new Random().Next(100000, 900000);
            // Key path of the cloud user's copies: the computer ID, a fixed shared-root segment,
            // then the owner ID. The owner ID is drawn at random so runs do not share keys. With
            // an empty base path the keys are "Production" + this path.
            string strPath = "/" + arrIDs[1] + "/20ABC855-AC95-4B43-91A7-39E5EF0A8F10_SHAREDFOLDERROOT/" + intOwnerID + "/";
            AmazonCloudStorage objCloud = new AmazonCloudStorage();
            objCloud.CreateFolder(0, strPath + "docs", "");
            foreach (string strName in new[] { "docs/a.txt", "b.txt" })
                objCloud.UploadFileFromMobile(0, strPath + strName, "", new byte[] { 1 });
            string strPrefix = "Production" + strPath;

            // Removing the b.txt row deletes only that key; the docs folder key and its file stay.
            objFiles.RemoveFileFromCloudForCloudUser(arrFileIDs[2], intOwnerID);
            Assert.Equal(new[] { strPrefix + "docs/", strPrefix + "docs/a.txt" }, Keys(strPrefix));
            // Removing the folder row deletes its key and every key under it. It also clears
            // AvailableOnCloud on the file row inside the folder, which was set to true above.
            objFiles.RemoveFileFromCloudForCloudUser(arrFileIDs[0], intOwnerID);
            Assert.Empty(Keys(strPrefix));
            Assert.Equal(false, objFiles.GetFileDetails(arrFileIDs[1]).Tables[0].Rows[0]["AvailableOnCloud"]);
        }

        [Fact]
        public void TransferFilesFromCloudToBaseSystem_QueuesUploadsAndMovesTheRows_UpdateBFPathMovesThemAgain()
        {
            int[] arrIDs = FileTests.NewComputer(@"cloud\u1");
            FilesLogic objFiles = new FilesLogic();
            objFiles.InsertFile(1, @"1*cloud\u1\EltaTo\docs*0*03/04/2026 05:06:07*0?2*cloud\u1\EltaTo\docs\a.txt*3*03/04/2026 05:06:07*1", arrIDs[1], @"cloud\u1", 1, false);

            DataTable dt = objFiles.TransferFilesFromCloudToBaseSystem(arrIDs[1], @"C:\Base", @"S:\store", @"T:\transit", @"cloud\u1").Tables[0];

            Assert.Equal(new[] { @"\docs", @"\docs\a.txt" }, dt.Rows.Cast<DataRow>().Select(r => r["FileName"].ToString()).ToArray());
            Assert.Equal(new object[] { @"S:\store\docs\a.txt", @"T:\transit\docs\a.txt" }, new[] { dt.Rows[1]["ServerPath"], dt.Rows[1]["TransitUploadPath"] });
            // The folder's upload is the first one the queue hands out.
            Assert.Equal(dt.Rows[0]["FileUploadID"], objFiles.GetTopFileUpload(arrIDs[1]).Tables[0].Rows[0]["FileUploadID"]);
            DataTable dtFiles = objFiles.FetchFiles(1, arrIDs[1], arrIDs[0]).Tables[0];
            // The file rows themselves now sit under the new base path, C:\Base\EltaTo.
            Assert.Equal(new[] { @"C:\Base\EltaTo\docs", @"C:\Base\EltaTo\docs\a.txt" }, dtFiles.Rows.Cast<DataRow>().Select(r => r["FileName"].ToString()).ToArray());

            // Rebases the rows a second time: FileName, FolderPath and EltaToPath all switch from
            // C:\Base to E:\New.
            objFiles.UpdateBFPathForCloudUser(@"E:\New", arrIDs[1]);
            DataRow objRow = objFiles.GetFileDetails(Convert.ToInt32(dtFiles.Rows[1]["FileID"])).Tables[0].Rows[0];
            Assert.Equal(new object[] { @"E:\New\EltaTo\docs\a.txt", @"E:\New\EltaTo\docs", @"E:\New" }, new[] { objRow["FileName"], objRow["FolderPath"], objRow["EltaToPath"] });
        }
    }
}
