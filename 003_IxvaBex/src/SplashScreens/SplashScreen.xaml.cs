/*
 * Shows a startup splash screen that switches to a firmware upgrade view with a progress bar while
 * the amp connection reports an upgrade. Instance lazily creates one shared SplashScreen under a
 * lock, and the constructor subscribes to the connection's progress and error events and fills in
 * the startup text and version label. The upgrade flag handler is attached only once the control
 * has loaded, and it posts its text and visibility changes to the UI thread. The progress setters
 * store their values in static fields and post the bar update through the dispatcher, so they can
 * be called from any thread.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace IxvaBex.SplashScreens
{
    public partial class SplashScreen : UserControl
    {
        /// <summary>
        /// Created lazily by Instance; the constructor is public, so further instances can still be
        /// built directly.
        /// </summary>
        static SplashScreen m_splashInstance = null;
        static readonly object m_padlock = new object();

        private String m_szSplashText = String.Empty;
        private String m_szWaitText = String.Empty;

        /// <summary>
        /// Static, so all instances share these values; the dispatched lambdas read the field when
        /// they run, so several quick sets show only the latest value.
        /// </summary>
        static int m_nProgressBarMax = 100;
        static int m_nProgressBarValue = 0;

        public static SplashScreen Instance
        {
            get
            {
                // The lock ensures concurrent first calls create only one instance.
                lock (m_padlock)
                {
                    if (m_splashInstance == null)
                    {
                        m_splashInstance = new SplashScreen();
                    }
                    return m_splashInstance;
                }
            }
        }

        public String SplashText
        {
            get
            {
                return m_szSplashText;
            }
            // Writes the label directly, so it must run on the UI thread; the firmware flag
            // handler calls it from inside BeginInvoke.
            set
            {
                m_szSplashText = value;
                lblSplashText.Content = m_szSplashText;
            }
        }

        public String WaitText
        {
            get
            {
                return m_szWaitText;
            }
            set
            {
                m_szWaitText = value;
                lblWaitText.Content = m_szWaitText;
            }
        }

        public int ProgressBarMax
        {
            get
            {
                return m_nProgressBarMax;
            }
            set
            {
                m_nProgressBarMax = value;
                // Posts the change to the UI thread instead of touching processProgress on the
                // calling thread.
                Deployment.Current.Dispatcher.BeginInvoke(() => processProgress.Maximum = m_nProgressBarMax);
            }
        }

        public int ProgressBarValue
        {
            get
            {
                return m_nProgressBarValue;
            }
            set
            {
                m_nProgressBarValue = value;
                Deployment.Current.Dispatcher.BeginInvoke(() => processProgress.Value = m_nProgressBarValue);
            }
        }

        public SplashScreen()
        {
            this.InitializeComponent();
           
            USB.AmpConnection.Instance.UpgradingFirmwareProgressChanged += new EventHandler<FenvaVo.ProgressUpdateEventArgs>(AmpConnection_UpgradingFirmwareProgressChanged);
            USB.AmpConnection.Instance.FirmwareErrorOcurred += new EventHandler<FenvaVo.ErrorEventArgs>(AmpConnection_FirmwareErrorOcurred);

            SplashText = App.SplashScreenStartupText;
            WaitText = "PLEASE WAIT...";
            // The label reads VERSION phase.major.minor, with .revision appended only when
            // App.GodMode is true.
            this.lblVersion.Content = "VERSION " + App.GuiVersionPhase.ToString() + "." + App.GuiVersionMajor.ToString() + "." + App.GuiVersionMinor.ToString();
            if(App.GodMode)
            {
                lblVersion.Content += "." + App.GuiVersionRevision.ToString();
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            AnimateWaitDots.Begin();

            // Subscribed here rather than in the constructor, so upgrade flag changes are handled
            // only after the control has loaded.
            USB.AmpConnection.Instance.UpgradingFirmwareChanged += new EventHandler<FenvaVo.FlagChangedEventArgs>(AmpConnection_UpgradingFirmwareChanged);
        }

        private void LayoutRoot_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }


        private void AmpConnection_UpgradingFirmwareChanged(object sender, FenvaVo.FlagChangedEventArgs e)
        {
            // e.Value true switches to the upgrade texts and shows the bar; false restores the
            // startup texts and hides the bar.
            Deployment.Current.Dispatcher.BeginInvoke(() =>
                            {
                                if (e.Value)
                                {
                                    SplashText = "UPGRADING AMPLIFIER FIRMWARE";
                                    WaitText = "PLEASE DO NOT TURN OFF OR DISCONNECT THE AMPLIFIER";
                                    this.processProgress.Visibility = Visibility.Visible;
                                }
                                else
                                {
                                    SplashText = App.SplashScreenStartupText;
                                    WaitText = "PLEASE WAIT...";
                                    this.processProgress.Visibility = Visibility.Collapsed;
                                }
                            });
                    
            
        }

        /// <summary>
        /// Goes through ProgressBarValue, which posts the bar update to the dispatcher itself.
        /// </summary>
        private void AmpConnection_UpgradingFirmwareProgressChanged(object sender, FenvaVo.ProgressUpdateEventArgs e)
        {
            // update progress bar
            ProgressBarValue = e.Value;
        }

        private void AmpConnection_FirmwareErrorOcurred(object sender, FenvaVo.ErrorEventArgs e)
        {
        }


    }
}
