using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using IxvaBex.Utilities;

namespace IxvaBex
{
    public partial class CassetteLibrary : UserControl
    {
        public enum  SortTypes
	    {
            NotSorted,
            A_Bottom,
            Z_Bottom,
            OldestBottom,
            NewestBottom
	    };

        public const int MAX_BLANK_CASSETTES = 5;

        public event EventHandler ItemClicked;
        public event EventHandler ItemDoubleClicked;
        public event EventHandler ItemRightClicked;
        
        public event EventHandler ItemMoveStart;
        public event EventHandler ItemMoveEnd;

        //  Stores whether the entire control can be dragged or not
        private bool m_bMouseDown = false;
        private bool m_bMouseRightDown = false;

        //  Stores the last position that the mouse was in the Y axis the last time 
        //  the mouse was moved
        private double m_dLastYPos;
        private double m_dInitialYPos;
        //  Stores the initial scroll position in the Y axis
        private double m_dInitialScrollVerticalOffset;

        private double m_dLastMouseMovement;

        //  Stores the list of cassettes that are intended to be bound to the list box
        private List<CassetteCase> m_lstCassettes = new List<CassetteCase>();

        //  Stores how fast the scroll will move
        private double m_dVelocity = 0.1;

        //  Stores the Sum of all the pixels with which it has to scroll over time when easing animation loop is active
        private Queue<double> m_qSmoothQueueMovements;

        //  Stores the timer used to embed the easing effect after scrolling when hand is lifted off
        private DispatcherTimer m_tEasingTimer;

        //  Stores the selected item background brush
        private Brush m_brSelectedItemBackground = new SolidColorBrush(Colors.Transparent);

        //  Stores the time limit for a double click in milliseconds
        private double m_dDoubleClickTime = 1000;

        //  Stores the time of the last mouse down event (for determining if it's used to scroll the list) 
        //  and the list of the lote mouse move event.  We can use these to determine whether the mouse was released
        //  and then stopped moving or whether it was a flick and was moving fast
        private DateTime m_dtLastMouseDown = DateTime.Now;
        private DateTime m_dtLastMouseMove = DateTime.Now;

        //  Stores the last item to have been clicked and the time it was clicked - 
        //  used for determining if an item was clicked twice within the specified doubleclick time
        private object m_objlastClickedItem = null;
        private DateTime m_dtLastClick = DateTime.MinValue;


        //  Stores the sorting choice that was last used
        private SortTypes m_enLastSort = SortTypes.NotSorted;

        //  Stores the number of blank cassettes currently in the list
        private int m_nCurrentBlanksCount = 0;

        //  Stores whether the library has been jumped to the bottom on startup
        private bool m_bHasJumpedToBottomOnStartup = false;

        public CassetteLibrary()
        {
            InitializeComponent();
        }

        public int CurrentBlanksCount
        {
            get { return m_nCurrentBlanksCount; }
            set
            {
                // Clamped to 0..MAX_BLANK_CASSETTES, so extra increments or decrements past either
                // end are absorbed.
                if (value < 0)
                {
                    m_nCurrentBlanksCount = 0;
                } else if (value > MAX_BLANK_CASSETTES)
                {
                    m_nCurrentBlanksCount = MAX_BLANK_CASSETTES;
                }
                else
                {
                    m_nCurrentBlanksCount = value;
                }
            }
        }

        public bool HasJumpedToBottomOnStartup
        {
            get { return m_bHasJumpedToBottomOnStartup; }
        }

        public List<CassetteCase> CassetteList
        {
            get { return m_lstCassettes; }
        }

        public double Velocity
        {
            get { return m_dVelocity; }
            set
            {
                // Only values strictly between 0 and 1 are kept. At 0 the remaining amount in
                // StartEasingAnimation would never shrink and its loop would not end.
                if (value > 0 && value < 1)
                {
                    m_dVelocity = value;
                }
            } 
        }

