-- EltaTo database, part 1: users, computers, the user-computer map, the error log, preferences,
-- payments, reports and versions. MariaDB SQL; loaded with `mysql EltaTo < 01_Users.sql`.
-- Each procedure parameter p_X is the SqlClient parameter @X; a parameter not sent arrives as NULL.

CREATE TABLE IF NOT EXISTS Users (
    UserID INT AUTO_INCREMENT PRIMARY KEY,
    MailID VARCHAR(100),
    Password VARCHAR(100),
    FirstName VARCHAR(100),
    LastName VARCHAR(100),
    NickName VARCHAR(500),
    CloudPath VARCHAR(500),
    OSType VARCHAR(10),
    DeviceTokenID VARCHAR(255),
    MailActivated TINYINT(1) NOT NULL DEFAULT 0,
    CreatedDate DATETIME,
    KEY IX_Users_MailID (MailID)
);

CREATE TABLE IF NOT EXISTS Computers (
    ComputerID INT AUTO_INCREMENT PRIMARY KEY,
    EltaToPath VARCHAR(1000),
    OsType VARCHAR(20),
    LastVisitDate DATETIME,
    Type VARCHAR(10),
    VersionNo VARCHAR(200),
    CreatedDate DATETIME
);

CREATE TABLE IF NOT EXISTS UserComputerMap (
    UserComputerMapID INT AUTO_INCREMENT PRIMARY KEY,
    UserID INT,
    ComputerID INT,
    Status INT NOT NULL DEFAULT 1,
    CloudPrefID INT NOT NULL DEFAULT 0,
    FileDeletePref INT NOT NULL DEFAULT 0,
    KEY IX_UserComputerMap_UserID (UserID),
    KEY IX_UserComputerMap_ComputerID (ComputerID)
);

CREATE TABLE IF NOT EXISTS ErrorLog (
    ErrorLogID INT AUTO_INCREMENT PRIMARY KEY,
    ErrorClass VARCHAR(100),
    ErrorMethod VARCHAR(100),
    ErrorMessage VARCHAR(500),
    ComputerID INT,
    UserID INT,
    CreatedDate DATETIME
);

-- Payments: one account per user; its usage is the sum of the transactions not yet reset.
CREATE TABLE IF NOT EXISTS Accounts (
    AccountID INT AUTO_INCREMENT PRIMARY KEY,
    UserID INT NOT NULL,
    CreatedDate DATETIME,
    UNIQUE KEY UX_Accounts_UserID (UserID)
);

CREATE TABLE IF NOT EXISTS Transactions (
    TransactionID INT AUTO_INCREMENT PRIMARY KEY,
    AccountID INT,
    TransactionType VARCHAR(50),
    FileSizeInBytes BIGINT,
    IsReset TINYINT(1) NOT NULL DEFAULT 0,
    CreatedDate DATETIME,
    KEY IX_Transactions_AccountID (AccountID)
);

CREATE TABLE IF NOT EXISTS UserMessages (
    UserMessageID INT AUTO_INCREMENT PRIMARY KEY,
    UserID INT,
    Message VARCHAR(1000),
    CreatedDate DATETIME
);

-- Reports: installer downloads and the admin site's users.
CREATE TABLE IF NOT EXISTS ExeDownloads (
    ExeDownloadID INT AUTO_INCREMENT PRIMARY KEY,
    EmailID VARCHAR(100),
    OSType VARCHAR(100),
    DownloadDate DATETIME
);

CREATE TABLE IF NOT EXISTS AdminUsers (
    AdminUserID INT AUTO_INCREMENT PRIMARY KEY,
    MailID VARCHAR(100),
    Password VARCHAR(100)
);

-- Versions of the mobile apps and their store links (data).
CREATE TABLE IF NOT EXISTS Versions (
    VersionID INT PRIMARY KEY,
    OSType VARCHAR(20),
    VersionNo VARCHAR(50)
);
INSERT IGNORE INTO Versions (VersionID, OSType, VersionNo) VALUES (1, 'Android', '1.0'), (2, 'iOS', '1.0');

