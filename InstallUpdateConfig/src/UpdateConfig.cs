/*
 * Marks a local XML configuration file as upgraded when the program starts. A hidden Windows form
 * runs its Load handler. That handler builds the path of Config.xml beside the running assembly
 * and, if the file exists, uses ConfigurationClass to set the value attribute of its Upgraded and
 * VersionNo elements before the application exits. ConfigurationClass supplies the element names
 * through its properties and reads or rewrites one element per call, loading and saving the whole
 * file each time. Failures go to an error logger together with computer and user IDs from another
 * configuration reader.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml.Linq;

namespace InstallUpdateConfig
{
    /// <summary>
    /// Each private field holds the name of a child element of the XML root, and the properties
    /// expose these names so callers can pass them as strName.
    /// </summary>
    public class ConfigurationClass
    {
        private string _userRegistrationStatus = "UserRegistrationStatus";
        private string _userid = "UserID";
        private string _computerid = "ComputerID";
        private string _mailid = "MailID";
        private string _eltaToPath = "EltaToPath";
        private string _upgraded = "Upgraded";
        private string _VersionNo = "VersionNo";

        /// <summary>
        /// Loads the file, takes the first child of the root named strName, overwrites its value
        /// attribute and saves the document back to the same path. If the element or its value
        /// attribute is absent, the null result makes the assignment throw and nothing is saved.
        /// </summary>
        public void WriteConfigValue(String strName,String strValue, String strXMLLocation)
        {
            XDocument objClassXml = XDocument.Load(strXMLLocation);
            XElement elements = objClassXml.Root.Element(strName);
            elements.Attribute("value").Value = strValue;
            objClassXml.Save(strXMLLocation);
        }

        /// <summary>
        /// Reads the same value attribute that WriteConfigValue sets, loading the file fresh on
        /// every call; a missing element or attribute throws.
        /// </summary>
        public String GetConfigValue(String strName, String strXMLLocation)
        {
            String strValue;
            XDocument objClassXml = XDocument.Load(strXMLLocation);
            XElement elements = objClassXml.Root.Element(strName);
            strValue=elements.Attribute("value").Value;
            return strValue;
        }



        public String UserRegistrationStatus
        {
            set { this._userRegistrationStatus = value; }
            get { return this._userRegistrationStatus; }
        }

        public String UserID
        {
            set { this._userid = value; }
            get { return this._userid; }
        }

        public String ComputerID
        {
            set { this._computerid = value; }
            get { return this._computerid; }
        }

        public String MailID
        {
            set { this._mailid = value; }
            get { return this._mailid; }
        }

        public String EltaToPath
        {
            set { this._eltaToPath = value; }
            get { return this._eltaToPath; }
        }

        public String Upgraded
        { 
            set { this._upgraded = value; }
            get {return this._upgraded;}
        }

        public String VersionNo
        {
            set { this._VersionNo = value; }
            get { return this._VersionNo; }
        }


    }


    public class UpdateConfig : System.Windows.Forms.Form
    {
        private ConfigurationClass objConf = new ConfigurationClass();
        public BusinessLogic.ErrorLogLogic  objErrorLog = new BusinessLogic.ErrorLogLogic();
        public String PageName = "UpdateConfig.cs";
        private System.ComponentModel.IContainer components = null;
        
        #region "Initialisation"

        public UpdateConfig()
        {
            // Required for Windows Form Designer support
            InitializeComponent();
        }

        #endregion

        
       
        /// <summary>
        /// The form exists only to run this work: once the config is updated the application exits,
        /// so no window remains.
        /// </summary>
        private void UpdateConfig_Load(object sender, EventArgs e)
        {
            try
            {
                UpdateConfigXML();
                Application.Exit();
                
            }
            catch (Exception ex)
            {
                // The computer and user IDs come from the BusinessLogic reader and are converted
                // to integers for the log entry.
                objErrorLog.LogError(PageName, "UpdateConfig_Load", ex.Message.ToString(), Convert.ToInt32(new BusinessLogic.ConfigurationClass().GetConfigValue(objConf.ComputerID)), Convert.ToInt32(new BusinessLogic.ConfigurationClass().GetConfigValue(objConf.UserID)));
            }
        }

        private void UpdateConfigXML()
        {
            try
            {
                //Config file location
                String strConfigFilePath = new FileInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).DirectoryName+@"\Config\"+"Config.xml";
                // When no file exists nothing is written, and the program still exits quietly.
                if (File.Exists(strConfigFilePath))
                {
                    // Each write loads and saves the file separately, so if the Upgraded write
                    // throws, VersionNo is left unchanged.
                    objConf.WriteConfigValue(objConf.Upgraded, "1", strConfigFilePath);
                    objConf.WriteConfigValue(objConf.VersionNo, "1.9.02", strConfigFilePath);
                }
                    
                
              
            }
            catch (Exception ex)
            {
                objErrorLog.LogError(PageName, "CopyBackDataToConfigXML", ex.Message.ToString(), Convert.ToInt32(new BusinessLogic.ConfigurationClass().GetConfigValue(objConf.ComputerID)), Convert.ToInt32(new BusinessLogic.ConfigurationClass().GetConfigValue(objConf.UserID)));
            }
            
        }


        #region "Windows Form Designer generated code "


        /// <summary>
        /// Setting Visible to false whenever the window creation parameters are read keeps the form
        /// from appearing.
        /// </summary>
        protected override CreateParams CreateParams
        {
            get
            {
                this.Visible = false;
                return base.CreateParams;
            }
        }

        //Form overrides dispose to clean up the component list.

        protected override void Dispose(bool disposing)
        {
            // Only an explicit dispose releases the designer components.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }


        private void InitializeComponent()
        {
            this.SuspendLayout();
            //
            // UpdateConfig
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 262);
            this.Name = "UpdateConfig";
            this.Text = "Form1";
            this.Load += new System.EventHandler(this.UpdateConfig_Load);
            this.ResumeLayout(false);

        }




        #endregion
        
    }
}
