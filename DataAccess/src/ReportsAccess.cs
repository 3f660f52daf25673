/*
 * Runs the admin-site stored procedures: dashboard figures for a date range, recording an
 * installer download, listing users for a date range and looking up an admin login. Each method
 * opens its own connection from DataConnection and runs one stored-procedure command. In finally
 * it closes and disposes the connection and command, disposes any adapter, and clears the
 * connection pool. Four methods return a filled DataSet, and the download method returns nothing.
 * Each call overwrites the public fields sqlConn and objDataConnect, and objDataConnect is null
 * again once the call ends.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace DataAccess
{
    public class ReportsAccess
    {
        /// <summary>
        /// Connection of the most recent call, already closed and disposed when that call returns.
        /// </summary>
        public SqlConnection sqlConn = null;
        /// <summary>
        /// Reset to null in every finally, so a DataConnection assigned here is used by one call
        /// only.
        /// </summary>
        public DataConnection objDataConnect = null;

        #region Admin

        #region Admin Dashboard
        /// <summary>
        /// Returns usp_Select_AdminData's result sets as tables "Table", "Table1" and so on, with
        /// QueryType choosing what the procedure reports.
        /// </summary>
        public DataSet Exec_usp_Select_AdminData(int QueryType, DateTime StartDate, DateTime EndDate)
        {
            SqlCommand objCommand = null;
            SqlDataAdapter objDataAdapter = null;
            DataSet objDataSet;
            try
            {
                if (objDataConnect == null)
                    objDataConnect = new DataConnection();

                sqlConn = objDataConnect.GetSqlConnection();
                sqlConn.Open();
                objCommand = new SqlCommand("usp_Select_AdminData", sqlConn);
                objCommand.CommandType = CommandType.StoredProcedure;
                objCommand.Parameters.Add("@QueryType", SqlDbType.Int).Value = QueryType;
                // SqlDbType.Date carries only the calendar day, so any time of day on StartDate or
                // EndDate is dropped before it reaches the procedure.
                objCommand.Parameters.Add("@StartDate", SqlDbType.Date).Value = StartDate;
                objCommand.Parameters.Add("@EndDate", SqlDbType.Date).Value = EndDate;
                objDataAdapter = new SqlDataAdapter(objCommand);
                objDataSet = new DataSet();
                objDataAdapter.Fill(objDataSet);
                return objDataSet;

            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (objDataConnect != null)
                {
                    objDataConnect = null;
                }
                if (sqlConn.State == ConnectionState.Open)
                {
                    sqlConn.Close();
                }
                sqlConn.Dispose();
                // The command and adapter are disposed here as well as the connection.
                if (objCommand != null) objCommand.Dispose();
                if (objDataAdapter != null) objDataAdapter.Dispose();
                // Clears the pool for this connection string, so the next Open with the same
                // string makes a new physical connection instead of reusing a pooled one.
                SqlConnection.ClearPool(sqlConn);

            }

        }
        #endregion

        #region Admin Exe Downloads
        /// <summary>
        /// Records a download. The affected-row count from ExecuteNonQuery is discarded, so the
        /// caller learns of a failure only through an exception.
        /// </summary>
        public void Exec_usp_Insert_ExeDownloads(int QueryType, string EmailID, string strOSType)
        {
            SqlCommand objCommand = null;

            try
            {
                if (objDataConnect == null)
                    objDataConnect = new DataConnection();
                sqlConn = objDataConnect.GetSqlConnection();
                sqlConn.Open();
                objCommand = new SqlCommand("usp_Insert_ExeDownloads", sqlConn);
                objCommand.CommandType = CommandType.StoredProcedure;
                objCommand.Parameters.Add("@QueryType", SqlDbType.Int).Value = QueryType;
                // EmailID and OSType are each limited to 100 characters; longer values are cut to
                // that length before being sent.
                objCommand.Parameters.Add("@EmailID", SqlDbType.VarChar, 100).Value = EmailID;
                objCommand.Parameters.Add("@OSType", SqlDbType.VarChar, 100).Value = strOSType;
                objCommand.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (objDataConnect != null)
                {
                    objDataConnect = null;
                }
                if (sqlConn.State == ConnectionState.Open)
                {
                    sqlConn.Close();
                }
                sqlConn.Dispose();
                // Null-checked because a throw before the command is built leaves it unset.
                if (objCommand != null) objCommand.Dispose();
                SqlConnection.ClearPool(sqlConn);
            }
        }

        #endregion

        #region Admin Select Users
        /// <summary>
        /// Lists users through usp_Select_Users for a date range. The admin login lookup below uses
        /// the same procedure, and each method sends only its own parameters, so QueryType has to
        /// select the branch that uses them.
        /// </summary>
        public DataSet Exec_usp_Select_UsersAdminSite(int QueryType, DateTime StartDate, DateTime EndDate)
        {
            SqlCommand objCommand = null;
            SqlDataAdapter objDataAdapter = null;
            DataSet objDataSet;
            try
            {
                if (objDataConnect == null)
                    objDataConnect = new DataConnection();
                sqlConn = objDataConnect.GetSqlConnection();
                sqlConn.Open();
                objCommand = new SqlCommand("usp_Select_Users", sqlConn);
                objCommand.CommandType = CommandType.StoredProcedure;
                objCommand.Parameters.Add("@QueryType", SqlDbType.Int).Value = QueryType;
                // Both dates lose any time of day, as in Exec_usp_Select_AdminData.
                objCommand.Parameters.Add("@StartDate", SqlDbType.Date).Value = StartDate;
                objCommand.Parameters.Add("@EndDate", SqlDbType.Date).Value = EndDate;
                objDataSet = new DataSet();
                objDataAdapter = new SqlDataAdapter(objCommand);
                // Result tables are named "Results", "Results1" and so on.
                objDataAdapter.Fill(objDataSet, "Results");
                return objDataSet;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (objDataConnect != null)
                {
                    objDataConnect = null;
                }
                if (sqlConn.State == ConnectionState.Open)
                {
                    sqlConn.Close();
                }
                sqlConn.Dispose();
                if (objDataAdapter != null) objDataAdapter.Dispose();
                if (objCommand != null) objCommand.Dispose();
                SqlConnection.ClearPool(sqlConn);
            }

        }
        #endregion
        #region Admin Login
        /// <summary>
        /// Looks up an admin by mail address and password through usp_Select_Users, sending no date
        /// parameters. Matching is done entirely by the procedure, and this method returns whatever
        /// rows it selects.
        /// </summary>
        public DataSet Exec_usp_Select_AdminUser(int QueryType, string UserName, string Password)
        {
            SqlCommand objCommand = null;
            SqlDataAdapter objDataAdapter = null;
            DataSet objDataSet;
            try
            {
                if (objDataConnect == null)
                    objDataConnect = new DataConnection();
                sqlConn = objDataConnect.GetSqlConnection();
                sqlConn.Open();
                objCommand = new SqlCommand("usp_Select_Users", sqlConn);
                objCommand.CommandType = CommandType.StoredProcedure;
                objCommand.Parameters.Add("@QueryType", SqlDbType.Int).Value = QueryType;
                // UserName is sent as @MailID, not as a user-name parameter. Both it and Password
                // are cut to 100 characters.
                objCommand.Parameters.Add("@MailID", SqlDbType.VarChar, 100).Value = UserName;
                objCommand.Parameters.Add("@Password", SqlDbType.VarChar, 100).Value = Password;
                objDataSet = new DataSet();
                objDataAdapter = new SqlDataAdapter(objCommand);
                objDataAdapter.Fill(objDataSet, "Results");
                return objDataSet;

            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (objDataConnect != null)
                {
                    objDataConnect = null;
                }
                if (sqlConn.State == ConnectionState.Open)
                {
                    sqlConn.Close();
                }
                sqlConn.Dispose();
                if (objDataAdapter != null) objDataAdapter.Dispose();
                if (objCommand != null) objCommand.Dispose();
                SqlConnection.ClearPool(sqlConn);
            }
        }
        #endregion

        #endregion
    }
}
