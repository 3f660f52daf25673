/*
 * Runs two stored procedures for a user's cloud preferences and user-computer mapping, each on a
 * freshly built connection. Each method gets a new SqlConnection from DataConnection, opens it,
 * binds integer parameters by name, and then either fills a DataSet or executes without reading
 * results. The finally block drops the DataConnection reference, closes and disposes the
 * connection and command, and clears the connection pool, so no connection outlives the call. The
 * connection lives in the shared sqlConn field, which both methods overwrite on every call.
 */
using System;

using System.Data;
using System.Data.SqlClient;

namespace DataAccess
{
    public  class PreferencesAccess
    {
        /// <summary>
        /// Created on first use and set back to null in every finally block, so each call builds a
        /// new DataConnection.
        /// </summary>
        public DataConnection objDataConnect = null;
        /// <summary>
        /// Holds the connection of the call in progress; it is replaced at the start of each method
        /// and disposed at its end.
        /// </summary>
        public SqlConnection sqlConn = null;

        /// <summary>
        /// Returns every result set of usp_Select_CloudPrefs as tables in one DataSet; QueryType is
        /// passed through unchanged, so its meaning lies in the procedure.
        /// </summary>
        public DataSet Exec_usp_Select_CloudPrefs(int QueryType, int UserID)
        {

            SqlCommand objSqlCommand = null;
            SqlDataAdapter objAdapter = null;
            DataSet dsData;

            try
            {
                if (objDataConnect == null)
                {
                    objDataConnect = new DataConnection();
                }

                sqlConn = objDataConnect.GetSqlConnection();
                // The connection is opened explicitly here; because it is already open, Fill
                // leaves it open and the finally block closes it.
                sqlConn.Open();

                objSqlCommand = new SqlCommand("usp_Select_CloudPrefs", sqlConn);
                objSqlCommand.CommandType = CommandType.StoredProcedure;

                objSqlCommand.Parameters.Add("@QueryType", System.Data.SqlDbType.Int).Value = QueryType;
                objSqlCommand.Parameters.Add("@UserID", System.Data.SqlDbType.Int).Value = UserID;

                objAdapter = new SqlDataAdapter(objSqlCommand);
                dsData = new DataSet();
                // With no table name given, Fill names the tables Table, Table1 and so on, in
                // result-set order.
                objAdapter.Fill(dsData);

                return dsData;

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
                // If Open threw, the state is still Closed and Close is skipped, but Dispose below
                // still runs.
                if (sqlConn.State == ConnectionState.Open)
                {
                    sqlConn.Close();
                }
                sqlConn.Dispose();
                if (objSqlCommand != null) objSqlCommand.Dispose();
                if (objAdapter != null) objAdapter.Dispose();
                // ClearPool empties the pool for this connection string, so the next call opens a
                // new physical connection instead of reusing a pooled one.
                SqlConnection.ClearPool(sqlConn);
            }
        }

        /// <summary>
        /// Runs usp_Update_UserComputerMap with five integer parameters and returns nothing; the
        /// row count from ExecuteNonQuery is discarded, so a call that changes no rows looks the
        /// same to the caller as one that does.
        /// </summary>
        public void Exec_usp_Update_UserComputerMap(int QueryType, int UserID, int ComputerID, int CloudPrefID, int Status)
        {

            SqlCommand objSqlCommand = null;
            
            try
            {
                if (objDataConnect == null)
                {
                    objDataConnect = new DataConnection();
                }

                sqlConn = objDataConnect.GetSqlConnection();
                sqlConn.Open();

                objSqlCommand = new SqlCommand("usp_Update_UserComputerMap", sqlConn);
                objSqlCommand.CommandType = CommandType.StoredProcedure;

                objSqlCommand.Parameters.Add("@QueryType", System.Data.SqlDbType.Int).Value = QueryType;
                objSqlCommand.Parameters.Add("@UserID", System.Data.SqlDbType.Int).Value = UserID;
                objSqlCommand.Parameters.Add("@ComputerID", System.Data.SqlDbType.Int).Value = ComputerID;
                objSqlCommand.Parameters.Add("@CloudPrefID", System.Data.SqlDbType.Int).Value = CloudPrefID;
                objSqlCommand.Parameters.Add("@Status", System.Data.SqlDbType.Int).Value = Status;

                objSqlCommand.ExecuteNonQuery();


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
                if (objSqlCommand != null) objSqlCommand.Dispose();
                SqlConnection.ClearPool(sqlConn);
            }
        }
    }
}
