-- EltaTo database, part 3: shared-file transfers, share maps, pending and subscribed users,
-- subscriber file maps, contact share folders, groups and group members. MariaDB SQL; loaded after
-- 01_Users.sql and 02_Files.sql with `mysql EltaTo < 03_SharedFiles.sql`.
-- Each procedure parameter p_X is the SqlClient parameter @X; a parameter not sent arrives as NULL.
-- A table-valued parameter @X arrives as the temporary table tvp_X (columns c1..cN) and its row count p_X.
--
-- Shares: an owner shares an item of his computer (a Files row, the "shared item") with a user
-- (SubscriberFileMap); a mail id not yet a user waits in ShareFileMap. Paths in transfers
-- (FullPath, NewFullPath) are relative to the folder that holds the shared item, e.g. '\Docs\a.txt'
-- for C:\Data\EltaTo\Work\Docs\a.txt when C:\Data\EltaTo\Work\Docs is shared: on a subscriber's
-- computer the same item is '<EltaTo>\<owner NickName> (Shared)\Docs\a.txt'.

-- One row per change of a shared item and computer that has to apply it.
CREATE TABLE IF NOT EXISTS SharedFilesTransfer (
    SharedFileTransferID INT AUTO_INCREMENT PRIMARY KEY,
    OwnerFileID INT,
    SharedFolderFileID INT,
    UserComputerID INT,
    FromComputerID INT,
    ToComputerID INT,
    FullPath VARCHAR(1000),
    NewFullPath VARCHAR(1000),
    IsFile TINYINT(1),
    ChangeType INT,
    PrevFolderFileID INT NOT NULL DEFAULT 0,
    IsOwnerToSubscriber INT NOT NULL DEFAULT 1,
    ToCloud INT NOT NULL DEFAULT 0,
    FromCloud INT NOT NULL DEFAULT 0,
    SavedFileID INT NOT NULL DEFAULT 0,
    IsSent TINYINT(1) NOT NULL DEFAULT 0,
    IsReceived TINYINT(1) NOT NULL DEFAULT 0,
    -- 0 waiting, 1 stream started, 2 stream failed (taken again), 3 error (not taken again)
    SendStatus INT NOT NULL DEFAULT 0,
    ReceiveStatus INT NOT NULL DEFAULT 0,
    XMLFileID VARCHAR(100),
    CreatedDate DATETIME,
    SentDate DATETIME,
    ReceivedDate DATETIME,
    KEY IX_SharedFilesTransfer_From (FromComputerID),
    KEY IX_SharedFilesTransfer_To (ToComputerID),
    KEY IX_SharedFilesTransfer_SavedFileID (SavedFileID)
);

-- A file shared with a mail id; IsDone once the share was taken over by the subscribed user.
CREATE TABLE IF NOT EXISTS ShareFileMap (
    ShareFileMapID INT AUTO_INCREMENT PRIMARY KEY,
    MailID VARCHAR(250),
    FileID INT,
    IsDone TINYINT(1) NOT NULL DEFAULT 0,
    CreatedDate DATETIME,
    KEY IX_ShareFileMap_MailID (MailID)
);

-- A mail id invited from ComputerID; SubscribedUserID once it signed up.
CREATE TABLE IF NOT EXISTS PendingSubscribers (
    PendingSubscriberID INT AUTO_INCREMENT PRIMARY KEY,
    MailID VARCHAR(250),
    ComputerID INT,
    SubscribedUserID INT NOT NULL DEFAULT 0,
    CreatedDate DATETIME,
    KEY IX_PendingSubscribers_MailID (MailID)
);

-- A user subscribed to a shared item; SharedStatus 1 shared, 0 blocked.
CREATE TABLE IF NOT EXISTS SubscriberFileMap (
    SubscriberFileMapID INT AUTO_INCREMENT PRIMARY KEY,
    FileID INT,
    UserID INT,
    SharedStatus INT NOT NULL DEFAULT 1,
    CreatedDate DATETIME,
    UNIQUE KEY UX_SubscriberFileMap (FileID, UserID),
    KEY IX_SubscriberFileMap_UserID (UserID)
);

-- A folder (FileID) of UserID shared with the contact ContactUserID.
CREATE TABLE IF NOT EXISTS ContactShareFolders (
    ContactShareFolderID INT AUTO_INCREMENT PRIMARY KEY,
    UserID INT,
    ContactUserID INT,
    FileID INT,
    CreatedDate DATETIME,
    UNIQUE KEY UX_ContactShareFolders (UserID, ContactUserID, FileID)
);

CREATE TABLE IF NOT EXISTS ContactGroups (
    GroupID INT AUTO_INCREMENT PRIMARY KEY,
    GroupName VARCHAR(250),
    ComputerID INT,
    CreatedDate DATETIME,
    KEY IX_ContactGroups_ComputerID (ComputerID)
);

CREATE TABLE IF NOT EXISTS GroupUserMap (
    GroupUserMapID INT AUTO_INCREMENT PRIMARY KEY,
    GroupID INT,
    UserID INT,
    UNIQUE KEY UX_GroupUserMap (GroupID, UserID)
);

