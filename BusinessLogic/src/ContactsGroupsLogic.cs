/*
 * Passes contact-group operations from callers to a ContactsGroupsAccess object, adding only a
 * fixed query-type code to each call. Every method creates the access object if the field is
 * empty, makes one call, then clears the field, so each successful call starts with a fresh
 * instance. DataSet results are stored in the shared ds field before being returned, and any
 * exception is rethrown to the caller. One access method can serve more than one operation, told
 * apart only by the code: Exec_Update_Group gets 1 from EditGroupName and 2 from DeleteGroup.
 */
using System;
using System.Data;
using DataAccess;

namespace BusinessLogic
{
    public class ContactsGroupsLogic
    {
        /// <summary>
        /// Created on demand and reset to null after each call; if the call throws, the reset is
        /// skipped and the next method reuses this same instance.
        /// </summary>
        private ContactsGroupsAccess objContactsGroupsAccess = null;
        /// <summary>
        /// Holds the DataSet from the most recent fetching call; methods return this field, so the
        /// caller gets the same object this instance last stored.
        /// </summary>
        private DataSet ds;

        /// <summary>
        /// Makes the same call with the same code 1 as UpdateGroupMembers; the member table is
        /// handed over as given, with no check here for null or empty rows.
        /// </summary>
        public void ManageGroupMembers(int GroupID, DataTable dtGroupMembers)
        {
            try
            {
                int QueryType = 1;

                if (objContactsGroupsAccess == null)
                {
                    objContactsGroupsAccess = new ContactsGroupsAccess();
                }
                objContactsGroupsAccess.Exec_usp_Update_GroupUserMap(QueryType, GroupID, dtGroupMembers);
                if (objContactsGroupsAccess != null)
                {
                    objContactsGroupsAccess = null;
                }
                
                
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
        }

        public DataSet CreateGroup(string GroupName, int ComputerID)
        {
            try
            {
                int QueryType = 1;

                if (objContactsGroupsAccess == null)
                {
                    objContactsGroupsAccess = new ContactsGroupsAccess();
                }
                ds = objContactsGroupsAccess.Exec_usp_Insert_Group(QueryType, GroupName, ComputerID);
                if (objContactsGroupsAccess != null)
                {
                    objContactsGroupsAccess = null;
                }
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
            // Reached only when the access call returned without throwing, so ds is this call's
            // result rather than an earlier one.
            return ds;
        }

        public DataSet EditGroupName(int ComputerID, int GroupID, string GroupName)
        {
            try
            {
                int QueryType = 1;

                if (objContactsGroupsAccess == null)
                {
                    objContactsGroupsAccess = new ContactsGroupsAccess();
                }
                // Code 1 on Exec_Update_Group is what sets a rename apart from DeleteGroup, which
                // calls the same method with code 2.
                ds = objContactsGroupsAccess.Exec_Update_Group(QueryType, ComputerID, GroupID, GroupName);
                if (objContactsGroupsAccess != null)
                {
                    objContactsGroupsAccess = null;
                }
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
            return ds;
        }

        public DataSet FetchContactsGroups(int UserID, int ComputerID)
        {
            try
            {
                int QueryType = 1;
                // ActionType is fixed at 0 here, so callers of this method cannot choose it.
                int ActionType = 0;

                if (objContactsGroupsAccess == null)
                {
                    objContactsGroupsAccess = new ContactsGroupsAccess();
                }
                ds = objContactsGroupsAccess.Exec_Select_ContactsGroups(QueryType, UserID, ComputerID, ActionType);
                if (objContactsGroupsAccess != null)
                {
                    objContactsGroupsAccess = null;
                }
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
            return ds;
        }

        public void UpdateGroupMembers(int intGroupID, DataTable dtGroupMembers)
        {
            try
            {
                int QueryType = 1;

                if (objContactsGroupsAccess == null)
                {
                    objContactsGroupsAccess = new ContactsGroupsAccess();
                }
                objContactsGroupsAccess.Exec_usp_Update_GroupUserMap(QueryType, intGroupID, dtGroupMembers);
                if (objContactsGroupsAccess != null)
                {
                    objContactsGroupsAccess = null;
                }
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
        }

        public void DeleteGroup(int ComputerID, int GroupID)
        {
            try
            {
                int QueryType = 2;
                // Exec_Update_Group takes a name argument, so the delete fills it with an empty
                // string; the code 2 above is what sets this call apart from EditGroupName's.
                string strTemp = string.Empty;

                if (objContactsGroupsAccess == null)
                {
                    objContactsGroupsAccess = new ContactsGroupsAccess();
                }
                objContactsGroupsAccess.Exec_Update_Group(QueryType, ComputerID, GroupID, strTemp);
                if (objContactsGroupsAccess != null)
                {
                    objContactsGroupsAccess = null;
                }
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
        }

        public DataSet FetchGroupDetails(int GroupID)
        {
            try
            {
                int QueryType = 2;

                if (objContactsGroupsAccess == null)
                {
                    objContactsGroupsAccess = new ContactsGroupsAccess();
                }
                // Code 2 goes to Exec_usp_Select_ContactsGroups, a different access method from
                // the Exec_Select_ContactsGroups used by FetchContactsGroups despite the similar
                // name.
                ds = objContactsGroupsAccess.Exec_usp_Select_ContactsGroups(QueryType, GroupID);
                if (objContactsGroupsAccess != null)
                {
                    objContactsGroupsAccess = null;
                }
            }
            catch (Exception Ex)
            {
                throw Ex;
            }

            return ds;
        }

        public DataSet InsertShareFileMap(DataTable dtGroupShareFiles)
        {
            try
            {
                int QueryType = 2;

                if (objContactsGroupsAccess == null)
                {
                    objContactsGroupsAccess = new ContactsGroupsAccess();
                }
                // The whole table of share-file rows goes in one call with code 2, and the
                // returned DataSet is kept in ds before being returned.
                ds = objContactsGroupsAccess.Exec_usp_Insert_ShareFileMap(QueryType, dtGroupShareFiles);
                if (objContactsGroupsAccess != null)
                {
                    objContactsGroupsAccess = null;
                }
            }
            catch (Exception Ex)
            {
                throw Ex;
            }

            return ds;
        }
    }
}
