/*
 * Shows a ChildWindow with a message and one or two buttons, standing in for a message box. The
 * constructor shows the window itself, and each button sets DialogResult to true or false, which
 * closes the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace IxvaBex
{
    //
    // A window to show plain english messages to the user
    //      Intended to be used in place of a standard message box (which isn't available in Silverlight)
    //

    public partial class MessageWindow : ChildWindow
    {
        public MessageWindow(String szMessage, String szWindowTitle = "", MessageBoxButton buttons = MessageBoxButton.OK)
        {
            InitializeComponent();
            Title = szWindowTitle;
            txtMessage.Text = szMessage;

            // Only OK hides the negative button; any other MessageBoxButton value keeps both
            // buttons.
            if (buttons == MessageBoxButton.OK)
            {
                btnNegative.Visibility = Visibility.Collapsed;
            }
            
            Show();
        }

        private void ButtonPositive_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void ButtonNegative_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void LayoutRoot_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the right-click handled stops Silverlight's default context menu from
            // appearing over the window.
            e.Handled = true;
        }

        private void ChildWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // On Mac the window takes the ChildWindowStyleMac application resource in place of its
            // default style.
            if (Environment.OSVersion.Platform == PlatformID.MacOSX)
            {
                Style = (Application.Current.Resources["ChildWindowStyleMac"] as Style);
            }
        }
    }
}
