/*
 * Top toolbar control that switches between a patch-editing layout and a web-browser layout and
 * shows the current patch name in lblCurrentSound. That label is driven by three setters:
 * CurrentPatch writes the upper-cased name, ManualMode overrides it with a red "MANUAL" or
 * restores the name, and PatchEdited adds or strips a trailing asterisk. Back and forward
 * navigation reads and writes the shared WebBrowserData singleton, with a 1-based HistoryIndex
 * into BrowserHistory. Amp connection changes arrive through an event and are marshalled onto the
 * UI dispatcher before they refresh the settings window and leave manual mode.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace IxvaBex
{
    //***********************************************
    //This class contains the 'Top Toolbar'
    //***********************************************
    public partial class Toolbar : UserControl
    {
        /// <summary>
        /// Taken from LayoutRoot.Height once in the constructor, so it reflects the XAML height at
        /// construction and not later resizes.
        /// </summary>
        public double ToolbarHeight { get; private set; }

        /// <summary>
        /// Shared history singleton; other code appends entries and toggles FromHistory, so this
        /// control sees and changes the same state.
        /// </summary>
        private WebBrowserData m_browserData;

        private bool m_bPatchEdited;
        /// <summary>
        /// The setter only acts when the value actually changes. Setting true appends "*" to the
        /// label unless manual mode is on or the label reads "NEW PATCH". Setting false trims every
        /// trailing asterisk.
        /// </summary>
        public bool PatchEdited
        {
            get { return m_bPatchEdited; }
            set { 
                if (value != m_bPatchEdited)
                {
                    m_bPatchEdited = value;
                    if (m_bPatchEdited)
                    {
                        if (!ManualMode)
                            if (lblCurrentSound.Content.ToString() != "NEW PATCH")
                                if (!lblCurrentSound.Content.ToString()[lblCurrentSound.Content.ToString().Length - 1].Equals("*"))
                                    lblCurrentSound.Content = lblCurrentSound.Content.ToString() + "*";
                    }
                    else
                    {
                        // TrimEnd removes all trailing asterisks, so "LEAD*" and "LEAD**" both
                        // become "LEAD".
                        lblCurrentSound.Content = lblCurrentSound.Content.ToString().TrimEnd('*');
                    }
                }
            }
        }

        private bool m_bManualMode;
        /// <summary>
        /// Unlike PatchEdited, this setter runs every time it is assigned, so clearing manual mode
        /// always rewrites the label. That also drops any edit asterisk.
        /// </summary>
        public bool ManualMode
        {
            get { return m_bManualMode; }
            set
            {
                m_bManualMode = value;
                if (m_bManualMode)
                {
                    // ARGB 255,216,10,46 gives the red used for the manual indicator; leaving
                    // manual mode restores white.
                    lblCurrentSound.Content = "MANUAL";
                    lblCurrentSound.Foreground = 
                        new SolidColorBrush(Color.FromArgb(255, 216, 10, 46));
                }
                else
                {
                    lblCurrentSound.Content = m_currentPatch.PatchName.ToUpper();
                    lblCurrentSound.Foreground = new SolidColorBrush(Colors.White);
                }                
            }
        }

        private FenvaVo.Patch m_currentPatch = new FenvaVo.Patch();
        /// <summary>
        /// The setter writes the name and then clears manual mode, which writes the same
        /// upper-cased name again and also resets the colour to white.
        /// </summary>
        public FenvaVo.Patch CurrentPatch
        {
            get { return m_currentPatch; }
            set
            {
                m_currentPatch = value;
                lblCurrentSound.Content = m_currentPatch.PatchName.ToUpper();
                ManualMode = false;
            }
        }

        public GlobalSettingsWindow settings;
        private Point m_ptSettingsWndPos = new Point(200, 200);
        private Grid m_gridSettingsDisabled = new Grid();

        //Constructor
        public Toolbar()
        {
            // InitializeComponent must run first, because UpdateNavButtons and the height read
            // below use the XAML elements btnBack, btnForward and LayoutRoot.
            InitializeComponent();

            //Store the browser history object so that we can determine what is 
            //navigated when 'back' and 'forward' buttons are clicked.
            m_browserData = WebBrowserData.Instance;
			
			// m_browserData must already be assigned here, since UpdateNavButtons dereferences it.
			UpdateNavButtons();

            ToolbarHeight = LayoutRoot.Height;

            // Subscribes to a singleton's event. The handler is dispatched to the UI thread
            // because the event may be raised off that thread.
            USB.AmpConnection.Instance.AmpConnectedChanged += AmpConnection_AmpConnectedChanged;
        }       


        //Hide and display contents when necessary to prevent from occuring in browser shell.
        public void WebBrowser(bool bIsBrowser)
        {
            // The true branch hides the patch controls and shows Back, Forward and Home. The false
            // branch does the reverse.
            if (bIsBrowser)
            {
                btnAbReturn.Visibility          = System.Windows.Visibility.Collapsed;
                btnAbToggle.Visibility          = System.Windows.Visibility.Collapsed;
                btnNew.Visibility               = System.Windows.Visibility.Collapsed;
                btnSave.Visibility              = System.Windows.Visibility.Collapsed;
                btnSettings.Visibility          = System.Windows.Visibility.Collapsed;
                lblCurrentSound.Visibility      = System.Windows.Visibility.Collapsed;

                //Show browser content
                btnBack.Visibility              = System.Windows.Visibility.Visible;
                btnForward.Visibility           = System.Windows.Visibility.Visible;
                btnHome.Visibility              = System.Windows.Visibility.Visible;
            }
            else
            {
                // The A/B buttons are made visible only while App.UI.ABing is true. Otherwise they
                // keep their current visibility.
                if(App.UI.ABing)
                {
                    btnAbReturn.Visibility = System.Windows.Visibility.Visible;
                    btnAbToggle.Visibility = System.Windows.Visibility.Visible;
                }
                btnNew.Visibility               = System.Windows.Visibility.Visible;
                btnSave.Visibility              = System.Windows.Visibility.Visible;
                btnSettings.Visibility          = System.Windows.Visibility.Visible;
                lblCurrentSound.Visibility      = System.Windows.Visibility.Visible;

                //Hide browser content
                btnBack.Visibility              = System.Windows.Visibility.Collapsed;
                btnForward.Visibility           = System.Windows.Visibility.Collapsed;
                btnHome.Visibility              = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Recomputes the enabled state and images of Back and Forward from HistoryIndex. Example:
        /// with Count 3, index 2 enables both, index 3 enables only Back, and index 1 enables only
        /// Forward. It does nothing while FromHistory is true.
        /// </summary>
        public void UpdateNavButtons()
        {
            if (!m_browserData.FromHistory)
            {
                // HistoryIndex is 1-based, so a value above 1 means an earlier entry exists.
                if (m_browserData.HistoryIndex > 1)
                {
                    m_browserData.CanGoBack = true;
                    var imgBrush = new ImageBrush();
                    imgBrush.ImageSource = new BitmapImage(new Uri("/IxvaBex;component/Images/BackArrow_White.png", UriKind.Relative));
                    btnBack.Background = imgBrush;
                    btnBack.Cursor = Cursors.Hand;
                }
                else
                {
                    m_browserData.CanGoBack = false;
                    var imgBrush = new ImageBrush();
                    imgBrush.ImageSource = new BitmapImage(new Uri("/IxvaBex;component/Images/BackArrow_Grey.png", UriKind.Relative));
                    btnBack.Background = imgBrush;
                    btnBack.Cursor = Cursors.Arrow;
                }

                if (m_browserData.HistoryIndex < m_browserData.BrowserHistory.Count)
                {
                    m_browserData.CanGoForward = true;
                    var imgBrush = new ImageBrush();
                    imgBrush.ImageSource = new BitmapImage(new Uri("/IxvaBex;component/Images/ForwardArrow_White.png", UriKind.Relative));
                    btnForward.Background = imgBrush;
                    btnForward.Cursor = Cursors.Hand;
                }
                else
                {
                    m_browserData.CanGoForward = false;
                    var imgBrush = new ImageBrush();
                    imgBrush.ImageSource = new BitmapImage(new Uri("/IxvaBex;component/Images/ForwardArrow_Grey.png", UriKind.Relative));
                    btnForward.Background = imgBrush;
                    btnForward.Cursor = Cursors.Arrow;
                }
            }
        }

        /// <summary>
        /// Shows the m_gridSettingsDisabled overlay when bEnable is false and collapses it when
        /// true.
        /// </summary>
        public void EnableSettingsWindow(bool bEnable)
        {
            if (bEnable)
            {
                m_gridSettingsDisabled.Visibility = System.Windows.Visibility.Collapsed;                
            }
            else
            {
                m_gridSettingsDisabled.Visibility = System.Windows.Visibility.Visible;
            }
        }

        public void ShowSettingsPopoutWindow()
        {
            // Each call creates a new window and replaces the stored reference. The amp handler
            // below refreshes only the most recent one.
            settings = new GlobalSettingsWindow(GlobalSettingsData.Instance);           
        }

        #region Button Events
        private void btnSettings_Click(object sender, RoutedEventArgs e)
        {
            ShowSettingsPopoutWindow();
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // The field is passed by ref, so the dialog can replace m_currentPatch directly. That
            // bypasses the CurrentPatch setter and its label update.
            new PatchInfoWindow(ref m_currentPatch, false);
        }

        private void btnHome_Click(object sender, RoutedEventArgs e)
        {
            App.UI.webFamily.Navigate(App.CommunityStartAddress);
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            // CanGoBack is also checked because it is only recomputed by UpdateNavButtons, and
            // that method skips while FromHistory is true.
            if ((m_browserData.HistoryIndex > 1) && m_browserData.CanGoBack)
            {
                // The index is decremented first and then converted to 0-based. Example: index 3
                // becomes 2 and navigates to BrowserHistory[1].
                m_browserData.HistoryIndex--;
                // Marks this navigation as coming from history, so the code that records new pages
                // can tell it apart from a fresh visit.
                m_browserData.FromHistory = true;
                App.UI.webFamily.Navigate(m_browserData.BrowserHistory[m_browserData.HistoryIndex - 1]);
                UpdateNavButtons();
            }
        }

        private void btnForward_Click(object sender, RoutedEventArgs e)
        {
            // Count minus index at least 1 is the same as HistoryIndex < Count. Example: Count 3,
            // index 2 becomes 3 and navigates to BrowserHistory[2].
            if (((m_browserData.BrowserHistory.Count - m_browserData.HistoryIndex) >= 1) && m_browserData.CanGoForward)
            {
                m_browserData.HistoryIndex++;
                m_browserData.FromHistory = true;
                App.UI.webFamily.Navigate(m_browserData.BrowserHistory[m_browserData.HistoryIndex - 1]);
                UpdateNavButtons();
            }
        }
        #endregion

        #region Hover Events

        /// <summary>
        /// Each Enter/Leave pair swaps the button background between two images. A new ImageBrush
        /// and BitmapImage are built on every event.
        /// </summary>
        private void btnSettings_MouseEnter(object sender, MouseEventArgs e)
        {
            var imgBrush = new ImageBrush();
            imgBrush.ImageSource = new BitmapImage(new Uri("/IxvaBex;component/Images/CogGrey.png", UriKind.Relative));
            btnSettings.Background = imgBrush;
        }

        private void btnSettings_MouseLeave(object sender, MouseEventArgs e)
        {
            var imgBrush = new ImageBrush();
            imgBrush.ImageSource = new BitmapImage(new Uri("/IxvaBex;component/Images/CogWhite.png", UriKind.Relative));
            btnSettings.Background = imgBrush;
        }

        private void btnNew_MouseEnter(object sender, MouseEventArgs e)
        {
            var imgBrush = new ImageBrush();
            imgBrush.ImageSource = new BitmapImage(new Uri("/IxvaBex;component/Images/New_normal.png", UriKind.Relative));
            btnNew.Background = imgBrush;
        }

        private void btnNew_MouseLeave(object sender, MouseEventArgs e)
        {
            var imgBrush = new ImageBrush();
            imgBrush.ImageSource = new BitmapImage(new Uri("/IxvaBex;component/Images/New_mouseover.png", UriKind.Relative));
            btnNew.Background = imgBrush;
        }

        private void btnSave_MouseEnter(object sender, MouseEventArgs e)
        {
            var imgBrush = new ImageBrush();
            imgBrush.ImageSource = new BitmapImage(new Uri("/IxvaBex;component/Images/Save_normal.png", UriKind.Relative));
            btnSave.Background = imgBrush;
        }

        private void btnSave_MouseLeave(object sender, MouseEventArgs e)
        {
            var imgBrush = new ImageBrush();
            imgBrush.ImageSource = new BitmapImage(new Uri("/IxvaBex;component/Images/Save_mouseover.png", UriKind.Relative));
            btnSave.Background = imgBrush;
        }

        private void btnHome_MouseEnter(object sender, MouseEventArgs e)
        {
            var imgBrush = new ImageBrush();
            imgBrush.ImageSource = new BitmapImage(new Uri("/IxvaBex;component/Images/Home_normal.png", UriKind.Relative));
            btnHome.Background = imgBrush;
        }

        private void btnHome_MouseLeave(object sender, MouseEventArgs e)
        {
            var imgBrush = new ImageBrush();
            imgBrush.ImageSource = new BitmapImage(new Uri("/IxvaBex;component/Images/Home_mouseover.png", UriKind.Relative));
            btnHome.Background = imgBrush;
        }

        private void btnBack_MouseEnter(object sender, MouseEventArgs e)
        {
            // Hover images change only when navigation is possible, so a disabled button keeps its
            // grey image and hand-less cursor.
            if(m_browserData.CanGoBack)
            {
                var imgBrush = new ImageBrush();
                imgBrush.ImageSource = new BitmapImage(new Uri("/IxvaBex;component/Images/BackArrow_Grey.png", UriKind.Relative));
                btnBack.Background = imgBrush;
            }
        }

        private void btnBack_MouseLeave(object sender, MouseEventArgs e)
        {
            if(m_browserData.CanGoBack)
            {
                var imgBrush = new ImageBrush();
                imgBrush.ImageSource = new BitmapImage(new Uri("/IxvaBex;component/Images/BackArrow_White.png", UriKind.Relative));
                btnBack.Background = imgBrush;
            }
        }

        private void btnForward_MouseEnter(object sender, MouseEventArgs e)
        {
            if(m_browserData.CanGoForward)
            {
                var imgBrush = new ImageBrush();
                imgBrush.ImageSource = new BitmapImage(new Uri("/IxvaBex;component/Images/ForwardArrow_Grey.png", UriKind.Relative));
                btnForward.Background = imgBrush;
            }
        }

        private void btnForward_MouseLeave(object sender, MouseEventArgs e)
        {
            if(m_browserData.CanGoForward)
            {
                var imgBrush = new ImageBrush();
                imgBrush.ImageSource = new BitmapImage(new Uri("/IxvaBex;component/Images/ForwardArrow_White.png", UriKind.Relative));
                btnForward.Background = imgBrush;
            }
        }

        private void btnAbReturn_Click(object sender, RoutedEventArgs e)
        {
            // Restores the white image before the A/B return runs; the leave handler reads neither
            // argument, so passing null does not affect it.
            btnAbReturn_MouseLeave(btnAbReturn, null);
            App.UI.A_B_Return(true);
        }

        private void btnAbReturn_MouseEnter(object sender, MouseEventArgs e)
        {
            var imgBrush = new ImageBrush();
            imgBrush.ImageSource = new BitmapImage(new Uri("/IxvaBex;component/Images/A_B_Return_Grey.png", UriKind.Relative));
            btnAbReturn.Background = imgBrush;
        }

        private void btnAbReturn_MouseLeave(object sender, MouseEventArgs e)
        {
            var imgBrush = new ImageBrush();
            imgBrush.ImageSource = new BitmapImage(new Uri("/IxvaBex;component/Images/A_B_Return_White.png", UriKind.Relative));
            btnAbReturn.Background = imgBrush;
        }

        private void btnAbToggle_Click(object sender, RoutedEventArgs e)
        {
            App.UI.A_B_Toggle();
        }

        private void btnAbToggle_MouseEnter(object sender, MouseEventArgs e)
        {
            var imgBrush = new ImageBrush();
            imgBrush.ImageSource = new BitmapImage(new Uri("/IxvaBex;component/Images/A_B_Toggle_Grey.png", UriKind.Relative));
            btnAbToggle.Background = imgBrush;
        }

        private void btnAbToggle_MouseLeave(object sender, MouseEventArgs e)
        {
            var imgBrush = new ImageBrush();
            imgBrush.ImageSource = new BitmapImage(new Uri("/IxvaBex;component/Images/A_B_Toggle_White.png", UriKind.Relative));
            btnAbToggle.Background = imgBrush;
        }
        #endregion

        /// <summary>
        /// Queued with BeginInvoke because it touches UI elements. The settings window is refreshed
        /// only if one has been opened, and then manual mode is cleared.
        /// </summary>
        private void AmpConnection_AmpConnectedChanged(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(() => {
                if (settings != null)
                {
                    settings.RefreshAmpSettingsControls(IxvaBex.USB.AmpConnection.Instance.AmpConnected);
                }
                
                // Clearing manual mode restores the current patch name in white, replacing any
                // "MANUAL" label after a connect or disconnect.
                ManualMode = false;
            });

            
        }
    }
}
