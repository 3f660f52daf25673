/*
 * Runs the built installer helpers as separate processes against a fresh copy of the install
 * folder, with a temporary folder given as local application data. It then checks the files and
 * database rows the helpers leave behind. Settings live in Config\Config.xml, one element per
 * setting under the root, each holding its setting in a value attribute. ConfigValue and
 * SetConfigValue read and write those attributes, so tests can seed a config or a backup before a
 * run. The backup goes to EltaTo\Config under local application data, and every run is expected to
 * exit with code 0.
 */
using System;
using System.IO;
using System.Xml.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The three installer helpers, each run as setup runs it: the built program in its own copy of
    /// the install folder, local application data in a temporary folder.
    /// </summary>
    public class InstallerTests
    {
        /// <summary>
        /// Throws if the element or its value attribute is missing, which fails the test.
        /// </summary>
        static string ConfigValue(string strFile, string strName)
        {
            return XDocument.Load(strFile).Root.Element(strName).Attribute("value").Value;
        }

        /// <summary>
        /// Loads the file, changes one value attribute and saves it again, so every other setting
        /// keeps its value.
        /// </summary>
        static void SetConfigValue(string strFile, string strName, string strValue)
        {
            XDocument xDoc = XDocument.Load(strFile);
            xDoc.Root.Element(strName).Attribute("value").Value = strValue;
            xDoc.Save(strFile);
        }

        [Fact]
        public void UnInstallMoveXML_CopiesEveryConfigFileToLocalAppData()
        {
            string strDir = TestSupport.CopyInstall();
            string strXdg = TestSupport.NewTempDir();
            // Gives Files.xml known content, so the copy can be checked.
            File.WriteAllText(Path.Combine(strDir, "Config", "Files.xml"), "<Files><FileItem /></Files>");
            string strBackup = Path.Combine(strXdg, "EltaTo", "Config");
            Directory.CreateDirectory(strBackup);
            // A stale backup file that the helper has to overwrite.
            File.WriteAllText(Path.Combine(strBackup, "Files.xml"), "old");

            Assert.Equal(0, TestSupport.RunProgram(strDir, "UnInstallMoveXML.exe", strXdg));

            // Each backup must have the same text as the installed file it came from.
            foreach (string strName in new[] { "Config.xml", "Files.xml", "MyFiles.xml", "SharedFiles.xml" })
                Assert.Equal(File.ReadAllText(Path.Combine(strDir, "Config", strName)), File.ReadAllText(Path.Combine(strBackup, strName)));
        }

        [Fact]
        public void UnInstallMoveXML_LogsACopyErrorWithTheConfiguredIDs()
        {
            string strDir = TestSupport.CopyInstall();
            string strXdg = TestSupport.NewTempDir();
            // A random ComputerID lets the error query below find only this run's log row.
            int intComputerID = new Random().Next(100000, 900000);
            SetConfigValue(Path.Combine(strDir, "Config", "Config.xml"), "ComputerID", intComputerID.ToString());
            SetConfigValue(Path.Combine(strDir, "Config", "Config.xml"), "UserID", "7");
            // A file where the backup folder belongs makes the copy fail.
            Directory.CreateDirectory(Path.Combine(strXdg, "EltaTo"));
            // A plain file named Config sits where the backup folder should be created.
            File.WriteAllText(Path.Combine(strXdg, "EltaTo", "Config"), "");

            // On an error the hidden form logs it and exits, as on success.
            Assert.Equal(0, TestSupport.RunProgram(strDir, "UnInstallMoveXML.exe", strXdg, 30000));

            // ErrorLog is queried by ComputerID. Exactly one row must carry the class, the method
            // and the UserID 7 that was read from the config.
            var lstRows = TestSupport.Query("SELECT ErrorClass, ErrorMethod, UserID FROM ErrorLog WHERE ComputerID = @p0", intComputerID);
            Assert.Single(lstRows);
            Assert.Equal("MoveXML.cs", lstRows[0][0]);
            Assert.Equal("MoveXML_Load", lstRows[0][1]);
            Assert.Equal(7, Convert.ToInt32(lstRows[0][2]));
        }

        [Fact]
        public void InstallUpdateConfig_SetsUpgradedAndVersion()
        {
            string strDir = TestSupport.CopyInstall();
            string strConfig = Path.Combine(strDir, "Config", "Config.xml");
            // A distinctive UserID, to show that the rest of the config survives the update.
            SetConfigValue(strConfig, "UserID", "42");

            Assert.Equal(0, TestSupport.RunProgram(strDir, "InstallUpdateConfig.exe", TestSupport.NewTempDir()));

            // Upgraded becomes 1 and the helper's version number is written to VersionNo.
            Assert.Equal("1", ConfigValue(strConfig, "Upgraded"));
            Assert.Equal("1.9.02", ConfigValue(strConfig, "VersionNo"));
            Assert.Equal("42", ConfigValue(strConfig, "UserID"));
        }

        [Fact]
        public void InstallUpdateConfig_WithoutConfigWritesNothing()
        {
            string strDir = TestSupport.CopyInstall();
            // Without Config.xml the helper must still exit with 0 and must not create the file.
            File.Delete(Path.Combine(strDir, "Config", "Config.xml"));

            Assert.Equal(0, TestSupport.RunProgram(strDir, "InstallUpdateConfig.exe", TestSupport.NewTempDir()));

            Assert.False(File.Exists(Path.Combine(strDir, "Config", "Config.xml")));
        }

        [Fact]
        public void InstallBringBackXML_WithoutABackupLeavesTheConfigAndExits()
        {
            // A first install has no backup: the missing folder's error is logged and the helper ends.
            string strDir = TestSupport.CopyInstall();
            // The config text before the run, to show afterwards that nothing was rewritten.
            string strConfig = File.ReadAllText(Path.Combine(strDir, "Config", "Config.xml"));

            Assert.Equal(0, TestSupport.RunProgram(strDir, "InstallBringBackXML.exe", TestSupport.NewTempDir(), 30000));

            Assert.Equal(strConfig, File.ReadAllText(Path.Combine(strDir, "Config", "Config.xml")));
        }

        [Fact]
        public void InstallBringBackXML_RestoresTheBackupAndDeletesIt()
        {
            string strDir = TestSupport.CopyInstall();
            string strXdg = TestSupport.NewTempDir();
            string strBackup = Path.Combine(strXdg, "EltaTo", "Config");
            Directory.CreateDirectory(strBackup);
            // The backup starts as a copy of the installed config. Its user settings are then
            // changed so that restored values can be told apart from installed ones.
            File.Copy(Path.Combine(strDir, "Config", "Config.xml"), Path.Combine(strBackup, "Config.xml"));
            string strBackupConfig = Path.Combine(strBackup, "Config.xml");
            SetConfigValue(strBackupConfig, "UserRegistrationStatus", "2");
            SetConfigValue(strBackupConfig, "UserID", "11");
            SetConfigValue(strBackupConfig, "ComputerID", "12");
            SetConfigValue(strBackupConfig, "EltaToPath", "/home/user/box");
            SetConfigValue(strBackupConfig, "MailID", "old@mail.example");
            // Each list file gets a minimal XML body named after the file, for example
            // <MyFiles><Item /></MyFiles>.
            foreach (string strName in new[] { "Files.xml", "SharedFiles.xml", "MyFiles.xml" })
                File.WriteAllText(Path.Combine(strBackup, strName), "<" + strName.Replace(".xml", "") + "><Item /></" + strName.Replace(".xml", "") + ">");

            Assert.Equal(0, TestSupport.RunProgram(strDir, "InstallBringBackXML.exe", strXdg));

            string strConfig = Path.Combine(strDir, "Config", "Config.xml");
            // The user settings come from the backup, Upgraded is set to 1, and MailID ends up
            // empty even though the backup holds one.
            Assert.Equal("2", ConfigValue(strConfig, "UserRegistrationStatus"));
            Assert.Equal("11", ConfigValue(strConfig, "UserID"));
            Assert.Equal("12", ConfigValue(strConfig, "ComputerID"));
            Assert.Equal("/home/user/box", ConfigValue(strConfig, "EltaToPath"));
            Assert.Equal("1", ConfigValue(strConfig, "Upgraded"));
            Assert.Equal("", ConfigValue(strConfig, "MailID"));
            // The list files are copied over the installed ones.
            Assert.Equal("<MyFiles><Item /></MyFiles>", File.ReadAllText(Path.Combine(strDir, "Config", "MyFiles.xml")));
            Assert.Equal("<Files><Item /></Files>", File.ReadAllText(Path.Combine(strDir, "Config", "Files.xml")));
            // After the restore the whole EltaTo folder under local application data is gone, not
            // just its Config folder.
            Assert.False(Directory.Exists(Path.Combine(strXdg, "EltaTo")));
        }
    }
}
