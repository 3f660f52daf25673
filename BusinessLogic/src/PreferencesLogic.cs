/*
 * Reads and writes user preference data through PreferencesAccess. GetPreferences runs one select.
 * The three update methods all go through Exec_usp_Update_UserComputerMap and differ only in the
 * flag (1, 2 or 3) and in which of UserID, ComputerID, CloudPrefID and Status carry caller values,
 * with the rest sent as 0. The access object is created when its field is null and cleared after
 * each successful call, and failures are rethrown.
 */
using System;
using System.Data;
using DataAccess;

namespace BusinessLogic
{
    public class PreferencesLogic
    {
        PreferencesAccess objPreferencesAccess = null;
        /// <summary>
        /// Last DataSet returned by GetPreferences; the update methods never write it.
        /// </summary>
        private DataSet ds = null;


        public DataSet GetPreferences(int UserID)
        {
            try
            {
                int flgGetPreference = 1;
                if (objPreferencesAccess == null)
                {
                    objPreferencesAccess = new PreferencesAccess();
                }
                ds = objPreferencesAccess.Exec_usp_Select_CloudPrefs(flgGetPreference, UserID);

                if (objPreferencesAccess != null)
                {
                    objPreferencesAccess = null;
                }

                return ds;
            }
            catch (Exception ex)
            {

                throw ex;
            }


        }


        /// <summary>
        /// Flag 1: the caller supplies UserID and CloudPrefID, while ComputerID and Status are sent
        /// as 0.
        /// </summary>
        public void UpdateCloudPref(int UserID, int CloudPrefID)
        {
            try
            {
                int flgUpdateType = 1;
                int ComputerID = 0;
                int Status = 0;

                if (objPreferencesAccess == null)
                {
                    objPreferencesAccess = new PreferencesAccess();
                }

                objPreferencesAccess.Exec_usp_Update_UserComputerMap(flgUpdateType, UserID, ComputerID, CloudPrefID, Status);


                if (objPreferencesAccess != null)
                {
                    objPreferencesAccess = null;
                }


            }
            catch (Exception ex)
            {

                throw ex;
            }


        }

        /// <summary>
        /// Flag 2: CloudPrefID is the slot fixed at 0, and ComputerID and Status come from the
        /// caller.
        /// </summary>
        public void UpdateUserComputerMapStatus(int UserID, int ComputerID, int Status)
        {
            try
            {
                int flgUpdateType = 2;
                int CloudPrefID = 0;

                if (objPreferencesAccess == null)
                {
                    objPreferencesAccess = new PreferencesAccess();
                }

                objPreferencesAccess.Exec_usp_Update_UserComputerMap(flgUpdateType, UserID, ComputerID, CloudPrefID, Status);


                if (objPreferencesAccess != null)
                {
                    objPreferencesAccess = null;
                }


            }
            catch (Exception ex)
            {

                throw ex;
            }

        }

        /// <summary>
        /// Flag 3 reuses the Status slot for FileDeletePref, for example UpdateFileDeletePref(5, 1)
        /// sends (3, 5, 0, 0, 1).
        /// </summary>
        public void UpdateFileDeletePref(int UserID, int FileDeletePref)
        {
            try
            {
                int flgUpdateType = 3;                

                if (objPreferencesAccess == null)
                {
                    objPreferencesAccess = new PreferencesAccess();
                }

                objPreferencesAccess.Exec_usp_Update_UserComputerMap(flgUpdateType, UserID, 0, 0, FileDeletePref);


                if (objPreferencesAccess != null)
                {
                    objPreferencesAccess = null;
                }


            }
            catch (Exception ex)
            {

                throw ex;
            }


        }
    }
}