-- The transfer columns 008 reads (result sets 3 and 4 of usp_Select_SharedFilesTransfer QT 1):
-- FullPathFromFileTable is the item's FileName on the owner's computer, EltaToPath that computer's
-- EltaToPath, Nickname the owner's NickName.
CREATE OR REPLACE VIEW vw_SharedFilesTransfer AS
SELECT t.SharedFileTransferID, t.ChangeType, t.IsFile, t.IsOwnerToSubscriber, t.OwnerFileID, t.ToCloud, t.FromCloud,
       t.FullPath, t.NewFullPath, f.FileName AS FullPathFromFileTable, oc.EltaToPath, t.FromComputerID, t.ToComputerID,
       t.PrevFolderFileID, t.UserComputerID, ou.NickName AS Nickname, t.SavedFileID
FROM SharedFilesTransfer t
LEFT JOIN Files f ON f.FileID = t.OwnerFileID
LEFT JOIN Computers oc ON oc.ComputerID = f.ComputerID
LEFT JOIN UserComputerMap om ON om.UserComputerMapID = t.UserComputerID
LEFT JOIN Users ou ON ou.UserID = om.UserID;

DELIMITER $$

-- QT 1: queues one change of a shared item (ChangeType 1 create, 2 rename, 3 delete) made on the
-- computer p_ComputerID. Made on the owner's computer, it goes to every active computer of the
-- item's subscribers whose share is active (IsOwnerToSubscriber 1); made on a subscriber's
-- computer, it goes to the owner's computer (IsOwnerToSubscriber 0). p_FileID is the item's
-- FileID on the owner's computer. Given as 0, p_UserComputerID (the owner's UserComputerMapID),
-- p_SharedFolderFileID (the shared item holding it) and p_PrevFolderFileID (the FileID of its parent
-- folder, 0 for the shared item itself) are taken from the Files rows; an empty p_FullPath too.
-- A created file waits to be sent (IsSent 0) unless the owner's copy is on the cloud (FromCloud 1);
-- other changes carry nothing to send. ToCloud 1: the receiving computer keeps its files on the
-- cloud (CloudPrefID > 0). Rows that share one upload carry the first one's id in SavedFileID; a
-- row bound for the cloud is sent by itself. Returns nothing, so other procedures may CALL it.
CREATE OR REPLACE PROCEDURE usp_Insert_SharedFilesTransfer(p_QueryType INT, p_FileID INT, p_ComputerID INT,
    p_UserComputerID INT, p_FullPath VARCHAR(1000), p_NewFullPath VARCHAR(1000), p_IsFile TINYINT(1),
    p_SharedFolderFileID INT, p_PrevFolderFileID INT, p_ChangeType INT, p_XMLFileID VARCHAR(100))
