-- EltaTo database, part 2: files, shared folder paths, file requests (downloads), file uploads and
-- delete requests. MariaDB SQL; loaded after 01_Users.sql with `mysql EltaTo < 02_Files.sql`.
-- Each procedure parameter p_X is the SqlClient parameter @X; a parameter not sent arrives as NULL.
-- Paths are kept as the computers send them, with "\" between folders.

-- FileName is the full path as the computer sent it; FolderPath its parent folder.
CREATE TABLE IF NOT EXISTS Files (
    FileID INT AUTO_INCREMENT PRIMARY KEY,
    ComputerID INT,
    FileName VARCHAR(1000),
    FolderPath VARCHAR(1000),
    FileSize BIGINT,
    ModifiedDate DATETIME,
    EltaToPath VARCHAR(1000),
    IsFile TINYINT(1),
    AvailableOnCloud TINYINT(1) NOT NULL DEFAULT 0,
    IsDeleted TINYINT(1) NOT NULL DEFAULT 0,
    CreatedDate DATETIME,
    KEY IX_Files_ComputerID (ComputerID)
);

CREATE TABLE IF NOT EXISTS SharedFolderPaths (
    SharedFolderPathID INT AUTO_INCREMENT PRIMARY KEY,
    ComputerID INT,
    SharedFolderPath VARCHAR(1000),
    CreatedDate DATETIME
);

-- A download request: the computer FromComputerID sends the file FilePath to the server.
-- RequestType is the insert's query type (1 plain, 2 temp, 3 shared file).
-- StreamStatus: 0 waiting, 1 stream started, 3 stream failed (taken again).
CREATE TABLE IF NOT EXISTS FileRequests (
    FileRequestID INT AUTO_INCREMENT PRIMARY KEY,
    RequestType INT NOT NULL DEFAULT 1,
    FromComputerID INT,
    FilePath VARCHAR(1000),
    TransitDownloadPath VARCHAR(1000),
    RequestProcessed TINYINT(1) NOT NULL DEFAULT 0,
    FileID INT,
    FromCloud TINYINT(1) NOT NULL DEFAULT 0,
    FileSize BIGINT,
    DownloadStatus INT NOT NULL DEFAULT 0,
    FromShared TINYINT(1) NOT NULL DEFAULT 0,
    Attachment LONGBLOB,
    ErrorMessage VARCHAR(1000),
    StreamStatus INT NOT NULL DEFAULT 0,
    BSOff TINYINT(1) NOT NULL DEFAULT 0,
    CreatedDate DATETIME,
    ProcessedDate DATETIME,
    KEY IX_FileRequests_FromComputerID (FromComputerID)
);

-- An upload to the computer ToComputerID; FileName is relative to its "<EltaToPath>\EltaTo".
-- AvailableOnServer: 1 = the file's bytes are on the server (folders need none).
-- StreamStatus: 0 waiting, 1 stream started, 2 stream complete, 3 stream failed (taken again).
CREATE TABLE IF NOT EXISTS FileUploads (
    FileUploadID INT AUTO_INCREMENT PRIMARY KEY,
    ToComputerID INT,
    FileName VARCHAR(500),
    Attachment LONGBLOB,
    IsFile TINYINT(1),
    UploadProcessed TINYINT(1) NOT NULL DEFAULT 0,
    AvailableOnServer INT NOT NULL DEFAULT 0,
    ServerPath VARCHAR(1000),
    TransitUploadPath VARCHAR(1000),
    CloudStorage INT NOT NULL DEFAULT 0,
    FileSize BIGINT,
    StreamStatus INT NOT NULL DEFAULT 0,
    ErrorMessage VARCHAR(1000),
    CreatedDate DATETIME,
    ProcessedDate DATETIME,
    KEY IX_FileUploads_ToComputerID (ToComputerID)
);

-- A file the computer ComputerID has to delete; IsDeleted once it has.
CREATE TABLE IF NOT EXISTS FileDeleteRequests (
    FileDeleteRequestID INT AUTO_INCREMENT PRIMARY KEY,
    ComputerID INT,
    FileID INT,
    FilePath VARCHAR(1000),
    IsFile TINYINT(1),
    IsDeleted TINYINT(1) NOT NULL DEFAULT 0,
    CreatedDate DATETIME,
    DeletedDate DATETIME
);

DELIMITER $$

-- The parent folder of a path: "C:\a\b.txt" gives "C:\a".
CREATE OR REPLACE FUNCTION ufn_ParentPath(p_Path VARCHAR(1000)) RETURNS VARCHAR(1000) DETERMINISTIC
BEGIN
    RETURN IF(LOCATE('\\', p_Path) = 0, '', LEFT(p_Path, CHAR_LENGTH(p_Path) - CHAR_LENGTH(SUBSTRING_INDEX(p_Path, '\\', -1)) - 1));
END$$

-- Renames a file row (by FileID, else by its old path) and, for a folder, every row under it.
CREATE OR REPLACE PROCEDURE usp_Files_RenamePath(p_ComputerID INT, p_FileID INT, p_OldFullPath VARCHAR(1000),
    p_NewFullPath VARCHAR(1000), p_IsFile TINYINT(1))
