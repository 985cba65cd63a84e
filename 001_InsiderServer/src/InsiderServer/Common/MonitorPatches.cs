/*
 * Wraps a FileSystemWatcher over one directory and re-raises its created, changed, deleted and
 * renamed notifications as a single DirectoryChanged event carrying the change type and file
 * names. The constructor makes sure the directory exists, attaches the private watcher handlers,
 * and starts watching. Each handler forwards to a protected OnFile method that builds the
 * DirectoryChangedArgs, and nothing is raised while DirectoryChanged has no subscribers.
 */
using System.IO;

namespace InsiderServer.Common
{
    class MonitorPatches
    {
        // Create a new FileSystemWatcher and set its properties.
        FileSystemWatcher fileWatcher;

        // Define a Callback to OnDirectoryCahnged event
        public delegate void DirectoryChangedHandler(object sender, DirectoryChangedArgs e);

        /// <summary>
        /// Raised on the watcher's own threads rather than the caller's, so subscribers must not
        /// assume a UI thread or a single thread.
        /// </summary>
        public event DirectoryChangedHandler DirectoryChanged;
        protected void OnFileCreated(string szFilename)
        {
            if (DirectoryChanged != null)
            {
                // Created, deleted and changed events pass the same name as both old and new file
                // name; only the rename passes two different names.
                DirectoryChanged(this, new DirectoryChangedArgs(WatcherChangeTypes.Created, szFilename, szFilename));
            }
        }
        protected void OnFileRenamed(string szOldFilename, string szNewFilename)
        {
            if (DirectoryChanged != null)
            {
                DirectoryChanged(this, new DirectoryChangedArgs(WatcherChangeTypes.Renamed, szOldFilename, szNewFilename));
            }
        }
        protected void OnFileDeleted(string szFilename)
        {
            if (DirectoryChanged != null)
            {
                DirectoryChanged(this, new DirectoryChangedArgs(WatcherChangeTypes.Deleted, szFilename, szFilename));
            }
        }
        protected void OnFileChanged(string szFilename)
        {
            if (DirectoryChanged != null)
            {
                DirectoryChanged(this, new DirectoryChangedArgs(WatcherChangeTypes.Changed, szFilename, szFilename));
            }
        }

        public MonitorPatches(string szDirectoryToMonitor, string szFileTypeFilter)
        {
            // FileSystemWatcher's constructor rejects a directory that does not exist, so it is
            // created first, along with any missing parent folders.
            if (!Directory.Exists(szDirectoryToMonitor))
            {
                Directory.CreateDirectory(szDirectoryToMonitor);
            }

            // Only files that match the filter raise events.
            fileWatcher = new FileSystemWatcher(szDirectoryToMonitor, szFileTypeFilter);

            // Add event handlers.
            fileWatcher.Created += fileWatcher_Created;
            fileWatcher.Changed += fileWatcher_Changed;
            fileWatcher.Deleted += fileWatcher_Deleted;
            fileWatcher.Renamed += fileWatcher_Renamed;
            fileWatcher.Error += fileWatcher_Error;

            // Begin watching.
            fileWatcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// Watcher errors, such as an overflowing internal buffer, are ignored, so changes lost
        /// that way never reach DirectoryChanged.
        /// </summary>
        void fileWatcher_Error(object sender, ErrorEventArgs e)
        {
            return;
        }

        void fileWatcher_Renamed(object sender, RenamedEventArgs e)
        {
            OnFileRenamed(e.OldName, e.Name);
        }

        void fileWatcher_Deleted(object sender, FileSystemEventArgs e)
        {
            OnFileDeleted(e.Name);
        }

        void fileWatcher_Changed(object sender, FileSystemEventArgs e)
        {
            OnFileChanged(e.Name);
        }

        void fileWatcher_Created(object sender, FileSystemEventArgs e)
        {
            OnFileCreated(e.Name);
        }
    }
}
