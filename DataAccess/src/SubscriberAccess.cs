/*
 * Wraps the stored procedures for subscribers: recording a pending subscriber, registering a user
 * from a pending one, reading subscribers, removing a batch of them, mapping files to subscribers,
 * updating a mapping, and recording contact share folders. Each method creates a DataConnection
 * when none is set, opens its SqlConnection, binds named stored-procedure parameters, and either
 * fills a DataSet or runs ExecuteNonQuery. In each finally block it drops the DataConnection,
 * closes and disposes the connection, disposes the command and any adapter, then clears the pool.
 * Batches travel as table-valued parameters built from DataTables.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using System.Web;

namespace DataAccess
{
    /// <summary>
    /// One instance keeps its current connection in sqlConn, which each call overwrites, so calls
    /// on the same instance must not overlap.
    /// </summary>
    public class SubscriberAccess
    {
        public SqlConnection sqlConn = null;
        /// <summary>
        /// Null at the start of a call unless the caller has set it beforehand, because each
        /// method's finally block resets it.
        /// </summary>
        public DataConnection  objDataConnect = null;

    
        /// <summary>
        /// Sends a mail ID and computer ID to usp_Insert_PendingSubscriber and returns the
        /// procedure's result sets as tables named Table, Table1 and so on.
        /// </summary>
        public DataSet Exec_usp_Insert_PendingSubscriber(int QueryType, string MailID, int ComputerID)
        {
            SqlCommand objSqlCommand = null;
            SqlDataAdapter objSqlDataAdapter = null;
            DataSet dsResult;
            try
            {
                if (objDataConnect == null)
                {
                    objDataConnect = new DataConnection();
                }
                sqlConn = objDataConnect.GetSqlConnection();
                // Opening here keeps the connection open through Fill, which leaves an
                // already-open connection open; finally closes it.
                sqlConn.Open();

                objSqlCommand = new SqlCommand("usp_Insert_PendingSubscriber", sqlConn);
                objSqlCommand.CommandType = CommandType.StoredProcedure;
                objSqlCommand.Parameters.Add("@QueryType", SqlDbType.Int).Value = QueryType;
                // MailID is cut to 250 characters; a null MailID leaves the parameter without a
                // value, SqlClient then omits it, and the procedure's default applies or the call
                // fails.
                objSqlCommand.Parameters.Add("@MailID", SqlDbType.VarChar, 250).Value = MailID;
                objSqlCommand.Parameters.Add("@ComputerID", SqlDbType.Int).Value = ComputerID;

                objSqlDataAdapter = new SqlDataAdapter(objSqlCommand);
                dsResult = new DataSet();
                objSqlDataAdapter.Fill(dsResult);

                return dsResult;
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
                // Close runs only when State is Open, and Dispose follows in either case; the
                // command and adapter are disposed after the connection, which does not depend on
                // them.
                sqlConn.Dispose();
                if (objSqlCommand != null) objSqlCommand.Dispose();
                if (objSqlDataAdapter != null) objSqlDataAdapter.Dispose();
                // Empties the pool for this connection string; connections from it still in use
                // elsewhere are discarded when closed rather than returned to the pool.
                System.Data.SqlClient.SqlConnection.ClearPool(sqlConn);
            }
        }
        /// <summary>
        /// Sends a pending subscriber ID with password, cloud path and name fields to
        /// usp_Insert_SubscribedUser and returns its result sets.
        /// </summary>
        public DataSet Exec_usp_Insert_SubscribedUser(int QueryType, int PendingSubscriberID, string Password, string CloudPath, string FirstName, string LastName, string NickName)
        {
            SqlCommand objSqlCommand = null;
            SqlDataAdapter objSqlDataAdapter = null;
            DataSet dsResult;
            try
            {
                if (objDataConnect == null)
                {
                    objDataConnect = new DataConnection();
                }
                sqlConn = objDataConnect.GetSqlConnection();
                sqlConn.Open();

                objSqlCommand = new SqlCommand("usp_Insert_SubscribedUser", sqlConn);
                objSqlCommand.CommandType = CommandType.StoredProcedure;
                objSqlCommand.Parameters.Add("@QueryType", SqlDbType.Int).Value = QueryType;
                objSqlCommand.Parameters.Add("@PendingSubscriberID", SqlDbType.Int).Value = PendingSubscriberID;
                // The password string is sent as given in a VarChar(100) parameter; nothing in
                // this method transforms it, and anything past 100 characters is cut.
                objSqlCommand.Parameters.Add("@Password", SqlDbType.VarChar, 100).Value = Password;
                // CloudPath and NickName allow 500 characters, FirstName and LastName 100; a
                // 120-character FirstName reaches the procedure as its first 100.
                objSqlCommand.Parameters.Add("@CloudPath", SqlDbType.VarChar, 500).Value = CloudPath;
                objSqlCommand.Parameters.Add("@FirstName", SqlDbType.VarChar, 100).Value = FirstName;
                objSqlCommand.Parameters.Add("@LastName", SqlDbType.VarChar, 100).Value = LastName;
                objSqlCommand.Parameters.Add("@NickName", SqlDbType.VarChar, 500).Value = NickName;
               
                objSqlDataAdapter = new SqlDataAdapter(objSqlCommand);
                dsResult = new DataSet();
                objSqlDataAdapter.Fill(dsResult);

                return dsResult;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (objDataConnect != null)
                {
                    // Dropping the DataConnection here means one that a caller assigned before
                    // this call serves this call only.
                    objDataConnect = null;
                }
                if (sqlConn.State == ConnectionState.Open)
                {
                    sqlConn.Close();
                }
                sqlConn.Dispose();
                if (objSqlCommand != null) objSqlCommand.Dispose();
                if (objSqlDataAdapter != null) objSqlDataAdapter.Dispose();
                System.Data.SqlClient.SqlConnection.ClearPool(sqlConn);
            }
        }
        /// <summary>
        /// All four integers are always sent, even ones a given QueryType may not use; the
        /// procedure decides which of them apply.
        /// </summary>
        public DataSet Exec_usp_Select_Subscribers(int QueryType, int ComputerID, int PendingSubscriberID, int FileID)
        {
            SqlCommand objSqlCommand = null;
            SqlDataAdapter objSqlDataAdapter = null;
            DataSet dsResult;
            try
            {
                if (objDataConnect == null)
                {
                    objDataConnect = new DataConnection();
                }
                sqlConn = objDataConnect.GetSqlConnection();
                sqlConn.Open();

                objSqlCommand = new SqlCommand("usp_Select_Subscribers", sqlConn);
                objSqlCommand.CommandType = CommandType.StoredProcedure;
                objSqlCommand.Parameters.Add("@QueryType", SqlDbType.Int).Value = QueryType;
                objSqlCommand.Parameters.Add("@ComputerID", SqlDbType.Int).Value = ComputerID;
                objSqlCommand.Parameters.Add("@PendingSubscriberID", SqlDbType.Int).Value = PendingSubscriberID;
                objSqlCommand.Parameters.Add("@FileID", SqlDbType.Int).Value = FileID;

                objSqlDataAdapter = new SqlDataAdapter(objSqlCommand);
                dsResult = new DataSet();
                // Callers receive every result set the procedure returns, indexed by position in
                // the DataSet.
                objSqlDataAdapter.Fill(dsResult);

                return dsResult;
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
                if (objSqlDataAdapter != null) objSqlDataAdapter.Dispose();
                System.Data.SqlClient.SqlConnection.ClearPool(sqlConn);
            }
        }   

        /// <summary>
        /// Removes subscribers in one round trip by sending the whole DataTable as a table-valued
        /// parameter, and returns nothing.
        /// </summary>
        public void Exec_usp_Remove_Subscriber(int QueryType, DataTable dtSubscribers)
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

                objSqlCommand = new SqlCommand("usp_Remove_Subscriber", sqlConn);
                objSqlCommand.CommandType = CommandType.StoredProcedure;
                objSqlCommand.Parameters.Add("@QueryType", SqlDbType.Int).Value = QueryType;
                // The DataTable's columns must match the table type declared for @dtSubscribers in
                // order and SQL type; a DataTable with no rows is sent as an empty table.
                objSqlCommand.Parameters.Add("@dtSubscribers", SqlDbType.Structured).Value = dtSubscribers;

                // ExecuteNonQuery's affected-row count is discarded; success is signalled only by
                // the absence of an exception.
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
                System.Data.SqlClient.SqlConnection.ClearPool(sqlConn);
            }
        }
        /// <summary>
        /// Sends the DataTable and a single FileID together in one call and returns the procedure's
        /// result sets.
        /// </summary>
        public DataSet Exec_usp_Insert_SubscriberFileMap(int QueryType, DataTable dtSubscriberFiles, int FileID)
        {
            SqlCommand objSqlCommand = null;
            SqlDataAdapter objSqlDataAdapter = null;
            DataSet dsResult;
            try
            {
                if (objDataConnect == null)
                {
                    objDataConnect = new DataConnection();
                }
                sqlConn = objDataConnect.GetSqlConnection();
                sqlConn.Open();

                objSqlCommand = new SqlCommand("usp_Insert_SubscriberFileMap", sqlConn);
                objSqlCommand.CommandType = CommandType.StoredProcedure;
                objSqlCommand.Parameters.Add("@QueryType", SqlDbType.Int).Value = QueryType;
                objSqlCommand.Parameters.Add("@dtSubscriberFiles", SqlDbType.Structured).Value = dtSubscriberFiles;
                objSqlCommand.Parameters.Add("@FileID", SqlDbType.Int).Value = FileID;

                objSqlDataAdapter = new SqlDataAdapter(objSqlCommand);
                dsResult = new DataSet();
                // Fill runs the procedure, so any insert it performs has happened by the time the
                // DataSet is returned, even when the procedure emits no result set.
                objSqlDataAdapter.Fill(dsResult);

                return dsResult;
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
                // The command is disposed before the adapter here, the reverse of the group
                // methods; neither order touches the already-disposed connection.
                if (objSqlDataAdapter != null) objSqlDataAdapter.Dispose();
                System.Data.SqlClient.SqlConnection.ClearPool(sqlConn);
            }
        }
        /// <summary>
        /// Passes five integers, SharedStatus among them, to usp_Update_SubscriberFileMap and
        /// returns a DataSet filled from any result sets the procedure emits.
        /// </summary>
        public DataSet Exec_usp_Update_SubscriberFileMap(int QueryType, int UserID, int ComputerID, int FileID, int SharedStatus)
        {
            SqlCommand objSqlCommand = null;
            SqlDataAdapter objSqlDataAdapter = null;
            DataSet dsResult;
            try
            {
                if (objDataConnect == null)
                {
                    objDataConnect = new DataConnection();
                }
                sqlConn = objDataConnect.GetSqlConnection();
                sqlConn.Open();

                objSqlCommand = new SqlCommand("usp_Update_SubscriberFileMap", sqlConn);
                objSqlCommand.CommandType = CommandType.StoredProcedure;
                objSqlCommand.Parameters.Add("@QueryType", SqlDbType.Int).Value = QueryType;
                objSqlCommand.Parameters.Add("@UserID", SqlDbType.Int).Value = UserID;
                objSqlCommand.Parameters.Add("@ComputerID", SqlDbType.Int).Value = ComputerID;
                objSqlCommand.Parameters.Add("@FileID", SqlDbType.Int).Value = FileID;
                objSqlCommand.Parameters.Add("@SharedStatus", SqlDbType.Int).Value = SharedStatus;

                objSqlDataAdapter = new SqlDataAdapter(objSqlCommand);
                dsResult = new DataSet();
                objSqlDataAdapter.Fill(dsResult);

                return dsResult;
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
                if (objSqlDataAdapter != null) objSqlDataAdapter.Dispose();
                System.Data.SqlClient.SqlConnection.ClearPool(sqlConn);
            }
        }
        /// <summary>
        /// Runs usp_Insert_ContactShareFolder with ExecuteNonQuery and returns nothing, so only the
        /// command is created and disposed.
        /// </summary>
        public void Exec_usp_Insert_ContactShareFolder(int QueryType, DataTable dtContactShareFolder)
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

                objSqlCommand = new SqlCommand("usp_Insert_ContactShareFolder", sqlConn);
                objSqlCommand.CommandType = CommandType.StoredProcedure;
                objSqlCommand.Parameters.Add("@QueryType", SqlDbType.Int).Value = QueryType;
                // The SQL parameter name is @ContactShareFolder, without the dt prefix the other
                // table-valued parameters in this class use; the procedure binds by this name.
                objSqlCommand.Parameters.Add("@ContactShareFolder", SqlDbType.Structured).Value = dtContactShareFolder;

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
                System.Data.SqlClient.SqlConnection.ClearPool(sqlConn);
            }
        }   
    }
}
