/*
 * Reads InitialURL and VersionNo once, each from its own new InitializationAccess created when
 * this object is constructed, then serves them from fields that the setters overwrite without
 * writing anything back.
 */
using DataAccess;

namespace BusinessLogic
{
    public class InitializationLogic
    {
        private string initialURL = new InitializationAccess().InitialURL;
        private string versionNo = new InitializationAccess().VersionNo;
        public string InitialURL
        {
            get { return initialURL; }
            set { initialURL = value; }
        }
        public string VersionNo
        {
            get { return versionNo; }
            set { versionNo = value; }
        }
    }
}