BEGIN
    DECLARE v_ComputerID INT DEFAULT COALESCE(NULLIF(p_ComputerID, 0), (SELECT ComputerID FROM Files WHERE FileID = p_FileID));
    UPDATE Files SET FileName = p_NewFullPath, FolderPath = ufn_ParentPath(p_NewFullPath)
    WHERE IsDeleted = 0 AND IF(IFNULL(p_FileID, 0) > 0, FileID = p_FileID, ComputerID = v_ComputerID AND FileName = p_OldFullPath);
    IF NOT p_IsFile THEN
        UPDATE Files SET FileName = CONCAT(p_NewFullPath, SUBSTRING(FileName, CHAR_LENGTH(p_OldFullPath) + 1)),
            FolderPath = CONCAT(p_NewFullPath, SUBSTRING(FolderPath, CHAR_LENGTH(p_OldFullPath) + 1))
        WHERE ComputerID = v_ComputerID AND IsDeleted = 0 AND LEFT(FileName, CHAR_LENGTH(p_OldFullPath) + 1) = CONCAT(p_OldFullPath, '\\');
    END IF;
END$$

-- Stores the rows of tvp_dtFiles (tmpID, FileName, ComputerID, FileSize, FileModifiedDate, EltaToPath,
-- FolderPath, IsFile) and lists them with their FileIDs in tmp_StoredFiles. A live row of the same
-- computer and path is kept (its size and date taken over when p_Overwrite); a new path is inserted
-- when p_Store. FolderPath is taken from the path, as for the watcher's rows (the one sent is the
-- web server's reading of it). p_Shared: FileName is "<parent folder's FileID><path below the owner folder>", and
-- the file goes into that parent folder, on its computer.
CREATE OR REPLACE PROCEDURE usp_Files_StoreList(p_Shared TINYINT(1), p_Store INT, p_Overwrite TINYINT(1))
BEGIN
    DECLARE v_Done, v_TmpID, v_ComputerID, v_IsFile, v_FileID, v_ParentID INT DEFAULT 0;
    DECLARE v_Name, v_Base, v_Folder VARCHAR(1000);
    DECLARE v_Size BIGINT;
    DECLARE v_Date DATETIME;
    DECLARE cur CURSOR FOR SELECT c1, c2, c3, c4, c5, c6, c7, c8 FROM tvp_dtFiles;
    DECLARE CONTINUE HANDLER FOR NOT FOUND SET v_Done = 1;
    CREATE OR REPLACE TEMPORARY TABLE tmp_StoredFiles (tmpID INT, FileID INT, FileName VARCHAR(1000));
    OPEN cur;
    read_loop: LOOP
        FETCH cur INTO v_TmpID, v_Name, v_ComputerID, v_Size, v_Date, v_Base, v_Folder, v_IsFile;
        IF v_Done THEN LEAVE read_loop; END IF;
        IF p_Shared THEN
            SET v_ParentID = CAST(SUBSTRING_INDEX(v_Name, '\\', 1) AS SIGNED);
            IF EXISTS (SELECT 1 FROM Files WHERE FileID = v_ParentID) THEN
                SELECT ComputerID, EltaToPath, FileName INTO v_ComputerID, v_Base, v_Folder FROM Files WHERE FileID = v_ParentID;
                SET v_Name = CONCAT(v_Folder, '\\', SUBSTRING_INDEX(v_Name, '\\', -1));
            END IF;
        END IF;
        SET v_FileID = (SELECT MAX(FileID) FROM Files WHERE ComputerID = v_ComputerID AND FileName = v_Name AND IsDeleted = 0);
        IF v_FileID IS NOT NULL AND p_Overwrite THEN
            UPDATE Files SET FileSize = v_Size, ModifiedDate = v_Date, IsFile = v_IsFile WHERE FileID = v_FileID;
        ELSEIF v_FileID IS NULL AND p_Store THEN
            INSERT INTO Files (ComputerID, FileName, FolderPath, FileSize, ModifiedDate, EltaToPath, IsFile, CreatedDate)
            VALUES (v_ComputerID, v_Name, ufn_ParentPath(v_Name), v_Size, v_Date, v_Base, v_IsFile, NOW());
            SET v_FileID = LAST_INSERT_ID();
        END IF;
        INSERT INTO tmp_StoredFiles VALUES (v_TmpID, v_FileID, v_Name);
    END LOOP;
    CLOSE cur;
END$$

-- FilesLogic.InsertFile: QT 1 a computer's files and folders, QT 3 a file created in a shared
-- owner folder (007). @InsertIntoFilestbl 1 (or not sent) stores new paths, 0 only looks them up;
-- @OverwriteExistingFile 1 takes the size and date over into an existing row.
-- Returns tmpID, FileID, FileName per record (FileID NULL for a path neither found nor stored).
CREATE OR REPLACE PROCEDURE usp_Insert_Files(p_QueryType INT, p_dtFiles INT, p_InsertIntoFilestbl INT, p_OverwriteExistingFile TINYINT(1))
BEGIN
    IF p_QueryType IN (1, 3) THEN
        CALL usp_Files_StoreList(p_QueryType = 3, IFNULL(p_InsertIntoFilestbl, 1), IFNULL(p_OverwriteExistingFile, 0));
        SELECT tmpID, FileID, FileName FROM tmp_StoredFiles;
    END IF;
