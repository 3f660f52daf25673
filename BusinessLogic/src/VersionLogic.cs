/*
 * Fetches version and store-link rows through VersionAccess, passing it nothing but a flag. The
 * two version methods share Exec_usp_Select_Versions and differ only in flag 1 versus 2.
 * GetAppStoreLink calls Exec_usp_Select_MobileLinks, so its flag 1 is not the same choice as the
 * flag 1 in GetAndroidVersion. Each method creates the access object when the field is null,
 * clears it after a successful call, and rethrows any failure.
 */
using System;
using System.Data;
using DataAccess;

namespace BusinessLogic
{
    public class VersionLogic
    {
        VersionAccess objVersionAccess = null;
        /// <summary>
        /// Keeps the DataSet last returned by any of the three methods.
        /// </summary>
        private DataSet ds;

        public DataSet GetAndroidVersion()
        {
            try
            {
                int flgSelectType = 1;
                if (objVersionAccess == null)
                {
                    objVersionAccess = new VersionAccess();
                }
                ds = objVersionAccess.Exec_usp_Select_Versions(flgSelectType);
                if (objVersionAccess != null)
                {
                    // Cleared so the next call builds a new VersionAccess; skipped when the call
                    // above throws.
                    objVersionAccess = null;
                }
                return ds;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public DataSet GetIOSVersion()
        {
            try
            {
                int flgSelectType = 2;
                if (objVersionAccess == null)
                {
                    objVersionAccess = new VersionAccess();
                }
                ds = objVersionAccess.Exec_usp_Select_Versions(flgSelectType);
                if (objVersionAccess != null)
                {
                    objVersionAccess = null;
                }
                return ds;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public DataSet GetAppStoreLink()
        {
            try
            {
                int flgSelectType = 1;
                if (objVersionAccess == null)
                {
                    objVersionAccess = new VersionAccess();
                }
                ds = objVersionAccess.Exec_usp_Select_MobileLinks(flgSelectType);
                if (objVersionAccess != null)
                {
                    objVersionAccess = null;
                }
                return ds;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
