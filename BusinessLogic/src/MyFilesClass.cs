/*
 * Builds the path of MyFiles.xml in a Config folder beside the running assembly, and exposes
 * settable element names for its FileItem entries.
 */
using System.IO;
using System.Reflection;


namespace BusinessLogic
{
    public class MyFilesClass
    {
        #region
        /// <summary>
        /// These hold the element names of a MyFiles.xml FileItem, not the values themselves.
        /// </summary>
        private string _fileID = "FileID";
        private string _fileName = "FileName";

        #endregion

        public string GetMyFilesXMLPath()
        {
            // The parts are joined with a backslash, so an assembly in C:\App\bin gives
            // C:\App\bin\Config\MyFiles.xml.
            return (new FileInfo(Assembly.GetExecutingAssembly().Location)).DirectoryName + @"\Config\MyFiles.xml";
        }

        #region Props

        public string FileID
        {
            get { return _fileID; }
            set { _fileID = value; }
        }

        public string FileName
        {
            get { return _fileName; }
            set { _fileName = value; }
        }
        #endregion
    }
}
