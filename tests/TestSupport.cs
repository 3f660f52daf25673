using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using MySqlConnector;

namespace Tests
{
    /// <summary>
    /// Shared helpers of the test projects: a fresh copy of the installed programs, running them as
    /// their users do, and reading the database behind the SQL Server stand-in.
    /// </summary>
    public static class TestSupport
    {
        public static readonly string Root = FindRoot();
        public static readonly string OutDir = Path.Combine(Root, "out");

        static string FindRoot()
        {
            DirectoryInfo objDir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(objDir.FullName, "EltaTo.slnx")))
                objDir = objDir.Parent;
            return objDir.FullName;
        }

        public static string NewTempDir()
        {
            string strDir = Path.Combine(Path.GetTempPath(), "eltato-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(strDir);
            return strDir;
        }

        /// <summary>
        /// A new copy of out/ (the programs beside their Config folder), as installed on a user's machine.
        /// </summary>
        public static string CopyInstall()
        {
            string strDir = NewTempDir();
            foreach (string strFile in Directory.GetFiles(OutDir, "*", SearchOption.AllDirectories))
            {
                string strTarget = Path.Combine(strDir, strFile.Substring(OutDir.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(strTarget));
                File.Copy(strFile, strTarget);
            }
            return strDir;
        }

        static ProcessStartInfo MonoStart(string strFile, string strArgs, string strDir, string strXdgDataHome)
        {
            ProcessStartInfo objInfo = new ProcessStartInfo(strFile, strArgs);
            objInfo.WorkingDirectory = strDir;
            objInfo.UseShellExecute = false;
            objInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
            objInfo.EnvironmentVariables["AWS_ENDPOINT_URL_S3"] = "http://127.0.0.1:4569";
            if (strXdgDataHome != null)
                objInfo.EnvironmentVariables["XDG_DATA_HOME"] = strXdgDataHome;
            return objInfo;
        }

        /// <summary>
        /// Runs a Windows Forms program under xvfb; returns its exit code, or -1 when it had to be
        /// killed after the timeout.
        /// </summary>
        public static int RunProgram(string strDir, string strExe, string strXdgDataHome, int intTimeoutMs = 60000)
        {
            using (Process objProcess = Process.Start(MonoStart("xvfb-run", "-a mono " + strExe, strDir, strXdgDataHome)))
            {
                if (objProcess.WaitForExit(intTimeoutMs))
                    return objProcess.ExitCode;
                Process.Start("pkill", "-KILL -f " + Path.Combine(strDir, strExe)).WaitForExit();
                Process.Start("pkill", "-KILL -f \"mono " + strExe + "\"").WaitForExit();
                objProcess.WaitForExit(10000);
                return -1;
            }
        }

        /// <summary>
        /// Starts a Windows service as mono-service does it (OnStart; OnStop on SIGTERM).
        /// </summary>
        public static Process StartService(string strDir, string strExe)
        {
            string strLock = Path.Combine(strDir, strExe + ".lock");
            return Process.Start(MonoStart("mono-service", "--no-daemon -l:" + strLock + " " + Path.Combine(strDir, strExe), strDir, null));
        }

        public static void StopService(Process objProcess)
        {
            if (!objProcess.HasExited)
            {
                Process.Start("kill", "-TERM " + objProcess.Id).WaitForExit();
                if (!objProcess.WaitForExit(20000))
                    objProcess.Kill();
            }
            objProcess.Dispose();
        }

        /// <summary>
        /// Runs the service until the condition holds; fails with the computer's logged errors otherwise.
        /// </summary>
        public static void RunServiceUntil(string strDir, string strExe, int intComputerID, Func<bool> objCondition)
        {
            Process objService = StartService(strDir, strExe);
            try
            {
                Xunit.Assert.True(WaitFor(objCondition), "the service did not get there; errors: " + string.Join(" | ",
                    Query("SELECT ErrorMethod, ErrorMessage FROM ErrorLog WHERE ComputerID = @p0", intComputerID).ConvertAll(r => r[0] + ": " + r[1])));
            }
            finally
            {
                StopService(objService);
            }
        }

        /// <summary>
        /// Waits until the condition holds, polling; false when the time ran out.
        /// </summary>
        public static bool WaitFor(Func<bool> objCondition, int intTimeoutMs = 60000)
        {
            Stopwatch objWatch = Stopwatch.StartNew();
            while (objWatch.ElapsedMilliseconds < intTimeoutMs)
            {
                try
                {
                    if (objCondition()) return true;
                }
                catch (Exception) { }
                System.Threading.Thread.Sleep(500);
            }
            return false;
        }

        /// <summary>
        /// Runs a query in MariaDB directly (values as @p0, @p1, ...); returns the rows.
        /// </summary>
        public static List<object[]> Query(string strSql, params object[] arrValues)
        {
            List<object[]> lstRows = new List<object[]>();
            using (MySqlConnection objConn = new MySqlConnection("Server=127.0.0.1;Port=3306;Database=EltaTo;User ID=eltato;Password=eltato;"))
            {
                objConn.Open();
                MySqlCommand objCmd = new MySqlCommand(strSql, objConn);
                for (int i = 0; i < arrValues.Length; i++)
                    objCmd.Parameters.AddWithValue("@p" + i, arrValues[i]);
                using (MySqlDataReader objReader = objCmd.ExecuteReader())
                {
                    while (objReader.Read())
                    {
                        object[] arrRow = new object[objReader.FieldCount];
                        objReader.GetValues(arrRow);
                        lstRows.Add(arrRow);
                    }
                }
            }
            return lstRows;
        }
    }
}