CREATE TABLE IF NOT EXISTS MobileLinks (
    MobileLinkID INT PRIMARY KEY,
    LinkType VARCHAR(20),
    Link VARCHAR(500)
);
INSERT IGNORE INTO MobileLinks (MobileLinkID, LinkType, Link) VALUES (1, 'AppStore', 'https://www.filehub.example/EltaTo/AppStore');

DELIMITER $$

-- QT 1: records one error row.
CREATE OR REPLACE PROCEDURE usp_Insert_LogError(p_QueryType INT, p_ErrorClass VARCHAR(100), p_ErrorMethod VARCHAR(100),
    p_ErrorMessage VARCHAR(500), p_ComputerID INT, p_UserID INT)
BEGIN
    IF p_QueryType = 1 THEN
        INSERT INTO ErrorLog (ErrorClass, ErrorMethod, ErrorMessage, ComputerID, UserID, CreatedDate)
        VALUES (p_ErrorClass, p_ErrorMethod, p_ErrorMessage, p_ComputerID, p_UserID, NOW());
    END IF;
END$$

-- QT 1: registers a user from the web with its cloud path and account; returns the new UserID,
-- or UserID 0 when the mail id is already registered.
CREATE OR REPLACE PROCEDURE usp_Insert_User(p_QueryType INT, p_MailID VARCHAR(100), p_Password VARCHAR(100),
    p_CloudPath VARCHAR(500), p_FirstName VARCHAR(100), p_LastName VARCHAR(100), p_NickName VARCHAR(500), p_OSType VARCHAR(10))
BEGIN
    DECLARE v_UserID INT DEFAULT 0;
    IF p_QueryType = 1 THEN
        IF NOT EXISTS (SELECT 1 FROM Users WHERE MailID = p_MailID) THEN
            INSERT INTO Users (MailID, Password, CloudPath, FirstName, LastName, NickName, OSType, CreatedDate)
            VALUES (p_MailID, p_Password, p_CloudPath, p_FirstName, p_LastName, p_NickName, p_OSType, NOW());
            SET v_UserID = LAST_INSERT_ID();
            INSERT INTO Accounts (UserID, CreatedDate) VALUES (v_UserID, NOW());
        END IF;
        SELECT v_UserID AS UserID;
    END IF;
END$$

-- UserLogic: 1/11 sign-in (web/Windows), 2 sign-in or registration from the tool, 3 mail activation
-- status (ReturnFlag > 0 = activated), 4 users list, 5 mail id in use, 6 current password check,
-- 7 user details. ReportsLogic: 8 users registered in a date range, 9 admin user sign-in.
-- Sign-ins return the user's row, none for an unknown mail id or a wrong password.
CREATE OR REPLACE PROCEDURE usp_Select_Users(p_QueryType INT, p_UserID INT, p_MailID VARCHAR(100), p_Password VARCHAR(100),
    p_FirstName VARCHAR(100), p_LastName VARCHAR(100), p_NickName VARCHAR(500), p_MobileType VARCHAR(10),
    p_DeviceTokenID VARCHAR(255), p_IsFirstTimeLogIn INT, p_StartDate DATE, p_EndDate DATE)
