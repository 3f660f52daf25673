/*
 * Tests the preference, payment, report and version jobs of BusinessLogic against the shared
 * database. Each test creates its own user through UserTests.NewUser, so runs do not see each
 * other's rows. Tests then check results in two ways: through the business methods' DataSet
 * results, and through TestSupport.Query, which goes straight to the database.
 */
using System;
using System.Data;
using BusinessLogic;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The preferences, payments, reports and versions jobs of BusinessLogic through the SQL Server stand-in.
    /// </summary>
    public class AccountTests
    {
        [Fact]
        public void Preferences_ChangeAndReadBack()
        {
            PreferencesLogic objPrefs = new PreferencesLogic();
            int intUserID = UserTests.NewUser(UserTests.NewMailID());
            // Two computers are registered for the same user, so GetPreferences is expected to
            // return one row per computer.
            int intFirstID = Convert.ToInt32(new ComputerLogic().RegisterComputer(intUserID, "/home/ann/EltaTo").Tables[0].Rows[0]["ComputerID"]);
            int intSecondID = Convert.ToInt32(new ComputerLogic().RegisterComputer(intUserID, "/home/ann/Other").Tables[0].Rows[0]["ComputerID"]);

            objPrefs.UpdateCloudPref(intUserID, 2);
            // Only the second computer's map status is set to 0; the first one keeps the status it
            // got at registration, which the loop below expects to be 1.
            objPrefs.UpdateUserComputerMapStatus(intUserID, intSecondID, 0);
            objPrefs.UpdateFileDeletePref(intUserID, 1);

            DataTable dtPrefs = objPrefs.GetPreferences(intUserID).Tables[0];
            Assert.Equal(2, dtPrefs.Rows.Count);
            foreach (DataRow drPref in dtPrefs.Rows)
            {
                // Cloud and file-delete preferences are per user, so every computer row carries
                // the same values.
                Assert.Equal(2, Convert.ToInt32(drPref["CloudPrefID"]));
                Assert.Equal(1, Convert.ToInt32(drPref["FileDeletePref"]));
                Assert.Equal(Convert.ToInt32(drPref["ComputerID"]) == intFirstID ? 1 : 0, Convert.ToInt32(drPref["Status"]));
            }
            // ComputerLogic reads the same file-delete preference that PreferencesLogic wrote.
            Assert.Equal(1, Convert.ToInt32(new ComputerLogic().GetFileDeletePref(intUserID).Tables[0].Rows[0]["FileDeletePref"]));
        }

        [Fact]
        public void Payments_TransactionsChangeTheAccountUntilReset()
        {
            PaymentLogic objPayment = new PaymentLogic();
            int intUserID = UserTests.NewUser(UserTests.NewMailID());
            DataRow drAccount = objPayment.GetAccountDetailsOfUser(intUserID).Tables[0].Rows[0];
            int intAccountID = Convert.ToInt32(drAccount["AccountID"]);
            // A new user's account starts with zero used bytes.
            Assert.Equal(0L, Convert.ToInt64(drAccount["UsedBytes"]));

            // The upload amount is more than int can hold, so the amount has to be passed and
            // stored as a 64-bit value.
            objPayment.InsertTransactions(intUserID, "Upload", 5368709120);
            objPayment.InsertTransactions(intUserID, "Download", 1000);
            // Uploads and downloads both count toward UsedBytes: 5368709120 + 1000 = 5368710120.
            Assert.Equal(5368710120L, Convert.ToInt64(objPayment.GetAccountDetailsOfUser(intUserID).Tables[0].Rows[0]["UsedBytes"]));
            // The all-users table holds every account in the database, so it is filtered down to
            // this test's account.
            DataRow[] arrAll = objPayment.GetAllUsersAccountDetails().Tables[0].Select("AccountID = " + intAccountID);
            Assert.Equal(2L, Convert.ToInt64(arrAll[0]["TransactionCount"]));

            objPayment.ResetTransaction(intAccountID);
            Assert.Equal(0L, Convert.ToInt64(objPayment.GetAccountDetailsOfUser(intUserID).Tables[0].Rows[0]["UsedBytes"]));

            // No BusinessLogic method is used here to add a message, so the row is inserted
            // directly.
            TestSupport.Query("INSERT INTO UserMessages (UserID, Message, CreatedDate) VALUES (@p0, 'Storage almost full', NOW())", intUserID);
            Assert.Equal("Storage almost full", objPayment.Select_UserMessages(intUserID).Tables[0].Rows[0]["Message"]);
        }

        [Fact]
        public void Reports_AdminDataDownloadsUsersAndAdminSignIn()
        {
            ReportsLogic objReports = new ReportsLogic();
            // The download count is read before the insert because other tests may already have
            // added downloads today; the check below only asks for an increase.
            int intDownloads = Convert.ToInt32(objReports.GetAdminData(DateTime.Today, DateTime.Today).Tables[0].Rows[0]["ExeDownloads"]);
            objReports.InsertExeDownload(UserTests.NewMailID(), "Windows 10");
            int intUserID = UserTests.NewUser(UserTests.NewMailID());
            DataRow drToday = objReports.GetAdminData(DateTime.Today, DateTime.Now).Tables[0].Rows[0];
            Assert.True(Convert.ToInt32(drToday["ExeDownloads"]) > intDownloads);
            Assert.True(Convert.ToInt32(drToday["RegisteredUsers"]) > 0);
            DataRow drNone = objReports.GetAdminData(new DateTime(2001, 1, 1), new DateTime(2001, 1, 31)).Tables[0].Rows[0];
            // With no data in the period, the row holds exactly four columns, all 64-bit zeros.
            Assert.Equal(new object[] { 0L, 0L, 0L, 0L }, drNone.ItemArray);

            Assert.Single(objReports.GetUsersList(8, DateTime.Today, DateTime.Today).Tables[0].Select("UserID = " + intUserID));
            Assert.Equal(0, objReports.GetUsersList(8, new DateTime(2001, 1, 1), new DateTime(2001, 1, 31)).Tables[0].Rows.Count);

            string strAdmin = UserTests.NewMailID();
            TestSupport.Query("INSERT INTO AdminUsers (MailID, Password) VALUES (@p0, 'Admin1')", strAdmin);
            Assert.Single(objReports.GetAdminUser(9, strAdmin, "Admin1").Tables[0].Rows);
            // A password that differs only in case finds no admin, so the comparison is
            // case-sensitive.
            Assert.Equal(0, objReports.GetAdminUser(9, strAdmin, "admin1").Tables[0].Rows.Count);

            // The connection string comes from the test host's app settings.
            Assert.Equal(System.Configuration.ConfigurationManager.AppSettings["ConnectionString"], objReports.GetConnectionString());
        }

        [Fact]
        public void Versions_MobileVersionsAndAppStoreLink()
        {
            VersionLogic objVersion = new VersionLogic();
            Assert.Equal("Android", objVersion.GetAndroidVersion().Tables[0].Rows[0]["OSType"]);
            Assert.Equal("iOS", objVersion.GetIOSVersion().Tables[0].Rows[0]["OSType"]);
            Assert.StartsWith("https://", (string)objVersion.GetAppStoreLink().Tables[0].Rows[0]["Link"]);
        }
    }
}
