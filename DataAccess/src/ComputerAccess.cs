/*
 * Runs four stored procedures that add, read and update computer rows and their status, returning
 * each result as a DataSet. Every method repeats one sequence: take a connection from
 * DataConnection, open it, build a stored-procedure command with typed parameters, fill a new
 * DataSet through a SqlDataAdapter, then in finally close and dispose the connection and clear its
 * pool. The two public fields are the only shared state: each call overwrites sqlConn and leaves
 * objDataConnect null, so the methods can be called in any order.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace DataAccess
{
    public class ComputerAccess
    {
        #region Variables

        /// <summary>
        /// Holds the connection of the latest call; by the time a method returns it is already
        /// closed and disposed, so it cannot be reused.
        /// </summary>
        public SqlConnection sqlConn = null;
        /// <summary>
        /// Reset to null in every finally block, so a DataConnection assigned here by a caller
        /// serves one call only.
        /// </summary>
        public DataConnection objDataConnect = null;

        #endregion

        #region Functions

        /// <summary>
        /// Calls usp_Insert_Computer and returns whatever rows it selects, with the first result
        /// set as table "Results" and any further ones as "Results1", "Results2" and so on.
        /// </summary>
        public DataSet Exec_usp_Insert_Computer(int QueryType, int UserID, string EltaToPath, string OsType)
        {
            SqlCommand objCommand;
            DataSet objDataSet;
            SqlDataAdapter objDataAdapter;
            try
            {
                // Because finally resets this field, the check only keeps a DataConnection placed
                // in the public field before the call.
                if (objDataConnect == null)
                    objDataConnect = new DataConnection();
                sqlConn = objDataConnect.GetSqlConnection();
                // Opening here means Fill finds the connection already open and leaves it open, so
                // closing is left to finally.
                sqlConn.Open();
                objCommand = new SqlCommand("usp_Insert_Computer", sqlConn);
                objCommand.CommandType = CommandType.StoredProcedure;
                objCommand.Parameters.Add("@QueryType", SqlDbType.Int).Value = QueryType;
                objCommand.Parameters.Add("@UserID", SqlDbType.Int).Value = UserID;
                // EltaToPath is declared as varchar(500). Longer paths are truncated by
                // SqlClient, so two long paths that share their first 500 characters reach the
                // procedure as the same value.
                objCommand.Parameters.Add("@EltaToPath", SqlDbType.VarChar, 500).Value = EltaToPath;
                // OsType is cut to 20 characters in the same way. A null string leaves the
                // parameter unsent rather than passing SQL NULL, so the procedure's default or an
                // error applies.
                objCommand.Parameters.Add("@OsType", SqlDbType.VarChar, 20).Value = OsType;
                objDataSet = new DataSet();
                objDataAdapter = new SqlDataAdapter(objCommand);
                objDataAdapter.Fill(objDataSet, "Results");
                // The DataSet is disconnected, so closing the connection in finally does not empty
                // it.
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
                // Empties the pool for this connection string, so the next Open with that string
                // makes a new physical connection.
                SqlConnection.ClearPool(sqlConn);

            }

        }

        /// <summary>
        /// Filters by user and computer. Fill is given no table name, so the result tables are
        /// named "Table", "Table1" and so on, unlike the insert method's "Results".
        /// </summary>
        public DataSet Exec_usp_Select_Computer(int QueryType, int UserID, int ComputerID)
        {

            SqlCommand objCommand;
            DataSet objDataSet;
            SqlDataAdapter objDataAdapter;

            try
            {
                if (objDataConnect == null)
                    objDataConnect = new DataConnection();
                sqlConn = objDataConnect.GetSqlConnection();
                sqlConn.Open();
                objCommand = new SqlCommand("usp_Select_Computer", sqlConn);
                objCommand.CommandType = CommandType.StoredProcedure;
                objCommand.Parameters.Add("@QueryType", SqlDbType.Int).Value = QueryType;
                objCommand.Parameters.Add("@UserID", SqlDbType.Int).Value = UserID;
                objCommand.Parameters.Add("@ComputerID", SqlDbType.Int).Value = ComputerID;
                objDataSet = new DataSet();
                objDataAdapter = new SqlDataAdapter(objCommand);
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
                SqlConnection.ClearPool(sqlConn);

            }

        }


        /// <summary>
        /// Reads the status of one computer; result tables follow the same "Table", "Table1" naming
        /// as the select above.
        /// </summary>
        public DataSet Exec_usp_Select_ComputerStatus(int QueryType, int ComputerID)
        {
            SqlCommand objCommand;
            DataSet objDataSet;
            SqlDataAdapter objDataAdapter;
            try
            {
                if (objDataConnect == null)
                    objDataConnect = new DataConnection();
                sqlConn = objDataConnect.GetSqlConnection();
                sqlConn.Open();
                objCommand = new SqlCommand("usp_Select_ComputerStatus", sqlConn);
                objCommand.CommandType = CommandType.StoredProcedure;
                objCommand.Parameters.Add("@QueryType", SqlDbType.Int).Value = QueryType;
                objCommand.Parameters.Add("@ComputerID", SqlDbType.Int).Value = ComputerID;
                objDataSet = new DataSet();
                objDataAdapter = new SqlDataAdapter(objCommand);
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
                SqlConnection.ClearPool(sqlConn);

            }

        }

        /// <summary>
        /// Sends a status update and returns any rows the procedure selects. If the procedure
        /// selects nothing, the result is a DataSet with no tables.
        /// </summary>
        public DataSet Exec_usp_Update_ComputerStatus(int QueryType, int ComputerID, DateTime dtDate, string Type, string VersionNo)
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
                objCommand = new SqlCommand("usp_Update_ComputerStatus", sqlConn);
                objCommand.CommandType = CommandType.StoredProcedure;
                objCommand.Parameters.Add("@QueryType", SqlDbType.Int).Value = QueryType;
                objCommand.Parameters.Add("@ComputerID", SqlDbType.Int).Value = ComputerID;
                // Sent as SQL datetime, whose range starts later than DateTime.MinValue, so
                // passing that value throws before the procedure runs.
                objCommand.Parameters.Add("@LastVisitDate", SqlDbType.DateTime).Value = dtDate;
                // Type longer than 10 characters and VersionNo longer than 200 are cut before
                // sending, so "abcdefghijk" (11 characters) arrives as "abcdefghij".
                objCommand.Parameters.Add("@Type", SqlDbType.VarChar, 10).Value = Type;
                objCommand.Parameters.Add("@VersionNo", SqlDbType.VarChar, 200).Value = VersionNo;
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
                // Both are null-checked because a throw before they are built, for example from
                // Open, leaves them unset.
                if (objDataAdapter != null) objDataAdapter.Dispose();
                if (objCommand != null) objCommand.Dispose();
                SqlConnection.ClearPool(sqlConn);
            }

        }
        #endregion
    }

}
