/*
 * Shows a modal splash dialog fed by an ISplashScreenSource, which becomes its DataContext and
 * supplies the web page, fallback image and sales hyperlink. If no network is reported at
 * construction, the web view and hyperlink are collapsed and only the image is shown. Later link
 * changes arrive through ExternalLinkChanged and are applied on the UI thread, and OK closes the
 * dialog with a true result.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using IxvaBex.SplashScreens;
using IxvaBex.Utilities;

namespace IxvaBex
{
    public partial class DynamicSplash : ChildWindow
    {
        ISplashScreenSource _source;

        public DynamicSplash(ISplashScreenSource source)
        {
            // Must run before the named controls below are used, since they are created when the
            // XAML loads.
            InitializeComponent();
            _source = source;
            _source.ExternalLinkChanged += _source_ExternalLinkChanged;
            _salesLink.NavigateUri = _source.ExternalLink;
            DataContext = _source;
            // new Uri(string) needs an absolute address here, unlike the image Uri below, which
            // also accepts relative paths.
            _webControl.Navigate(new Uri(_source.WebSource));
            _fallbackImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(_source.ImageSource, UriKind.RelativeOrAbsolute));

            EldarelLogger.Log("In Dynamic Splash");
            DisplayContentToSuitInternetAvailablity();
            EldarelLogger.Log("Link = " + ((_source.ExternalLink == null) ? "(null)" : _source.ExternalLink.ToString()));
            EldarelLogger.Log("Before Sales link :: " + ((_salesLink == null) ? "(null)" : _salesLink.ToString()));
            EldarelLogger.Log("Hyperlink = " + ((_salesLink.NavigateUri == null) ? "(null)" : _salesLink.NavigateUri.ToString()));
            EldarelLogger.Log("After Sales link");
        }

        void DisplayContentToSuitInternetAvailablity()
        {
            var isNetworkAvailable = System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable();
            if (!isNetworkAvailable)
            {
                ShowUnconnectedDisplay();
            }
        }

        void ShowUnconnectedDisplay()
        {
            _webControl.Visibility = Visibility.Collapsed;
            _fallbackImage.Visibility = Visibility.Visible;
            // disable the sales hyperlink:
            _salesLink.Visibility = Visibility.Collapsed;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            EldarelLogger.Log("Leaving Splash Dialog");
            EldarelLogger.Log("Hyperlink = " + ((_salesLink.NavigateUri == null) ? "(null)" : _salesLink.NavigateUri.ToString()));
        }

        void _source_ExternalLinkChanged(object sender, EventArgs e)
        {
            // BeginInvoke queues the update onto the window's dispatcher thread, so the hyperlink
            // is only touched from the UI thread.
            Dispatcher.BeginInvoke(() =>
                {
                    EldarelLogger.Log("External link changed to: " + _source.ExternalLink);
                    _salesLink.NavigateUri = (_source.ExternalLink == null) ? null : new Uri(_source.ExternalLink.ToString());
                });
        }
    }
}