BEGIN
    DECLARE v_UserID INT DEFAULT 0;
    IF p_QueryType IN (1, 2, 11) THEN
        SELECT UserID INTO v_UserID FROM Users WHERE MailID = p_MailID AND Password = BINARY p_Password LIMIT 1;
        IF v_UserID = 0 AND p_QueryType = 2 AND NOT EXISTS (SELECT 1 FROM Users WHERE MailID = p_MailID) THEN
            INSERT INTO Users (MailID, Password, FirstName, LastName, NickName, CreatedDate)
            VALUES (p_MailID, p_Password, p_FirstName, p_LastName, p_NickName, NOW());
            SET v_UserID = LAST_INSERT_ID();
            INSERT INTO Accounts (UserID, CreatedDate) VALUES (v_UserID, NOW());
        END IF;
        -- The device a mobile sign-in comes from is kept with the user.
        IF v_UserID > 0 AND p_MobileType <> '' THEN
            UPDATE Users SET OSType = p_MobileType, DeviceTokenID = p_DeviceTokenID WHERE UserID = v_UserID;
        END IF;
        SELECT UserID, MailID, FirstName, LastName, NickName, CloudPath, OSType, MailActivated
        FROM Users WHERE UserID = v_UserID;
    ELSEIF p_QueryType = 3 THEN
        SELECT UserID, CAST(MailActivated AS SIGNED) AS ReturnFlag FROM Users WHERE UserID = p_UserID;
    ELSEIF p_QueryType = 4 THEN
        SELECT UserID, MailID, FirstName, LastName, NickName, CloudPath, OSType, MailActivated, CreatedDate
        FROM Users ORDER BY UserID;
    ELSEIF p_QueryType = 5 THEN
        SELECT UserID, MailID FROM Users WHERE MailID = p_MailID;
    ELSEIF p_QueryType = 6 THEN
        SELECT UserID FROM Users WHERE UserID = p_UserID AND Password = BINARY p_Password;
    ELSEIF p_QueryType = 7 THEN
        SELECT UserID, MailID, FirstName, LastName, NickName, CloudPath, OSType, MailActivated, CreatedDate
        FROM Users WHERE UserID = p_UserID;
    ELSEIF p_QueryType = 8 THEN
        SELECT UserID, MailID, FirstName, LastName, NickName, OSType, MailActivated, CreatedDate
        FROM Users WHERE CreatedDate >= p_StartDate AND CreatedDate < p_EndDate + INTERVAL 1 DAY ORDER BY UserID;
    ELSEIF p_QueryType = 9 THEN
        SELECT AdminUserID, MailID FROM AdminUsers WHERE MailID = p_MailID AND Password = BINARY p_Password;
    END IF;
END$$

-- 1: marks the mail as activated and returns the user's activation; 2: new password; 3: name fields.
CREATE OR REPLACE PROCEDURE usp_Update_User(p_QueryType INT, p_UserID INT, p_Password VARCHAR(100),
    p_FirstName VARCHAR(100), p_LastName VARCHAR(100), p_NickName VARCHAR(500))
BEGIN
    IF p_QueryType = 1 THEN
        UPDATE Users SET MailActivated = 1 WHERE UserID = p_UserID;
        SELECT UserID, MailActivated FROM Users WHERE UserID = p_UserID;
    ELSEIF p_QueryType = 2 THEN
        UPDATE Users SET Password = p_Password WHERE UserID = p_UserID;
    ELSEIF p_QueryType = 3 THEN
        UPDATE Users SET FirstName = p_FirstName, LastName = p_LastName, NickName = p_NickName WHERE UserID = p_UserID;
    END IF;
END$$

-- QT 1: links a computer to a user (once); returns the link's id.
CREATE OR REPLACE PROCEDURE usp_Insert_UserComputerMap(p_QueryType INT, p_UserID INT, p_ComputerID INT)
BEGIN
    IF p_QueryType = 1 THEN
        IF NOT EXISTS (SELECT 1 FROM UserComputerMap WHERE UserID = p_UserID AND ComputerID = p_ComputerID) THEN
            INSERT INTO UserComputerMap (UserID, ComputerID) VALUES (p_UserID, p_ComputerID);
        END IF;
        SELECT UserComputerMapID, UserID, ComputerID FROM UserComputerMap WHERE UserID = p_UserID AND ComputerID = p_ComputerID;
    END IF;
END$$

-- QT 1: registers a computer for a user (the computer and its link); returns the new ids.
CREATE OR REPLACE PROCEDURE usp_Insert_Computer(p_QueryType INT, p_UserID INT, p_EltaToPath VARCHAR(500), p_OsType VARCHAR(20))
BEGIN
    DECLARE v_ComputerID INT;
    IF p_QueryType = 1 THEN
        INSERT INTO Computers (EltaToPath, OsType, CreatedDate) VALUES (p_EltaToPath, p_OsType, NOW());
        SET v_ComputerID = LAST_INSERT_ID();
        INSERT INTO UserComputerMap (UserID, ComputerID) VALUES (p_UserID, v_ComputerID);
        SELECT v_ComputerID AS ComputerID, LAST_INSERT_ID() AS UserComputerMapID;
    END IF;
END$$

