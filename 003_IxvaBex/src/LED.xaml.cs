using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml.Serialization;
using FenvaVo;


namespace IxvaBex
{
    public partial class LED : UserControl, Interfaces.IEldarelControl
    {
        #region Members
            private int m_nFlashRate            = 500;
            private int m_nMaxFlashRate         = 10000;
            private int m_nValue                = 0;
            private bool m_bMouseDown           = false;

            // Image Sources
            private ImageSource imgSrcRedLED    = null;
            private ImageSource imgSrcGreenLED  = null;

            private ImageSource imgSrcOrangeLED = null;
            private ImageSource imgSrcOffLED    = null;

            private bool m_bOn                  = false;
            private bool m_bFlashing            = false;
            private bool m_bFlashOn             = false;

            private enumLEDColor m_enLedColor   = enumLEDColor.RED;
            private enumLEDType m_enLedType      = enumLEDType.STATIC;
            private DateTime m_tClickTime       = new DateTime();

            // Timers
            private DispatcherTimer m_tLedOnOffTimer      = null;     // Making the LED flash on/off
            private DispatcherTimer m_tLedFlashRateTimer  = null;     // Triggers each flash at the flash rate
        #endregion

        #region Properties

        public int Value
        {
            get { return m_nValue; }
            set { m_nValue = value; }
        }

        /// <summary>
        /// These properties are required to be on each control type.
        /// This gets set to true on the relevant control when the Mouse is down
        /// </summary>
        public bool MouseDown 
        {
            get { return m_bMouseDown; }
            set
            {
                m_bMouseDown = value;
                // Capturing keeps mouse events coming to this control while the button is held,
                // even after the pointer leaves it.
                if (m_bMouseDown)
                {
                    base.CaptureMouse();
                }
                else
                {
                    base.ReleaseMouseCapture();
                }
            }
        }

        /// <summary>
        /// This gets set to true on the relevant control when the Mouse is hovering
        /// </summary>
        public bool MouseHover
        {
            get;
            set;
        }

        /// <summary>
        /// The control type for identification
        /// </summary>
        public Interfaces.ControlTypeEnum ControlType { get; set; }

        /// <summary>
        /// This is to identify the parameter of the amp that this control relates to
        /// </summary>
        public enParameterMessageID ParameterID { get; set; }

        /// <summary>
        /// The name of the control for identification purposes
        /// </summary>
        public string ControlName { get; set; }

        /// <summary>
        /// This is used to stop any messages being sent to the amp as we are just updating the controls UI based on a message from the amp
        /// </summary>
        public bool UpdateData { get; set; }

        public bool On
        {
            get { return m_bOn; }
            set 
            { 
                m_bOn = value;
                SetCorrectImage();
            }
        }

        public enumLEDColor LEDColor
        {
            get { return m_enLedColor; }
            set 
            { 
                m_enLedColor = value;
                SetCorrectImage();
            }
        }

        public enumLEDType LEDType
        {
            get { return m_enLedType; }
            set { m_enLedType = value; }
        }

        public bool Flashing
        {
            get { return m_bFlashing; }
            set
            {
                m_bFlashing = value;

                if (m_bFlashing)
                {
                    m_tLedFlashRateTimer.Start();
                }
                else
                {
                    m_tLedFlashRateTimer.Stop();
                    m_tLedOnOffTimer.Stop();
                    imgLED.Visibility = Visibility.Visible;
                }

            }
        }

        /// <summary>
        /// In milliseconds, the length of one full on/off cycle.
        /// </summary>
        public int FlashRate
        {
            get { return m_nFlashRate; }
            set
            {
                // Ticks at half the rate, because each tick flips visibility once and a full cycle
                // takes two ticks. For example, 500 gives a tick every 250 ms and a 500 ms cycle.
                m_nFlashRate = value;

                // Set the interval of the LED flashing timer
                m_tLedFlashRateTimer.Interval = new TimeSpan(0, 0, 0, 0, m_nFlashRate / 2);

                // Set the On and Off timer interval
                SetOnOffFlashRateInterval(m_nFlashRate);

            }
        }

        public int MaxFlashRate
        {
            get { return m_nMaxFlashRate; }
            set { m_nMaxFlashRate = value; }
        }
        #endregion

        #region Construction
        public LED()
        {
            InitializeComponent();

            // Initialise Members

            // Set the control type
            this.UpdateData = true;     // not causing message sends to the amp
            this.ParameterID = enParameterMessageID.MasterVol;
            this.ControlType = Interfaces.ControlTypeEnum.LED;

            // Create the LED images
            imgSrcRedLED = new BitmapImage(new Uri("/IxvaBex;component/Images/LED_RED.png", UriKind.Relative));
            imgSrcGreenLED = new BitmapImage(new Uri("/IxvaBex;component/Images/LED_GREEN.png", UriKind.Relative));
            imgSrcOrangeLED = new BitmapImage(new Uri("/IxvaBex;component/Images/OrangeLED.png", UriKind.Relative));
            imgSrcOffLED = new BitmapImage(new Uri("/IxvaBex;component/Images/LED_OFF.png", UriKind.Relative));

            // Set correct LED image
            imgLED.Source = imgSrcOffLED;

            // Timers
            m_tLedOnOffTimer = new DispatcherTimer();
            m_tLedOnOffTimer.Tick += new EventHandler(ledOnOffTimer_Tick);

            // Set LED on/off time interval
            SetOnOffFlashRateInterval(m_nFlashRate);

            m_tLedFlashRateTimer = new DispatcherTimer();
            m_tLedFlashRateTimer.Tick += new EventHandler(flashRateTimer_Tick);
            // Starts at the full 500 ms. Setting FlashRate changes it to half the rate.
            m_tLedFlashRateTimer.Interval = new TimeSpan(0, 0, 0, 0, m_nFlashRate);

        }

