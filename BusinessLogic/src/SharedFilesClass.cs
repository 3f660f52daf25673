/*
 * Gives the path of a SharedFiles.xml file under a Config folder beside the running assembly, and
 * the element names used to read its file entries. Each name is held in a string property that
 * callers may change.
 */
using System.IO;
using System.Reflection;


namespace BusinessLogic
{
    public class SharedFilesClass
    {
        #region
        /// <summary>
        /// These hold the element names of a SharedFiles.xml FileItem, not the values themselves.
        /// </summary>
        private string _ownerFileID = "OwnerFileID";
        private string _usercomputerID = "UserComputerID";
        private string _fileName = "FileName";
        private string _filename = "FileName";
        private string _isfile = "IsFile";
        private string _myfile = "MyFile";
        private string _blocked = "Blocked";
        private string _xmlfileid = "XmlFileID";

        #endregion

        public string GetXMLPath()
        {
            // GetExecutingAssembly is the assembly holding this class, so with it at
            // C:\App\BusinessLogic.dll the result is C:\App\Config\SharedFiles.xml.
            return (new FileInfo(Assembly.GetExecutingAssembly().Location)).DirectoryName + @"\Config\SharedFiles.xml";
        }

        #region Props

        public string OwnerFileID
        {
            get { return _ownerFileID; }
            set { _ownerFileID = value; }
        }

        public string UsercomputerID
        {
            get { return _usercomputerID; }
            set { _usercomputerID = value; }
        }

        public string FileName
        {
            get { return _fileName; }
            set { _fileName = value; }
        }

        /// <summary>
        /// Filename and FileName both start as "FileName" but have separate fields, so setting one
        /// leaves the other unchanged.
        /// </summary>
        public string Filename
        {
            get { return _filename; }
            set { _filename = value; }
        }

        public string Isfile
        {
            get { return _isfile; }
            set { _isfile = value; }
        }

        public string Myfile
        {
            get { return _myfile; }
            set { _myfile = value; }
        }

        public string Blocked
        {
            get { return _blocked; }
            set { _blocked = value; }
        }

        public string Xmlfileid
        {
            get { return _xmlfileid; }
            set { _xmlfileid = value; }
        }
        #endregion
    }
}