-- 1: the user's computers; 2: one user-computer link; 3: one computer; 4: the user's file-delete preference.
CREATE OR REPLACE PROCEDURE usp_Select_Computer(p_QueryType INT, p_UserID INT, p_ComputerID INT)
BEGIN
    IF p_QueryType IN (1, 2) THEN
        SELECT m.UserComputerMapID, m.UserID, c.ComputerID, c.EltaToPath, c.OsType, c.LastVisitDate, c.Type, c.VersionNo,
               m.Status, m.CloudPrefID, m.FileDeletePref
        FROM UserComputerMap m JOIN Computers c ON c.ComputerID = m.ComputerID
        WHERE m.UserID = p_UserID AND (p_QueryType = 1 OR m.ComputerID = p_ComputerID) ORDER BY c.ComputerID;
    ELSEIF p_QueryType = 3 THEN
        SELECT ComputerID, EltaToPath, OsType, LastVisitDate, Type, VersionNo, CreatedDate FROM Computers WHERE ComputerID = p_ComputerID;
    ELSEIF p_QueryType = 4 THEN
        SELECT UserID, MAX(FileDeletePref) AS FileDeletePref FROM UserComputerMap WHERE UserID = p_UserID GROUP BY UserID;
    END IF;
END$$

-- QT 1: the status of one computer.
CREATE OR REPLACE PROCEDURE usp_Select_ComputerStatus(p_QueryType INT, p_ComputerID INT)
BEGIN
    IF p_QueryType = 1 THEN
        SELECT ComputerID, LastVisitDate, Type, VersionNo FROM Computers WHERE ComputerID = p_ComputerID;
    END IF;
END$$

-- QT 1: records a computer's last visit, type and version; returns the status.
CREATE OR REPLACE PROCEDURE usp_Update_ComputerStatus(p_QueryType INT, p_ComputerID INT, p_LastVisitDate DATETIME,
    p_Type VARCHAR(10), p_VersionNo VARCHAR(200))
BEGIN
    IF p_QueryType = 1 THEN
        UPDATE Computers SET LastVisitDate = p_LastVisitDate, Type = p_Type, VersionNo = p_VersionNo WHERE ComputerID = p_ComputerID;
        SELECT ComputerID, LastVisitDate, Type, VersionNo FROM Computers WHERE ComputerID = p_ComputerID;
    END IF;
END$$

-- QT 1: a user's preferences, one row per computer link.
CREATE OR REPLACE PROCEDURE usp_Select_CloudPrefs(p_QueryType INT, p_UserID INT)
BEGIN
    IF p_QueryType = 1 THEN
        SELECT UserComputerMapID, UserID, ComputerID, CloudPrefID, Status, FileDeletePref
        FROM UserComputerMap WHERE UserID = p_UserID ORDER BY ComputerID;
    END IF;
END$$

-- 1: the user's cloud preference; 2: the status of one user-computer link; 3: the user's
-- file-delete preference (sent in p_Status).
CREATE OR REPLACE PROCEDURE usp_Update_UserComputerMap(p_QueryType INT, p_UserID INT, p_ComputerID INT, p_CloudPrefID INT, p_Status INT)
BEGIN
    IF p_QueryType = 1 THEN
        UPDATE UserComputerMap SET CloudPrefID = p_CloudPrefID WHERE UserID = p_UserID;
    ELSEIF p_QueryType = 2 THEN
        UPDATE UserComputerMap SET Status = p_Status WHERE UserID = p_UserID AND ComputerID = p_ComputerID;
    ELSEIF p_QueryType = 3 THEN
        UPDATE UserComputerMap SET FileDeletePref = p_Status WHERE UserID = p_UserID;
    END IF;
END$$

-- 1: one user's account; 2: all accounts. UsedBytes and TransactionCount count the transactions
-- since the last reset.
CREATE OR REPLACE PROCEDURE usp_Select_Accounts(p_QueryType INT, p_UserID INT)
BEGIN
    IF p_QueryType IN (1, 2) THEN
        SELECT a.AccountID, a.UserID, u.MailID, COALESCE(SUM(t.FileSizeInBytes), 0) AS UsedBytes,
               COUNT(t.TransactionID) AS TransactionCount
        FROM Accounts a LEFT JOIN Users u ON u.UserID = a.UserID
        LEFT JOIN Transactions t ON t.AccountID = a.AccountID AND t.IsReset = 0
        WHERE p_QueryType = 2 OR a.UserID = p_UserID
        GROUP BY a.AccountID, a.UserID, u.MailID ORDER BY a.AccountID;
    END IF;