END$$

-- QT 1: the full list of a computer's files: new paths are added, known ones take the size and
-- date sent, and the computer's rows missing from the list are marked deleted.
CREATE OR REPLACE PROCEDURE usp_Insert_OneTimeSyncFiles(p_QueryType INT, p_dtFiles INT)
BEGIN
    IF p_QueryType = 1 THEN
        CALL usp_Files_StoreList(0, 1, 1);
        UPDATE Files SET IsDeleted = 1
        WHERE IsDeleted = 0 AND ComputerID IN (SELECT c3 FROM tvp_dtFiles)
            AND FileID NOT IN (SELECT FileID FROM tmp_StoredFiles);
        SELECT tmpID, FileID, FileName FROM tmp_StoredFiles;
    END IF;
END$$

-- 1 a computer's files (FileID, FileName, ModifiedDate as "ddMMyyyyHHmmss" as MyFiles.xml keeps
-- it, FileSize in KB), 2 the files of all the user's computers, 3 the files in FolderPath,
-- 5 the same for the computer's owner UserID, 6 one file, 7 one file even if deleted,
-- 8 the computer's folders stored as shared folder paths, 9 the files in the comma list FileIDs.
CREATE OR REPLACE PROCEDURE usp_Select_Files(p_QueryType INT, p_ComputerID INT, p_UserID INT, p_FolderPath VARCHAR(1000),
    p_FileID INT, p_FileIDs TEXT)
BEGIN
    IF p_QueryType = 1 THEN
        SELECT FileID, FileName, DATE_FORMAT(ModifiedDate, '%d%m%Y%H%i%s') AS ModifiedDate, FileSize, IsFile
        FROM Files WHERE ComputerID = p_ComputerID AND IsDeleted = 0 ORDER BY FileID;
    ELSEIF p_QueryType = 2 THEN
        SELECT f.FileID, f.ComputerID, f.FileName, f.FolderPath, f.FileSize, f.ModifiedDate, f.IsFile, f.AvailableOnCloud
        FROM Files f JOIN UserComputerMap m ON m.ComputerID = f.ComputerID
        WHERE m.UserID = p_UserID AND f.IsDeleted = 0 ORDER BY f.FileID;
    ELSEIF p_QueryType = 3 THEN
        SELECT FileID, FileName, FolderPath, FileSize, ModifiedDate, IsFile, AvailableOnCloud
        FROM Files WHERE ComputerID = p_ComputerID AND FolderPath = p_FolderPath AND IsDeleted = 0 ORDER BY FileName;
    ELSEIF p_QueryType = 5 THEN
        SELECT f.FileID, f.FileName, f.FolderPath, f.FileSize, f.ModifiedDate, f.IsFile, f.AvailableOnCloud
        FROM Files f JOIN UserComputerMap m ON m.ComputerID = f.ComputerID AND m.UserID = p_UserID
        WHERE f.ComputerID = p_ComputerID AND f.FolderPath = p_FolderPath AND f.IsDeleted = 0 ORDER BY f.FileName;
    ELSEIF p_QueryType IN (6, 7) THEN
        SELECT FileID, ComputerID, FileName, FolderPath, FileSize, ModifiedDate, EltaToPath, IsFile, AvailableOnCloud, IsDeleted
        FROM Files WHERE FileID = p_FileID AND (p_QueryType = 7 OR IsDeleted = 0);
    ELSEIF p_QueryType = 8 THEN
        SELECT f.FileID, f.FileName, f.FolderPath, f.IsFile
        FROM Files f JOIN SharedFolderPaths s ON s.ComputerID = f.ComputerID AND s.SharedFolderPath = f.FileName
        WHERE f.ComputerID = p_ComputerID AND f.IsFile = 0 AND f.IsDeleted = 0 ORDER BY f.FileID;
    ELSEIF p_QueryType = 9 THEN
        SELECT FileID, ComputerID, FileName, FolderPath, FileSize, ModifiedDate, EltaToPath, IsFile, AvailableOnCloud
        FROM Files WHERE FIND_IN_SET(FileID, REPLACE(p_FileIDs, ' ', '')) > 0 ORDER BY FileID;
    END IF;
END$$

