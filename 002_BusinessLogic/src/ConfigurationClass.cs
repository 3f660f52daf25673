using System;
using System.IO;
using System.Reflection;
using System.Xml.Linq;


namespace BusinessLogic
{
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

        #endregion

        #region "Read and Write Config XML Values"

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


        public string GetConfigValue(string strName)
        {
            string strPath = (new FileInfo(Assembly.GetExecutingAssembly().Location)).DirectoryName + @"\Config\Config.xml";
            XDocument xDoc = XDocument.Load(strPath);
            return xDoc.Root.Element(strName).Attribute("value").Value;
        }

        #endregion

        #region Props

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
        #endregion
    }
}
