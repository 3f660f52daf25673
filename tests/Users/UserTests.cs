/*
 * Tests the error log, user and computer jobs of BusinessLogic, plus PasswordEncryption and
 * ConfigurationClass, against the shared database. NewMailID and NewUser give every test its own
 * user, so the tests can run in any order on one database. Most checks read the DataSets that
 * BusinessLogic returns. Some use TestSupport.Query to confirm what actually reached the tables,
 * such as one user row per mail address or the stored error row. The configuration test changes a
 * Config folder in the test's bin folder and deletes it again afterwards.
 */
using System;
using System.Data;
using System.IO;
using BusinessLogic;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The error log, user and computer jobs of BusinessLogic, as the web site, the tool and the
    /// services call them, through the SQL Server stand-in; plus PasswordEncryption and ConfigurationClass.
    /// </summary>
    public class UserTests
    {
        /// <summary>
        /// Builds a GUID as 32 hex digits with no dashes, so every call gives a mail address no
        /// earlier run has used.
        /// </summary>
        public static string NewMailID()
        {
            return "user-" + Guid.NewGuid().ToString("N") + "@mail.example";
        }

        /// <summary>
        /// The password is passed on unchanged, so a caller that needs an encrypted password must
        /// encrypt it first. The method returns the UserID from the first row, which is 0 when the
        /// registration is refused.
        /// </summary>
        public static int NewUser(string strMailID, string strPassword = "secret")
        {
            DataSet ds = new UserLogic().InsertUserFromWeb(strMailID, strPassword, "cloud/" + strMailID, "Ann", "Lee", "ann");
            return Convert.ToInt32(ds.Tables[0].Rows[0]["UserID"]);
        }

        [Fact]
        public void ErrorLog_LogErrorWritesARow()
        {
            // Takes a random computer ID from 1000000 to 8999999, so the query below should find
            // only the row this test wrote.
            int intComputerID = new Random().Next(1000000, 9000000);
            new ErrorLogLogic().LogError("Service - EltaToSyncFiles.cs", "SyncFiles", "disk full", intComputerID, 3);

            var lstRows = TestSupport.Query("SELECT ErrorClass, ErrorMethod, ErrorMessage, UserID FROM ErrorLog WHERE ComputerID = @p0", intComputerID);
            Assert.Single(lstRows);
            // The UserID comes back from the database as an int, which is why 3 matches without a
            // cast.
            Assert.Equal(new object[] { "Service - EltaToSyncFiles.cs", "SyncFiles", "disk full", 3 }, lstRows[0]);
        }

        [Fact]
        public void Users_RegisterFromWebSignInAndActivateMail()
        {
            UserLogic objUser = new UserLogic();
            string strMailID = NewMailID();
            int intUserID = NewUser(strMailID);
            Assert.True(intUserID > 0);

            DataTable dtWeb = objUser.VerifyUserFromWeb(strMailID, "secret", "Android", "token-1").Tables[0];
            Assert.Equal(intUserID, Convert.ToInt32(dtWeb.Rows[0]["UserID"]));
            Assert.Equal("Android", dtWeb.Rows[0]["OSType"]);
            Assert.Equal(intUserID, Convert.ToInt32(objUser.VerifyUserFromWindows(strMailID, "secret").Tables[0].Rows[0]["UserID"]));
            // The same password with a different first letter case fails, so web sign-in compares
            // passwords case-sensitively.
            Assert.Equal(0, objUser.VerifyUserFromWeb(strMailID, "Secret").Tables[0].Rows.Count);
            // An unknown mail address gives an empty table, not an error.
            Assert.Equal(0, objUser.VerifyUserFromWindows(NewMailID(), "secret").Tables[0].Rows.Count);

            // The sync service reads ReturnFlag > 0 as an activated mail.
            Assert.Equal(0, int.Parse(objUser.CheckUserMailActivationStatus(intUserID).Tables[0].Rows[0]["ReturnFlag"].ToString()));
            // Activating the mail turns ReturnFlag from 0 into a positive value.
            objUser.UpdateMailActivation(intUserID);
            Assert.True(int.Parse(objUser.CheckUserMailActivationStatus(intUserID).Tables[0].Rows[0]["ReturnFlag"].ToString()) > 0);
        }

        [Fact]
        public void Users_RegisterFromToolThenSignInFromTool()
        {
            UserLogic objUser = new UserLogic();
            string strMailID = NewMailID();

            // The first call with an unknown mail address registers the user and returns the new
            // row, including the names given.
            DataTable dtNew = objUser.VerifyAndRegisterUserFromTool(strMailID, "pw1", "Bo", "Ek", "bo").Tables[0];
            int intUserID = Convert.ToInt32(dtNew.Rows[0]["UserID"]);
            Assert.Equal("Bo", dtNew.Rows[0]["FirstName"]);

            // A second call with the same mail and password signs in and returns the same UserID;
            // the empty names are not checked here.
            Assert.Equal(intUserID, Convert.ToInt32(objUser.VerifyAndRegisterUserFromTool(strMailID, "pw1", "", "", "").Tables[0].Rows[0]["UserID"]));
            // A wrong password for an existing mail returns no row instead of registering again.
            Assert.Equal(0, objUser.VerifyAndRegisterUserFromTool(strMailID, "pw2", "", "", "").Tables[0].Rows.Count);
            // Checks in the database that both calls together left exactly one user row for the
            // mail address.
            Assert.Single(TestSupport.Query("SELECT UserID FROM Users WHERE MailID = @p0", strMailID));
        }

        [Fact]
        public void Users_MailIDCheckAndSecondRegistration()
        {
            UserLogic objUser = new UserLogic();
            string strMailID = NewMailID();
            Assert.Equal(0, objUser.CheckMailIDExistsInUserTable(strMailID).Tables[0].Rows.Count);
            int intUserID = NewUser(strMailID);

            Assert.Equal(intUserID, Convert.ToInt32(objUser.CheckMailIDExistsInUserTable(strMailID).Tables[0].Rows[0]["UserID"]));
            // Registering a mail address a second time returns UserID 0. The check after it shows
            // the first password still signs in.
            Assert.Equal(0, NewUser(strMailID, "other"));
            Assert.Equal(intUserID, Convert.ToInt32(objUser.VerifyUserFromWeb(strMailID, "secret").Tables[0].Rows[0]["UserID"]));
        }

        [Fact]
        public void Users_ChangePasswordAfterValidatingTheOldOne()
        {
            UserLogic objUser = new UserLogic();
            string strMailID = NewMailID();
            // The user is stored with an encrypted password, and every later check compares
            // encrypted text. These checks depend on EncryptText giving the same output for the
            // same input.
            int intUserID = NewUser(strMailID, PasswordEncryption.EncryptText("old"));

            Assert.Equal(0, objUser.ValidateOldPassword(intUserID, PasswordEncryption.EncryptText("wrong")).Tables[0].Rows.Count);
            Assert.Single(objUser.ValidateOldPassword(intUserID, PasswordEncryption.EncryptText("old")).Tables[0].Rows);
            objUser.UpdateNewPassword(intUserID, PasswordEncryption.EncryptText("new"));

            // After the update, the old password no longer signs in and the new one does.
            Assert.Equal(0, objUser.VerifyUserFromWeb(strMailID, PasswordEncryption.EncryptText("old")).Tables[0].Rows.Count);
            Assert.Single(objUser.VerifyUserFromWeb(strMailID, PasswordEncryption.EncryptText("new")).Tables[0].Rows);
        }

        [Fact]
        public void Users_UpdateDetailsAndListUsers()
        {
            UserLogic objUser = new UserLogic();
            string strMailID = NewMailID();
            int intUserID = NewUser(strMailID);
            objUser.UpdateUserDetails(intUserID, "Cy", "Ma", "cyma");

            DataRow drUser = objUser.GetUserDetails(intUserID).Tables[0].Rows[0];
            // The mail address and cloud path set at registration stay as they were; only the
            // three names change.
            Assert.Equal(new object[] { strMailID, "Cy", "Ma", "cyma", "cloud/" + strMailID }, new[] { drUser["MailID"], drUser["FirstName"], drUser["LastName"], drUser["NickName"], drUser["CloudPath"] });
            Assert.Single(objUser.GetUsersList().Tables[0].Select("UserID = " + intUserID));
        }

        [Fact]
        public void Computers_RegisterMapAndUpdateStatus()
        {
            ComputerLogic objComputer = new ComputerLogic();
            int intUserID = NewUser(NewMailID());
            // The third argument "Win7" is expected to show up later as Type "Win" in the computer
            // status.
            int intComputerID = Convert.ToInt32(objComputer.RegisterComputer(intUserID, @"C:\Users\ann\EltaTo", "Win7").Tables[0].Rows[0]["ComputerID"]);

            DataTable dtMapped = objComputer.GetUserMappedComputers(intUserID).Tables[0];
            Assert.Equal(intComputerID, Convert.ToInt32(dtMapped.Rows[0]["ComputerID"]));
            Assert.Equal(1, dtMapped.Rows.Count);
            Assert.Equal(@"C:\Users\ann\EltaTo", objComputer.GetComputerDetails(intComputerID).Tables[0].Rows[0]["EltaToPath"]);

            // A second user linked to the computer, once however often it is linked.
            int intOtherID = NewUser(NewMailID());
            UserLogic objUser = new UserLogic();
            int intMapID = Convert.ToInt32(objUser.InsertUserComputerMap(intOtherID, intComputerID).Tables[0].Rows[0]["UserComputerMapID"]);
            Assert.Equal(intMapID, Convert.ToInt32(objUser.InsertUserComputerMap(intOtherID, intComputerID).Tables[0].Rows[0]["UserComputerMapID"]));
            Assert.Equal(intMapID, Convert.ToInt32(objComputer.GetUserComputerMapDetails(intOtherID, intComputerID).Tables[0].Rows[0]["UserComputerMapID"]));
            // A computer ID the user is not linked to gives an empty table.
            Assert.Equal(0, objComputer.GetUserComputerMapDetails(intOtherID, intComputerID + 1).Tables[0].Rows.Count);

            DateTime dtVisit = new DateTime(2026, 3, 4, 5, 6, 7);
            // Only the version is passed by name; the other optional parameters keep their
            // defaults.
            objComputer.UpdateComputerStatus(intComputerID, dtVisit, VersionNo: "3.7.04");
            DataRow drStatus = objComputer.SelectComputerStatus(intComputerID).Tables[0].Rows[0];
            // The visit time is expected back unchanged to the second.
            Assert.Equal(new object[] { dtVisit, "Win", "3.7.04" }, new[] { drStatus["LastVisitDate"], drStatus["Type"], drStatus["VersionNo"] });
        }

        [Fact]
        public void PasswordEncryption_RoundTrip()
        {
            // Uses non-ASCII characters and a space to check that encryption and decryption give
            // back the exact text.
            string strEncrypted = PasswordEncryption.EncryptText("pässword 1");
            Assert.NotEqual("pässword 1", strEncrypted);
            Assert.Equal("pässword 1", PasswordEncryption.DecryptText(strEncrypted));
        }

        [Fact]
        public void ConfigurationClass_WritesAndReadsConfigXml()
        {
            // ConfigurationClass reads Config\Config.xml beside BusinessLogic.dll, here the test's bin folder.
            string strConfigDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config");
            Directory.CreateDirectory(strConfigDir);
            // Overwrites any Config.xml left in the bin folder with the repository copy, so every
            // run starts from the same values.
            File.Copy(Path.Combine(TestSupport.Root, "Config", "Config.xml"), Path.Combine(strConfigDir, "Config.xml"), true);
            try
            {
                ConfigurationClass objConf = new ConfigurationClass();
                objConf.WriteConfigValue(objConf.UserID, "55");
                Assert.Equal("55", objConf.GetConfigValue(objConf.UserID));
                // The ComputerID setting was not written, so the copied file's own value of 0 is
                // read.
                Assert.Equal("0", objConf.GetConfigValue(objConf.ComputerID));
                // Writing a setting name the file does not contain throws NullReferenceException.
                Assert.Throws<NullReferenceException>(() => objConf.WriteConfigValue("NoSuchSetting", "1"));
            }
            finally
            {
                // The Config folder is removed even when a check fails, so other tests do not read
                // the changed UserID.
                Directory.Delete(strConfigDir, true);
            }
        }
    }
}
