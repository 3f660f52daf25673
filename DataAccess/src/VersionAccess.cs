/*
 * Reads version and mobile-link lists through two stored procedures that each take only a
 * QueryType. Both methods open a connection from DataConnection and fill a DataSet whose first
 * table is named "Results". In finally they close and dispose the connection and clear its pool.
 * Afterwards objDataConnect is null and sqlConn holds the closed connection.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace DataAccess
{
    public class VersionAccess
    {
        public SqlConnection sqlConn = null;
        public DataConnection objDataConnect = null;
        /// <summary>
        /// Returns usp_Select_Versions' result sets as "Results", "Results1" and so on. A selection
        /// with no rows gives a "Results" table with zero rows rather than no table.
        /// </summary>
        public DataSet Exec_usp_Select_Versions(int QueryType)
        {
            SqlCommand objCommand;
            DataSet objDataSet;
            SqlDataAdapter objDataAdapter;
            try
            {
                if (objDataConnect == null)
                    objDataConnect = new DataConnection();
                sqlConn = objDataConnect.GetSqlConnection();
                // Opened before Fill, so the adapter leaves it open; the close in finally is what
                // releases it.
                sqlConn.Open();
                objCommand = new SqlCommand("usp_Select_Versions", sqlConn);
                objCommand.CommandType = CommandType.StoredProcedure;
                objCommand.Parameters.Add("@QueryType", SqlDbType.Int).Value = QueryType;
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
                // Clearing the pool makes the next call open a new physical connection rather than
                // reuse a pooled one.
                SqlConnection.ClearPool(sqlConn);

            }

        }

        /// <summary>
        /// Follows the same steps as Exec_usp_Select_Versions but calls usp_Select_MobileLinks,
        /// with QueryType as its only input.
        /// </summary>
        public DataSet Exec_usp_Select_MobileLinks(int QueryType)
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
                objCommand = new SqlCommand("usp_Select_MobileLinks", sqlConn);
                objCommand.CommandType = CommandType.StoredProcedure;
                objCommand.Parameters.Add("@QueryType", SqlDbType.Int).Value = QueryType;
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
                SqlConnection.ClearPool(sqlConn);

            }

        }

    }
}