-- 1 sets the cloud flag; 2 takes a file (a folder with what is under it) off the cloud and returns
-- its row: IsFile, tocomputerid (its computer) and pathfromsharedfolder (the path below its
-- EltaToPath); 3 moves every file of the computer to the new EltaToPath; 4 records a modified file's
-- size (KB) and date (007, and 006 for a downloaded file); 5 the shared transfer SharedFileTransferID
-- (sent as @FileID) put its file at the receiving computer's cloud place ('\<ToComputerID>' + FullPath):
-- that computer's row of it ('<EltaToPath>\EltaTo' + FullPath) is on the cloud now, the owner's row
-- stays as it is; 6 a shared file changed on the computer
-- ComputerID: its size and date are taken and it is queued to the other side (ChangeType 1).
CREATE OR REPLACE PROCEDURE usp_Update_Files(p_QueryType INT, p_FileID INT, p_EltaToPath VARCHAR(500), p_ComputerID INT,
    p_AvailableOnCloud TINYINT(1), p_FileSize BIGINT, p_ModifiedDate DATETIME, p_EntryFrom INT)
BEGIN
    DECLARE v_FileName VARCHAR(1000);
    DECLARE v_ToComputerID INT;
    DECLARE v_EltaToPath VARCHAR(1000);
    DECLARE v_FileSize BIGINT;
    DECLARE v_ModifiedDate DATETIME;
    IF p_QueryType = 1 THEN
        UPDATE Files SET AvailableOnCloud = p_AvailableOnCloud WHERE FileID = p_FileID;
    ELSEIF p_QueryType = 2 THEN
        SET v_FileName = (SELECT FileName FROM Files WHERE FileID = p_FileID);
        UPDATE Files f JOIN Files t ON t.FileID = p_FileID AND t.ComputerID = f.ComputerID
        SET f.AvailableOnCloud = 0
        WHERE f.FileID = p_FileID OR (t.IsFile = 0 AND LEFT(f.FileName, CHAR_LENGTH(v_FileName) + 1) = CONCAT(v_FileName, '\\'));
        SELECT IsFile, ComputerID AS tocomputerid,
            IF(LEFT(FileName, CHAR_LENGTH(EltaToPath)) = EltaToPath, SUBSTRING(FileName, CHAR_LENGTH(EltaToPath) + 1), FileName) AS pathfromsharedfolder
        FROM Files WHERE FileID = p_FileID;
    ELSEIF p_QueryType = 3 THEN
        UPDATE Files
        SET FileName = IF(LEFT(FileName, CHAR_LENGTH(EltaToPath)) = EltaToPath, CONCAT(p_EltaToPath, SUBSTRING(FileName, CHAR_LENGTH(EltaToPath) + 1)), FileName),
            FolderPath = IF(LEFT(FolderPath, CHAR_LENGTH(EltaToPath)) = EltaToPath, CONCAT(p_EltaToPath, SUBSTRING(FolderPath, CHAR_LENGTH(EltaToPath) + 1)), FolderPath),
            EltaToPath = p_EltaToPath
        WHERE ComputerID = p_ComputerID;
    ELSEIF p_QueryType = 4 THEN
        UPDATE Files SET FileSize = p_FileSize, ModifiedDate = p_ModifiedDate
        WHERE FileID = p_FileID AND (IFNULL(p_ComputerID, 0) = 0 OR ComputerID = p_ComputerID);
    ELSEIF p_QueryType = 5 THEN
        SELECT t.ToComputerID, c.EltaToPath, CONCAT(IFNULL(c.EltaToPath, ''), '\\EltaTo', t.FullPath), f.FileSize, f.ModifiedDate
        INTO v_ToComputerID, v_EltaToPath, v_FileName, v_FileSize, v_ModifiedDate
        FROM SharedFilesTransfer t JOIN Computers c ON c.ComputerID = t.ToComputerID LEFT JOIN Files f ON f.FileID = t.OwnerFileID
        WHERE t.SharedFileTransferID = p_FileID;
        UPDATE Files SET AvailableOnCloud = 1, FileSize = v_FileSize, ModifiedDate = v_ModifiedDate
        WHERE ComputerID = v_ToComputerID AND FileName = v_FileName AND IsDeleted = 0;
        IF v_ToComputerID IS NOT NULL AND NOT EXISTS (SELECT 1 FROM Files WHERE ComputerID = v_ToComputerID AND FileName = v_FileName AND IsDeleted = 0) THEN
            INSERT INTO Files (ComputerID, FileName, FolderPath, FileSize, ModifiedDate, EltaToPath, IsFile, AvailableOnCloud, CreatedDate)
            VALUES (v_ToComputerID, v_FileName, ufn_ParentPath(v_FileName), v_FileSize, v_ModifiedDate, v_EltaToPath, 1, 1, NOW());
        END IF;
    ELSEIF p_QueryType = 6 THEN
        UPDATE Files SET FileSize = p_FileSize, ModifiedDate = p_ModifiedDate WHERE FileID = p_FileID;
        CALL usp_Insert_SharedFilesTransfer(1, p_FileID, p_ComputerID, 0, '', '', (SELECT IsFile FROM Files WHERE FileID = p_FileID), 0, 0, 1, NULL);
    END IF;
END$$

