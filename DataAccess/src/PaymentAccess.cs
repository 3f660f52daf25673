/*
 * Wraps four payment-related stored procedures: reading accounts and user messages into named
 * DataSet tables, inserting a transaction record, and updating transactions for an account. Each
 * method gets a SqlConnection from a DataConnection, created when the field is null, opens it and
 * runs one procedure. In finally it discards the DataConnection, closes and disposes the
 * connection, and clears its pool. Readers return a DataSet, while writers return nothing.
 */
using System;
using System.Data.SqlClient;
using System.Data;

namespace DataAccess
{
    public class PaymentAccess
    {
        /// <summary>
        /// Shared by all four methods and replaced on each call, so one instance should not run two
        /// calls at once.
        /// </summary>
        public SqlConnection sqlConn = null;
        public DataConnection objDataConnect = null;
    
        /// <summary>
        /// Returns a DataSet whose first result table is named Accounts.
        /// </summary>
        public DataSet Exec_usp_Select_Accounts(int QueryType, int UserID)
        {
            SqlCommand objSqlCommand;
            DataSet dsResult;
            SqlDataAdapter objSqlDataAdapter;
            
            try
            {
                if (objDataConnect == null)
                {
                    objDataConnect = new DataConnection();
                }
                sqlConn = objDataConnect.GetSqlConnection();
                // Opened before Fill so the adapter does not open and close it itself; the finally
                // block closes it instead.
                sqlConn.Open();
                objSqlCommand = new SqlCommand("usp_Select_Accounts", sqlConn);
                objSqlCommand.CommandType = CommandType.StoredProcedure;
                objSqlCommand.Parameters.Add("@QueryType",SqlDbType.Int ).Value = QueryType;
                objSqlCommand.Parameters.Add("@UserID", SqlDbType.Int).Value = UserID;

                dsResult = new DataSet();
                objSqlDataAdapter = new SqlDataAdapter(objSqlCommand);
                // Naming the source table makes the first result set table Accounts; a second
                // would be named Accounts1 and a third Accounts2, so callers can index by name.
                objSqlDataAdapter.Fill(dsResult, "Accounts");
                return dsResult;
            }
            catch (Exception p_Exception)
            {
                throw p_Exception;
            }
            finally
            {
                // Setting the field back to null makes the next call on this instance construct a
                // fresh DataConnection.
                if (objDataConnect != null)
                {
                    objDataConnect = null;
                }
                if (sqlConn.State == ConnectionState.Open)
                {
                    sqlConn.Close();
                }
                sqlConn.Dispose();
                // Pool clearing follows Dispose and affects every connection sharing this
                // connection string, not just this one.
                System.Data.SqlClient.SqlConnection.ClearPool(sqlConn);
                
            }
        }

        
        /// <summary>
        /// Records one transaction through usp_Insert_Transactions and returns nothing, so callers
        /// learn of a failure only through a thrown exception.
        /// </summary>
        public void Exec_usp_Insert_Transactions(int QueryType, int UserID, string TransactionType, Int64 FileSizeInBytes)
        {
            SqlCommand objSqlCommand;
            try
            {
                if (objDataConnect == null)
                {
                    objDataConnect = new DataConnection();
                }
                sqlConn = objDataConnect.GetSqlConnection();
                sqlConn.Open();
                objSqlCommand = new SqlCommand("usp_Insert_Transactions", sqlConn);
                objSqlCommand.CommandType = CommandType.StoredProcedure;
                objSqlCommand.Parameters.Add("@QueryType", SqlDbType.Int).Value = QueryType;
                objSqlCommand.Parameters.Add("@UserID", SqlDbType.Int).Value = UserID;
                // A TransactionType longer than 50 characters is cut to 50 when sent.
                objSqlCommand.Parameters.Add("@TransactionType", SqlDbType.VarChar,50).Value = TransactionType;
                // Int64 maps to BigInt, so sizes beyond the Int32 limit, such as 5,368,709,120
                // bytes for a 5 GB file, pass through without overflow.
                objSqlCommand.Parameters.Add("@FileSizeInBytes", SqlDbType.BigInt).Value = FileSizeInBytes;
                objSqlCommand.ExecuteNonQuery();
            }
            catch (Exception p_Exception)
            {
                throw p_Exception;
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
                System.Data.SqlClient.SqlConnection.ClearPool(sqlConn);

            }
        }

        public DataSet Exec_usp_Select_UserMessages(int QueryType, int UserID)
        {
            SqlCommand objSqlCommand;
            DataSet dsResult;
            SqlDataAdapter objSqlDataAdapter;

            try
            {
                if (objDataConnect == null)
                {
                    objDataConnect = new DataConnection();
                }
                sqlConn = objDataConnect.GetSqlConnection();
                sqlConn.Open();
                objSqlCommand = new SqlCommand("usp_Select_UserMessages", sqlConn);
                objSqlCommand.CommandType = CommandType.StoredProcedure;
                objSqlCommand.Parameters.Add("@QueryType", SqlDbType.Int).Value = QueryType;
                objSqlCommand.Parameters.Add("@UserID", SqlDbType.Int).Value = UserID;

                dsResult = new DataSet();
                objSqlDataAdapter = new SqlDataAdapter(objSqlCommand);
                // The first result set becomes table Messages in the returned DataSet.
                objSqlDataAdapter.Fill(dsResult, "Messages");
                return dsResult;
            }
            catch (Exception p_Exception)
            {
                throw p_Exception;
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
                System.Data.SqlClient.SqlConnection.ClearPool(sqlConn);

            }
        }

        /// <summary>
        /// Passes only QueryType and AccountID to usp_Update_Transactions; which rows change is
        /// decided inside the procedure.
        /// </summary>
        public void Exec_usp_Update_Transactions(int QueryType, int AccountID)
        {
            SqlCommand objSqlCommand;
            try
            {
                if (objDataConnect == null)
                {
                    objDataConnect = new DataConnection();
                }
                sqlConn = objDataConnect.GetSqlConnection();
                sqlConn.Open();
                objSqlCommand = new SqlCommand("usp_Update_Transactions", sqlConn);
                objSqlCommand.CommandType = CommandType.StoredProcedure;
                objSqlCommand.Parameters.Add("@QueryType", SqlDbType.Int).Value = QueryType;
                objSqlCommand.Parameters.Add("@AccountID", SqlDbType.Int).Value = AccountID;
                // ExecuteNonQuery's affected-row count is discarded, so the caller cannot tell how
                // many rows changed.
                objSqlCommand.ExecuteNonQuery();
            }
            catch (Exception p_Exception)
            {
                throw p_Exception;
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
                System.Data.SqlClient.SqlConnection.ClearPool(sqlConn);

            }
        }
    }
}
