using System;
using System.IO;

namespace InsiderServer.Common
{
    /// <summary>
    /// One change in a monitored folder. Names are relative to that folder; for anything but a
    /// rename the old and new names are the same.
    /// </summary>
    public class DirectoryChangedArgs : EventArgs
    {
        public DirectoryChangedArgs(WatcherChangeTypes changeType, string oldFileName, string fileName)
        {
            ChangeType = changeType;
            OldFileName = oldFileName;
            FileName = fileName;
        }

        public WatcherChangeTypes ChangeType { get; private set; }

        public string OldFileName { get; private set; }

        /// <summary>
        /// The file's name after the change, which is what the client is sent.
        /// </summary>
        public string FileName { get; private set; }
    }
}