        public bool ShowScrollBars
        {
            get { return (listBox.GetScrollHost().VerticalScrollBarVisibility == ScrollBarVisibility.Visible); }
            set
            {
                if (!value)
                {
                    listBox.GetScrollHost().VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
                    listBox.GetScrollHost().HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
                }
                else
                {
                    listBox.GetScrollHost().VerticalScrollBarVisibility = ScrollBarVisibility.Visible;
                    listBox.GetScrollHost().HorizontalScrollBarVisibility = ScrollBarVisibility.Visible;
                }
            }
        }

        public double DoubleClickTime
        {
            get { return m_dDoubleClickTime; }
            set
            {
                m_dDoubleClickTime = value;
            }
        }

        public void AddCassette(CassetteCase newCassette, bool bRefreshList = true) 
        {
            newCassette.MouseLeftButtonDown += cassette_MouseLeftButtonDown;
            newCassette.MouseLeftButtonUp += cassette_MouseLeftButtonUp;
            newCassette.MouseRightButtonDown += cassette_MouseRightButtonDown;
            newCassette.MouseRightButtonUp += cassette_MouseRightButtonUp;

            newCassette.LostMouseCapture += cassette_LostMouseCapture;

            m_lstCassettes.Add(newCassette);
            
            // A blank is an empty TrackName with a CassetteStyle other than -1. Removal uses the
            // same test.
            if (newCassette.TrackName == "" && newCassette.CassetteStyle != -1)
            {
                ++CurrentBlanksCount;
            }

            if (bRefreshList)
            {
                RefreshItemsList();
            }
        }

        public void InsertCassette(CassetteCase newCassette, int nInsertionInxdex, bool bRefreshList = true)
        {
            newCassette.MouseLeftButtonDown += cassette_MouseLeftButtonDown;
            newCassette.MouseLeftButtonUp += cassette_MouseLeftButtonUp;
            newCassette.MouseRightButtonDown += cassette_MouseRightButtonDown;
            newCassette.MouseRightButtonUp += cassette_MouseRightButtonUp;

            newCassette.LostMouseCapture += cassette_LostMouseCapture;

            m_lstCassettes.Insert(nInsertionInxdex, newCassette);
            
            if (newCassette.TrackName == "" && newCassette.CassetteStyle != -1)
            {
                ++CurrentBlanksCount;
            }

            if (bRefreshList)
            {
                RefreshItemsList();
            }
        }

        private void StartScroll(object sender, double InitialYPos)
        {
            if (ItemMoveStart != null)
            {
                ItemMoveStart((sender as Border).Child, null);
            }

            // Touching the list halts any running momentum. Capturing the mouse keeps move events
            // coming when the pointer leaves the cassette. Losing that capture is what runs
            // StopScroll.
            m_tEasingTimer.Stop();

            (sender as UIElement).CaptureMouse();

            m_bMouseDown = true;
            m_dInitialScrollVerticalOffset = listBox.GetScrollHost().VerticalOffset;
            
            m_dInitialYPos = InitialYPos;
            m_dLastYPos = InitialYPos;
            
            // Reset so a tap after an earlier drag neither flicks with the old delta nor fails the
            // click test.
            m_dLastMouseMovement = 0;
        }

        private void StopScroll(object sender)
        {
            if (ItemMoveEnd != null)
            {
                ItemMoveEnd((sender as Border).Child, null);
            }

            //  check if the mouse is still being moved after being pressed down...if so, start the easing animation
            if ((DateTime.Now - m_dtLastMouseMove).TotalMilliseconds < 300)
            {
                // A release within 300 ms of the last move counts as a flick. The last per-event
                // movement times 10 becomes the momentum. A release after the finger rested does
                // not ease.
                StartEasingAnimation(m_dLastMouseMovement * 10);
            }
            
        }

