using System;
using System.Data;
using DataAccess;

using System.Xml.Serialization;

namespace BusinessLogic
{
    /// <summary>
    /// objReportsAccess and objDataConn are public, so a caller can supply its own instance. Each
    /// method uses whatever instance is held, then sets the field back to null.
    /// </summary>
    public class ReportsLogic
    { 
        #region Globals

        /// <summary>
        /// This starts as an empty DataSet. Each query method replaces it with its own result and
        /// returns that, so the field holds the most recent result.
        /// </summary>
        DataSet ds = new DataSet(); //Instantiate DataSet which is a memory copy of the DataBase
        public ReportsAccess objReportsAccess = null;
        public DataConnection objDataConn = null;

        #endregion

        #region[Public Functions]

        /// <summary>
        /// Get Connection String
        /// </summary>
        /// <returns>Returns Connection String</returns>        
        public string GetConnectionString()
        {
            try
            {

                string strGetConnectionString;
                
                // The connection object is only used to read the connection string and is released
                // afterwards. If GetSqlConnString throws, the object stays in the field and is
                // reused by the next call.
                if (objDataConn == null)
                {
                    objDataConn = new DataConnection();
                }
                strGetConnectionString = objDataConn.GetSqlConnString();
                if (objDataConn != null)
                {
                    objDataConn = null;
                }
                //return the connection string
                return strGetConnectionString;
            }
            catch (Exception Ex)
            {
                throw Ex;
            }

        }

        /// <summary>
        /// The dates go to the data access call as given. A StartDate later than EndDate is not
        /// rejected at this point.
        /// </summary>
        public DataSet GetAdminData(DateTime StartDate, DateTime EndDate)
        {

            try
            {
                int QueryType = 1;

                //Check for the DataAccess object instance. If null instantiate it
                if (objReportsAccess == null)
                {
                    objReportsAccess = new ReportsAccess();
                }
                //Call DataAccess function using DataAccess object to get the data into dataset
                ds = objReportsAccess.Exec_usp_Select_AdminData(QueryType, StartDate, EndDate);
                if (objReportsAccess != null)
                {
                    //Release the DataAccess object if it is not null
                    objReportsAccess = null;
                }
                //return the data set
                return ds;
            }
            catch (Exception Ex)
            {
                throw Ex;
            }

        }

        public void InsertExeDownload(string EmailID,string strOSType)
        {

            try
            {
                int QueryType = 1;

                //Check for the DataAccess object instance. If null instantiate it
                if (objReportsAccess == null)
                {
                    objReportsAccess = new ReportsAccess();
                }
                //Call DataAccess function using DataAccess object to insert the download record
                objReportsAccess.Exec_usp_Insert_ExeDownloads(QueryType, EmailID, strOSType);
                if (objReportsAccess != null)
                {
                    //Release the DataAccess object if it is not null
                    objReportsAccess = null;
                }
            }
            catch (Exception Ex)
            {
                throw Ex;
            }

        }

        /// <summary>
        /// QueryType comes from the caller unchecked, and the data access call alone decides what
        /// each value selects.
        /// </summary>
        public DataSet GetUsersList(int QueryType, DateTime StartDate, DateTime EndDate)
        {
            try
            {
                //Check for the DataAccess object instance. If null instantiate it
                if (objReportsAccess == null)
                {
                    objReportsAccess = new ReportsAccess();
                }
                //Call DataAccess function using DataAccess object to get the data into dataset
                ds = objReportsAccess.Exec_usp_Select_UsersAdminSite(QueryType, StartDate, EndDate);
                if (objReportsAccess != null)
                {
                    //Release the DataAccess object if it is not null
                    objReportsAccess = null;
                }
                //return the data set
                return ds;
            }
            catch (Exception Ex)
            {
                throw Ex;
            }


        }

        /// <summary>
        /// UserName and Password are passed to the data access call unchanged. This method does not
        /// encrypt or hash the password.
        /// </summary>
        public DataSet GetAdminUser(int QueryType, string UserName, string Password)
        {
            try
            {
                //Check for the DataAccess object instance. If null instantiate it
                if (objReportsAccess == null)
                {
                    objReportsAccess = new ReportsAccess();
                }
                //Call DataAccess function using DataAccess object to get the data into dataset
                ds = objReportsAccess.Exec_usp_Select_AdminUser(QueryType, UserName, Password);
                if (objReportsAccess != null)
                {
                    //Release the DataAccess object if it is not null
                    objReportsAccess = null;
                }
                //return the data set
                return ds;
            }
            catch (Exception Ex)
            {
                throw Ex;
            }


        }

        #endregion
    }
}
