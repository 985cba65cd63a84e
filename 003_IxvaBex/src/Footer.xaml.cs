using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;

using IxvaBex.USB;
using FenvaVo;

namespace IxvaBex
{
    public partial class Footer : UserControl
    {
        public Footer()
        {
            InitializeComponent();

            // Receive flag update from comms, or anything else, that changes the current demo mode flag 
            GlobalSettingsData.Instance.DemoModeChanged += new EventHandler<FlagChangedEventArgs>(GlobalSettingsData_DemoModeChanged);

            // Set initial state on UI
            SetDemoModeStatus();
        }

        private void GlobalSettingsData_DemoModeChanged(object sender, FlagChangedEventArgs e)
        {
            // The flag can change from the comms side, so the label is updated on the UI thread.
            this.Dispatcher.BeginInvoke(() => {
                SetDemoModeStatus();
            });
        }

        private void SetDemoModeStatus()
        {
            lblDemoMode.Visibility = GlobalSettingsData.Instance.DemoMode == true ? Visibility.Visible : Visibility.Collapsed;
        }

        private void menuExitDemoMode_Click(object sender, RoutedEventArgs e)
        {
            // This video_frame_rate_25 message is what a 'dummy' value should be to put the amp out of demo mode - no actual video_frame_rate setting is changed
            AmpConnection.Instance.SendSetting(enSettingsMessageID.Demo_Mode, 240);
            // Demo mode is cleared locally at once rather than waiting for the amp to report it.
            lblDemoMode.Visibility = Visibility.Collapsed;
            GlobalSettingsData.Instance.DemoMode = false;
            if(App.UI != null && App.UI.toolbar.settings != null) // may not have been loaded by the time so need to check
            {
                // Queued so the refresh runs after this click handler returns, with DemoMode
                // already false.
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    // Refresh settings ctrl outside of demo mode
                    App.UI.toolbar.settings.RefreshAmpSettingsControls(AmpConnection.Instance.AmpConnected);
                });
            }
        }


    }
}
