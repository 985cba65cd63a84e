/*
 * A button-driven control that asks the running application to install itself and reports any
 * exception in a message box.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace IxvaBex
{
    public partial class InstallFromBrowser : UserControl
    {
        public InstallFromBrowser()
        {
            InitializeComponent();
        }

        private void btnInstall_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any return value is discarded, so only a thrown exception is shown to the user.
                Application.Current.Install();
            }
            catch (Exception ex)
            {
                MessageBox.Show("INSTALL FAIL: " + ex.ToString());
            }
        }
    }
}
