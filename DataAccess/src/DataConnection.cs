using System.Data.SqlClient;

namespace DataAccess
{
    /// <summary>
    /// This class contains all the methods which are using to connect to the required database.
    /// </summary>
    public class DataConnection
    {
        public InitializationAccess objInitAccess = new InitializationAccess();
        public SqlConnection sqlConn = null;


        /// <summary>
        /// This method creates and returns a Sql connection to the database.
        /// </summary>
        public SqlConnection GetSqlConnection()
        {
            // Returns a new, unopened connection on every call; the caller opens and disposes it.
            // sqlConn only keeps the most recent one.
            sqlConn = new SqlConnection(GetSqlConnString());
            return sqlConn;
        }

        public string GetSqlConnString()
        {
       
            // The connection string comes from InitializationAccess each time.
            return objInitAccess.ConnectionString;
        }
    }
}
