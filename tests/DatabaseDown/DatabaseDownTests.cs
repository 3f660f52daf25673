/*
 * Runs each data-access call of the data layer against a database that cannot be reached and
 * checks that every one surfaces a SqlException. The calls sit in one array of delegates so that a
 * single loop can run them all. Each call gets throwaway arguments, and an empty DataTable
 * wherever a table parameter is needed, because only the failure to connect is under test.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using DataAccess;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The data layer when the database cannot be reached: the caller gets the connection's own
    /// error, not one from the cleanup that follows it.
    /// </summary>
    public class DatabaseDownTests
    {
        [Fact]
        public void ConnectionThatCannotOpen_ReachesTheCallerAsItsOwnError()
        {
            // One empty table serves every table-valued argument. Its contents do not matter,
            // since each call is expected to fail at the connection.
            DataTable dtEmpty = new DataTable();
            Action[] arrCalls =
            {
                () => new ComputerAccess().Exec_usp_Update_ComputerStatus(1, 1, DateTime.Now, "Win", "1"),
                () => new ContactsGroupsAccess().Exec_usp_Insert_Group(1, "g", 1),
                () => new ContactsGroupsAccess().Exec_Update_Group(1, 1, 1, "g"),
                () => new ContactsGroupsAccess().Exec_usp_Insert_GroupUserMap(1, 1, dtEmpty),
                () => new ContactsGroupsAccess().Exec_Select_ContactsGroups(1, 1, 1, 1),
                () => new ContactsGroupsAccess().Exec_usp_Update_GroupUserMap(1, 1, dtEmpty),
                () => new ContactsGroupsAccess().Exec_usp_Select_ContactsGroups(1, 1),
                () => new ContactsGroupsAccess().Exec_usp_Insert_ShareFileMap(1, dtEmpty),
                () => new FilesAccess().Exec_usp_Insert_Files(1, dtEmpty, 1, false),
                () => new FilesAccess().Exec_usp_Insert_OneTimeSyncFiles(1, dtEmpty),
                () => new FilesAccess().Exec_usp_Update_Files(1, 1, "", 1, false, 0, DateTime.Now),
                () => new FilesAccess().Exec_usp_Insert_FilesFromWatcher(1, dtEmpty, 1),
                () => new FilesAccess().Exec_usp_Rename_File(1, 1, "a", "b", 1, true),
                () => new FilesAccess().Exec_usp_Select_FoldersFiles(1, 1, 1, 1, 1, "", false),
                () => new PreferencesAccess().Exec_usp_Select_CloudPrefs(1, 1),
                () => new PreferencesAccess().Exec_usp_Update_UserComputerMap(1, 1, 1, 1, 1),
                () => new SubscriberAccess().Exec_usp_Insert_PendingSubscriber(1, "a@mail.example", 1),
                () => new SubscriberAccess().Exec_usp_Insert_SubscribedUser(1, 1, "pw", "", "F", "L", "n"),
                () => new SubscriberAccess().Exec_usp_Select_Subscribers(1, 1, 1, 1),
                () => new SubscriberAccess().Exec_usp_Remove_Subscriber(1, dtEmpty),
                () => new SubscriberAccess().Exec_usp_Insert_SubscriberFileMap(1, dtEmpty, 1),
                () => new SubscriberAccess().Exec_usp_Update_SubscriberFileMap(1, 1, 1, 1, 1),
                () => new SubscriberAccess().Exec_usp_Insert_ContactShareFolder(1, dtEmpty),
                () => new UserAccess().Exec_usp_Select_Users(1, 1, "a@mail.example", "pw", "", "", ""),
                () => new UserAccess().Exec_usp_Insert_UserComputerMap(1, 1, 1),
                () => new UserAccess().Exec_usp_Insert_User(1, "a@mail.example", "pw", "", "F", "L", "n"),
                () => new ErrorLogAccess().Exec_Usp_Insert_LogError(1, "c", "m", "e", 1, 1)
            };

            // Record.Exception returns null when the call does not throw, so a call that succeeds
            // also fails the assert. The message carries the index and the exception text, as in
            // "call 3: ...", so it points at the entry in the array that broke.
            for (int i = 0; i < arrCalls.Length; i++)
            {
                Exception objError = Record.Exception(arrCalls[i]);
                // The check is on the exact exception type. An exception of any other type, such
                // as one raised by the cleanup after the failed open, fails the test.
                Assert.True(objError is SqlException, "call " + i + ": " + objError);
            }
        }
    }
}
