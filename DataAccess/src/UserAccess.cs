/*
 * Wraps four user-related stored procedures: selecting users, updating a user, mapping a user to a
 * computer and inserting a user. Every method follows the same sequence: create a DataConnection
 * if none is held, open a new SqlConnection, bind typed parameters by name, fill a new DataSet and
 * return it. The finally block then releases the DataConnection, closes and disposes the
 * connection, and clears its pool. Because the connection is kept in the shared sqlConn field,
 * each call overwrites whatever an earlier call left there.
 */
using System;

using System.Data;
using System.Data.SqlClient;

namespace DataAccess
{
    public class UserAccess
    {
        /// <summary>
        /// Connection of the current call; it is reassigned at the start of each method and
        /// disposed in its finally block.
        /// </summary>
        public SqlConnection sqlConn = null;
        /// <summary>
        /// Created on first use in each method and reset to null afterwards, so no DataConnection
        /// is reused across calls.
        /// </summary>
        public DataConnection objDataConnect = null;
             

        /// <summary>
        /// The last three parameters are optional. Callers that omit them send an empty MobileType
        /// and DeviceTokenID and an IsFirstTimeLogIn of 0, not SQL NULL. QueryType chooses the
        /// procedure's behaviour and is passed through untouched.
        /// </summary>
        public DataSet Exec_usp_Select_Users(int QueryType, int UserID, string strMailID, string strPassword, string FirstName, string LastName, string NickName, string MobileType = "", string DeviceTokenID = "", int IsFirstTimeLogIn = 0)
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
                // The connection is opened here, so Fill finds it already open and leaves closing
                // to the finally block.
                sqlConn.Open();

                objSqlCommand = new SqlCommand("usp_Select_Users", sqlConn);
                objSqlCommand.CommandType = CommandType.StoredProcedure;

                objSqlCommand.Parameters.Add("@QueryType", System.Data.SqlDbType.Int).Value = QueryType;
                objSqlCommand.Parameters.Add("@UserID", System.Data.SqlDbType.Int).Value = UserID;
                // An explicit VarChar size caps how much of the string is sent; for example, a
                // 120-character mail ID is sent as its first 100 characters.
                objSqlCommand.Parameters.Add("@MailID", System.Data.SqlDbType.VarChar, 100).Value = strMailID;
                objSqlCommand.Parameters.Add("@Password", System.Data.SqlDbType.VarChar, 100).Value = strPassword;
                objSqlCommand.Parameters.Add("@FirstName", System.Data.SqlDbType.VarChar, 100).Value = FirstName;
                objSqlCommand.Parameters.Add("@LastName", System.Data.SqlDbType.VarChar, 100).Value = LastName;
                // NickName allows 500 characters, unlike the 100 allowed for the other name
                // fields.
                objSqlCommand.Parameters.Add("@NickName", System.Data.SqlDbType.VarChar, 500).Value = NickName;

                // MobileType is limited to 10 characters, so a longer value is cut to its first
                // 10.
                objSqlCommand.Parameters.Add("@MobileType", System.Data.SqlDbType.VarChar, 10).Value = MobileType;
                objSqlCommand.Parameters.Add("@DeviceTokenID", System.Data.SqlDbType.VarChar, 255).Value = DeviceTokenID;

                objSqlCommand.Parameters.Add("@IsFirstTimeLogIn", System.Data.SqlDbType.Int).Value = IsFirstTimeLogIn;

