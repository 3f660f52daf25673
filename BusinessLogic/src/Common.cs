namespace BusinessLogic
{
    /// <summary>
    /// Codes shared by the services and the server for shared-file transfers.
    /// </summary>
    public class Common
    {
        /// <summary>
        /// The ChangeType of a shared-file transfer (007 sends 2 for a rename).
        /// </summary>
        public enum ChangeType
        {
            Create = 1,
            Rename = 2,
            Delete = 3
        }

        /// <summary>
        /// The IsOwnerToSubscriber value of a transfer sent from the owner to a subscriber.
        /// </summary>
        public enum SharedToOrder
        {
            OwnerToSubscriber = 1
        }

        /// <summary>
        /// The Myfile value of a SharedFiles.xml entry created on this computer (007 writes "1").
        /// </summary>
        public enum CreatedByOption
        {
            CreatedByMe = 1
        }
    }
}
