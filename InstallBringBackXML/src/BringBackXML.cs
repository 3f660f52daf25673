/*
 * Restores user settings and XML data files from a backup under LocalApplicationData\EltaTo\Config
 * into the Config folder beside the running executable, then deletes the whole EltaTo backup
 * folder and exits. The form never shows; all the work runs in its Load handler. First the four
 * setting values are copied into the installed Config.xml, then three data files are copied over
 * byte for byte. ConfigurationClass supplies the element names and does every read and write by
 * loading and saving the whole XML file.
 */
using System;
using System.Windows.Forms;
using System.Xml.Linq;
using System.IO;
using System.Reflection;

using System.Resources;
using Microsoft.Win32;

using BusinessLogic;


namespace InstallBringBackXML
{
    public partial class BringBackXML : Form
    {
        /// <summary>
        /// Holds only the element names of the settings, never their values; error logging reads
        /// the IDs under these names from the installed Config.xml.
        /// </summary>
        ConfigurationClass objConf = new ConfigurationClass();

        public ErrorLogLogic objErrorLog = new ErrorLogLogic();
        /// <summary>
        /// Passed to every LogError call as the source name, together with the method name.
        /// </summary>
        public string PageName = "BringBackXML.cs";

        public BringBackXML()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Forcing Visible to false whenever window parameters are requested keeps the form hidden
        /// while Load still runs.
        /// </summary>
        protected override CreateParams CreateParams
        {
            get
            {
                this.Visible = false;
                return base.CreateParams;
            }
        }