                dsData = new DataSet();
                objAdapter = new SqlDataAdapter(objSqlCommand);
                // The first result table is named Results; any further result sets become
                // Results1, Results2 and so on.
                objAdapter.Fill(dsData, "Results");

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
                // Close runs only when Open succeeded; Dispose and ClearPool below run in either
                // case.
                if (sqlConn.State == ConnectionState.Open)
                {
                    sqlConn.Close();
                }
                sqlConn.Dispose();
                if (objAdapter != null) objAdapter.Dispose();
                if (objSqlCommand != null) objSqlCommand.Dispose();
                // Clearing the pool after each call means the next call opens a new physical
                // connection rather than taking a pooled one.
                SqlConnection.ClearPool(sqlConn);
            }
        }

        /// <summary>
        /// Sends the new password and name fields to usp_Update_User and returns whatever rows the
        /// procedure selects, in a table named Results.
        /// </summary>
        public DataSet Exec_usp_Update_User(int QueryType, int UserID, string Password, string FirstName, string LastName, string NickName)
        {

            SqlCommand objSqlCommand = null;
            DataSet dsData;

            SqlDataAdapter objAdapter = null;

            try
            {

                if (objDataConnect == null)
                {
                    objDataConnect = new DataConnection();
                }

                sqlConn = objDataConnect.GetSqlConnection();
                sqlConn.Open();

                objSqlCommand = new SqlCommand("usp_Update_User", sqlConn);
                objSqlCommand.CommandType = CommandType.StoredProcedure;

                objSqlCommand.Parameters.Add("@QueryType", System.Data.SqlDbType.Int).Value = QueryType;
                objSqlCommand.Parameters.Add("@UserID", System.Data.SqlDbType.Int).Value = UserID;
                objSqlCommand.Parameters.Add("@Password", System.Data.SqlDbType.VarChar, 100).Value = Password;
                objSqlCommand.Parameters.Add("@FirstName", System.Data.SqlDbType.VarChar, 100).Value = FirstName;
                objSqlCommand.Parameters.Add("@LastName", System.Data.SqlDbType.VarChar, 100).Value = LastName;
                objSqlCommand.Parameters.Add("@NickName", System.Data.SqlDbType.VarChar, 500).Value = NickName;


                dsData = new DataSet();
                objAdapter = new SqlDataAdapter(objSqlCommand);
                objAdapter.Fill(dsData, "Results");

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
                // If Open threw, the state is Closed, so only Dispose and ClearPool run.
                if (sqlConn.State == ConnectionState.Open)
                {
                    sqlConn.Close();
                }
                sqlConn.Dispose();
                SqlConnection.ClearPool(sqlConn);
            }
        }

        /// <summary>
        /// Links a user to a computer through usp_Insert_UserComputerMap; the returned DataSet
        /// holds any rows the procedure selects, in a table named Results.
        /// </summary>
        public DataSet Exec_usp_Insert_UserComputerMap(int QueryType, int UserID, int ComputerID)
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
                sqlConn.Open();

                objSqlCommand = new SqlCommand("usp_Insert_UserComputerMap", sqlConn);
                objSqlCommand.CommandType = CommandType.StoredProcedure;

                objSqlCommand.Parameters.Add("@QueryType", System.Data.SqlDbType.Int).Value = QueryType;
                objSqlCommand.Parameters.Add("@UserID", System.Data.SqlDbType.Int).Value = UserID;
                objSqlCommand.Parameters.Add("@ComputerID", System.Data.SqlDbType.Int).Value = ComputerID;

                dsData = new DataSet();
                objAdapter = new SqlDataAdapter(objSqlCommand);
                // The table is named Results, so callers read it by that name just as with the
                // other Results-filling methods in this file.
                objAdapter.Fill(dsData, "Results");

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
                if (sqlConn.State == ConnectionState.Open)
                {
                    sqlConn.Close();
                }
                sqlConn.Dispose();
                if (objAdapter != null) objAdapter.Dispose();
                if (objSqlCommand != null) objSqlCommand.Dispose();
                SqlConnection.ClearPool(sqlConn);
            }
        }

        /// <summary>
        /// Creates a user through usp_Insert_User. OSType defaults to an empty string and is cut to
        /// 10 characters if longer; CloudPath and NickName allow up to 500 characters.
        /// </summary>
        public DataSet Exec_usp_Insert_User(int QueryType, string MailID, string Password, 
            string CloudPath, string FirstName, string LastName, string NickName, string OSType = "")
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
                sqlConn.Open();

                objSqlCommand = new SqlCommand("usp_Insert_User", sqlConn);
                objSqlCommand.CommandType = CommandType.StoredProcedure;

                objSqlCommand.Parameters.Add("@QueryType", System.Data.SqlDbType.Int).Value = QueryType;
                objSqlCommand.Parameters.Add("@MailID", System.Data.SqlDbType.VarChar, 100).Value = MailID;
                objSqlCommand.Parameters.Add("@Password", System.Data.SqlDbType.VarChar, 100).Value = Password;
                // CloudPath is the only parameter here that the other user methods do not send.
                objSqlCommand.Parameters.Add("@CloudPath", System.Data.SqlDbType.VarChar, 500).Value = CloudPath;
                objSqlCommand.Parameters.Add("@FirstName", System.Data.SqlDbType.VarChar, 100).Value = FirstName;
                objSqlCommand.Parameters.Add("@LastName", System.Data.SqlDbType.VarChar, 100).Value = LastName;
                objSqlCommand.Parameters.Add("@NickName", System.Data.SqlDbType.VarChar, 500).Value = NickName;
                objSqlCommand.Parameters.Add("@OSType", System.Data.SqlDbType.VarChar, 10).Value = OSType;

                objAdapter = new SqlDataAdapter(objSqlCommand);
                dsData = new DataSet();
                // No table name is given here, so the first table is named Table rather than
                // Results, unlike the other three methods in this file.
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
                // The connection is closed only if Open succeeded; the adapter and command are
                // disposed only if they were created.
                if (sqlConn.State == ConnectionState.Open)
                {
                    sqlConn.Close();
                }
                sqlConn.Dispose();
                if (objAdapter != null) objAdapter.Dispose();
                if (objSqlCommand != null) objSqlCommand.Dispose();
                SqlConnection.ClearPool(sqlConn);
            }
        }

    }
}