-- QT 1: stores a selective-sync folder path for a computer once (an empty path when none is sent).
CREATE OR REPLACE PROCEDURE usp_Insert_SharedFolderPath(p_QueryType INT, p_ComputerID INT, p_SharedFolderPath VARCHAR(1000))
BEGIN
    IF p_QueryType = 1 AND NOT EXISTS (SELECT 1 FROM SharedFolderPaths WHERE ComputerID = p_ComputerID
            AND SharedFolderPath = IFNULL(p_SharedFolderPath, '')) THEN
        INSERT INTO SharedFolderPaths (ComputerID, SharedFolderPath, CreatedDate) VALUES (p_ComputerID, IFNULL(p_SharedFolderPath, ''), NOW());
    END IF;
END$$

-- QT 1: the stored shared folder paths of a computer.
CREATE OR REPLACE PROCEDURE usp_Select_SharedFolderPath(p_QueryType INT, p_ComputerID INT)
BEGIN
    IF p_QueryType = 1 THEN
        SELECT SharedFolderPathID, ComputerID, SharedFolderPath FROM SharedFolderPaths
        WHERE ComputerID = p_ComputerID ORDER BY SharedFolderPathID;
    END IF;
END$$

-- QT 1 a download request, 2 a temp one, 3 one for a shared file; returns the FileRequestID.
CREATE OR REPLACE PROCEDURE usp_Insert_FileRequest(p_QueryType INT, p_FromComputerID INT, p_FilePath VARCHAR(1000),
    p_TransitDownloadPath VARCHAR(1000), p_RequestProcessed TINYINT(1), p_FileID INT, p_FromCloud TINYINT(1), p_FileSize BIGINT,
    p_DownloadStatus INT, p_FromShared TINYINT(1))
BEGIN
    IF p_QueryType IN (1, 2, 3) THEN
        INSERT INTO FileRequests (RequestType, FromComputerID, FilePath, TransitDownloadPath, RequestProcessed, FileID, FromCloud,
            FileSize, DownloadStatus, FromShared, CreatedDate)
        VALUES (p_QueryType, p_FromComputerID, p_FilePath, p_TransitDownloadPath, IFNULL(p_RequestProcessed, 0), p_FileID,
            IFNULL(p_FromCloud, 0), p_FileSize, IFNULL(p_DownloadStatus, 0), p_QueryType = 3 OR IFNULL(p_FromShared, 0), NOW());
        SELECT LAST_INSERT_ID() AS FileRequestID;
    END IF;
END$$

-- 1 the computer's next waiting request, 2 a request once processed (with its attachment),
-- 3 a request whose stream has started, 4 all requests of the computer, 5 one request in full
-- with its file's row.
CREATE OR REPLACE PROCEDURE usp_Select_FileRequests(p_QueryType INT, p_FileRequestID INT, p_ComputerID INT)
BEGIN
    IF p_QueryType = 1 THEN
        SELECT FileRequestID, RequestType, FromComputerID, FilePath, TransitDownloadPath, FileID, FromCloud, FileSize, DownloadStatus, FromShared
        FROM FileRequests WHERE FromComputerID = p_ComputerID AND RequestProcessed = 0 AND ErrorMessage IS NULL AND StreamStatus IN (0, 3)
        ORDER BY FileRequestID LIMIT 1;
    ELSEIF p_QueryType = 2 THEN
        SELECT FileRequestID, FilePath, TransitDownloadPath, FileID, FileSize, RequestProcessed, Attachment, ErrorMessage, DownloadStatus, BSOff
        FROM FileRequests WHERE FileRequestID = p_FileRequestID AND RequestProcessed = 1;
    ELSEIF p_QueryType = 3 THEN
        SELECT FileRequestID, FromComputerID, FilePath, TransitDownloadPath, FileID, FileSize, StreamStatus
        FROM FileRequests WHERE FileRequestID = p_FileRequestID AND StreamStatus = 1;
    ELSEIF p_QueryType = 4 THEN
        SELECT FileRequestID, RequestType, FilePath, TransitDownloadPath, RequestProcessed, FileID, FromCloud, FileSize, DownloadStatus,
            FromShared, ErrorMessage, StreamStatus, BSOff, CreatedDate
        FROM FileRequests WHERE FromComputerID = p_ComputerID ORDER BY FileRequestID;
    ELSEIF p_QueryType = 5 THEN
        SELECT r.FileRequestID, r.RequestType, r.FromComputerID, r.FilePath, r.TransitDownloadPath, r.RequestProcessed, r.FileID,
            r.FromCloud, r.FileSize, r.DownloadStatus, r.FromShared, r.Attachment, r.ErrorMessage, r.StreamStatus, r.BSOff,
            r.CreatedDate, r.ProcessedDate, f.FileName, f.ModifiedDate, f.IsFile
        FROM FileRequests r LEFT JOIN Files f ON f.FileID = r.FileID WHERE r.FileRequestID = p_FileRequestID;
    END IF;
END$$

-- Download requests: 1 processed with the attachment, 2 the base system is off, 3 processed with
-- an error, 4 stream started, 5 streams failed (FileRequestIDs), 6 DownloadStatus of one request or
-- of FileRequestIDs. Delete requests (only @FileDeleteRequestID sent): 7 the file was deleted.
CREATE OR REPLACE PROCEDURE usp_Update_FileRequest(p_QueryType INT, p_FileRequestID INT, p_Attachment LONGBLOB,
    p_ErrorMessage VARCHAR(1000), p_FileRequestIDs LONGTEXT, p_DownloadStatus INT, p_FileDeleteRequestID INT)
