/*
 * Draws a custom title bar and resize borders inside a Window and routes mouse input on them to
 * that window. The constructor sets the title, the resizable flag and the minimize button's
 * visibility, reads sizes from the layout, and moves the close button to the left on Mac OS.
 * Assigning ParentWindow wires the drag-move handlers and, if resizable, the drag-resize handlers.
 * The close, minimize and icon handlers act on that same window and do nothing while it is null.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace IxvaBex
{
    public partial class WindowChrome : UserControl
    {
        /// <summary>
        /// Read only when ParentWindow is assigned, so the resizable choice has to be made through
        /// the constructor.
        /// </summary>
        bool m_nResizable;
        Window m_wndParent;

        #region Properties

        /// <summary>
        /// These expose the border width and title bar height defined in the layout, taken from
        /// RightResize and TitleBar after InitializeComponent.
        /// </summary>
        public double ChromeWidth { get; private set; }
        public double TitleBarHeight { get; private set; }
        public Window ParentWindow
        {
            get { return m_wndParent; }
            // Each assignment runs WireUpParentWindow, which adds handlers without removing any
            // added by earlier assignments. Assigning null wires nothing.
            set { m_wndParent = value; WireUpParentWindow(); }
        }
        #endregion

        /// <summary>
        /// The parameterless form has an empty title, no resizing and a hidden minimize button.
        /// </summary>
        public WindowChrome() : this("", false, false) { }
        public WindowChrome(string szTitle, bool bResizable = false, bool bShowMinimize = true)
        {
            InitializeComponent();
            this.lblTitle.Content = szTitle;
            m_nResizable = bResizable;

            // Hide the minimize button if requested
            if (!bShowMinimize)
                btnMinimize.Visibility = System.Windows.Visibility.Collapsed;

            // Setup some handy props
            ChromeWidth = RightResize.Width;
            TitleBarHeight = TitleBar.Height;

            // Display the window buttons on the correct side for the user's OS
            if (Environment.OSVersion.Platform == PlatformID.MacOSX)
            {
                // On Mac OS the close button sits at the left and the title is centred; elsewhere
                // the XAML alignment stays as it is.
                btnClose.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                lblTitle.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            }
        }

        #region Event Handlers
        private void WireUpParentWindow()
        {
            // Only setup drag resize listeners if it's allowed
            if (m_wndParent != null)
            {
                if (m_nResizable)
                {
                    // Setup dragging algorithms
                    RightResize.MouseLeftButtonDown += new MouseButtonEventHandler((s, ea) => m_wndParent.DragResize(WindowResizeEdge.Right));
                    RightResize.Cursor = Cursors.SizeWE;

                    LeftResize.MouseLeftButtonDown += new MouseButtonEventHandler((s, ea) => m_wndParent.DragResize(WindowResizeEdge.Left));
                    LeftResize.Cursor = Cursors.SizeWE;

                    BottomResize.MouseLeftButtonDown += new MouseButtonEventHandler((s, ea) => m_wndParent.DragResize(WindowResizeEdge.Bottom));
                    BottomResize.Cursor = Cursors.SizeNS;

                    LeftBottomResize.MouseLeftButtonDown += new MouseButtonEventHandler((s, ea) => m_wndParent.DragResize(WindowResizeEdge.BottomLeft));
                    LeftBottomResize.Cursor = Cursors.SizeNESW;

                    RightBottomResize.MouseLeftButtonDown += new MouseButtonEventHandler((s, ea) => m_wndParent.DragResize(WindowResizeEdge.BottomRight));
                    RightBottomResize.Cursor = Cursors.SizeNWSE;
                }

                // Dragging the title bar or its label moves the window whether or not resizing is
                // allowed.
                TitleBar.MouseLeftButtonDown += new MouseButtonEventHandler((s, ea) => m_wndParent.DragMove());
                lblTitle.MouseLeftButtonDown += new MouseButtonEventHandler((s, ea) => m_wndParent.DragMove());
            }
        }

        // Handle the mouse hover action of the close button
        private void CloseButton_MouseEnter(Object sender, MouseEventArgs e)
        {
            // A hovered button turns opaque mid grey (141, 141, 141) and goes back to white when
            // the mouse leaves.
            btnClose.Foreground = new SolidColorBrush(Color.FromArgb(255, 141, 141, 141));
        }
        private void CloseButton_MouseLeave(Object sender, MouseEventArgs e)
        {
            btnClose.Foreground = new SolidColorBrush(Colors.White);
        }
        // Handle the clicking of the close button
        private void btnClose_Click(Object sender, RoutedEventArgs e)
        {
            if (m_wndParent != null)
                m_wndParent.Close();
        }
        private void btnMinimize_MouseEnter(Object sender, MouseEventArgs e)
        {
            btnMinimize.Foreground = new SolidColorBrush(Color.FromArgb(255, 141, 141, 141));
        }
        private void btnMinimize_MouseLeave(Object sender, MouseEventArgs e)
        {
            btnMinimize.Foreground = new SolidColorBrush(Colors.White);
        }
        private void btnMinimize_Click(Object sender, RoutedEventArgs e)
        {
            if (m_wndParent != null)
                m_wndParent.WindowState = WindowState.Minimized;
        }
        #endregion

        // Double-clicking the icon attempts to close the window
        private void imgIcon_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A ClickCount of 2 limits this to a double-click; a single click does nothing.
            if (e.ClickCount == 2 && m_wndParent != null)
                m_wndParent.Close();
        }

        private void LayoutRoot_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Click event remaining bubbling is halted to avoid ocntextMenu from window behind Chome
            e.Handled = true;
        }
    }
}
