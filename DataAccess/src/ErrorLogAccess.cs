/*
 * Records one error row through the usp_Insert_LogError stored procedure. It takes a SqlConnection
 * from a DataConnection, creating one when none is set, opens it, and sends class, method,
 * message, computer and user values. Afterwards it discards the DataConnection, closes and
 * disposes the connection, and clears its pool.
 */
using System.Data.SqlClient;
using System.Data;
using System.Web;

namespace DataAccess
{
    public class ErrorLogAccess
    {
        public SqlConnection sqlConn = null;
        public DataConnection objDataConnect = null;

        /// <summary>
        /// The cleanup steps in finally run whether or not Open and ExecuteNonQuery succeed; an
        /// exception passes on to the caller.
        /// </summary>
        public void Exec_Usp_Insert_LogError(int QueryType, string ErrorClass, string ErrorMethod, string ErrorMessage, int ComputerID, int UserID)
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

                objSqlCommand = new SqlCommand("usp_Insert_LogError", sqlConn);
                objSqlCommand.CommandType = CommandType.StoredProcedure;
                objSqlCommand.Parameters.Add("@QueryType", SqlDbType.Int).Value = QueryType;
                // ErrorClass and ErrorMethod are cut to 100 characters and ErrorMessage to 500
                // before sending; a 700-character message arrives as its first 500.
                objSqlCommand.Parameters.Add("@ErrorClass", SqlDbType.VarChar,100).Value = ErrorClass;
                objSqlCommand.Parameters.Add("@ErrorMethod", SqlDbType.VarChar,100).Value = ErrorMethod;
                objSqlCommand.Parameters.Add("@ErrorMessage", SqlDbType.VarChar,500).Value = ErrorMessage;
                objSqlCommand.Parameters.Add("@ComputerID", SqlDbType.Int).Value = ComputerID;
                objSqlCommand.Parameters.Add("@UserID", SqlDbType.Int).Value = UserID;
                // The row count returned by ExecuteNonQuery is ignored, so nothing but the absence
                // of an exception tells the caller that a row was written.
                objSqlCommand.ExecuteNonQuery();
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
