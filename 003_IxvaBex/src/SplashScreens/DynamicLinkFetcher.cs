/*
 * Holds a link target that starts as the given default and is replaced by a URI read from the
 * redirection address, raising PropertyChanged so bindings update. The completion handler is
 * attached before the request starts, and the request is only started when a network is available.
 */
using System;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using IxvaBex.Utilities;
using System.ComponentModel;

namespace IxvaBex.SplashScreens
{
    public class DynamicLinkFetcher : INotifyPropertyChanged
    {
        private Uri _externalLinkTarget;
        public Uri ExternalLinkTarget
        {
            get
            {
                return _externalLinkTarget;
            }
            set
            {
                // Going through the setter is what notifies listeners. The constructor writes the
                // field directly.
                _externalLinkTarget = value;
                RaisePropertyChanged("ExternalLinkTarget");
            }
        }

        public DynamicLinkFetcher(Uri defaultExternalLink, Uri redirectionLink)
        {
            _externalLinkTarget = defaultExternalLink;

            _remoteStringReader = new RemoteStringReader(redirectionLink);
            _remoteStringReader.DownloadRemoteStringCompleted += _remoteStringReader_DownloadRemoteStringCompleted;

            // With no network, no request is made and the default target stays.
            if (NetworkInterface.GetIsNetworkAvailable())
            {
                _remoteStringReader.DownloadStringAsync();
            }
        }
        private RemoteStringReader _remoteStringReader;
        private void _remoteStringReader_DownloadRemoteStringCompleted(object sender, EventArgs e)
        {
            // The text must parse as a URI. Otherwise the Uri constructor throws and the previous
            // target is kept.
            ExternalLinkTarget = new Uri(_remoteStringReader.RemoteString);
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(string propertyName)
        {
            // The event is null with no subscribers, so this check avoids a
            // NullReferenceException.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

    }
}