        /// <summary>
        /// Queues a geometric ease-out. Each tick moves Velocity times what is left, so 100 px at
        /// 0.1 gives 10, 9, 8.1 … until at most 1 px remains, about 45 ticks (roughly 1.5 s at 33
        /// ms). A zero amount queues nothing, and the first tick stops the timer. The queue is
        /// always rebuilt before the timer starts, so Tick never sees it null.
        /// </summary>
        private void StartEasingAnimation(double dAmount)
        {
            double dTotalAmount = Math.Abs(dAmount);
            double dPixelChange;

            // A positive amount becomes negative steps, which lower the vertical offset and move
            // toward the top. PageUp passes +height, and a downward flick gives a positive last
            // movement, so the list keeps following the finger.
            bool bDirectionIsNeg = (dAmount > 0 ? true : false);

            //  Initialise the link queue which contains all the pixel locations to scroll over
            m_qSmoothQueueMovements = new Queue<double>();

            while (dTotalAmount > 0)
            {
                //  Calculate the portion of the total amount to move in each timer tick based on the velocity
                dPixelChange = dTotalAmount * Velocity;

                // Once 1 px or less is left, the loop ends. The last entry queued is 0.
                if (dTotalAmount <= 1)
                {
                    dTotalAmount = 0;
                    dPixelChange = dTotalAmount;
                }
                else
                {
                    dTotalAmount -= dPixelChange;
                }

                if (bDirectionIsNeg)
                {
                    dPixelChange = -dPixelChange;
                }

                m_qSmoothQueueMovements.Enqueue(dPixelChange);
            }

            m_tEasingTimer.Start();
        }

        public void RefreshItemsList()
        {
            // Setting the same list instance again would not change the property, and List raises
            // no change notices. Clearing it first forces the items to be regenerated.
            listBox.ItemsSource = null;
            listBox.UpdateLayout();
            listBox.ItemsSource = m_lstCassettes;
        }

        public void RemoveCassette(CassetteCase cassette, bool bRefreshList = true)
        {
            m_lstCassettes.Remove(cassette);

            if (cassette.TrackName == "" && cassette.CassetteStyle != -1)
            {
                --CurrentBlanksCount;
            }

            if (bRefreshList)
            {
                RefreshItemsList();
            }
        }

        public void RemoveCassette(int nIndex, bool bRefreshList = true)
        {
            // Checked before RemoveAt, since the item is gone afterwards.
            if (m_lstCassettes[nIndex].TrackName == "" && m_lstCassettes[nIndex].CassetteStyle != -1)
            {
                --CurrentBlanksCount;
            }

            m_lstCassettes.RemoveAt(nIndex);

            if (bRefreshList)
            {
                RefreshItemsList();
            }
        }

        public void ClearList(bool bRefreshList = true)
        {
            m_lstCassettes.Clear();
            CurrentBlanksCount = 0;

            if (bRefreshList)
            {
                RefreshItemsList();
            }
        }

        public void PageDown()
        {
            StartEasingAnimation(-listBox.GetScrollHost().ActualHeight);
        }

        public void PageUp()
        {
            StartEasingAnimation(listBox.GetScrollHost().ActualHeight);
        }

        public void JumpToBottom()
        {
            //  Find out the height of each cassette, along with the height of the scroll host and
            //  work out roughly the number of cassettes that can be fitted in the scrollhost
            double dHeightOfEachCassette = m_lstCassettes[0].ActualHeight;
            // Needs at least one cassette, since index 0 is read. Example: cassettes 100 px high
            // in a 400 px host fit 4 per view. Then 20 cassettes make 5 view lengths, and the
            // amount is -(5 × 400) + 400 = -1600 px. The amount is relative to the current offset,
            // so from the top it lands on the last view.
            double dCassettesPerScrollHostHeight = listBox.GetScrollHost().ActualHeight / dHeightOfEachCassette;
            double dScrollHostLengths = m_lstCassettes.Count / dCassettesPerScrollHostHeight;

            //  Start the easing animation effect to jump to the bottom
            StartEasingAnimation(-(dScrollHostLengths * listBox.GetScrollHost().ActualHeight) + listBox.GetScrollHost().ActualHeight);

            m_bHasJumpedToBottomOnStartup = true;
        }