BEGIN
    DECLARE v_OwnerComputerID INT;
    DECLARE v_FileName VARCHAR(1000);
    DECLARE v_OnCloud INT DEFAULT 0;
    DECLARE v_SharedID INT;
    DECLARE v_SharedName VARCHAR(1000);
    DECLARE v_FullPath VARCHAR(1000);
    DECLARE v_PrevID INT;
    DECLARE v_UserComputerID INT;
    DECLARE v_FromCloud INT;
    DECLARE v_FirstID INT;
    DECLARE v_MasterID INT;
    IF p_QueryType = 1 THEN
        SELECT ComputerID, FileName, IFNULL(AvailableOnCloud, 0) INTO v_OwnerComputerID, v_FileName, v_OnCloud
        FROM Files WHERE FileID = p_FileID;
        SET v_SharedID = NULLIF(p_SharedFolderFileID, 0);
        IF v_SharedID IS NULL THEN
            SELECT s.FileID INTO v_SharedID FROM SubscriberFileMap m JOIN Files s ON s.FileID = m.FileID
            WHERE s.ComputerID = v_OwnerComputerID
              AND (s.FileID = p_FileID OR LEFT(v_FileName, CHAR_LENGTH(s.FileName) + 1) = CONCAT(s.FileName, '\\'))
            ORDER BY CHAR_LENGTH(s.FileName) LIMIT 1;
        END IF;
        SELECT FileName INTO v_SharedName FROM Files WHERE FileID = v_SharedID;
        SET v_FullPath = IF(IFNULL(p_FullPath, '') = '',
            SUBSTRING(v_FileName, CHAR_LENGTH(v_SharedName) - CHAR_LENGTH(SUBSTRING_INDEX(v_SharedName, '\\', -1))), p_FullPath);
        SET v_PrevID = IFNULL(p_PrevFolderFileID, 0);
        IF v_PrevID = 0 AND p_FileID <> IFNULL(v_SharedID, p_FileID) THEN
            SELECT IFNULL(MIN(FileID), 0) INTO v_PrevID FROM Files
            WHERE ComputerID = v_OwnerComputerID AND IsFile = 0 AND IsDeleted = 0
              AND FileName = LEFT(v_FileName, CHAR_LENGTH(v_FileName) - CHAR_LENGTH(SUBSTRING_INDEX(v_FileName, '\\', -1)) - 1);
        END IF;
        SET v_UserComputerID = NULLIF(p_UserComputerID, 0);
        IF v_UserComputerID IS NULL THEN
            SELECT MIN(UserComputerMapID) INTO v_UserComputerID FROM UserComputerMap WHERE ComputerID = v_OwnerComputerID;
        ELSEIF v_OwnerComputerID IS NULL THEN
            SELECT ComputerID INTO v_OwnerComputerID FROM UserComputerMap WHERE UserComputerMapID = v_UserComputerID;
        END IF;
        SET v_FromCloud = IF(p_ChangeType = 1 AND p_IsFile = 1 AND v_OnCloud = 1 AND p_ComputerID = v_OwnerComputerID, 1, 0);

        IF p_ComputerID = v_OwnerComputerID THEN
            INSERT INTO SharedFilesTransfer (OwnerFileID, SharedFolderFileID, UserComputerID, FromComputerID, ToComputerID,
                FullPath, NewFullPath, IsFile, ChangeType, PrevFolderFileID, IsOwnerToSubscriber, ToCloud, FromCloud,
                IsSent, XMLFileID, CreatedDate)
            SELECT p_FileID, v_SharedID, v_UserComputerID, p_ComputerID, sm.ComputerID, v_FullPath, IFNULL(p_NewFullPath, ''),
                p_IsFile, p_ChangeType, v_PrevID, 1, IF(sm.CloudPrefID > 0, 1, 0), v_FromCloud,
                IF(p_ChangeType = 1 AND p_IsFile = 1 AND v_FromCloud = 0, 0, 1), p_XMLFileID, NOW()
            FROM SubscriberFileMap m JOIN UserComputerMap sm ON sm.UserID = m.UserID AND sm.Status = 1
            WHERE m.FileID = v_SharedID AND m.SharedStatus = 1 AND sm.ComputerID <> p_ComputerID
            ORDER BY sm.ComputerID;
        ELSE
            INSERT INTO SharedFilesTransfer (OwnerFileID, SharedFolderFileID, UserComputerID, FromComputerID, ToComputerID,
                FullPath, NewFullPath, IsFile, ChangeType, PrevFolderFileID, IsOwnerToSubscriber, ToCloud, FromCloud,
                IsSent, XMLFileID, CreatedDate)
            SELECT p_FileID, IFNULL(v_SharedID, 0), v_UserComputerID, p_ComputerID, om.ComputerID, v_FullPath, IFNULL(p_NewFullPath, ''),
                p_IsFile, p_ChangeType, v_PrevID, 0, IF(om.CloudPrefID > 0, 1, 0), 0,
                IF(p_ChangeType = 1 AND p_IsFile = 1, 0, 1), p_XMLFileID, NOW()
            FROM UserComputerMap om WHERE om.UserComputerMapID = v_UserComputerID;
        END IF;

        SET v_FirstID = LAST_INSERT_ID();
        SELECT MIN(SharedFileTransferID) INTO v_MasterID FROM SharedFilesTransfer
        WHERE SharedFileTransferID >= v_FirstID AND OwnerFileID = p_FileID AND FromComputerID = p_ComputerID
          AND SavedFileID = 0 AND ToCloud = 0;
        UPDATE SharedFilesTransfer SET SavedFileID = IF(ToCloud = 1, SharedFileTransferID, v_MasterID)
        WHERE SharedFileTransferID >= v_FirstID AND OwnerFileID = p_FileID AND FromComputerID = p_ComputerID AND SavedFileID = 0;
    END IF;
END$$