BEGIN
    IF p_QueryType = 1 THEN
        UPDATE FileRequests SET Attachment = p_Attachment, RequestProcessed = 1, ProcessedDate = NOW() WHERE FileRequestID = p_FileRequestID;
    ELSEIF p_QueryType = 2 THEN
        UPDATE FileRequests SET BSOff = 1 WHERE FileRequestID = p_FileRequestID;
    ELSEIF p_QueryType = 3 THEN
        UPDATE FileRequests SET ErrorMessage = IFNULL(p_ErrorMessage, ''), RequestProcessed = 1, ProcessedDate = NOW()
        WHERE FileRequestID = p_FileRequestID;
    ELSEIF p_QueryType = 4 THEN
        UPDATE FileRequests SET StreamStatus = 1 WHERE FileRequestID = p_FileRequestID;
    ELSEIF p_QueryType = 5 THEN
        UPDATE FileRequests SET StreamStatus = 3 WHERE FIND_IN_SET(FileRequestID, REPLACE(p_FileRequestIDs, ' ', '')) > 0;
    ELSEIF p_QueryType = 6 THEN
        UPDATE FileRequests SET DownloadStatus = p_DownloadStatus
        WHERE FileRequestID = p_FileRequestID OR FIND_IN_SET(FileRequestID, REPLACE(IFNULL(p_FileRequestIDs, ''), ' ', '')) > 0;
    ELSEIF p_QueryType = 7 THEN
        UPDATE FileDeleteRequests SET IsDeleted = 1, DeletedDate = NOW() WHERE FileDeleteRequestID = p_FileDeleteRequestID;
    END IF;
END$$

-- QT 1: queues an upload to ToComputerID; returns the FileUploadID.
CREATE OR REPLACE PROCEDURE usp_Insert_FileUpload(p_QueryType INT, p_ToComputerID INT, p_FileName VARCHAR(250), p_Attachment LONGBLOB,
    p_IsFile TINYINT(1), p_UploadProcessed TINYINT(1), p_AvailableOnServer INT, p_ServerPath VARCHAR(1000),
    p_TransitUploadPath VARCHAR(1000), p_CloudStorage INT, p_FileSize BIGINT)
BEGIN
    IF p_QueryType = 1 THEN
        INSERT INTO FileUploads (ToComputerID, FileName, Attachment, IsFile, UploadProcessed, AvailableOnServer, ServerPath,
            TransitUploadPath, CloudStorage, FileSize, CreatedDate)
        VALUES (p_ToComputerID, p_FileName, p_Attachment, p_IsFile, IFNULL(p_UploadProcessed, 0), IFNULL(p_AvailableOnServer, 0),
            p_ServerPath, p_TransitUploadPath, IFNULL(p_CloudStorage, 0), p_FileSize, NOW());
        SELECT LAST_INSERT_ID() AS FileUploadID;
    END IF;
END$$

-- 1 the computer's next upload to take (waiting or failed stream, no error, a folder or a file on
-- the server); 2 one upload's status.
CREATE OR REPLACE PROCEDURE usp_Select_FileUploads(p_QueryType INT, p_FileUploadID INT, p_ComputerID INT)
BEGIN
    IF p_QueryType = 1 THEN
        SELECT FileUploadID, FileName, IsFile, ServerPath, TransitUploadPath, FileSize, CloudStorage
        FROM FileUploads WHERE ToComputerID = p_ComputerID AND UploadProcessed = 0 AND ErrorMessage IS NULL
            AND StreamStatus IN (0, 3) AND (IsFile = 0 OR AvailableOnServer = 1)
        ORDER BY FileUploadID LIMIT 1;
    ELSEIF p_QueryType = 2 THEN
        SELECT FileUploadID, ToComputerID, FileName, IsFile, UploadProcessed, AvailableOnServer, ServerPath, TransitUploadPath,
            CloudStorage, FileSize, StreamStatus, ErrorMessage, CreatedDate, ProcessedDate
        FROM FileUploads WHERE FileUploadID = p_FileUploadID;
    END IF;
END$$

-- 1 the upload is finished (written on the computer), 2 available on the server, 3 an error
-- (the upload or those of FileUploadIDs), 4 stream complete, 5 stream started, 6 streams failed
-- (FileUploadIDs).
CREATE OR REPLACE PROCEDURE usp_Update_FileUpload(p_QueryType INT, p_FileUploadID INT, p_FileName VARCHAR(500), p_ErrorMessage VARCHAR(1000),
    p_FileUploadIDs LONGTEXT, p_FileID INT)