        public void JumpToTop()
        {
            //  Find out the height of each cassette, along with the height of the scroll host and
            //  work out roughly the number of cassettes that can be fitted in the scrollhost
            double dHeightOfEachCassette = m_lstCassettes[0].ActualHeight;
            // Same estimate as JumpToBottom, but with a positive amount, which eases toward the
            // top.
            double dCassettesPerScrollHostHeight = listBox.GetScrollHost().ActualHeight / dHeightOfEachCassette;
            double dScrollHostLengths = m_lstCassettes.Count / dCassettesPerScrollHostHeight;

            //  Start the easing animation effect to jump to the top
            StartEasingAnimation((dScrollHostLengths * listBox.GetScrollHost().ActualHeight) - listBox.GetScrollHost().ActualHeight);
        }

        public void ShowItemAtBottomOfList()
        {  
            if (m_lstCassettes.Count > 0)
            {
                listBox.ScrollIntoView(m_lstCassettes[m_lstCassettes.Count - 1]);
            }
        }

        public void SortListABottom(bool bRefreshList = true)
        {
            m_lstCassettes.Sort(CassetteComparison.CompareCassettesByName_A_Bottom);
            m_enLastSort = SortTypes.A_Bottom;

            if (bRefreshList)
            {
                RefreshItemsList();
            }
        }

        public void SortListZBottom(bool bRefreshList = true)
        {
            m_lstCassettes.Sort(CassetteComparison.CompareCassettesByName_Z_Bottom);
            m_enLastSort = SortTypes.Z_Bottom;

            if (bRefreshList)
            {
                RefreshItemsList();
            }
        }

        public void SortListDateImportedOldestBottom(bool bRefreshList = true)
        {
            m_lstCassettes.Sort(CassetteComparison.CompareCassettesByDateImported_OldestBottom);
            m_enLastSort = SortTypes.OldestBottom;

            if (bRefreshList)
            {
                RefreshItemsList();
            }
        }

        public void SortListDateImportedNewestBottom(bool bRefreshList = true)
        {
            m_lstCassettes.Sort(CassetteComparison.CompareCassettesByDateImported_NewestBottom);
            m_enLastSort = SortTypes.NewestBottom;

            if (bRefreshList)
            {
                RefreshItemsList();
            }
        }

        /// <summary>
        /// Each sort refreshes the list. NotSorted leaves the order as it is.
        /// </summary>
        public void RepeatLastSort()
        {
            switch (m_enLastSort)
            {
                case SortTypes.A_Bottom:
                    SortListABottom();
                    break;

                case SortTypes.Z_Bottom:
                    SortListZBottom();
                    break;

                case SortTypes.OldestBottom:
                    SortListDateImportedOldestBottom();
                    break;

                case SortTypes.NewestBottom:
                    SortListDateImportedNewestBottom();
                    break;

                case SortTypes.NotSorted:
                    break;
            }
        }

        public void SearchAudioLibrary(string szSearchCriteria)
        {
            bool bMatchFound = false;

            foreach (CassetteCase ccCassette in m_lstCassettes)
            { 
                // Only the track name is upper-cased, so criteria must be upper-case to match
                // regardless of case. Only the first match in list order is brought into view.
                if (ccCassette.TrackName.ToUpper().Contains(szSearchCriteria))
                {
                    bMatchFound = true;
                    listBox.ScrollIntoView(ccCassette);
                    break;
                }
            }

            if (!bMatchFound)
            {
                MessageWindow mw = new MessageWindow("No matches have been found within your audio track library", "No Match", MessageBoxButton.OK);
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            //  Easing timer is used to continue scrolling after finger is lifted off
            m_tEasingTimer = new DispatcherTimer();

            // About 30 ticks per second. The timer exists only after Loaded, so scrolling or
            // paging before then would find it null.
            m_tEasingTimer.Interval = new TimeSpan(0, 0, 0, 0, 33);
            m_tEasingTimer.Tick += EasingTimer_Tick;

            //  scroll bars are never shown for the library
            ShowScrollBars = false;
        }

        private void cassette_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Set on press so a quick tap with no movement passes the flick check in StopScroll.
            // With the movement reset to 0, that flick eases by nothing.
            m_dtLastMouseMove = DateTime.Now;
            m_dtLastMouseDown = DateTime.Now;

            StartScroll(sender, e.GetPosition(this).Y);
        }

        private void cassette_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            m_bMouseDown = false;
            (sender as UIElement).ReleaseMouseCapture();


