using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;



namespace IxvaBex
{
    /// <summary>
    /// Popup information window. User can confirm or cancel.
    /// </summary>
    public partial class EducationalInfoWindow : ChildWindow
    {
        /// <summary>
        /// bool state of window has Ok/Cancel buttons or not
        /// </summary>
        private bool m_bIsOkCancel = true;

		/// <summary>
		/// Constructor Yes/No/OK window with question and title and buttons.
		/// </summary>
		/// <param name="szMessage">Message to display.</param>
		/// <param name="szWindowTitle">Window title text displayed in the title area.</param>
		/// <param name="buttons">Button configuration to use (Yes/No, OK, Cancel).</param>
        public EducationalInfoWindow(String szMessage, String szWindowTitle = "", MessageBoxButton buttons = MessageBoxButton.OK)
		{
			InitializeComponent();

			this.Title = szWindowTitle;
			txtMessage.Text = szMessage;

			// With OK only, btnPositive is centred. With a window width of 400 and a button width
			// of 75, its left margin is 200 - 37.5 = 162.5. Every other option keeps both buttons.
			if (buttons == MessageBoxButton.OK)
			{
				// only show one button
				this.btnPositive.Margin = new Thickness((this.Width / 2.0) - (this.btnPositive.Width / 2.0), this.btnPositive.Margin.Top, this.btnPositive.Margin.Right, this.btnPositive.Margin.Bottom);
				this.btnNegative.Visibility = System.Windows.Visibility.Collapsed;
				m_bIsOkCancel = false;
			}

			// The window shows itself, so callers only need to construct it.
			this.Show();
		}

		/// <summary>
		/// Method handle press Positive/Yes/OK button on message window
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ButtonPositive_Click(object sender, RoutedEventArgs e)
		{
			// Setting DialogResult also closes the ChildWindow.
			this.DialogResult = true;
		}

		/// <summary>
		/// Method handle press Negative/No/Cancel button on message window
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ButtonNegative_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
		}

		/// <summary>
		/// Method handle mouse right button down event on message window layout root 
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void LayoutRoot_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Handling the event stops Silverlight from showing its own right-click menu.
			e.Handled = true;	// Ignore right mouse button down events on this child window.
		}


    }
}