END$$

-- QT 1: records one transaction on the user's account (created when missing).
CREATE OR REPLACE PROCEDURE usp_Insert_Transactions(p_QueryType INT, p_UserID INT, p_TransactionType VARCHAR(50), p_FileSizeInBytes BIGINT)
BEGIN
    IF p_QueryType = 1 THEN
        INSERT IGNORE INTO Accounts (UserID, CreatedDate) VALUES (p_UserID, NOW());
        INSERT INTO Transactions (AccountID, TransactionType, FileSizeInBytes, CreatedDate)
        SELECT AccountID, p_TransactionType, p_FileSizeInBytes, NOW() FROM Accounts WHERE UserID = p_UserID;
    END IF;
END$$

-- QT 1: a user's messages, newest first.
CREATE OR REPLACE PROCEDURE usp_Select_UserMessages(p_QueryType INT, p_UserID INT)
BEGIN
    IF p_QueryType = 1 THEN
        SELECT UserMessageID, UserID, Message, CreatedDate FROM UserMessages WHERE UserID = p_UserID
        ORDER BY CreatedDate DESC, UserMessageID DESC;
    END IF;
END$$

-- QT 1: resets an account's transactions.
CREATE OR REPLACE PROCEDURE usp_Update_Transactions(p_QueryType INT, p_AccountID INT)
BEGIN
    IF p_QueryType = 1 THEN
        UPDATE Transactions SET IsReset = 1 WHERE AccountID = p_AccountID;
    END IF;
END$$

-- QT 1: admin dashboard counts for the days from p_StartDate to p_EndDate.
CREATE OR REPLACE PROCEDURE usp_Select_AdminData(p_QueryType INT, p_StartDate DATE, p_EndDate DATE)
BEGIN
    IF p_QueryType = 1 THEN
        SELECT (SELECT COUNT(*) FROM Users WHERE CreatedDate >= p_StartDate AND CreatedDate < p_EndDate + INTERVAL 1 DAY) AS RegisteredUsers,
               (SELECT COUNT(*) FROM Users WHERE MailActivated = 1 AND CreatedDate >= p_StartDate AND CreatedDate < p_EndDate + INTERVAL 1 DAY) AS ActivatedUsers,
               (SELECT COUNT(*) FROM Computers WHERE CreatedDate >= p_StartDate AND CreatedDate < p_EndDate + INTERVAL 1 DAY) AS RegisteredComputers,
               (SELECT COUNT(*) FROM ExeDownloads WHERE DownloadDate >= p_StartDate AND DownloadDate < p_EndDate + INTERVAL 1 DAY) AS ExeDownloads;
    END IF;
END$$

-- QT 1: records one installer download.
CREATE OR REPLACE PROCEDURE usp_Insert_ExeDownloads(p_QueryType INT, p_EmailID VARCHAR(100), p_OSType VARCHAR(100))
BEGIN
    IF p_QueryType = 1 THEN
        INSERT INTO ExeDownloads (EmailID, OSType, DownloadDate) VALUES (p_EmailID, p_OSType, NOW());
    END IF;
END$$

-- 1: the Android app's version; 2: the iOS app's version.
CREATE OR REPLACE PROCEDURE usp_Select_Versions(p_QueryType INT)
BEGIN
    SELECT OSType, VersionNo FROM Versions WHERE OSType = CASE p_QueryType WHEN 1 THEN 'Android' WHEN 2 THEN 'iOS' END;
END$$

-- QT 1: the app-store link.
CREATE OR REPLACE PROCEDURE usp_Select_MobileLinks(p_QueryType INT)
BEGIN
    IF p_QueryType = 1 THEN
        SELECT Link FROM MobileLinks WHERE LinkType = 'AppStore';
    END IF;
END$$

DELIMITER ;
