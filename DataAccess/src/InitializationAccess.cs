/*
 * Holds application settings with built-in defaults: a start address, a cloud root folder name, a
 * database connection string, a version label, storage access values, a bucket name, a file number
 * and a home page address. Some are public fields and others are reached through get/set
 * properties.
 */
namespace DataAccess
{
 public  class InitializationAccess
    {
        string initialURL = "https://www.filehub.example/EltaTo";
        /// <summary>
        /// Public and also wrapped by AmazonCloudRootFolderName, so the field and the property read
        /// and write the same value.
        /// </summary>
        public string amazonCloudRootFolderName = "Production";
        string connectionString = "Data Source=dbserver.example;Initial Catalog=EltaTo;Integrated Security=True;";
        string versionNo = "3.7.04";

        public string AWS_ACCESS_KEY = "AWS_ACCESS_KEY_PLACEHOLDER";
        public string AWS_SECRET_KEY = "AWS_SECRET_KEY_PLACEHOLDER";
        public string strBucketName = "FreetierS3Bucket";
        
        public int FileID = 214915;

        string homePageURL = "https://www.filehub.example";

     
        public string InitialURL
        {
            get { return this.initialURL; }
            set { this.initialURL = value; }
        }
        public string AmazonCloudRootFolderName
        {
            get { return this.amazonCloudRootFolderName; }
            set { this.amazonCloudRootFolderName = value; }
        }
        public string ConnectionString
        {
            // The host program's appSettings may point the connection at another server.
            get { return System.Configuration.ConfigurationManager.AppSettings["ConnectionString"] ?? this.connectionString; }
            // Only the fallback changes; while appSettings holds a ConnectionString entry, the
            // getter keeps returning that entry.
            set { this.connectionString = value; }
        }
        public string VersionNo
        {
            get { return this.versionNo; }
            set { this.versionNo = value; }
        }
        public string HomePageURL
        {
            get { return this.homePageURL; }
            set { this.homePageURL = value; }
        }

    }
}
