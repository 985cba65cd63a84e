/*
 * Child dialog that shows a message with a help link and opens itself on construction. The
 * positive button follows the link unless it was already clicked, then closes with a true result.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace IxvaBex {
	public partial class FirmwareUpgradeWindow :ChildWindow {

        /// <summary>
        /// Set by the link's click handler.
        /// </summary>
        bool m_bUserHasClickedLink = false;

		public FirmwareUpgradeWindow( string szMessage, string szWindowTitle = "" ) {
			InitializeComponent();

			Title = szWindowTitle;

			txtMessage.Text = szMessage;

			string url = "http://www.tonesite.example/RefreshUsbAudioSettings.php";
			linkAudioHelp.Content = url;
			linkAudioHelp.NavigateUri = new Uri( url );

			// The window shows itself, so callers need not call Show.
			Show();
		}



		private void ButtonPositive_Click( object sender, RoutedEventArgs e ) {
            if (!m_bUserHasClickedLink) {
                linkAudioHelp.DoClick();
            }

			DialogResult = true;
		}

		private void LayoutRoot_MouseRightButtonDown( object sender, MouseButtonEventArgs e ) {
			// Marking the event handled stops the right-click from going further.
			e.Handled = true;
		}

        private void linkAudioHelp_Click(object sender, RoutedEventArgs e) {
            m_bUserHasClickedLink = true;
        }
	}
}