BEGIN
    IF p_QueryType = 1 THEN
        UPDATE FileUploads SET UploadProcessed = 1, ProcessedDate = NOW() WHERE FileUploadID = p_FileUploadID;
    ELSEIF p_QueryType = 2 THEN
        UPDATE FileUploads SET AvailableOnServer = 1 WHERE FileUploadID = p_FileUploadID;
    ELSEIF p_QueryType = 3 THEN
        UPDATE FileUploads SET ErrorMessage = IFNULL(p_ErrorMessage, ''), ProcessedDate = NOW()
        WHERE FileUploadID = p_FileUploadID OR FIND_IN_SET(FileUploadID, REPLACE(IFNULL(p_FileUploadIDs, ''), ' ', '')) > 0;
    ELSEIF p_QueryType = 4 THEN
        UPDATE FileUploads SET StreamStatus = 2 WHERE FileUploadID = p_FileUploadID;
    ELSEIF p_QueryType = 5 THEN
        UPDATE FileUploads SET StreamStatus = 1 WHERE FileUploadID = p_FileUploadID;
    ELSEIF p_QueryType = 6 THEN
        UPDATE FileUploads SET StreamStatus = 3
        WHERE UploadProcessed = 0 AND FIND_IN_SET(FileUploadID, REPLACE(p_FileUploadIDs, ' ', '')) > 0;
    END IF;
END$$

-- QT 1: removes the file rows of a computer.
CREATE OR REPLACE PROCEDURE usp_Delete_Files(p_QueryType INT, p_ComputerID INT)
BEGIN
    IF p_QueryType = 1 THEN
        DELETE FROM Files WHERE ComputerID = p_ComputerID;
    END IF;
END$$

-- QT 1: the computer's files held at the cloud path CloudPath move to its EltaToPath: each is
-- queued as an upload (FileName below "<EltaToPath>\EltaTo", ServerPath and TransitUploadPath the
-- paths given followed by it, CloudStorage 1) and its row takes the new path. Returns the uploads.
CREATE OR REPLACE PROCEDURE usp_Transfer_CloudToBaseSystem(p_QueryType INT, p_ComputerID INT, p_EltaToPath VARCHAR(1000),
    p_ServerPath VARCHAR(500), p_TransitUploadPath VARCHAR(500), p_CloudPath VARCHAR(500))
BEGIN
    DECLARE v_LastID INT;
    IF p_QueryType = 1 THEN
        SET v_LastID = (SELECT IFNULL(MAX(FileUploadID), 0) FROM FileUploads);
        INSERT INTO FileUploads (ToComputerID, FileName, IsFile, AvailableOnServer, ServerPath, TransitUploadPath, CloudStorage, FileSize, CreatedDate)
        SELECT ComputerID, SUBSTRING(FileName, CHAR_LENGTH(p_CloudPath) + 8), IsFile, 1,
            CONCAT(p_ServerPath, SUBSTRING(FileName, CHAR_LENGTH(p_CloudPath) + 8)),
            CONCAT(p_TransitUploadPath, SUBSTRING(FileName, CHAR_LENGTH(p_CloudPath) + 8)), 1, FileSize, NOW()
        FROM Files WHERE ComputerID = p_ComputerID AND EltaToPath = p_CloudPath AND IsDeleted = 0
            AND LEFT(FileName, CHAR_LENGTH(p_CloudPath) + 8) = CONCAT(p_CloudPath, '\\EltaTo\\')
        ORDER BY FileName;
        UPDATE Files SET FileName = CONCAT(p_EltaToPath, SUBSTRING(FileName, CHAR_LENGTH(p_CloudPath) + 1)),
            FolderPath = CONCAT(p_EltaToPath, SUBSTRING(FolderPath, CHAR_LENGTH(p_CloudPath) + 1)), EltaToPath = p_EltaToPath
        WHERE ComputerID = p_ComputerID AND EltaToPath = p_CloudPath AND IsDeleted = 0;
        SELECT FileUploadID, FileName, IsFile, ServerPath, TransitUploadPath FROM FileUploads
        WHERE FileUploadID > v_LastID AND ToComputerID = p_ComputerID ORDER BY FileUploadID;
    END IF;
END$$

