/*
 * Wraps the stored procedures for contact groups: creating and renaming a group, adding and
 * updating its members, reading groups, and mapping shared files to groups. Every method takes the
 * same path. It obtains a DataConnection if none is set, then takes and opens its SqlConnection.
 * It builds a stored-procedure command with typed parameters and runs it. In finally it drops the
 * DataConnection, closes and disposes the connection, and clears the pool. Methods that return
 * data hand back a DataSet filled from the result sets the procedure emits, while the member
 * update returns nothing.
 */
using System;
using System.Data.SqlClient;
using System.Data;

namespace DataAccess
{
    /// <summary>
    /// Instances suit one call at a time: every method stores its connection in the shared sqlConn
    /// field, and each finally block closes whatever that field holds when it runs.
    /// </summary>
    public class ContactsGroupsAccess
    {
        /// <summary>
        /// Public and overwritten by each call; after a completed call it refers to a connection
        /// that has already been disposed, so reading it from outside gives no usable connection.
        /// </summary>
        public SqlConnection sqlConn = null;
        /// <summary>
        /// When a caller assigns one here before a call, that call uses it; finally sets the field
        /// back to null, so later calls each build their own DataConnection.
        /// </summary>
        public DataConnection objDataConnect = null;

        /// <summary>
        /// Runs usp_Insert_Group and returns its result sets as tables named Table, Table1 and so
        /// on, because Fill is given no table name.
        /// </summary>
        public DataSet Exec_usp_Insert_Group(int QueryType, string GroupName, int ComputerID)
        {
            SqlCommand objSqlCommand = null;
            SqlDataAdapter objSqlDataAdapter = null;
            DataSet dsResult;

            try
            {
                // Unless a caller has assigned one, the field is null here after any earlier call,
                // because finally clears it.
                if (objDataConnect == null)
                {
                    objDataConnect = new DataConnection();
                }
                sqlConn = objDataConnect.GetSqlConnection();
                // Opening here means Fill finds the connection already open and leaves it that
                // way, so closing it is left to the finally block.
                sqlConn.Open();

                objSqlCommand = new SqlCommand("usp_Insert_Group", sqlConn);
                // With CommandType.StoredProcedure the command text is taken as a procedure name
                // and parameters are bound by name, so the order they are added in does not
                // matter.
                objSqlCommand.CommandType = CommandType.StoredProcedure;
                objSqlCommand.Parameters.Add("@QueryType", SqlDbType.Int).Value = QueryType;
                // A VarChar parameter of size 250 sends at most 250 characters; a 300-character
                // GroupName reaches the procedure cut to its first 250.
                objSqlCommand.Parameters.Add("@GroupName", SqlDbType.VarChar, 250).Value = GroupName;
                objSqlCommand.Parameters.Add("@ComputerID", SqlDbType.Int).Value = ComputerID;

                objSqlDataAdapter = new SqlDataAdapter(objSqlCommand);
                dsResult = new DataSet();
                // Each result set the procedure returns becomes its own table; a procedure that
                // emits no SELECT leaves the DataSet with no tables.
                objSqlDataAdapter.Fill(dsResult);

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
                // State is checked because Open may have thrown and left the connection closed;
                // Close runs only when it actually opened.
                if (sqlConn.State == ConnectionState.Open)
                {
                    sqlConn.Close();
                }
                sqlConn.Dispose();
                if (objSqlDataAdapter != null) objSqlDataAdapter.Dispose();
                if (objSqlCommand != null) objSqlCommand.Dispose();
                // ClearPool runs after Dispose and empties the pool for this connection's
                // connection string, so the next Open with that string sets up a new physical
                // connection instead of reusing a pooled one.
                System.Data.SqlClient.SqlConnection.ClearPool(sqlConn);

            }
        }
        public DataSet Exec_Update_Group(int QueryType, int ComputerID, int GroupID, string GroupName)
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