        private void SetOnOffFlashRateInterval(int nFlashRate)
        {
            // The on/off delay is 20% of the flash rate, so 500 gives 100 ms and 1200 gives 240
            // ms. A rate of zero or less falls back to 50 ms.
            double dNewInterval = ((nFlashRate / 100D) * 20D);
            int nInterval = 50;

            if (dNewInterval > 0)
            {
                nInterval = System.Convert.ToInt32(dNewInterval);
            }

            m_tLedOnOffTimer.Interval = new TimeSpan(0, 0, 0, 0, nInterval);
        
        }

        #endregion

        private void imgLED_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            switch(m_enLedType)
            {
                case enumLEDType.STATIC:
                case enumLEDType.STATIC_FLASH:
                    // ignore clicks, ie dont do anything

                    break;
                case enumLEDType.CLICK_TOGGLE:

                    On = !On;
                    // Value mirrors the toggle state: 1 when on, 0 when off.
                    Value = System.Convert.ToInt32(On);
                    break;

                case enumLEDType.CLICK_RATE_FLASH:
                    {
                        // Get the time since last click. On the first click m_tClickTime still
                        // holds DateTime's default value, so the span is far above MaxFlashRate
                        // and only the click time is recorded.
                        TimeSpan dtSpan = DateTime.Now - m_tClickTime;

                        // Calculate flash rate
                        if(dtSpan.TotalMilliseconds < MaxFlashRate)
                        {
                            // The gap between two taps becomes the flash rate. Taps 800 ms apart
                            // give a 400 ms tick and a 160 ms toggle delay. A gap of MaxFlashRate
                            // or more leaves the rate unchanged.
                            FlashRate = System.Convert.ToInt32(dtSpan.TotalMilliseconds);
                            // This does not set On, and nothing shows until On is true.
                            Flashing = true;
                        }
                    }

                    // Recorded after every click, so each rate comes from the latest pair of taps.
                    m_tClickTime = DateTime.Now;

                    break;
            }
        }

        /// <summary>
        /// This timer will calculate when to turn the LED off when flashing depending on its flashrate
        /// </summary>
        private void flashRateTimer_Tick(object sender, EventArgs e)
        {
            // Only STATIC_FLASH and CLICK_RATE_FLASH LEDs flash, and only while On is true. Each
            // tick arms the one-shot on/off timer, so visibility flips once per tick, a fifth of
            // the rate later.
            if(m_bOn && m_bFlashing && m_enLedType != enumLEDType.STATIC && m_enLedType != enumLEDType.CLICK_TOGGLE)
            {
                m_tLedOnOffTimer.Start();
            }
        }


        /// <summary>
        /// This timer will calculate the Led flashing on and off and is directly related to its flash rate
        /// </summary>
        private void ledOnOffTimer_Tick(object sender, EventArgs e)
        {
            // Stopped first so each Start from flashRateTimer_Tick gives one toggle only. Its
            // interval (20% of the rate) is shorter than the flash rate timer's (50%), so it has
            // fired before the next Start.
            m_tLedOnOffTimer.Stop();

            // If this led is On flash the LED by changing its visibility
            if (imgLED.Visibility == Visibility.Visible)
            {
                // Collapsing imgLED uncovers imgOffLED beneath it in the grid. While collapsed,
                // imgLED takes no clicks.
                imgLED.Visibility = Visibility.Collapsed;
            }
            else
            {
                imgLED.Visibility = Visibility.Visible;
            }

        }

        /// <summary>
        /// Runs whenever On or LEDColor changes. While off, the off image shows whatever the colour
        /// is.
        /// </summary>
        private void SetCorrectImage()
        {
            // If Led is on show correct colour LED //
            if (m_bOn)
            {
                switch (m_enLedColor)
                {
                    case enumLEDColor.RED:
                        imgLED.Source = imgSrcRedLED;
                        break;
                    case enumLEDColor.ORANGE:
                        imgLED.Source = imgSrcOrangeLED;
                        break;
                    case enumLEDColor.GREEN:
                        imgLED.Source = imgSrcGreenLED;
                        break;
                }
                m_bFlashOn = true;
            }
            else // Show off image
            {
                m_bFlashOn = false;
                imgLED.Source = imgSrcOffLED;
                imgLED.Visibility = Visibility.Visible;
            }
        }

        #region Enums
        public enum enumLEDColor
        {
            RED,
            GREEN,
            ORANGE
        }

        /// <summary>
        /// STATIC ignores clicks and never flashes. STATIC_FLASH ignores clicks but can flash.
        /// CLICK_TOGGLE flips On on each click. CLICK_RATE_FLASH takes its flash rate from tap
        /// timing.
        /// </summary>
        public enum enumLEDType
        {
            STATIC,
            STATIC_FLASH,
            CLICK_TOGGLE,
            CLICK_RATE_FLASH,
        }
        #endregion
    }
}