-- QT 1: records the file watcher's changes of a computer, tvp_dtWatcherFiles (ChangeType,
-- OldFullPath, FullPath, FileSize, FileModifiedDate, EltaToPath, IsFile, all text): Created adds
-- the path (or updates it), Renamed renames it and what is under it (adds it when unknown), Deleted
-- marks it and what is under it deleted. Returns the changes, then the FileID of each path.
CREATE OR REPLACE PROCEDURE usp_Insert_FilesFromWatcher(p_QueryType INT, p_dtWatcherFiles INT, p_ComputerID INT)
BEGIN
    DECLARE v_Done INT DEFAULT 0;
    DECLARE v_Type, v_Old, v_Full, v_Size, v_Date, v_Base, v_IsFile VARCHAR(1000);
    DECLARE v_FileID INT;
    DECLARE cur CURSOR FOR SELECT c1, c2, c3, c4, c5, c6, c7 FROM tvp_dtWatcherFiles;
    DECLARE CONTINUE HANDLER FOR NOT FOUND SET v_Done = 1;
    IF p_QueryType = 1 THEN
        CREATE OR REPLACE TEMPORARY TABLE tmp_WatcherFiles (FileID INT, ChangeType VARCHAR(20), FullPath VARCHAR(1000));
        OPEN cur;
        read_loop: LOOP
            FETCH cur INTO v_Type, v_Old, v_Full, v_Size, v_Date, v_Base, v_IsFile;
            IF v_Done THEN LEAVE read_loop; END IF;
            IF v_Type = 'Deleted' THEN
                UPDATE Files SET IsDeleted = 1 WHERE ComputerID = p_ComputerID AND IsDeleted = 0
                    AND (FileName = v_Full OR LEFT(FileName, CHAR_LENGTH(v_Full) + 1) = CONCAT(v_Full, '\\'));
                SET v_FileID = (SELECT MAX(FileID) FROM Files WHERE ComputerID = p_ComputerID AND FileName = v_Full);
            ELSE
                IF v_Type = 'Renamed' THEN
                    CALL usp_Files_RenamePath(p_ComputerID, 0, v_Old, v_Full, v_IsFile = '1');
                END IF;
                SET v_FileID = (SELECT MAX(FileID) FROM Files WHERE ComputerID = p_ComputerID AND FileName = v_Full AND IsDeleted = 0);
                IF v_FileID IS NULL THEN
                    INSERT INTO Files (ComputerID, FileName, FolderPath, FileSize, ModifiedDate, EltaToPath, IsFile, CreatedDate)
                    VALUES (p_ComputerID, v_Full, ufn_ParentPath(v_Full), CAST(v_Size AS SIGNED), NULLIF(v_Date, ''), v_Base, v_IsFile = '1', NOW());
                    SET v_FileID = LAST_INSERT_ID();
                ELSE
                    UPDATE Files SET FileSize = CAST(v_Size AS SIGNED), ModifiedDate = NULLIF(v_Date, ''), IsFile = v_IsFile = '1'
                    WHERE FileID = v_FileID;
                END IF;
            END IF;
            INSERT INTO tmp_WatcherFiles VALUES (IFNULL(v_FileID, 0), v_Type, v_Full);
        END LOOP;
        CLOSE cur;
        SELECT ChangeType, FullPath FROM tmp_WatcherFiles;
        SELECT FileID, FullPath FROM tmp_WatcherFiles;
    END IF;
END$$

-- QT 1: renames a file, or a folder with what is under it, from OldFullPath to NewFullPath.
CREATE OR REPLACE PROCEDURE usp_Rename_File(p_QueryType INT, p_FileID INT, p_OldFullPath VARCHAR(1000), p_NewFullPath VARCHAR(1000),
    p_ComputerID INT, p_IsFile TINYINT(1))
BEGIN
    IF p_QueryType = 1 THEN
        CALL usp_Files_RenamePath(p_ComputerID, p_FileID, p_OldFullPath, p_NewFullPath, p_IsFile);
    END IF;
END$$

-- QT 1: the files in FolderPath on the user's computer (IsSharedByMe) or on the contact's.
CREATE OR REPLACE PROCEDURE usp_Select_FoldersFiles(p_QueryType INT, p_UserID INT, p_ComputerID INT, p_ContactUserID INT,
    p_ContactComputerID INT, p_FolderPath VARCHAR(250), p_IsSharedByMe TINYINT(1))
BEGIN
    IF p_QueryType = 1 THEN
        SELECT f.FileID, f.ComputerID, f.FileName, f.FolderPath, f.FileSize, f.ModifiedDate, f.IsFile
        FROM Files f JOIN UserComputerMap m ON m.ComputerID = f.ComputerID AND m.UserID = IF(p_IsSharedByMe, p_UserID, p_ContactUserID)
        WHERE f.ComputerID = IF(p_IsSharedByMe, p_ComputerID, p_ContactComputerID) AND f.FolderPath = p_FolderPath AND f.IsDeleted = 0
        ORDER BY f.FileName;
    END IF;
END$$

-- QT 1: queues the delete requests of tvp_dtFileDeleteRequests (FileID, ComputerID: the computer
-- that is to delete the file); returns them with their FileDeleteRequestIDs.
CREATE OR REPLACE PROCEDURE usp_Insert_DeleteFileRequest(p_QueryType INT, p_dtFileDeleteRequests INT)
BEGIN
    DECLARE v_LastID INT;
    IF p_QueryType = 1 THEN
        SET v_LastID = (SELECT IFNULL(MAX(FileDeleteRequestID), 0) FROM FileDeleteRequests);
        INSERT INTO FileDeleteRequests (ComputerID, FileID, FilePath, IsFile, CreatedDate)
        SELECT t.c2, t.c1, f.FileName, f.IsFile, NOW() FROM tvp_dtFileDeleteRequests t LEFT JOIN Files f ON f.FileID = t.c1;
        SELECT FileDeleteRequestID, ComputerID, FileID, FilePath, IsFile FROM FileDeleteRequests
        WHERE FileDeleteRequestID > v_LastID ORDER BY FileDeleteRequestID;
    END IF;
END$$

DELIMITER ;
