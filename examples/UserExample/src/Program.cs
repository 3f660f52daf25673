/*
 * Runs once against BusinessLogic: it registers a new user and a computer for that user, then
 * checks the user's password both right and wrong. Last, it prints the stored computer row and how
 * many mapped computers the user has.
 */
using System;
using System.Data;
using BusinessLogic;

namespace UserExample
{
    /// <summary>
    /// Registers a user and a computer, verifies the user and reads the computer back through
    /// BusinessLogic, as the web site and the tool do.
    /// </summary>
    static class Program
    {
        static void Main()
        {
            UserLogic objUser = new UserLogic();
            ComputerLogic objComputer = new ComputerLogic();
            // The GUID makes the mail address differ on every run.
            string strMailID = "example-" + Guid.NewGuid().ToString("N") + "@mail.example";
            string strPassword = PasswordEncryption.EncryptText("example");

            // Takes UserID from the first row of the first table; an empty result throws here.
            int intUserID = Convert.ToInt32(objUser.InsertUserFromWeb(strMailID, strPassword, "cloud", "Ann", "Lee", "ann").Tables[0].Rows[0]["UserID"]);
            Console.WriteLine("Registered user " + intUserID + " (" + strMailID + ")");

            DataSet dsComputer = objComputer.RegisterComputer(intUserID, @"C:\Users\ann\EltaTo", "Win");
            int intComputerID = Convert.ToInt32(dsComputer.Tables[0].Rows[0]["ComputerID"]);
            Console.WriteLine("Registered computer " + intComputerID);

            // Success means exactly one row comes back. The next call prints the same test for a
            // different encrypted password.
            Console.WriteLine("Verified: " + (objUser.VerifyUserFromWindows(strMailID, strPassword).Tables[0].Rows.Count == 1));
            Console.WriteLine("Wrong password verified: " + (objUser.VerifyUserFromWindows(strMailID, PasswordEncryption.EncryptText("wrong")).Tables[0].Rows.Count == 1));

            DataRow drComputer = objComputer.GetComputerDetails(intComputerID).Tables[0].Rows[0];
            Console.WriteLine("Computer " + drComputer["ComputerID"] + ": " + drComputer["EltaToPath"] + " (" + drComputer["OsType"] + ")");
            Console.WriteLine("Mapped computers of the user: " + objComputer.GetUserMappedComputers(intUserID).Tables[0].Rows.Count);
        }
    }
}