                objSqlCommand = new SqlCommand("usp_Update_Group", sqlConn);
                objSqlCommand.CommandType = CommandType.StoredProcedure;
                objSqlCommand.Parameters.Add("@QueryType", SqlDbType.Int).Value = QueryType;
                objSqlCommand.Parameters.Add("@ComputerID", SqlDbType.Int).Value = ComputerID;
                objSqlCommand.Parameters.Add("@GroupID", SqlDbType.Int).Value = GroupID;
                objSqlCommand.Parameters.Add("@GroupName", SqlDbType.VarChar,250).Value = GroupName;
                objSqlDataAdapter = new SqlDataAdapter(objSqlCommand);
                dsResult = new DataSet();
                objSqlDataAdapter.Fill(dsResult);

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
                if (objSqlDataAdapter != null) objSqlDataAdapter.Dispose();
                if (objSqlCommand != null) objSqlCommand.Dispose();
                System.Data.SqlClient.SqlConnection.ClearPool(sqlConn);

            }
        }
        /// <summary>
        /// Sends the whole member list as one table-valued parameter, so it reaches
        /// usp_Insert_GroupUserMap in a single call rather than one call per member.
        /// </summary>
        public DataSet Exec_usp_Insert_GroupUserMap(int QueryType,int GroupID ,DataTable dtGroupMembers)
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

                objSqlCommand = new SqlCommand("usp_Insert_GroupUserMap", sqlConn);
                objSqlCommand.CommandType = CommandType.StoredProcedure;
                objSqlCommand.Parameters.Add("@QueryType", SqlDbType.Int).Value = QueryType;
                objSqlCommand.Parameters.Add("@GroupID", SqlDbType.Int).Value = GroupID;
                // SqlDbType.Structured sends the DataTable as a table-valued parameter; its
                // columns must line up in order and type with the table type the procedure
                // declares for @dtGroupMembers, or the call fails.
                objSqlCommand.Parameters.Add("@dtGroupMembers", SqlDbType.Structured).Value = dtGroupMembers;
                

                objSqlDataAdapter = new SqlDataAdapter(objSqlCommand);
                dsResult = new DataSet();
                objSqlDataAdapter.Fill(dsResult);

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
                if (objSqlDataAdapter != null) objSqlDataAdapter.Dispose();
                if (objSqlCommand != null) objSqlCommand.Dispose();
                System.Data.SqlClient.SqlConnection.ClearPool(sqlConn);

            }
        }
        public DataSet Exec_Select_ContactsGroups(int QueryType, int UserID, int ComputerID, int GroupID)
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

                objSqlCommand = new SqlCommand("usp_Select_ContactsGroups", sqlConn);
                objSqlCommand.CommandType = CommandType.StoredProcedure;
                objSqlCommand.Parameters.Add("@QueryType", SqlDbType.Int).Value = QueryType;
                objSqlCommand.Parameters.Add("@UserID", SqlDbType.Int).Value = UserID;
                objSqlCommand.Parameters.Add("@ComputerID", SqlDbType.Int).Value = ComputerID;
                objSqlCommand.Parameters.Add("@GroupID", SqlDbType.Int).Value = GroupID;
                objSqlDataAdapter = new SqlDataAdapter(objSqlCommand);
                dsResult = new DataSet();
                objSqlDataAdapter.Fill(dsResult);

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
                if (objSqlDataAdapter != null) objSqlDataAdapter.Dispose();
                if (objSqlCommand != null) objSqlCommand.Dispose();
                System.Data.SqlClient.SqlConnection.ClearPool(sqlConn);

            }
        }
        /// <summary>
        /// Uses ExecuteNonQuery and returns nothing; the affected-row count it yields is discarded,
        /// and no adapter is created, so only the command needs disposing.
        /// </summary>
        public void Exec_usp_Update_GroupUserMap(int QueryType, int GroupID, DataTable dtGroupMembers)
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

                objSqlCommand = new SqlCommand("usp_Update_GroupUserMap", sqlConn);
                objSqlCommand.CommandType = CommandType.StoredProcedure;
                objSqlCommand.Parameters.Add("@QueryType", SqlDbType.Int).Value = QueryType;
                objSqlCommand.Parameters.Add("@GroupID", SqlDbType.Int).Value = GroupID;
                objSqlCommand.Parameters.Add("@dtGroupMembers", SqlDbType.Structured).Value = dtGroupMembers;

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
                if (objSqlCommand != null) objSqlCommand.Dispose();
                System.Data.SqlClient.SqlConnection.ClearPool(sqlConn);

            }
        }
        public DataSet Exec_usp_Select_ContactsGroups(int QueryType, int GroupID)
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

                objSqlCommand = new SqlCommand("usp_Select_ContactsGroups", sqlConn);
                objSqlCommand.CommandType = CommandType.StoredProcedure;
                objSqlCommand.Parameters.Add("@QueryType", SqlDbType.Int).Value = QueryType;
                objSqlCommand.Parameters.Add("@GroupID", SqlDbType.Int).Value = GroupID;
                objSqlDataAdapter = new SqlDataAdapter(objSqlCommand);
                dsResult = new DataSet();
                objSqlDataAdapter.Fill(dsResult);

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
                if (objSqlDataAdapter != null) objSqlDataAdapter.Dispose();
                if (objSqlCommand != null) objSqlCommand.Dispose();
                System.Data.SqlClient.SqlConnection.ClearPool(sqlConn);

            }
        }
        public DataSet Exec_usp_Insert_ShareFileMap(int QueryType, DataTable dtGroupShareFiles )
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

                objSqlCommand = new SqlCommand("usp_Insert_ShareFileMap", sqlConn);
                objSqlCommand.CommandType = CommandType.StoredProcedure;
                objSqlCommand.Parameters.Add("@QueryType", SqlDbType.Int).Value = QueryType;
                // The DataTable reaches the procedure under the name @dtGroupSubscriberFiles; that
                // SQL name, not the C# parameter name, is what the procedure binds to.
                objSqlCommand.Parameters.Add("@dtGroupSubscriberFiles", SqlDbType.Structured).Value = dtGroupShareFiles;
                objSqlDataAdapter = new SqlDataAdapter(objSqlCommand);
                dsResult = new DataSet();
                objSqlDataAdapter.Fill(dsResult);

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
                if (objSqlDataAdapter != null) objSqlDataAdapter.Dispose();
                if (objSqlCommand != null) objSqlCommand.Dispose();
                System.Data.SqlClient.SqlConnection.ClearPool(sqlConn);

            }
        }

    }

}
