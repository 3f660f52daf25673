/*
 * Routes user sign-in, registration, lookup and profile updates to UserAccess. Most methods share
 * Exec_usp_Select_Users with ten positional arguments. Each picks a flag (1 to 7, or 11) and fills
 * the parameters it does not use with 0, null, empty strings or the fixed mobile values "", "", 0.
 * Updates go through Exec_usp_Update_User with flags 1 to 3, and inserts use two separate insert
 * calls. The UserAccess is created when the field is null, cleared after a successful call, and
 * any exception is rethrown.
 */
using System;
using DataAccess;
using System.Data;

namespace BusinessLogic
{
    public class UserLogic
    {
        UserAccess objUserAccess = null;
        /// <summary>
        /// Holds the DataSet from the last method that returns one; the void update methods leave
        /// it as it was.
        /// </summary>
        private DataSet ds;
        
        /// <summary>
        /// Flags 1 and 11 are the only selects here that forward the caller's MobileType,
        /// DeviceTokenID and IsFirstTimeLogIn; when omitted they go as "", "" and 0, the values the
        /// other selects hard-code.
        /// </summary>
        public DataSet VerifyUserFromWeb(string strMailID, string strPassword, string MobileType = "", string DeviceTokenID = "", int IsFirstTimeLogIn = 0)
        {
            try
            {
                int flgSelectType = 1;
                int UserID = 0;
                string FirstName = null;
                string LastName = null;
                string NickName = null;

                if (objUserAccess == null)
                {
                    objUserAccess = new UserAccess();
                }
                ds = objUserAccess.Exec_usp_Select_Users(flgSelectType, UserID, strMailID, strPassword, FirstName, LastName, NickName,MobileType,DeviceTokenID,IsFirstTimeLogIn);

                if (objUserAccess != null)
                {
                    // Clearing here means the next call on this instance constructs a new
                    // UserAccess; if the call above throws, this is skipped and the old object is
                    // reused.
                    objUserAccess = null;
                }

                return ds;
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }


        /// <summary>
        /// Flag 2 is the only select here that forwards caller-supplied names; the mobile arguments
        /// are fixed at "", "" and 0.
        /// </summary>
        public DataSet VerifyAndRegisterUserFromTool(string strMailID, string strPassword, string FirstName, string LastName, string NickName)
        {
            try
            {
                int flgSelectType = 2;
                int UserID = 0;

                if (objUserAccess == null)
                {
                    objUserAccess = new UserAccess();
                }
                ds = objUserAccess.Exec_usp_Select_Users(flgSelectType, UserID, strMailID, strPassword, FirstName, LastName, NickName, "", "", 0);

                if (objUserAccess != null)
                {
                    objUserAccess = null;
                }

                return ds;
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Flag 3 keys on UserID alone; mail and password go as empty strings rather than null.
        /// </summary>
        public DataSet CheckUserMailActivationStatus(int UserID)
        {
            try
            {
                int flgSelectType = 3;
                string strMailID = string.Empty, strPassword = string.Empty;
                string FirstName = null;
                string LastName = null;
                string NickName = null;

                if (objUserAccess == null)
                {
                    objUserAccess = new UserAccess();
                }
                ds = objUserAccess.Exec_usp_Select_Users(flgSelectType, UserID, strMailID, strPassword, FirstName, LastName, NickName, "", "", 0);

                if (objUserAccess != null)
                {
                    objUserAccess = null;
                }

                return ds;
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }
        /// <summary>
        /// Flag 4 sends no caller value at all: UserID 0, empty mail and password, and null names.
        /// </summary>
        public DataSet GetUsersList()
        {
            try
            {
                int flgSelectType = 4;
                string strMailID = string.Empty, strPassword = string.Empty;
                int UserID = 0;
                string FirstName = null;
                string LastName = null;
                string NickName = null;
                if (objUserAccess == null)
                {
                    objUserAccess = new UserAccess();
                }
                ds = objUserAccess.Exec_usp_Select_Users(flgSelectType, UserID, strMailID, strPassword, FirstName, LastName, NickName, "", "", 0);

                if (objUserAccess != null)
                {
                    objUserAccess = null;
                }

                return ds;
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Flag 5 keys on the mail only, with an empty password and UserID 0.
        /// </summary>
        public DataSet CheckMailIDExistsInUserTable(string strMailID)
        {
            try
            {
                int flgSelectType = 5;
                string strPassword = string.Empty;
                int UserID = 0;
                string FirstName = null;
                string LastName = null;
                string NickName = null;

                if (objUserAccess == null)
                {
                    objUserAccess = new UserAccess();
                }
                ds = objUserAccess.Exec_usp_Select_Users(flgSelectType, UserID, strMailID, strPassword, FirstName, LastName, NickName, "", "", 0);

                if (objUserAccess != null)
                {
                    objUserAccess = null;
                }

                return ds;
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Flag 6 sends the UserID together with the given Password and an empty mail; the returned
        /// DataSet goes back unchecked, so any match is decided in the access layer or by the
        /// caller.
        /// </summary>
        public DataSet ValidateOldPassword(int UserID, string Password)
        {
            try
            {
                int flgSelectType = 6;
                string strMailID = string.Empty;
                string FirstName = null;
                string LastName = null;
                string NickName = null;

                if (objUserAccess == null)
                {
                    objUserAccess = new UserAccess();
                }
                ds = objUserAccess.Exec_usp_Select_Users(flgSelectType, UserID, strMailID, Password, FirstName, LastName, NickName , "","", 0);

                if (objUserAccess != null)
                {
                    objUserAccess = null;
                }

                return ds;
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Flag 7 keys on UserID and sends both mail and password as null, where flags 3 and 4 send
        /// empty strings.
        /// </summary>
        public DataSet GetUserDetails(int UserID)
        {
            try
            {
                int flgSelectType = 7;
                string strMailID = null;
                string strPassword = null;
                string FirstName = null;
                string LastName = null;
                string NickName = null;

                if (objUserAccess == null)
                {
                    objUserAccess = new UserAccess();
                }
                ds = objUserAccess.Exec_usp_Select_Users(flgSelectType, UserID, strMailID, strPassword, FirstName, LastName, NickName, "", "", 0);

                if (objUserAccess != null)
                {
                    objUserAccess = null;
                }

                return ds;
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }
        /// <summary>
        /// Update flag 1 with an empty Password and null names; of the three update methods it is
        /// the only one that returns the DataSet.
        /// </summary>
        public DataSet UpdateMailActivation(int UserID)
        {
            try
            {
                int flgUpdation = 1;
                string Password = string.Empty;
                string FirstName = null;
                string LastName = null;
                string NickName = null;

                if (objUserAccess == null)
                {
                    objUserAccess = new UserAccess();
                }

                ds = objUserAccess.Exec_usp_Update_User(flgUpdation, UserID, Password, FirstName, LastName, NickName);

                if (objUserAccess != null)
                {
                    objUserAccess = null;
                }

                return ds;
            }
            catch (Exception ex)
            {

                throw ex;
            }

        }

        /// <summary>
        /// Update flag 2 forwards the new Password with null names; no check of the old password
        /// happens in this method, and ValidateOldPassword is a separate call.
        /// </summary>
        public void UpdateNewPassword(int UserID, string Password)
        {
            try
            {
                int flgUpdation = 2;
                string FirstName = null;
                string LastName = null;
                string NickName = null;

                if (objUserAccess == null)
                {
                    objUserAccess = new UserAccess();
                }

                objUserAccess.Exec_usp_Update_User(flgUpdation, UserID, Password, FirstName, LastName, NickName);

                if (objUserAccess != null)
                {
                    objUserAccess = null;
                }


            }
            catch (Exception ex)
            {

                throw ex;
            }

        }

        /// <summary>
        /// Update flag 3 forwards the three names and sends Password as null, where flag 1 sends an
        /// empty string.
        /// </summary>
        public void UpdateUserDetails(int UserID, string FirstName, string LastName, string NickName)
        {
            try
            {
                int flgUpdation = 3;
                string Password = null;

                if (objUserAccess == null)
                {
                    objUserAccess = new UserAccess();
                }

                objUserAccess.Exec_usp_Update_User(flgUpdation, UserID, Password, FirstName, LastName, NickName);

                if (objUserAccess != null)
                {
                    objUserAccess = null;
                }


            }
            catch (Exception ex)
            {

                throw ex;
            }

        }
        /// <summary>
        /// Uses its own insert call, Exec_usp_Insert_UserComputerMap, with flag 1 and returns its
        /// DataSet.
        /// </summary>
        public DataSet InsertUserComputerMap(int UserID, int ComputerID)
        {
            try
            {
                int flgInsertType = 1;

                if (objUserAccess == null)
                {
                    objUserAccess = new UserAccess();
                }
                ds = objUserAccess.Exec_usp_Insert_UserComputerMap(flgInsertType, UserID, ComputerID);

                if (objUserAccess != null)
                {
                    objUserAccess = null;
                }

                return ds;
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Forwards all seven caller values to Exec_usp_Insert_User with flag 1; an omitted
        /// MobileType goes as an empty string, and no DeviceTokenID or IsFirstTimeLogIn is sent.
        /// </summary>
        public DataSet InsertUserFromWeb(string MailID, string Password, string CloudPath, string FirstName, string LastName, string NickName, string MobileType = "")
        {
            try
            {
                int flgInsertType = 1;

                if (objUserAccess == null)
                {
                    objUserAccess = new UserAccess();
                }
                ds =  objUserAccess.Exec_usp_Insert_User(flgInsertType, MailID, Password, CloudPath, FirstName, LastName, NickName, MobileType);


                if (objUserAccess != null)
                {
                    objUserAccess = null;
                }

                return ds;

            }
            catch (Exception ex)
            {
                throw ex;
            }

        }


        /// <summary>
        /// Sends the same arguments in the same order as VerifyUserFromWeb; flag 11 in place of
        /// flag 1 is the only difference between the two methods.
        /// </summary>
        public DataSet VerifyUserFromWindows(string strMailID, string strPassword, string MobileType = "", string DeviceTokenID = "", int IsFirstTimeLogIn = 0)
        {
            try
            {
                int flgSelectType = 11;
                int UserID = 0;
                string FirstName = null;
                string LastName = null;
                string NickName = null;

                if (objUserAccess == null)
                {
                    objUserAccess = new UserAccess();
                }
                ds = objUserAccess.Exec_usp_Select_Users(flgSelectType, UserID, strMailID, strPassword, FirstName, LastName, NickName, MobileType, DeviceTokenID, IsFirstTimeLogIn);

                if (objUserAccess != null)
                {
                    objUserAccess = null;
                }

                return ds;
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }
    }
}
