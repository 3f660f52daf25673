/*
 * Holds the XML element names that callers pass in to read or write settings, and builds file
 * paths under the Config folder beside the running assembly. Callers take a name from a property,
 * such as UserID, and pass it to GetConfigValue or WriteConfigValue. Those methods read the named
 * element's value attribute in Config.xml, or in a file the caller names. The other names label
 * FileItem children in Files.xml, MyFiles.xml and SharedFiles.xml. The two path methods only build
 * strings; the callers open those files.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml.Linq;


namespace BusinessLogic
{
    /// <summary>
    /// The fields are per instance, not static, so each new ConfigurationClass starts with the
    /// default names shown below.
    /// </summary>
    public class ConfigurationClass
    {
        #region
        /// <summary>
        /// These hold element names to pass as strName, not the setting values themselves.
        /// </summary>
        private string _userRegistrationStatus = "UserRegistrationStatus";
        private string _userid = "UserID";
        private string _computerid = "ComputerID";
        private string _mailid = "MailID";
        private string _eltaToPath = "EltaToPath";
        // Files.xml FileItem elements.
        private string _eventType = "EventType";
        private string _newName = "NewName";
        private string _oldName = "OldName";
        private string _isFile = "IsFile";
        // MyFiles.xml FileItem elements.
        private string _fileName = "FileName";
        private string _fileID = "FileID";
        private string _fileSize = "FileSize";
        private string _modifiedDate = "ModifiedDate";
        // SharedFiles.xml FileItem elements.
        private string _ownerFileID = "OwnerFileID";
        private string _usercomputerID = "UserComputerID";
        /// <summary>
        /// This field and _fileName both hold "FileName", and _isfile and _isFile both hold
        /// "IsFile". The MyFiles and SharedFiles names are told apart only by which property is
        /// read, not by value.
        /// </summary>
        private string _filename = "FileName";
        private string _isfile = "IsFile";
        private string _myfile = "MyFile";
        private string _blocked = "Blocked";
        private string _xmlfileid = "XmlFileID";

        #endregion

        #region "Read and Write Config XML Values"

        /// <summary>
        /// XElement.Element returns the first matching direct child of the root, so strName must
        /// name a top-level setting, and only the first duplicate is changed.
        /// </summary>
        public void WriteConfigValue(string strName, string strValue)
        {
            // The path comes from the assembly's own folder, not the working directory, and the
            // whole file is loaded and saved again on every call.
            string strPath = (new FileInfo(Assembly.GetExecutingAssembly().Location)).DirectoryName + @"\Config\Config.xml";
            XDocument xDoc = XDocument.Load(strPath);
            // The element and its value attribute must already exist; a missing one throws a
            // NullReferenceException, so writes never add new settings.
            xDoc.Root.Element(strName).Attribute("value").Value = strValue;
            xDoc.Save(strPath);
        }


        /// <summary>
        /// The file is reloaded on every call, so a value saved by WriteConfigValue is seen on the
        /// next read without any cache. A missing element or value attribute throws here as well.
        /// </summary>
        public string GetConfigValue(string strName)
        {
            string strPath = (new FileInfo(Assembly.GetExecutingAssembly().Location)).DirectoryName + @"\Config\Config.xml";
            XDocument xDoc = XDocument.Load(strPath);
            return xDoc.Root.Element(strName).Attribute("value").Value;
        }

        /// <summary>
        /// strXMLLocation is used exactly as given, with no Config folder prefix. The root-child
        /// lookup and the throw on a missing element are the same as in the one-argument overload.
        /// </summary>
        public string GetConfigValue(string strName, string strXMLLocation)
        {
            XDocument xDoc = XDocument.Load(strXMLLocation);
            return xDoc.Root.Element(strName).Attribute("value").Value;
        }

        /// <summary>
        /// Only builds the path and never checks that the file exists. For an assembly in
        /// C:\App\bin this gives C:\App\bin\Config\SharedFiles.xml.
        /// </summary>
        public string GetSharedFilesXMLPath()
        {
            return (new FileInfo(Assembly.GetExecutingAssembly().Location)).DirectoryName + @"\Config\SharedFiles.xml";
        }

        /// <summary>
        /// Built the same way as GetSharedFilesXMLPath, and also unchecked.
        /// </summary>
        public string GetMyFilesXMLPath()
        {
            return (new FileInfo(Assembly.GetExecutingAssembly().Location)).DirectoryName + @"\Config\MyFiles.xml";
        }

        #endregion

        #region Props

        /// <summary>
        /// The setters replace only this instance's element name. A changed value is then the key
        /// that callers pass to the read and write methods.
        /// </summary>
        public string UserRegistrationStatus
        {
            get { return _userRegistrationStatus; }
            set { _userRegistrationStatus = value; }
        }

        public string UserID
        {
            get { return _userid; }
            set { _userid = value; }
        }

        public string ComputerID
        {
            get { return _computerid; }
            set { _computerid = value; }
        }

        public string MailID
        {
            get { return _mailid; }
            set { _mailid = value; }
        }

        public string EltaToPath
        {
            get { return _eltaToPath; }
            set { _eltaToPath = value; }
        }

        public string EventType
        {
            get { return _eventType; }
            set { _eventType = value; }
        }

        public string NewName
        {
            get { return _newName; }
            set { _newName = value; }
        }

        public string OldName
        {
            get { return _oldName; }
            set { _oldName = value; }
        }

        public string IsFile
        {
            get { return _isFile; }
            set { _isFile = value; }
        }

        public string FileName
        {
            get { return _fileName; }
            set { _fileName = value; }
        }

        public string FileID
        {
            get { return _fileID; }
            set { _fileID = value; }
        }

        public string FileSize
        {
            get { return _fileSize; }
            set { _fileSize = value; }
        }

        public string ModifiedDate
        {
            get { return _modifiedDate; }
            set { _modifiedDate = value; }
        }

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

        /// <summary>
        /// Returns the same default string as FileName, for the SharedFiles.xml element.
        /// </summary>
        public string Filename
        {
            get { return _filename; }
            set { _filename = value; }
        }

        /// <summary>
        /// Returns the same default string as IsFile, for the SharedFiles.xml element.
        /// </summary>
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
