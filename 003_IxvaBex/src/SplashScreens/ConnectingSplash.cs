/*
 * Shows a modal splash window while AmpConnection is syncing patches or upgrading firmware, with a
 * progress bar and status text. A single instance is built on first use of Instance; its
 * constructor subscribes to AmpConnection's flag, progress and error events and opens or closes
 * itself to match the amplifier's current state. Event handlers and property setters pass UI work
 * through the dispatcher, so they can be called off the UI thread. ShowSplash(true) opens the
 * window and picks the text; ShowSplash(false) stops patch syncing, restores saved parameter
 * values, merges them into the active patch and closes the window through SplashScreenController.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using FenvaVo;
using IxvaBex.USB;

namespace IxvaBex.SplashScreens
{
    public partial class ConnectingSplash : ChildWindow
    {
        #region Private Fields
        /// <summary>
        /// Backing values for the label and progress properties; the label setters update their
        /// controls at once, while the progress setters queue the update on the dispatcher.
        /// </summary>
        private string m_szSplashText = string.Empty;
        private string m_szWaitText = string.Empty;
        private int m_nProgressBarMax = 100;
        private int m_nProgressBarValue = 0;
        private bool m_bUpgradingFirmware = false;

        private static ConnectingSplash m_splashInstance = null;
        private static readonly object m_padlock = new object();

        /// <summary>
        /// Static, so it belongs to the type rather than the instance; ShowSplash sets it false
        /// when opening and true when closing.
        /// </summary>
        private static bool m_bPatchLoadingComplete = false;
        #endregion

        #region Singleton Threadsafe Instance
        /// <summary>
        /// The lock keeps two callers from each building a window; the constructor, which
        /// subscribes to events and queues a show or hide, runs inside the lock on first access.
        /// </summary>
        public static ConnectingSplash Instance
        {
            get
            {
                lock (m_padlock)
                {
                    if (m_splashInstance == null)
                    {
                        m_splashInstance = new ConnectingSplash();
                    }
                    return m_splashInstance;
                }
            }
        }
        #endregion

        #region Public Properties
        public string SplashText
        {
            get { return m_szSplashText; }
            // Writes the label without the dispatcher, so it must run on the UI thread;
            // SetCorrectSplashText is only called from dispatcher callbacks.
            set
            {
                m_szSplashText = value;
                lblSplashText.Content = m_szSplashText;
            }
        }

        public string WaitText
        {
            get { return m_szWaitText; }
            set
            {
                m_szWaitText = value;
                lblWaitText.Content = m_szWaitText;
            }
        }

        public int ProgressBarMax
        {
            get { return m_nProgressBarMax; }
            set
            {
                m_nProgressBarMax = value;
                // The queued lambda reads the field when it runs, not when it was queued, so
                // several quick sets show only the last value.
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        firmwareProgress.Maximum = m_nProgressBarMax;
                    });
            }
        }

        public int ProgressBarValue
        {
            get { return m_nProgressBarValue; }
            set
            {
                m_nProgressBarValue = value;
                // Because the control update is queued, this can be set from a non-UI thread, as
                // the firmware progress handler does.
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        firmwareProgress.Value = m_nProgressBarValue;
                    });
            }
        }

        public bool PatchLoadingComplete
        {
            get { return m_bPatchLoadingComplete; }
            // Only true does more than store the flag: it queues the same close path as
            // ShowSplash(false), while false leaves an open window open.
            set
            {
                m_bPatchLoadingComplete = value;
                if (m_bPatchLoadingComplete)
                    ShowSplash(false);
            }
        }
        #endregion

        #region Public Methods
        public void ShowSplash(bool bShow)
        {
            // The whole body is queued on the dispatcher, so callers on any thread get the same
            // ordering, and ChildWindow.Show and DialogResult run on the UI thread.
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                if (bShow)
                {
                    Show();

                    ProgressBarValue = 0;

                    m_bPatchLoadingComplete = false;

                    SetCorrectSplashText(AmpConnection.Instance.UpgradingFirmware);
                }
                else
                {
                    // The close order matters: syncing stops before the saved parameter values are
                    // restored, so no patch data arrives after the restore.
                    AmpConnection.Instance.StopSyncingPatches();
                    ProgressBarValue = 0;

                    m_bPatchLoadingComplete = true;
                    ApplySavedParameterValuesToCurrentPatch();

                    // Setting DialogResult closes the ChildWindow;
                    // SplashScreenController.CloseSplash runs after that.
                    DialogResult = true;
                    SplashScreenController.CloseSplash();
                }
            });
        }
        #endregion

        #region Private Methods
        private ConnectingSplash()
        {
            InitializeComponent();

            // These handlers are never removed, so the singleton reacts to every later sync,
            // firmware and error event for the life of the process.
            AmpConnection.Instance.CurrentlySyncingPatchesChanged += new EventHandler<FlagChangedEventArgs>(AmpConnection_CurrentlySyncingPatchesChanged);
            AmpConnection.Instance.UpgradingFirmwareChanged += new EventHandler<FlagChangedEventArgs>(AmpConnection_UpgradingFirmwareChanged);
            AmpConnection.Instance.PatchSyncingErrorOcurred += new EventHandler<ErrorEventArgs>(AmpConnection_PatchSyncingErrorOcurred);
            AmpConnection.Instance.FirmwareErrorOcurred += new EventHandler<ErrorEventArgs>(AmpConnection_FirmwareErrorOcurred);
            AmpConnection.Instance.UpgradingFirmwareProgressChanged += new EventHandler<ProgressUpdateEventArgs>(AmpConnection_UpgradingFirmwareProgressChanged);

            lblVersion.Content = "VERSION " + App.GuiVersionPhase + "." + App.GuiVersionMajor + "." + App.GuiVersionMinor;
            if (App.GodMode)
                lblVersion.Content += "." + App.GuiVersionRevision;

            // Matches the window to AmpConnection's current state; if neither flag is set, this
            // takes the close path, including StopSyncingPatches and the parameter restore.
            ShowSplash(AmpConnection.Instance.CurrentlySyncingPatches || AmpConnection.Instance.UpgradingFirmware);
        }
        #endregion

        #region Event Handlers
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            AnimateWaitDots.Begin();
        }

        private void LayoutRoot_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true; // Prevent context menu from opening when user tries to right-click while splash is visible
        }

        /// <summary>
        /// Called only from the close branch of ShowSplash, after m_bPatchLoadingComplete has been
        /// set true.
        /// </summary>
        private void ApplySavedParameterValuesToCurrentPatch()
        {
            //---RESTORE INITIAL VALUES OF ALL PARAMETERS FOR THIS PATCH
            // Reason: if (for example) user moved resonance knob on amp and then pressed download, they wouldn't have gotten new
            // default value for resonance -- so socket it away somewhere until download is done, and then put it back to where
            // it was
            AmpConnection.Instance.RestoreInitialParameterValues();

            //--THE BELOW IS A FAIL-SAFE.  
            // After updating from non-preset to preset version of firmware, at some point UI.MergeActivePatchWithCurrentParameters
            // becomes null for some reason
            if (App.UI != null)
            {
                App.UI.MergeActivePatchWithCurrentParameters();  //(and pressing dl when connecting uses active patch to download)
            }
        }

        /// <summary>
        /// A true flag opens the splash and a false flag runs the full close path, which also
        /// restores parameters.
        /// </summary>
        private void AmpConnection_CurrentlySyncingPatchesChanged(object sender, FlagChangedEventArgs e)
        {
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                ShowSplash(e.Value);
            });
        }

        /// <summary>
        /// Only a message is shown; the splash stays open until the syncing flag changes.
        /// </summary>
        private void AmpConnection_PatchSyncingErrorOcurred(object sender, ErrorEventArgs e)
        {
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                new MessageWindow(e.ErrorMessage, "Failed to Sync Patches", System.Windows.MessageBoxButton.OK);
            });
        }

        /// <summary>
        /// Only the text changes here; whether the window is open is left to the syncing flag.
        /// </summary>
        private void AmpConnection_UpgradingFirmwareChanged(object sender, FlagChangedEventArgs e)
        {
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                SetCorrectSplashText(e.Value);
            });
        }

        private void SetCorrectSplashText(bool upgradingFirmware)
        {
            if (upgradingFirmware)
            {
                SplashText = "UPGRADING AMPLIFIER FIRMWARE";
                WaitText = "PLEASE WAIT...";
            }
            else
            {
                SplashText = "READING AMPLIFIER PATCHES";
                WaitText = "PLEASE WAIT...";
            }
        }

        /// <summary>
        /// Goes through ProgressBarValue's setter, which queues the control update itself, so this
        /// handler has no dispatcher call of its own.
        /// </summary>
        private void AmpConnection_UpgradingFirmwareProgressChanged(object sender, ProgressUpdateEventArgs e)
        {
            ProgressBarValue = e.Value;
        }

        private void AmpConnection_FirmwareErrorOcurred(object sender, ErrorEventArgs e)
        {
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                new MessageWindow(e.ErrorMessage, "Firmware Update Failure", System.Windows.MessageBoxButton.OK);
            });
        }
        #endregion
    }
}
