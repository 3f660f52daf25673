/*
 * Passes account lookups, transaction inserts and resets, and user-message reads through to
 * PaymentAccess. Each method picks a flag and fixes any unused parameters. It creates a
 * PaymentAccess when the field is null, makes the call and clears the field. It then returns the
 * DataSet, or nothing for the two write calls. When the access call throws, the field stays set
 * and the exception is rethrown, so the next call reuses that object.
 */
using System;
using DataAccess;
using System.Data;

namespace BusinessLogic
{
    public class PaymentLogic
    {
        PaymentAccess objPaymentAccess = null;
        /// <summary>
        /// Holds the last returned DataSet; InsertTransactions and ResetTransaction leave it as it
        /// was.
        /// </summary>
        private DataSet ds;

        public DataSet GetAccountDetailsOfUser(int UserID)
        {
            try
            {
                int flgSelectType = 1;
                if (objPaymentAccess == null)
                {
                    objPaymentAccess = new PaymentAccess();
                }
                ds = objPaymentAccess.Exec_usp_Select_Accounts(flgSelectType, UserID);
                if (objPaymentAccess != null)
                {
                    objPaymentAccess = null;
                }

                return ds;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Same access call as GetAccountDetailsOfUser but with flag 2 and UserID fixed at 0, so
        /// the caller supplies no value at all.
        /// </summary>
        public DataSet GetAllUsersAccountDetails()
        {
            try
            {
                int flgSelectType = 2;
                int UserID = 0;
                if (objPaymentAccess == null)
                {
                    objPaymentAccess = new PaymentAccess();
                }
                ds = objPaymentAccess.Exec_usp_Select_Accounts(flgSelectType, UserID);
                if (objPaymentAccess != null)
                {
                    objPaymentAccess = null;
                }

                return ds;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// FileSizeInBytes stays a long through this method, so sizes above int.MaxValue
        /// (2,147,483,647 bytes) are not narrowed here; nothing is returned to the caller.
        /// </summary>
        public void InsertTransactions(int UserID, string TransactionType, long FileSizeInBytes)
        {
            try
            {
                int flgInsertType = 1;

                if (objPaymentAccess == null)
                {
                    objPaymentAccess = new PaymentAccess();
                }
                objPaymentAccess.Exec_usp_Insert_Transactions(flgInsertType, UserID, TransactionType, FileSizeInBytes);
                if (objPaymentAccess != null)
                {
                    objPaymentAccess = null;
                }


            }
            catch (Exception ex)
            {

                throw ex;
            }
        }

        /// <summary>
        /// Uses Exec_usp_Select_UserMessages, whose flag 1 is a separate choice from the flag 1
        /// passed to Exec_usp_Select_Accounts.
        /// </summary>
        public DataSet Select_UserMessages(int UserID)
        {
            try
            {
                int flgSelectType = 1;

                if (objPaymentAccess == null)
                {
                    objPaymentAccess = new PaymentAccess();
                }
                ds = objPaymentAccess.Exec_usp_Select_UserMessages(flgSelectType, UserID);
                if (objPaymentAccess != null)
                {
                    objPaymentAccess = null;
                }

                return ds;

            }
            catch (Exception ex)
            {

                throw ex;
            }
        }

        /// <summary>
        /// Keyed by AccountID rather than UserID; the local is named flgSelectType but is sent with
        /// value 1 to the update call Exec_usp_Update_Transactions.
        /// </summary>
        public void ResetTransaction(int AccountID)
        {
            try
            {
                int flgSelectType = 1;

                if (objPaymentAccess == null)
                {
                    objPaymentAccess = new PaymentAccess();
                }
                objPaymentAccess.Exec_usp_Update_Transactions(flgSelectType, AccountID);
                if (objPaymentAccess != null)
                {
                    objPaymentAccess = null;
                }

            }
            catch (Exception ex)
            {

                throw ex;
            }
        }
    }
}
