/*
 * Implements a footswitch control that shows a down image while the left mouse button is pressed
 * and acts on release. In TOGGLE mode each release flips Active, which also sets Value to 1 or 0.
 * In DOUBLE_CLICK_TEMPO mode, a gap of under five seconds between two releases becomes the Tempo,
 * clamped to MinTempo and MaxTempo. That release also sets Active and raises TempoChanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using IxvaBex.Interfaces;
using FenvaVo;

namespace IxvaBex
{
    /// <summary>
    /// A Taldatec footswitch
    /// </summary>
    public partial class PushButton : UserControl, IEldarelControl
    {
        /// <summary>
        /// Type of a button
        /// </summary>
        public enum enumButtonType
        { 
            TOGGLE,
            DOUBLE_CLICK_TEMPO
        }

        #region Private Data

        /// <summary>
        /// Mirrors Active as 0 or 1; the Active setter keeps it in step.
        /// </summary>
        int m_nValue = 0;

        bool m_bMouseDown = false;

        ImageSource imgSrcButtonDown;
        ImageSource imgSrcButtonUp;

        bool m_bActive = false;

        enumButtonType m_enButtonType;

        int m_nTempo;

        /// <summary>
        /// Time of the last release in tempo mode; starting at DateTime.MinValue makes the first
        /// release too far apart to set a tempo.
        /// </summary>
        DateTime m_tClickTime = DateTime.MinValue;

        #endregion

        #region Constructor
        public PushButton()
        {
            // Required to initialize variables
            InitializeComponent();

            // Defaults make this a footswitch parameter with tempo limited to 0 through 10000
            // milliseconds.
            UpdateData = true;
            ParameterID = enParameterMessageID.FOOTSWITCH_VALUE;
            ControlType = ControlTypeEnum.BUTTON;
            WhatsThisContent = "NOT SET";
            MinTempo = 0;
            MaxTempo = 10000;

            // Set the button Images
            imgSrcButtonDown = new System.Windows.Media.Imaging.BitmapImage(new Uri("/IxvaBex;component/Images/FootswitchDownV2.png", UriKind.RelativeOrAbsolute));
            imgSrcButtonUp = new System.Windows.Media.Imaging.BitmapImage(new Uri("/IxvaBex;component/Images/FootswitchUpV2.png", UriKind.RelativeOrAbsolute));

            imgButton.Source = imgSrcButtonUp;
        }
        #endregion Constructor

        #region WPF Control Event Handlers

        private void imgButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Set button down image
            imgButton.Source = imgSrcButtonDown;
        }

        private void imgButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Set button up image
            imgButton.Source = imgSrcButtonUp;

            // Only the release acts on the button type; the press just changes the image.
            switch (m_enButtonType)
            {
                case enumButtonType.TOGGLE:
                    Active = !Active;
                    break;
                case enumButtonType.DOUBLE_CLICK_TEMPO:
                    DateTime tDateTime = DateTime.Now;
                    TimeSpan tTimeSpan = tDateTime - m_tClickTime;
                    // Releases 500 ms apart give a Tempo of 500; gaps of five seconds or more only
                    // restart the timing.
                    if (tTimeSpan.TotalMilliseconds < 5000)
                    {
                        Tempo = Convert.ToInt32(tTimeSpan.TotalMilliseconds);
                        Active = true;

                        // Subscribers receive null event args.
                        if (TempoChanged != null)
                            TempoChanged(this, null);
                    }
                    // Recorded on every release, whether or not a tempo was set, so the next
                    // release measures from this one.
                    m_tClickTime = DateTime.Now;
                    break;
            }
            
        }

        private void menuWhatsThis_Click(object sender, RoutedEventArgs e)
        {
            // Shows WhatsThisContent, which stays NOT SET unless assigned.
            new EducationalInfoWindow(WhatsThisContent, "SWITCH", MessageBoxButton.OK);
        }
        #endregion WPF Control Event Handlers

        #region Properties

        public int Value
        {
            get { return m_nValue; }
            set { m_nValue = value; }
        }

        public bool MouseDown
        {
            get { return m_bMouseDown; }
            set
            {
                m_bMouseDown = value;
                // Capturing keeps mouse events coming to this control while the pointer is outside
                // it, until capture is released.
                if (m_bMouseDown)
                    this.CaptureMouse();
                else
                    this.ReleaseMouseCapture();
            }
        }

        public bool MouseHover
        {
            get;
            set;
        }

        public ControlTypeEnum ControlType
        {
            get;
            set;
        }

        public enParameterMessageID ParameterID
        {
            get;
            set;
        }

        public string ControlName
        {
            get;
            set;
        }

        /// <summary>
        /// Specifies if control updates the amp and refreshes its GUI.
        /// </summary>
        public bool UpdateData
        {
            get;
            set;
        }

        public int MinTempo
        {
            get;
            set;
        }

        public int MaxTempo
        {
            get;
            set;
        }

        public string WhatsThisContent
        {
            get;
            set;
        }

        public event EventHandler TempoChanged;

        public bool Active
        {
            get { return m_bActive; }
            set 
            {
                m_bActive = value;

                // Active = Value = 1, non-Active = Value = 0
                Value = Convert.ToInt32(m_bActive);
            }
        }

        public int Tempo
        {
            get
            { 
                return m_nTempo; 
            }
            set 
            {
                // Out-of-range values are clamped: with the default limits, 12000 becomes 10000
                // and -5 becomes 0.
                if (value > MaxTempo)
                    m_nTempo = MaxTempo;
                else if (value < MinTempo)
                    m_nTempo = MinTempo;
                else
                    m_nTempo = value; 
            }
        }

        /// <summary>
        /// Chooses what a release does; unset, it is TOGGLE, the first enum member.
        /// </summary>
        public enumButtonType ButtonType
        {
            get { return m_enButtonType; }
            set { m_enButtonType = value; }
        }
        #endregion Properties
    }
}
