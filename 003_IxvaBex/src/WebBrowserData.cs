/*
 * Holds one shared browser history. Instance lazily creates the single object under a lock, and
 * UpdateBrowserHistory keeps a list of addresses plus a cursor. CanGoBack and CanGoForward are
 * only stored here, not computed.
 */
using System;
using System.Collections.Generic;

namespace IxvaBex
{
    public class WebBrowserData
    {
        private static WebBrowserData m_dataInstance = null;
        private static readonly object m_padlock = new object();

        public List<Uri> BrowserHistory { get; set; }
        public int HistoryIndex { get; set; }
        public bool FromHistory { get; set; }

        public bool CanGoBack { get; set; }
        public bool CanGoForward { get; set; }

        public static WebBrowserData Instance
        {
            get
            {
                lock (m_padlock)
                {
                    if (m_dataInstance == null)
                    {
                        m_dataInstance = new WebBrowserData();
                    }
                    return m_dataInstance; 
                }
            }
        }

        private WebBrowserData()
        {
            BrowserHistory = new List<Uri>();
            HistoryIndex = 0;
            FromHistory = false;
            CanGoBack = false;
            CanGoForward = false;
        }

        public void UpdateBrowserHistory(Uri address)
        {
            // When FromHistory is true, the address is not recorded. The flag is cleared after
            // every call, so it applies to a single update.
            if (!FromHistory)
            {
                if (HistoryIndex < BrowserHistory.Count)
                {
                    // For example, five entries with HistoryIndex 2 keep only the first two. The
                    // new address becomes the third entry and the index becomes 3.
                    BrowserHistory.RemoveRange(HistoryIndex, BrowserHistory.Count - HistoryIndex);
                }
                BrowserHistory.Add(address);
                HistoryIndex += 1;
            }
            FromHistory = false;
        }

    }
}