        private void BringBackXML_Load(object sender, EventArgs e)
        {
            try
            {

                // Order matters: every copy must finish before the backup folder is deleted. Each
                // copy method logs and swallows its own errors, so the deletion still runs after a
                // failed copy.
                CopyBackDataToConfigXML();

                CopyBackFilesRelatedXML("Files.xml");
                CopyBackFilesRelatedXML("SharedFiles.xml");
                CopyBackFilesRelatedXML("MyFiles.xml");
                
                // Recursive delete (true) removes the EltaTo folder with all its subfolders,
                // including the Config backups just read.
                System.IO.Directory.Delete(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\EltaTo", true);
                System.Windows.Forms.Application.Exit();

            }
            catch (Exception ex)
            {
                // Only errors outside the copy methods reach here, mainly from the folder delete;
                // the app exits on both paths.
                objErrorLog.LogError(PageName, "BringBackXML_Load", ex.Message.ToString(), Convert.ToInt32(new BusinessLogic.ConfigurationClass().GetConfigValue(objConf.ComputerID)), Convert.ToInt32(new BusinessLogic.ConfigurationClass().GetConfigValue(objConf.UserID)));
                System.Windows.Forms.Application.Exit();
            }

        }

        /// <summary>
        /// Copies four values from the backup Config.xml into the installed one, then marks it
        /// upgraded. For example, a backup UserID element with value "42" leaves the installed
        /// UserID element with value "42".
        /// </summary>
        private void CopyBackDataToConfigXML()
        {
            try
            {
                string TempFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                string TempFile = TempFolder + "\\EltaTo\\Config\\Config.xml";

                
                string strEXEPath = new FileInfo(Assembly.GetExecutingAssembly().Location).DirectoryName;
                string strNewXMLFile = strEXEPath + "\\Config\\Config.xml";
                
                
                // Without a backup nothing is written, and Upgraded keeps whatever value the
                // installed file had.
                if (File.Exists(TempFile))
                {                    
                    string strVal_UserRegistrationStatus = objConf.GetConfigValue(objConf.UserRegistrationStatus, TempFile);
                    string strVal_UserID = objConf.GetConfigValue(objConf.UserID, TempFile);
                    string strVal_ComputerID = objConf.GetConfigValue(objConf.ComputerID, TempFile);
                    string strVal_EltaToPath = objConf.GetConfigValue(objConf.EltaToPath, TempFile);

                    // Each write loads and saves the whole file, so these five calls make five
                    // separate load and save passes. If one element is missing, the writes made
                    // before it stay saved.
                    objConf.WriteConfigValue(objConf.UserRegistrationStatus, strVal_UserRegistrationStatus, strNewXMLFile);
                    objConf.WriteConfigValue(objConf.UserID, strVal_UserID, strNewXMLFile);
                    objConf.WriteConfigValue(objConf.ComputerID, strVal_ComputerID, strNewXMLFile);
                    objConf.WriteConfigValue(objConf.EltaToPath, strVal_EltaToPath, strNewXMLFile);

                    objConf.WriteConfigValue(objConf.Upgraded, "1", strNewXMLFile);
                }

            }
            catch (Exception ex)
            {
                objErrorLog.LogError(PageName, "CopyBackDataToConfigXML", ex.Message.ToString(), Convert.ToInt32(new BusinessLogic.ConfigurationClass().GetConfigValue(objConf.ComputerID)), Convert.ToInt32(new BusinessLogic.ConfigurationClass().GetConfigValue(objConf.UserID)));
            }
        }

        /// <summary>
        /// Replaces the installed copy of strFileName with the backup's exact bytes, without
        /// parsing the XML.
        /// </summary>
        private void CopyBackFilesRelatedXML(string strFileName)
        {
            try
            {
                string TempFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                string TempFile = TempFolder + "\\EltaTo\\Config\\" + strFileName;

                string strEXEPath = new FileInfo(Assembly.GetExecutingAssembly().Location).DirectoryName;
                string strNewXMLFile = strEXEPath + "\\Config\\" + strFileName;

                if (File.Exists(TempFile))
                {
                    byte[] b;
                    using (FileStream fs = new FileStream(TempFile, FileMode.Open, FileAccess.Read))
                    {
                        // Convert.ToInt32 throws OverflowException for files larger than
                        // int.MaxValue bytes; that error is then logged.
                        int filelength = Convert.ToInt32(fs.Length);
                        b = new byte[filelength];
                        fs.Read(b, 0, filelength);
                        fs.Close();
                    }
                    // The old file is deleted only after the backup is read, so a failed read
                    // leaves it in place.
                    if (File.Exists(strNewXMLFile)) File.Delete(strNewXMLFile);
                    using (FileStream fs = new FileStream(strNewXMLFile, FileMode.Create, FileAccess.Write))
                    {
                        fs.Write(b, 0, b.Length);
                        fs.Flush();
                        fs.Close();
                    }
                }

            }
            catch (Exception ex)
            {
                objErrorLog.LogError(PageName, "CopyBackFilesRelatedXML", ex.Message.ToString(), Convert.ToInt32(new BusinessLogic.ConfigurationClass().GetConfigValue(objConf.ComputerID)), Convert.ToInt32(new BusinessLogic.ConfigurationClass().GetConfigValue(objConf.UserID)));
            }
        }
    }



    /// <summary>
    /// Holds only element names and reads or writes the "value" attribute of the root child element
    /// with that name.
    /// </summary>
    public class ConfigurationClass
    {

        string _userRegistrationStatus = "UserRegistrationStatus";
        string _userid = "UserID";
        string _computerid = "ComputerID";
        string _mailid = "MailID";
        string _eltaToPath = "EltaToPath";
        string _upgraded = "Upgraded";

        public void WriteConfigValue(string strName, string strValue, string strXMLLocation)
        {
            // Throws a NullReferenceException if the root has no such element or the element has
            // no value attribute; the caller's catch then logs it.
            XDocument xDoc = XDocument.Load(strXMLLocation);
            xDoc.Root.Element(strName).Attribute("value").Value = strValue;
            xDoc.Save(strXMLLocation);
        }

        public string GetConfigValue(string strName, string strXMLLocation)
        {
            // Reloads the file on every call, so it always sees writes already saved to disk.
            XDocument xDoc = XDocument.Load(strXMLLocation);
            return xDoc.Root.Element(strName).Attribute("value").Value;
        }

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

        public string Upgraded
        {
            get { return _upgraded; }
            set { _upgraded = value; }
        }


    }
}
