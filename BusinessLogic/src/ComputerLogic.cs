/*
 * Passes computer registration, lookup and status calls through to ComputerAccess. Each public
 * method sets a numeric flag that picks the variant of the access call and fills the parameters it
 * does not use with 0 or defaults. It then returns the DataSet from the access layer without
 * inspecting it. A ComputerAccess is created only when the field is null and is cleared after a
 * successful call. If the access call throws, the clearing is skipped and the exception is
 * rethrown, so the next call reuses that same object.
 */
using System;
using DataAccess;
using System.Data;

namespace BusinessLogic
{
    public class ComputerLogic
    {
        /// <summary>
        /// Null between successful calls; it holds an object from one call to the next only after a
        /// call threw before reaching its clearing step.
        /// </summary>
        ComputerAccess objComputerAccess = null;
        /// <summary>
        /// Keeps the DataSet from the most recent call, so the instance still references that
        /// result after returning it; every method here writes this one field.
        /// </summary>
        private DataSet ds;
       
        /// <summary>
        /// Insert flag 1; UserID, EltaToPath and OsType go through unchanged, and an omitted OsType
        /// is sent as an empty string, not null.
        /// </summary>
        public DataSet RegisterComputer(int UserID, string EltaToPath, string OsType = "")
        {
            try
            {
                int flgInsertType = 1;
                if (objComputerAccess == null)
                {
                    objComputerAccess = new ComputerAccess();
                }
                ds = objComputerAccess.Exec_usp_Insert_Computer(flgInsertType, UserID, EltaToPath, OsType);
                if (objComputerAccess != null)
                {
                    // Dropping the reference here is what makes the next call build a new
                    // ComputerAccess at the null check above.
                    objComputerAccess = null;
                }

                return ds;
            }
            catch (Exception ex)
            {

                // Passes the ComputerAccess exception back to the caller; nothing is logged or
                // wrapped here.
                throw ex;
            }
        }

        /// <summary>
        /// Select flag 1 with ComputerID fixed at 0; UserID is the only caller value sent.
        /// </summary>
        public DataSet GetUserMappedComputers(int UserID)
        {
            try
            {
                int flgSelectType =1;
                int ComputerID = 0;
                if (objComputerAccess == null)
                {
                    objComputerAccess = new ComputerAccess();
                }
                ds = objComputerAccess.Exec_usp_Select_Computer(flgSelectType, UserID, ComputerID);
                if (objComputerAccess != null)
                {
                    objComputerAccess = null;
                }

                return ds;
            }
            catch (Exception ex)
            {

                throw ex;
            }


        }

        /// <summary>
        /// Select flag 2 is the only select variant in this class that sends both a caller UserID
        /// and a caller ComputerID.
        /// </summary>
        public DataSet GetUserComputerMapDetails(int UserID, int ComputerID)
        {
            try
            {
                int flgSelectType = 2;                             
                if (objComputerAccess == null)
                {
                    objComputerAccess = new ComputerAccess();
                }
                ds = objComputerAccess.Exec_usp_Select_Computer(flgSelectType, UserID, ComputerID);
                if (objComputerAccess != null)
                {
                    objComputerAccess = null;
                }

                return ds;
            }
            catch (Exception ex)
            {

                throw ex;
            }


        }

        /// <summary>
        /// Select flag 3 mirrors flag 1: UserID is fixed at 0 and only ComputerID comes from the
        /// caller.
        /// </summary>
        public DataSet GetComputerDetails( int ComputerID)
        {
            try
            {
                int flgSelectType = 3;
                int UserID = 0;
                
                if (objComputerAccess == null)
                {
                    objComputerAccess = new ComputerAccess();
                }
                ds = objComputerAccess.Exec_usp_Select_Computer(flgSelectType, UserID, ComputerID);
                if (objComputerAccess != null)
                {
                    objComputerAccess = null;
                }

                return ds;
            }
            catch (Exception ex)
            {

                throw ex;
            }


        }


        /// <summary>
        /// Calls a different access method with its own flag 1; ComputerID is passed by name, so
        /// any further parameters of Exec_usp_Select_ComputerStatus must have defaults there.
        /// </summary>
        public DataSet SelectComputerStatus(int ComputerID)
        {
            try
            {
                int flgType = 1;                            

                if (objComputerAccess == null)
                {
                    objComputerAccess = new ComputerAccess();
                }
                ds = objComputerAccess.Exec_usp_Select_ComputerStatus(flgType, ComputerID:ComputerID);
                if (objComputerAccess != null)
                {
                    objComputerAccess = null;
                }

                return ds;
            }
            catch (Exception ex)
            {

                throw ex;
            }


        }

        /// <summary>
        /// dtDate is passed as given; strType becomes "Win" and VersionNo an empty string when the
        /// caller omits them.
        /// </summary>
        public DataSet UpdateComputerStatus(int ComputerID,DateTime dtDate, string strType = "Win", string VersionNo = "")
        {
            try
            {
                int flgType = 1;

                if (objComputerAccess == null)
                {
                    objComputerAccess = new ComputerAccess();
                }
                ds = objComputerAccess.Exec_usp_Update_ComputerStatus(flgType, ComputerID, dtDate, strType, VersionNo);
                if (objComputerAccess != null)
                {
                    objComputerAccess = null;
                }

                return ds;
            }
            catch (Exception ex)
            {

                throw ex;
            }


        }

        /// <summary>
        /// Select flag 4 with ComputerID written inline as 0, so like flag 1 it sends only the
        /// caller's UserID.
        /// </summary>
        public DataSet GetFileDeletePref(int UserID)
        {
            try
            {
                int flgSelectType = 4;                

                if (objComputerAccess == null)
                {
                    objComputerAccess = new ComputerAccess();
                }
                ds = objComputerAccess.Exec_usp_Select_Computer(flgSelectType, UserID, 0);
                if (objComputerAccess != null)
                {
                    objComputerAccess = null;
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
