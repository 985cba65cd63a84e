/*
 * Fetches a text resource over HTTP with WebClient. A random query is added to each request so
 * that it differs from earlier requests. A ManualResetEvent is signalled when the download
 * finishes, and it lets DownloadString and WaitForDownload block until then. Storing the result
 * through RemoteString raises DownloadRemoteStringCompleted.
 */
using System;
using System.Net;
using System.Threading;

namespace IxvaBex.Utilities
{
    public class RemoteStringReader
    {
        //Members
        public event EventHandler DownloadRemoteStringCompleted;
        private string _remoteString;
        private Uri _stringLocation;

        private WebClient _webClient;
        private ManualResetEvent _event;

        public string RemoteString
        {
            get
            {
                return _remoteString;
            }
            set
            {
                // The event is raised only on successful downloads, because failed downloads never
                // call this setter.
                _remoteString = value;
                //Raise the event
                if (DownloadRemoteStringCompleted != null)
                    DownloadRemoteStringCompleted(this, new EventArgs());
            }
        }

        public RemoteStringReader(Uri stringLocation)
        {
            _stringLocation = stringLocation;
            _event = new ManualResetEvent(false);
        }

        public string DownloadString()
        {
            DownloadStringAsync();

            //Wait for the result to come through.
            _event.WaitOne();
            // Resetting after the wait makes a later WaitForDownload block until another download
            // completes.
            _event.Reset();

            return RemoteString;
        }

        public void DownloadStringAsync()
        {
            // The event is cleared before starting, so waiters cannot pick up the previous
            // download's completion.
            _event.Reset();
            _webClient = new WebClient();
            _webClient.DownloadStringCompleted += this._webClient_DownloadStringCompleted;

            // Each call creates a new WebClient and hooks the completion handler to it.
            _webClient.DownloadStringAsync(BuildFreshLink());
        }

        public string WaitForDownload()
        {
            if (!_event.IsSet())
                _event.WaitOne();

            return RemoteString;
        }

        void _webClient_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            // On error, RemoteString keeps its earlier value, which is null if no download has
            // succeeded, but waiters are still released below.
            if (e.Error == null)
            {
                RemoteString = e.Result;
            }

            _event.Set();
        }

        private Uri BuildFreshLink()
        {
            Random r = new Random();
            // The random number replaces any query string that _stringLocation already has.
            return new UriBuilder(_stringLocation) { Query = r.Next().ToString() }.Uri;
        }

    }
}
