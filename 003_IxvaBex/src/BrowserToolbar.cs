/*
 * Draws a browser toolbar with Home, Back and Forward buttons that steps through a navigation
 * history kept in the shared WebBrowserData singleton. HistoryIndex is a 1-based position in
 * BrowserHistory, so the current page is BrowserHistory[HistoryIndex - 1]. UpdateNavButtons turns
 * that position into the CanGoBack and CanGoForward flags and picks white or grey arrow images and
 * cursors. The Back and Forward click handlers move the index, set FromHistory and tell
 * App.UI.webFamily to navigate. The hover handlers read the same flags, so they swap arrow images
 * only on a button that is currently enabled.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace IxvaBex
{
    public partial class BrowserToolbar : UserControl
    {
        #region Protected and Private Fields

        /// <summary>
        /// Holds the singleton instance, so the history position and Can flags written here are the
        /// same ones every other WebBrowserData user reads.
        /// </summary>
        private WebBrowserData m_browserData;

        #endregion

        #region Constructor(s)
        public BrowserToolbar()
        {
            InitializeComponent();

            m_browserData = WebBrowserData.Instance;

            UpdateNavButtons();

            // Must come after InitializeComponent, which creates LayoutRoot; this records the
            // height set on LayoutRoot, not a measured size, and it is never refreshed afterwards.
            this.ToolbarHeight = this.LayoutRoot.Height;
        }
        #endregion

        #region Public Properties
        public Double ToolbarHeight { get; private set; }

        #endregion

        #region Private Methods
        /// <summary>
        /// Worked case: with three pages in BrowserHistory and HistoryIndex 2, Back is enabled (2
        /// &gt; 1) and Forward is enabled (2 &lt; 3); at index 3 Forward turns grey because 3 &lt;
        /// 3 is false.
        /// </summary>
        public void UpdateNavButtons()
        {
            // While FromHistory is true the whole method does nothing, and the flags, images and
            // cursors keep whatever they were last set to.
            if (!m_browserData.FromHistory)
            {
                // Update 'Back' availability
                if (m_browserData.HistoryIndex > 1)
                {
                    m_browserData.CanGoBack = true;
                    ImageBrush bgd = new ImageBrush();
                    bgd.ImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri("/IxvaBex;component/Images/BackArrow_White.png", UriKind.RelativeOrAbsolute));
                    btnBack.Background = bgd;
                    btnBack.Cursor = Cursors.Hand;
                }
                else
                {
                    m_browserData.CanGoBack = false;
                    ImageBrush bgd = new ImageBrush();
                    bgd.ImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri("/IxvaBex;component/Images/BackArrow_Grey.png", UriKind.RelativeOrAbsolute));
                    btnBack.Background = bgd;
                    btnBack.Cursor = Cursors.Arrow;
                }

                // Update 'Forward' availability
                if (m_browserData.HistoryIndex < m_browserData.BrowserHistory.Count) // This is zero-indexed, our counter is not
                {
                    m_browserData.CanGoForward = true;
                    ImageBrush bgd = new ImageBrush();
                    bgd.ImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri("/IxvaBex;component/Images/ForwardArrow_White.png", UriKind.RelativeOrAbsolute));
                    btnForward.Background = bgd;
                    btnForward.Cursor = Cursors.Hand;
                }
                else
                {
                    m_browserData.CanGoForward = false;
                    ImageBrush bgd = new ImageBrush();
                    bgd.ImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri("/IxvaBex;component/Images/ForwardArrow_Grey.png", UriKind.RelativeOrAbsolute));
                    btnForward.Background = bgd;
                    btnForward.Cursor = Cursors.Arrow;
                }
            }
        }
        #endregion

        #region Event Handlers

        private void btnHome_Click(object sender, RoutedEventArgs e)
        {
            // Send the WebBrowser back to the community start page
            App.UI.webFamily.Navigate(App.CommunityStartAddress);
        }

        /// <summary>
        /// The guard checks both the index and CanGoBack, so a click is ignored on the first
        /// history entry or while the button is shown as disabled.
        /// </summary>
        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            if (m_browserData.HistoryIndex > 1 && m_browserData.CanGoBack)
            {
                m_browserData.HistoryIndex--;
                m_browserData.FromHistory = true;
                // Because HistoryIndex is 1-based, stepping from 3 to 2 navigates to
                // BrowserHistory[1]; FromHistory is set before Navigate so the change is marked as
                // a history move.
                App.UI.webFamily.Navigate(m_browserData.BrowserHistory[m_browserData.HistoryIndex - 1]);

                UpdateNavButtons();
            }
        }

        private void btnForward_Click(object sender, RoutedEventArgs e)
        {
            // Stops at the last entry: with HistoryIndex equal to BrowserHistory.Count there is no
            // later page to step to.
            if (m_browserData.HistoryIndex < m_browserData.BrowserHistory.Count && m_browserData.CanGoForward)
            {
                m_browserData.HistoryIndex++;
                m_browserData.FromHistory = true;
                App.UI.webFamily.Navigate(m_browserData.BrowserHistory[m_browserData.HistoryIndex - 1]);

                UpdateNavButtons();
            }
        }

        /// <summary>
        /// The Home button swaps between two images on enter and leave and has no availability
        /// check, unlike the arrows.
        /// </summary>
        private void btnHome_MouseEnter(object sender, MouseEventArgs e)
        {
            ImageBrush bgd = new ImageBrush();
            bgd.ImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri("/IxvaBex;component/Images/Home_normal.png", UriKind.RelativeOrAbsolute));
            btnHome.Background = bgd;
        }

        private void btnHome_MouseLeave(object sender, MouseEventArgs e)
        {
            ImageBrush bgd = new ImageBrush();
            bgd.ImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri("/IxvaBex;component/Images/Home_mouseover.png", UriKind.RelativeOrAbsolute));
            btnHome.Background = bgd;
        }

        /// <summary>
        /// A disabled Back arrow ignores hover, so its grey image and Arrow cursor stay as
        /// UpdateNavButtons left them.
        /// </summary>
        private void btnBack_MouseEnter(object sender, MouseEventArgs e)
        {
            if (m_browserData.CanGoBack)
            {
                ImageBrush bgd = new ImageBrush();
                bgd.ImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri("/IxvaBex;component/Images/BackArrow_Grey.png", UriKind.RelativeOrAbsolute));
                btnBack.Background = bgd;
            }
        }

        private void btnBack_MouseLeave(object sender, MouseEventArgs e)
        {
            if (m_browserData.CanGoBack)
            {
                ImageBrush bgd = new ImageBrush();
                bgd.ImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri("/IxvaBex;component/Images/BackArrow_White.png", UriKind.RelativeOrAbsolute));
                btnBack.Background = bgd;
            }
        }

        private void btnForward_MouseEnter(object sender, MouseEventArgs e)
        {
            if (m_browserData.CanGoForward)
            {
                ImageBrush bgd = new ImageBrush();
                bgd.ImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri("/IxvaBex;component/Images/ForwardArrow_Grey.png", UriKind.RelativeOrAbsolute));
                btnForward.Background = bgd;
            }
        }

        private void btnForward_MouseLeave(object sender, MouseEventArgs e)
        {
            if (m_browserData.CanGoForward)
            {
                ImageBrush bgd = new ImageBrush();
                bgd.ImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri("/IxvaBex;component/Images/ForwardArrow_White.png", UriKind.RelativeOrAbsolute));
                btnForward.Background = bgd;
            }
        }

        private void LayoutRoot_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true; // Prevent context menu from opening when user right-clicks the toolbar
        }
        #endregion
    }
}