-- QT 1 (p_UserID, p_ComputerID: the subscriber's user and computer) returns four result sets:
--   owner computers sharing with the user (UserComputerMapID, Status 1 active, NickName of the owner);
--   the user's shared items (FileID, SharedStatus 1 shared);
--   the next file this computer has to send, and the next change it has to receive (one row or none,
--   columns below). Changes are sent and received in their order: while the first one waits for its
--   sender or runs (stream started) nothing else is returned; a send that ended in error is skipped.
-- QT 2: SubscribersNotReceived, the computers still to receive the upload of p_SharedFileTransferID.
-- QT 3: FileSentStatus (1 when the upload of p_SharedFileTransferID is complete) and SavedFileID.
CREATE OR REPLACE PROCEDURE usp_Select_SharedFilesTransfer(p_QueryType INT, p_UserID INT, p_ComputerID INT, p_SharedFileTransferID INT)
BEGIN
    DECLARE v_SendID INT;
    DECLARE v_ReceiveID INT;
    IF p_QueryType = 1 THEN
        SELECT om.UserComputerMapID, om.Status, ou.NickName
        FROM UserComputerMap om JOIN Users ou ON ou.UserID = om.UserID
        WHERE om.UserID <> p_UserID AND om.ComputerID IN
            (SELECT f.ComputerID FROM SubscriberFileMap m JOIN Files f ON f.FileID = m.FileID WHERE m.UserID = p_UserID)
        ORDER BY om.UserComputerMapID;

        SELECT FileID, SharedStatus FROM SubscriberFileMap WHERE UserID = p_UserID ORDER BY FileID;

        SELECT MIN(SharedFileTransferID) INTO v_SendID FROM SharedFilesTransfer
        WHERE FromComputerID = p_ComputerID AND IsSent = 0 AND SendStatus <> 3 AND SharedFileTransferID = SavedFileID;
        SELECT MIN(r.SharedFileTransferID) INTO v_ReceiveID
        FROM SharedFilesTransfer r JOIN SharedFilesTransfer s ON s.SharedFileTransferID = r.SavedFileID
        WHERE r.ToComputerID = p_ComputerID AND r.IsReceived = 0 AND s.SendStatus <> 3;

        IF (SELECT SendStatus FROM SharedFilesTransfer WHERE SharedFileTransferID = v_SendID) = 1 THEN
            SET v_SendID = NULL;
        END IF;
        IF (SELECT IsSent = 0 OR ReceiveStatus = 1 FROM SharedFilesTransfer WHERE SharedFileTransferID = v_ReceiveID) THEN
            SET v_ReceiveID = NULL;
        END IF;
        SELECT * FROM vw_SharedFilesTransfer WHERE SharedFileTransferID = v_SendID;
        SELECT * FROM vw_SharedFilesTransfer WHERE SharedFileTransferID = v_ReceiveID;
    ELSEIF p_QueryType = 2 THEN
        SELECT COUNT(*) AS SubscribersNotReceived FROM SharedFilesTransfer
        WHERE SavedFileID = (SELECT SavedFileID FROM SharedFilesTransfer WHERE SharedFileTransferID = p_SharedFileTransferID)
          AND IsReceived = 0 AND ToCloud = 0;
    ELSEIF p_QueryType = 3 THEN
        SELECT SharedFileTransferID, IsSent AS FileSentStatus, SavedFileID FROM SharedFilesTransfer
        WHERE SharedFileTransferID = p_SharedFileTransferID;
    END IF;
END$$

-- Updates transfers: 1 sent (the upload serves every row of its SavedFileID), 2 received,
-- 3 PrevFolderFileID, 4 sent and received (sent to the receiver's cloud), 5 error in sending,
-- 6 send stream started, 7 send streams failed (p_SharedFileTransferIDs, comma-separated),
-- 8 receive stream started, 9 receive streams failed (p_SharedFileTransferIDs). A failed stream
-- is taken again by the next usp_Select_SharedFilesTransfer.
CREATE OR REPLACE PROCEDURE usp_Update_SharedFilesTransfer(p_QueryType INT, p_SharedFileTransferID INT, p_PrevFolderFileID INT,
    p_SharedFileTransferIDs LONGTEXT)
BEGIN
    IF p_QueryType = 1 THEN
        UPDATE SharedFilesTransfer SET IsSent = 1, SendStatus = 0, SentDate = NOW()
        WHERE SavedFileID = p_SharedFileTransferID OR SharedFileTransferID = p_SharedFileTransferID;
    ELSEIF p_QueryType = 2 THEN
        UPDATE SharedFilesTransfer SET IsReceived = 1, ReceiveStatus = 0, ReceivedDate = NOW()
        WHERE SharedFileTransferID = p_SharedFileTransferID;
    ELSEIF p_QueryType = 3 THEN
        UPDATE SharedFilesTransfer SET PrevFolderFileID = p_PrevFolderFileID WHERE SharedFileTransferID = p_SharedFileTransferID;
    ELSEIF p_QueryType = 4 THEN
        UPDATE SharedFilesTransfer SET IsSent = 1, IsReceived = 1, SendStatus = 0, SentDate = NOW(), ReceivedDate = NOW()
        WHERE SharedFileTransferID = p_SharedFileTransferID;
    ELSEIF p_QueryType = 5 THEN
        UPDATE SharedFilesTransfer SET SendStatus = 3 WHERE SharedFileTransferID = p_SharedFileTransferID;
    ELSEIF p_QueryType = 6 THEN
        UPDATE SharedFilesTransfer SET SendStatus = 1 WHERE SharedFileTransferID = p_SharedFileTransferID;
    ELSEIF p_QueryType = 7 THEN
        UPDATE SharedFilesTransfer SET SendStatus = 2
        WHERE FIND_IN_SET(SharedFileTransferID, REPLACE(p_SharedFileTransferIDs, ' ', '')) AND IsSent = 0;
    ELSEIF p_QueryType = 8 THEN
        UPDATE SharedFilesTransfer SET ReceiveStatus = 1 WHERE SharedFileTransferID = p_SharedFileTransferID;
    ELSEIF p_QueryType = 9 THEN
        UPDATE SharedFilesTransfer SET ReceiveStatus = 2
        WHERE FIND_IN_SET(SharedFileTransferID, REPLACE(p_SharedFileTransferIDs, ' ', '')) AND IsReceived = 0;
    END IF;
END$$

-- QT 1: queues for the user's computer p_SubscriberComputerID the creation of every item (the shared
-- item, then the folders and files under it, parents first) of every active share of p_UserID that
-- was not queued for that computer before.
CREATE OR REPLACE PROCEDURE usp_OneTimeSync_OwnersSharedFolders(p_QueryType INT, p_UserID INT, p_SubscriberComputerID INT)
BEGIN
    IF p_QueryType = 1 THEN
        INSERT INTO SharedFilesTransfer (OwnerFileID, SharedFolderFileID, UserComputerID, FromComputerID, ToComputerID,
            FullPath, NewFullPath, IsFile, ChangeType, PrevFolderFileID, IsOwnerToSubscriber, ToCloud, FromCloud,
            IsSent, XMLFileID, CreatedDate)
        SELECT i.FileID, s.FileID, (SELECT MIN(UserComputerMapID) FROM UserComputerMap WHERE ComputerID = s.ComputerID),
            s.ComputerID, p_SubscriberComputerID,
            SUBSTRING(i.FileName, CHAR_LENGTH(s.FileName) - CHAR_LENGTH(SUBSTRING_INDEX(s.FileName, '\\', -1))), '', i.IsFile, 1,
            IF(i.FileID = s.FileID, 0, IFNULL((SELECT MIN(pf.FileID) FROM Files pf WHERE pf.ComputerID = s.ComputerID
                AND pf.IsFile = 0 AND pf.IsDeleted = 0
                AND pf.FileName = LEFT(i.FileName, CHAR_LENGTH(i.FileName) - CHAR_LENGTH(SUBSTRING_INDEX(i.FileName, '\\', -1)) - 1)), 0)),
            1, IF(sm.CloudPrefID > 0, 1, 0), IF(i.IsFile = 1 AND i.AvailableOnCloud = 1, 1, 0),
            IF(i.IsFile = 1 AND i.AvailableOnCloud = 0, 0, 1), '', NOW()
        FROM SubscriberFileMap m
        JOIN Files s ON s.FileID = m.FileID
        JOIN UserComputerMap sm ON sm.UserID = p_UserID AND sm.ComputerID = p_SubscriberComputerID
        JOIN Files i ON i.ComputerID = s.ComputerID AND i.IsDeleted = 0
            AND (i.FileID = s.FileID OR LEFT(i.FileName, CHAR_LENGTH(s.FileName) + 1) = CONCAT(s.FileName, '\\'))
        WHERE m.UserID = p_UserID AND m.SharedStatus = 1
          AND NOT EXISTS (SELECT 1 FROM SharedFilesTransfer x
                          WHERE x.OwnerFileID = i.FileID AND x.ToComputerID = p_SubscriberComputerID AND x.ChangeType = 1)
        ORDER BY CHAR_LENGTH(i.FileName), i.FileID;
        UPDATE SharedFilesTransfer SET SavedFileID = SharedFileTransferID
        WHERE ToComputerID = p_SubscriberComputerID AND SavedFileID = 0;
    END IF;
END$$

-- QT 1: shares the file p_FileID with the mail id p_MailID (once while not done).
-- QT 2: shares files with groups: tvp_dtGroupSubscriberFiles (c1 GroupID, c2 FileID) gives every
-- member's mail id the file; returns the waiting rows of those mail ids and files
-- (ShareFileMapID, MailID, FileID).
CREATE OR REPLACE PROCEDURE usp_Insert_ShareFileMap(p_QueryType INT, p_MailID VARCHAR(250), p_FileID INT, p_dtGroupSubscriberFiles INT)
BEGIN
    IF p_QueryType = 1 THEN
        IF NOT EXISTS (SELECT 1 FROM ShareFileMap WHERE MailID = p_MailID AND FileID = p_FileID AND IsDone = 0) THEN
            INSERT INTO ShareFileMap (MailID, FileID, CreatedDate) VALUES (p_MailID, p_FileID, NOW());
        END IF;
    ELSEIF p_QueryType = 2 THEN
        INSERT INTO ShareFileMap (MailID, FileID, CreatedDate)
        SELECT DISTINCT u.MailID, t.c2, NOW()
        FROM tvp_dtGroupSubscriberFiles t JOIN GroupUserMap g ON g.GroupID = t.c1 JOIN Users u ON u.UserID = g.UserID
        WHERE NOT EXISTS (SELECT 1 FROM ShareFileMap s WHERE s.MailID = u.MailID AND s.FileID = t.c2 AND s.IsDone = 0);
        SELECT DISTINCT s.ShareFileMapID, s.MailID, s.FileID
        FROM tvp_dtGroupSubscriberFiles t JOIN GroupUserMap g ON g.GroupID = t.c1 JOIN Users u ON u.UserID = g.UserID
        JOIN ShareFileMap s ON s.MailID = u.MailID AND s.FileID = t.c2 AND s.IsDone = 0
        ORDER BY s.ShareFileMapID;
    END IF;
END$$

-- 1: the shares of the files p_SelectFileIDs (comma-separated); 2: the shares waiting for the mail
-- id p_ToMailID. Rows: ShareFileMapID, MailID, FileID, FileName, IsFile, ComputerID and
-- OwnerUserID/OwnerNickName of the file's computer, IsDone.
CREATE OR REPLACE PROCEDURE usp_Select_ShareFileMap(p_QueryType INT, p_SelectFileIDs TEXT, p_ToMailID VARCHAR(500))
BEGIN
    SELECT s.ShareFileMapID, s.MailID, s.FileID, f.FileName, f.IsFile, f.ComputerID, ou.UserID AS OwnerUserID,
           ou.NickName AS OwnerNickName, s.IsDone
    FROM ShareFileMap s
    LEFT JOIN Files f ON f.FileID = s.FileID
    LEFT JOIN UserComputerMap om ON om.UserComputerMapID = (SELECT MIN(UserComputerMapID) FROM UserComputerMap WHERE ComputerID = f.ComputerID)
    LEFT JOIN Users ou ON ou.UserID = om.UserID
    WHERE (p_QueryType = 1 AND FIND_IN_SET(s.FileID, REPLACE(p_SelectFileIDs, ' ', '')))
       OR (p_QueryType = 2 AND s.MailID = p_ToMailID AND s.IsDone = 0)
    ORDER BY s.ShareFileMapID;
END$$

-- QT 1: marks one share done (taken over by the subscribed user).
CREATE OR REPLACE PROCEDURE usp_Update_ShareFileMap(p_QueryType INT, p_ShareFileMapID INT)
BEGIN
    IF p_QueryType = 1 THEN
        UPDATE ShareFileMap SET IsDone = 1 WHERE ShareFileMapID = p_ShareFileMapID;
    END IF;
END$$

-- QT 1: invites the mail id p_MailID from computer p_ComputerID. Returns PendingSubscriberID, MailID,
-- UserID and ReturnFlag: 1 invited now, 2 already invited and waiting (its PendingSubscriberID),
-- 3 already a user (its UserID; nobody is invited).
CREATE OR REPLACE PROCEDURE usp_Insert_PendingSubscriber(p_QueryType INT, p_MailID VARCHAR(250), p_ComputerID INT)
BEGIN
    DECLARE v_UserID INT DEFAULT 0;
    DECLARE v_PendingID INT DEFAULT 0;
    DECLARE v_Flag INT DEFAULT 1;
    IF p_QueryType = 1 THEN
        SELECT IFNULL(MIN(UserID), 0) INTO v_UserID FROM Users WHERE MailID = p_MailID;
        SELECT IFNULL(MIN(PendingSubscriberID), 0) INTO v_PendingID FROM PendingSubscribers
        WHERE MailID = p_MailID AND SubscribedUserID = 0;
        IF v_UserID > 0 THEN
            SET v_Flag = 3, v_PendingID = 0;
        ELSEIF v_PendingID > 0 THEN
            SET v_Flag = 2;
        ELSE
            INSERT INTO PendingSubscribers (MailID, ComputerID, CreatedDate) VALUES (p_MailID, p_ComputerID, NOW());
            SET v_PendingID = LAST_INSERT_ID();
        END IF;
        SELECT v_PendingID AS PendingSubscriberID, p_MailID AS MailID, v_UserID AS UserID, v_Flag AS ReturnFlag;
    END IF;
END$$

-- QT 1: signs up the invited mail id of p_PendingSubscriberID as a user (mail activated: the
-- invitation reached it) with its account. Returns UserID, MailID and ReturnFlag: 1 signed up now,
-- 2 the mail id is already a user (its UserID, nothing created), 0 no such invitation.
CREATE OR REPLACE PROCEDURE usp_Insert_SubscribedUser(p_QueryType INT, p_PendingSubscriberID INT, p_Password VARCHAR(100),
    p_CloudPath VARCHAR(500), p_FirstName VARCHAR(100), p_LastName VARCHAR(100), p_NickName VARCHAR(500))
BEGIN
    DECLARE v_MailID VARCHAR(250);
    DECLARE v_UserID INT DEFAULT 0;
    DECLARE v_Flag INT DEFAULT 0;
    IF p_QueryType = 1 THEN
        SELECT MailID INTO v_MailID FROM PendingSubscribers WHERE PendingSubscriberID = p_PendingSubscriberID;
        IF v_MailID IS NOT NULL THEN
            SELECT IFNULL(MIN(UserID), 0) INTO v_UserID FROM Users WHERE MailID = v_MailID;
            IF v_UserID > 0 THEN
                SET v_Flag = 2;
            ELSE
                INSERT INTO Users (MailID, Password, CloudPath, FirstName, LastName, NickName, MailActivated, CreatedDate)
                VALUES (v_MailID, p_Password, p_CloudPath, p_FirstName, p_LastName, p_NickName, 1, NOW());
                SET v_UserID = LAST_INSERT_ID(), v_Flag = 1;
                INSERT IGNORE INTO Accounts (UserID, CreatedDate) VALUES (v_UserID, NOW());
            END IF;
            UPDATE PendingSubscribers SET SubscribedUserID = v_UserID WHERE MailID = v_MailID AND SubscribedUserID = 0;
        END IF;
        SELECT v_UserID AS UserID, v_MailID AS MailID, v_Flag AS ReturnFlag;
    END IF;
END$$

-- 1: the subscribers of the item p_FileID of computer p_ComputerID (SubscriberFileMapID, FileID,
-- UserID, MailID, FirstName, LastName, NickName, SharedStatus); 2: one invitation
-- (PendingSubscriberID, MailID, ComputerID, InvitedByUserID, InvitedByMailID, InvitedByNickName,
-- SubscribedUserID, CreatedDate).
CREATE OR REPLACE PROCEDURE usp_Select_Subscribers(p_QueryType INT, p_ComputerID INT, p_PendingSubscriberID INT, p_FileID INT)
BEGIN
    IF p_QueryType = 1 THEN
        SELECT m.SubscriberFileMapID, m.FileID, u.UserID, u.MailID, u.FirstName, u.LastName, u.NickName, m.SharedStatus
        FROM SubscriberFileMap m JOIN Users u ON u.UserID = m.UserID JOIN Files f ON f.FileID = m.FileID
        WHERE m.FileID = p_FileID AND f.ComputerID = p_ComputerID
        ORDER BY m.SubscriberFileMapID;
    ELSEIF p_QueryType = 2 THEN
        SELECT p.PendingSubscriberID, p.MailID, p.ComputerID, u.UserID AS InvitedByUserID, u.MailID AS InvitedByMailID,
               u.NickName AS InvitedByNickName, p.SubscribedUserID, p.CreatedDate
        FROM PendingSubscribers p
        LEFT JOIN UserComputerMap m ON m.UserComputerMapID = (SELECT MIN(UserComputerMapID) FROM UserComputerMap WHERE ComputerID = p.ComputerID)
        LEFT JOIN Users u ON u.UserID = m.UserID
        WHERE p.PendingSubscriberID = p_PendingSubscriberID;
    END IF;
END$$

-- QT 1: removes subscribers from items: tvp_dtSubscribers (c1 UserID, c2 FileID).
CREATE OR REPLACE PROCEDURE usp_Remove_Subscriber(p_QueryType INT, p_dtSubscribers INT)
BEGIN
    IF p_QueryType = 1 THEN
        DELETE m FROM SubscriberFileMap m JOIN tvp_dtSubscribers t ON m.UserID = t.c1 AND m.FileID = t.c2;
    END IF;
END$$

-- The copies of the shared file p_FileID that SubscriberLogic makes in the bucket for the computers
-- of p_UserIDs (comma-separated) that keep their files on the cloud (CloudPrefID > 0): a file the
-- owner has on the cloud at '\<owner ComputerID><path under its EltaTo folder>' goes to
-- '\<TocomputerID>\<marker>_SHAREDFOLDERROOT\<owner ComputerID><path under its EltaTo folder>'.
-- Rows: TocomputerID, FullPath (the marker path; row 0 also names the source).
CREATE OR REPLACE PROCEDURE usp_Select_SubscriberCloudCopies(p_FileID INT, p_UserIDs LONGTEXT)
BEGIN
    SELECT sm.ComputerID AS TocomputerID,
           CONCAT('\\20ABC855-AC95-4B43-91A7-39E5EF0A8F10_SHAREDFOLDERROOT\\', f.ComputerID,
                  SUBSTRING(f.FileName, LOCATE('\\EltaTo\\', f.FileName) + 7)) AS FullPath
    FROM Files f JOIN UserComputerMap sm ON FIND_IN_SET(sm.UserID, p_UserIDs) AND sm.CloudPrefID > 0 AND sm.Status = 1
    WHERE f.FileID = p_FileID AND f.IsFile = 1 AND f.AvailableOnCloud = 1
    ORDER BY sm.ComputerID;
END$$

-- Subscribes the users tvp_dtSubscriberFiles (c1 UserID) to the item p_FileID, shared again when
-- they were blocked. QT 1 (share page) returns the cloud copies to make
-- (usp_Select_SubscriberCloudCopies); QT 2 (add page) returns nothing.
CREATE OR REPLACE PROCEDURE usp_Insert_SubscriberFileMap(p_QueryType INT, p_dtSubscriberFiles INT, p_FileID INT)
BEGIN
    DECLARE v_UserIDs LONGTEXT;
    IF p_QueryType IN (1, 2) THEN
        INSERT INTO SubscriberFileMap (FileID, UserID, SharedStatus, CreatedDate)
        SELECT DISTINCT p_FileID, c1, 1, NOW() FROM tvp_dtSubscriberFiles
        ON DUPLICATE KEY UPDATE SharedStatus = 1;
        IF p_QueryType = 1 THEN
            SELECT GROUP_CONCAT(c1) INTO v_UserIDs FROM tvp_dtSubscriberFiles;
            CALL usp_Select_SubscriberCloudCopies(p_FileID, v_UserIDs);
        END IF;
    END IF;
END$$

-- QT 1: sets the SharedStatus (1 shared, 0 blocked) of user p_UserID on the item p_FileID
-- (p_ComputerID, the caller's computer, is not needed to find it); set to 1, returns the cloud
-- copies to make (usp_Select_SubscriberCloudCopies), else no rows.
CREATE OR REPLACE PROCEDURE usp_Update_SubscriberFileMap(p_QueryType INT, p_UserID INT, p_ComputerID INT, p_FileID INT, p_SharedStatus INT)
BEGIN
    IF p_QueryType = 1 THEN
        UPDATE SubscriberFileMap SET SharedStatus = p_SharedStatus WHERE UserID = p_UserID AND FileID = p_FileID;
        CALL usp_Select_SubscriberCloudCopies(p_FileID, IF(p_SharedStatus = 1, p_UserID, ''));
    END IF;
END$$

-- QT 1: stores which folders a user shares with which contacts: tvp_ContactShareFolder
-- (c1 UserID, c2 ContactUserID, c3 FileID).
CREATE OR REPLACE PROCEDURE usp_Insert_ContactShareFolder(p_QueryType INT, p_ContactShareFolder INT)
BEGIN
    IF p_QueryType = 1 THEN
        INSERT IGNORE INTO ContactShareFolders (UserID, ContactUserID, FileID, CreatedDate)
        SELECT c1, c2, c3, NOW() FROM tvp_ContactShareFolder;
    END IF;
END$$

-- QT 1: creates the group p_GroupName of computer p_ComputerID; returns GroupID, 0 when the
-- computer has a group of that name already.
CREATE OR REPLACE PROCEDURE usp_Insert_Group(p_QueryType INT, p_GroupName VARCHAR(250), p_ComputerID INT)
BEGIN
    IF p_QueryType = 1 THEN
        IF EXISTS (SELECT 1 FROM ContactGroups WHERE ComputerID = p_ComputerID AND GroupName = p_GroupName) THEN
            SELECT 0 AS GroupID;
        ELSE
            INSERT INTO ContactGroups (GroupName, ComputerID, CreatedDate) VALUES (p_GroupName, p_ComputerID, NOW());
            SELECT LAST_INSERT_ID() AS GroupID;
        END IF;
    END IF;
END$$

-- 1: renames the group p_GroupID of computer p_ComputerID, unless another of its groups has that
-- name; returns GroupID, GroupName as they are now. 2: deletes the group with its members.
CREATE OR REPLACE PROCEDURE usp_Update_Group(p_QueryType INT, p_ComputerID INT, p_GroupID INT, p_GroupName VARCHAR(250))
BEGIN
    IF p_QueryType = 1 THEN
        IF NOT EXISTS (SELECT 1 FROM ContactGroups WHERE ComputerID = p_ComputerID AND GroupName = p_GroupName AND GroupID <> p_GroupID) THEN
            UPDATE ContactGroups SET GroupName = p_GroupName WHERE GroupID = p_GroupID AND ComputerID = p_ComputerID;
        END IF;
        SELECT GroupID, GroupName FROM ContactGroups WHERE GroupID = p_GroupID AND ComputerID = p_ComputerID;
    ELSEIF p_QueryType = 2 THEN
        DELETE g, m FROM ContactGroups g LEFT JOIN GroupUserMap m ON m.GroupID = g.GroupID
        WHERE g.GroupID = p_GroupID AND g.ComputerID = p_ComputerID;
    END IF;
END$$

-- QT 1: adds the users tvp_dtGroupMembers (c1 UserID) to the group; returns its members' UserIDs.
CREATE OR REPLACE PROCEDURE usp_Insert_GroupUserMap(p_QueryType INT, p_GroupID INT, p_dtGroupMembers INT)
BEGIN
    IF p_QueryType = 1 THEN
        INSERT IGNORE INTO GroupUserMap (GroupID, UserID) SELECT p_GroupID, c1 FROM tvp_dtGroupMembers;
        SELECT UserID FROM GroupUserMap WHERE GroupID = p_GroupID ORDER BY UserID;
    END IF;
END$$

-- QT 1: makes the users tvp_dtGroupMembers (c1 UserID) the group's members.
CREATE OR REPLACE PROCEDURE usp_Update_GroupUserMap(p_QueryType INT, p_GroupID INT, p_dtGroupMembers INT)
BEGIN
    IF p_QueryType = 1 THEN
        DELETE FROM GroupUserMap WHERE GroupID = p_GroupID AND UserID NOT IN (SELECT c1 FROM tvp_dtGroupMembers);
        INSERT IGNORE INTO GroupUserMap (GroupID, UserID) SELECT p_GroupID, c1 FROM tvp_dtGroupMembers;
    END IF;
END$$

-- 1: the contacts of p_UserID (the users who share with him, he shares with, or he shares folders
-- with: UserID, MailID, FirstName, LastName, NickName) and the groups of his computers (GroupID,
-- GroupName, ComputerID, Members). 2: the group p_GroupID (GroupID, GroupName, ComputerID) and its
-- members (UserID, MailID, FirstName, LastName, NickName).
CREATE OR REPLACE PROCEDURE usp_Select_ContactsGroups(p_QueryType INT, p_UserID INT, p_ComputerID INT, p_GroupID INT)
BEGIN
    IF p_QueryType = 1 THEN
        SELECT u.UserID, u.MailID, u.FirstName, u.LastName, u.NickName FROM Users u
        WHERE u.UserID <> p_UserID AND u.UserID IN (
            SELECT m.UserID FROM SubscriberFileMap m JOIN Files f ON f.FileID = m.FileID
            JOIN UserComputerMap om ON om.ComputerID = f.ComputerID WHERE om.UserID = p_UserID
            UNION SELECT om.UserID FROM SubscriberFileMap m JOIN Files f ON f.FileID = m.FileID
            JOIN UserComputerMap om ON om.ComputerID = f.ComputerID WHERE m.UserID = p_UserID
            UNION SELECT ContactUserID FROM ContactShareFolders WHERE UserID = p_UserID
            UNION SELECT UserID FROM ContactShareFolders WHERE ContactUserID = p_UserID)
        ORDER BY u.NickName, u.UserID;
        SELECT g.GroupID, g.GroupName, g.ComputerID, COUNT(m.UserID) AS Members
        FROM ContactGroups g LEFT JOIN GroupUserMap m ON m.GroupID = g.GroupID
        WHERE g.ComputerID = p_ComputerID OR g.ComputerID IN (SELECT ComputerID FROM UserComputerMap WHERE UserID = p_UserID)
        GROUP BY g.GroupID, g.GroupName, g.ComputerID ORDER BY g.GroupName, g.GroupID;
    ELSEIF p_QueryType = 2 THEN
        SELECT GroupID, GroupName, ComputerID FROM ContactGroups WHERE GroupID = p_GroupID;
        SELECT u.UserID, u.MailID, u.FirstName, u.LastName, u.NickName
        FROM GroupUserMap m JOIN Users u ON u.UserID = m.UserID WHERE m.GroupID = p_GroupID ORDER BY u.UserID;
    END IF;
END$$

DELIMITER ;