            //  Determine if there was an event raised to say an item was clicked
            DateTime dt = DateTime.Now;
            CassetteCase cassette = sender as CassetteCase;
            bool bIsDoubleClick = (sender == m_objlastClickedItem && dt.Subtract(m_dtLastClick) <= TimeSpan.FromMilliseconds(m_dDoubleClickTime));

            Point p = e.GetPosition(cassette);

            if (p.X > 0 &&  p.X < cassette.ActualWidth &&
                p.Y > 0 &&  p.Y < cassette.ActualHeight)
            {

                // A double-click takes precedence, and a plain click is not raised with it. A
                // click needs a press of at most 300 ms with a last movement under 4 px, so drags
                // and slow holds raise neither. The release must also be inside the cassette's
                // bounds.
                if (bIsDoubleClick)
                {
                    if (ItemDoubleClicked != null)
                    {
                        ItemDoubleClicked(cassette, null);
                    }
                }
                else if ((DateTime.Now - m_dtLastMouseDown).TotalMilliseconds <= 300 && 
                    Math.Abs(m_dLastMouseMovement) < 4 &&  ItemClicked != null)
                {
                    ItemClicked(cassette, null);
                }
            }

            // Recorded even when the release fell outside the cassette, so a second release on the
            // same item can still count as a double-click.
            m_objlastClickedItem = sender;
            m_dtLastClick = dt;
        }

        private void cassette_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            m_bMouseRightDown = true;
        }

        private void cassette_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Raised only when the right press also landed on a cassette, and only if the release
            // is inside its bounds.
            if (m_bMouseRightDown)
            {
                CassetteCase cassette = sender as CassetteCase;
                Point p = e.GetPosition(cassette);

                //  Run the right-click event for the cassette labels
                if (p.X > 0 && p.X < cassette.ActualWidth &&
                p.Y > 0 && p.Y < cassette.ActualHeight)
                {
                    if (ItemRightClicked != null)
                    {
                        ItemRightClicked(cassette, null);                        
                    }
                }
            }

            m_bMouseDown = false;
            m_bMouseRightDown = false;
        }

        private void cassette_LostMouseCapture(object sender, MouseEventArgs e)
        {
            m_bMouseDown = false;
            StopScroll(sender);
        }

        private void listBox_MouseMove(object sender, MouseEventArgs e)
        {
            if (!m_bMouseDown) return;

            m_dtLastMouseMove = DateTime.Now;

            //  Work out how much the y-position of the mouse has moved
            double dNewYPos = e.GetPosition(this).Y;
            // The offset is measured from the press position and the offset at press time, not
            // added up per event, so small errors do not build up during a drag.
            double dPixelChange = dNewYPos - m_dInitialYPos;

            //  Scroll the list by the amount measured
            listBox.GetScrollHost().ScrollToVerticalOffset(m_dInitialScrollVerticalOffset - dPixelChange);

            // Only the latest per-event delta is kept. It drives both the flick strength and the
            // under-4-px test for a click.
            m_dLastMouseMovement = dNewYPos - m_dLastYPos;
            m_dLastYPos = dNewYPos;
        }

        private void EasingTimer_Tick(object sender, EventArgs e)
        {
            //  Stops the easing timer if all easing animation has completed.

            if (m_qSmoothQueueMovements.Count <= 0)
            {
                m_tEasingTimer.Stop(); 
                return; 
            }

            //  Take the amount of pixels to scroll from the link queue and
            //  apply it to the current scroll host's position
            double dNewYPos = listBox.GetScrollHost().VerticalOffset + m_qSmoothQueueMovements.Dequeue();

            //  if the amount applied to the scroll host exceeds the 
            //  beginning, then simply finish the easing animation.
            if (dNewYPos < 0)
            {
                // Only the top is clamped here. Reaching it ends the remaining momentum at once.
                listBox.GetScrollHost().ScrollToVerticalOffset(0);
                m_tEasingTimer.Stop();
                return;
            }
            else 
            {
                listBox.GetScrollHost().ScrollToVerticalOffset(dNewYPos);
            }

        }
    }
}
