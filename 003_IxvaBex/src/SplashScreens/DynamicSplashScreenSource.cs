namespace IxvaBex.SplashScreens
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Browser;
    using System.Windows.Controls;
    using System.Windows.Ink;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Resources;

    /// <summary>
    /// Provides an <see cref="ISplashScreenSource"/> object representing the execution properties and a header 
    /// or document to be displayed in a splash screen.
    /// </summary>
    public class DynamicSplashScreenSource : ISplashScreenSource
    {
        /// <summary>
        /// Gets or sets the web source.
        /// </summary>
        public string WebSource { get; set; }

        /// <summary>
        /// Gets or sets the image source.
        /// </summary>
        public string ImageSource { get; set; }

        /// <summary>
        /// Gets the external link target.
        /// </summary>
        public Uri ExternalLink
        {
            // Reading this before DynamicLink is set throws, since the fetcher is still null.
            get { return DynamicLink.ExternalLinkTarget; }
        }

        /// <summary>
        /// Occurs when the target <see cref="ExternalLink"/> has changed.
        /// </summary>
        public event EventHandler ExternalLinkChanged;

        private DynamicLinkFetcher _dynamicLink;
        public DynamicLinkFetcher DynamicLink
        {

            get { return _dynamicLink; }
            set
            {
                if (_dynamicLink != null)
                {
                    // Detach from the fetcher being replaced so its later link changes no longer
                    // reach this source's listeners.
                    _dynamicLink.PropertyChanged -= _dynamicLink_PropertyChanged;
                }
                _dynamicLink = value;
                if (_dynamicLink != null)
                {
                    _dynamicLink.PropertyChanged += _dynamicLink_PropertyChanged;
                }
            }
        }

        void _dynamicLink_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // This must match the fetcher's property name exactly. Changes to any other property
            // are ignored.
            if (e.PropertyName == "ExternalLinkTarget")
            {
                // Property-change listeners hear of the new ExternalLink before
                // ExternalLinkChanged handlers run.
                OnPropertyChanged("ExternalLink");
                OnExternalLinkChanged();
            }
        }

        private void OnExternalLinkChanged()
        {
            // The delegate is null while nobody is subscribed.
            if (ExternalLinkChanged != null)
            {
                ExternalLinkChanged(this, new EventArgs());
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;


        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
