/*
 * Sends one error record to ErrorLogAccess with the insert flag fixed at 1. The access object is
 * created only when its field is null and is cleared after a successful call, and a failure in the
 * insert is rethrown to the caller.
 */
using System;

using DataAccess;

namespace BusinessLogic
{
    public class ErrorLogLogic
    {
        ErrorLogAccess objErrorLogAccess = null;
        public void LogError(string ErrorClass, string ErrorMethod, string ErrorMessage, int ComputerID, int UserID)
        {
            try
            {
                if (objErrorLogAccess == null)
                {
                    objErrorLogAccess = new ErrorLogAccess();
                }
                objErrorLogAccess.Exec_Usp_Insert_LogError(1, ErrorClass, ErrorMethod, ErrorMessage, ComputerID, UserID);
                if (objErrorLogAccess != null)
                {
                    objErrorLogAccess = null;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
