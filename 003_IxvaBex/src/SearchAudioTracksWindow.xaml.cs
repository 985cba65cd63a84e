/*
 * A child window that takes search text. On Search or Enter it passes the text in upper case to
 * the audio library search, then closes with a true result; Cancel closes with false. Hovering
 * over either button swaps its background image between grey and white versions.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace IxvaBex
{
    public partial class SearchAudioTracksWindow : ChildWindow
    {
        public SearchAudioTracksWindow()
        {
            InitializeComponent();

            // Show is called from the constructor, so creating the window is enough to display it.
            this.Show();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            // Upper-casing means the library receives, for example, blues as BLUES.
            App.UI.audioPlayer.scrlCassetteLibrary.SearchAudioLibrary(txtSearchCriteria.Text.ToUpper());        
            // Setting DialogResult closes the child window.
            this.DialogResult = true;
        }

        private void ChildWindow_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // The search handler does not read its event args, so null is passed.
                btnSearch_Click(btnSearch, null);
            }
        }

        private void ChildWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Focus goes to the search box so typing can start at once.
            txtSearchCriteria.Focus();

            // On macOS the ChildWindowStyleMac resource style is applied.
            if (Environment.OSVersion.Platform == PlatformID.MacOSX)
            {
                this.Style = Application.Current.Resources["ChildWindowStyleMac"] as System.Windows.Style;
            }
        }

        private void btnCancel_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // A new brush and bitmap are built on every hover change.
            ImageBrush ib = new ImageBrush();
            ib.ImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri("/IxvaBex;component/Images/A_B_Return_Grey.png", UriKind.RelativeOrAbsolute));
            btnCancel.Background = ib;
        }

        private void btnCancel_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            ImageBrush ib = new ImageBrush();
            ib.ImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri("/IxvaBex;component/Images/A_B_Return_White.png", UriKind.RelativeOrAbsolute));
            btnCancel.Background = ib;
        }

        private void btnSearch_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            ImageBrush ib = new ImageBrush();
            ib.ImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri("/IxvaBex;component/Images/SearchGrey.png", UriKind.RelativeOrAbsolute));
            btnSearch.Background = ib;
        }

        private void btnSearch_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            ImageBrush ib = new ImageBrush();
            ib.ImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri("/IxvaBex;component/Images/SearchWhite.png", UriKind.RelativeOrAbsolute));
            btnSearch.Background = ib;
        }
    }
}
