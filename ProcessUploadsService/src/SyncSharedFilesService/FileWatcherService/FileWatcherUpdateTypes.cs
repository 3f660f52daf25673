namespace SyncSharedFilesService.FileWatcherService
{
    /// <summary>
    /// Query types of the file watcher's usp_Update_Files updates, as the ints the web methods take.
    /// </summary>
    public static class FileWatcherUpdateTypes
    {
        // Records a downloaded file's size and modified date.
        public const int FileDownloadModified = 4;
    }
}
