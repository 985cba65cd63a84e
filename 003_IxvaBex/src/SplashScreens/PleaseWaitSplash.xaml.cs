/*
 * A single, lazily created "please wait" child window. Creating it calls ShowSplash(true), so the
 * first read of Instance also shows the window. ShowSplash posts its work to the UI dispatcher.
 * Hiding sets DialogResult, which closes the window. The instance is never cleared, so later reads
 * return the same window, and it must be shown again explicitly. The text setters write straight
 * into the labels, so they must be called on the UI thread.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;


namespace IxvaBex.SplashScreens
{
    public partial class PleaseWaitSplash : ChildWindow
    {
        #region Singleton pattern.
        static PleaseWaitSplash m_splashInstance = null;
        static readonly object m_padlock = new Object();

        PleaseWaitSplash()
        {
            InitializeComponent();
            ShowSplash(true);
        }

        public static PleaseWaitSplash Instance
        {
            get
            {
                // The lock ensures that two threads reading Instance at the same moment cannot
                // each create a window.
                lock (m_padlock)
                {
                    if (m_splashInstance == null)
                    {
                        m_splashInstance = new PleaseWaitSplash();
                    }

                    return m_splashInstance;
                }   
            }
        }
        #endregion

        #region Accessor and mutators.
        public string SplashText
        {
            get { return m_szSplashText; }
            set
            {
                m_szSplashText = value;
                // The label updates at once, with no dispatcher call.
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
        #endregion

        #region Event handlers
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Starts the dots animation once the window has loaded.
            AnimateWaitDots.Begin();
        }

        private void LayoutRoot_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marking right presses handled keeps them from reaching anything behind the splash.
            e.Handled = true;
        }
        #endregion

        #region Public methods  
        public void ShowSplash(bool bShow)
        {
            Deployment.Current.Dispatcher.BeginInvoke(() =>
                                                {
                    if (bShow)
                    {
                        this.Show();
                    }
                    else
                    {
                        // Setting DialogResult on a ChildWindow closes it.
                        DialogResult = true;
                    }
                });  
        }
        #endregion

        #region Variables.
        private string m_szSplashText = string.Empty;
        private string m_szWaitText = string.Empty;
        #endregion
    }
}
