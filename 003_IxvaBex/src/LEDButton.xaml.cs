/*
 * A WPF user control that draws an LED or a square button from sets of lit, dark and pressed
 * bitmaps, and changes its state through property setters and left-button clicks. The On setter
 * stores the state and shows the lit or dark image. LEDType decides in the mouse-up handler
 * whether a click toggles the LED, turns it on, cycles it through green, orange and red, or times
 * the gap between clicks to set a flash rate. Flashing uses two DispatcherTimers: the rate timer
 * lights the LED every FlashRate milliseconds and starts the on/off timer, which darkens it again
 * after a fifth of that period. The Loaded handler swaps in the image set for LEDShape, so the
 * shape must be chosen before the control loads.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using FenvaVo;
using IxvaBex.Interfaces;
using System.Windows.Threading;
namespace IxvaBex
{
    public partial class LEDButton : UserControl, IEldarelControl
    {
        //private member variables start with m_
        #region private member variables

        private Int32 m_nValue = 0;
        /// <summary>
        /// Backing field for MouseDown, whose setter also captures or releases the mouse.
        /// </summary>
        private bool m_bMouseDown = false;

        //other image sources
        private ImageSource imgSrcRedLED;
        /// <summary>
        /// Lit images for each colour; the constructor fills them with round LED images, and the
        /// Loaded handler may replace them with square ones.
        /// </summary>
        private ImageSource imgSrcGreenLED;
        private ImageSource imgSrcOrangeLED;
        private ImageSource imgSrcOffLED;
        /// <summary>
        /// Pressed-state images, which the mouse-down handler shows while the left button is held.
        /// </summary>
        private ImageSource imgSrcRedDownLED;
        private ImageSource imgSrcGreenDownLED;
        private ImageSource imgSrcOrangeDownLED;
        /// <summary>
        /// Pressed image shown when the LED is dark, or when it is on while the control is
        /// disabled.
        /// </summary>
        private ImageSource imgSrcOffDownLED;

        /// <summary>
        /// Current on/off state; the flash tick only lights the LED while this is true.
        /// </summary>
        private bool m_bOn = false;
        private bool m_bFlashing = false;
        /// <summary>
        /// Set true by the On setter only when the LED is on and the control is enabled, so the
        /// mouse-down handler shows a dark pressed image for an on but disabled LED.
        /// </summary>
        private bool m_bFlashOn = false;

        /// <summary>
        /// Flash period in milliseconds; the on/off period is 20 percent of it, so the default of
        /// 500 gives 100 ms lit per flash.
        /// </summary>
        private Int32 m_nFlashRate = 500;
        /// <summary>
        /// Upper bound, in milliseconds, on the time between clicks that a CLICK_RATE_FLASH button
        /// accepts as a new flash rate.
        /// </summary>
        private Int32 m_nMaxFlashRate = 10000;


        /// <summary>
        /// LED colour when lit; RED_GREEN shows green when on and red when off instead of the dark
        /// image.
        /// </summary>
        public enum enumLEDColor
        {
            RED,
            GREEN,
            ORANGE,
            RED_GREEN,
        }
        private enumLEDColor m_enLedColor;

        /// <summary>
        /// Click behaviour, chosen in the mouse-up handler: the two STATIC types ignore clicks,
        /// CLICK_TOGGLE flips On, CLICK_ON only sets it, CLICK_SCROLL cycles colours and
        /// CLICK_RATE_FLASH sets FlashRate from the time between clicks.
        /// </summary>
        public enum enumLEDType
        {
            STATIC,
            STATIC_FLASH,
            CLICK_TOGGLE,
            CLICK_ON,
            CLICK_SCROLL,
            CLICK_RATE_FLASH,
        }
        private enumLEDType m_enLedType;

        /// <summary>
        /// Image set chosen by the Loaded handler; RECTANGLE also shows the label text.
        /// </summary>
        public enum enumLEDShape
        {
            ROUND,
            RECTANGLE,
        }
        private enumLEDShape m_enLedShape = enumLEDShape.ROUND;

        /// <summary>
        /// Members are listed in scroll order: ScrollLED moves green to orange, orange to red, and
        /// red back to green.
        /// </summary>
        public enum enumScrollColor
        {
            SCROLL_GREEN = 0,
            SCROLL_ORANGE,
            SCROLL_RED
        }
        /// <summary>
        /// Colour currently shown by a CLICK_SCROLL LED; the pressed image picks from this.
        /// </summary>
        private enumScrollColor m_enScrollColor;
        /// <summary>
        /// Colour that ScrollLED shows when it runs while the LED is off; each step while on stores
        /// the colour it moved away from.
        /// </summary>
        private enumLEDColor m_enLastScrollColor = enumLEDColor.GREEN;

        // Timers
        private DispatcherTimer m_tLedFlashRateTimer;
        /// <summary>
        /// One-shot timer that darkens the LED after each flash; its tick handler stops it, and the
        /// rate timer starts it again.
        /// </summary>
        private DispatcherTimer m_tLedOnOffTimer;

        // Label text
        private string m_szLabel = String.Empty;

        // Time of click
        private DateTime m_tClickTime = DateTime.Now;

        // Have we had a left mouse down while this control is active
        // Differanciates a mouse down only command and a mouse up only command
        private bool m_bLeftMouseDown = false;

        // Green colour
        private Color m_colEffectGreen = new Color();
        #endregion private member variables

        // Monitored public member variables
        #region public monitored member variables

        public Int32 Value
        {
            // Integer mirror of the state: the On setter stores 0 or 1, and a CLICK_SCROLL click
            // stores 1.
            get
            {
                return m_nValue;
            }

            set
            {
                m_nValue = value;
            }
        }

        /// <summary>
        /// Setting true captures the mouse so that button events keep reaching this control while
        /// the pointer is outside it; setting false releases the capture.
        /// </summary>
        public bool MouseDown
        {
            get
            {
                return m_bMouseDown;
            }

            set
            {
                m_bMouseDown = value;

                if (m_bMouseDown)
                {
                    this.CaptureMouse();
                }
                else
                {
                    this.ReleaseMouseCapture();
                }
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


        /// <summary>
        /// The constructor sets this to LED_BUTTON_CON and ControlType to LED_BUTTON.
        /// </summary>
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

        // Should we send data on any change
        public bool UpdateData
        {
            get;
            set;
        }

        public string WhatsThisContent
        {
            get;
            set;
        }

        // True on, false off
        public bool On
        {
            // Setting On updates m_bOn, Value, the LED image and the label colour together.
            get
            {
                return m_bOn;
            }
            set
            {
                // ScrollLED runs before m_bOn is updated, so it still sees the old state: going
                // from off to on restores the stored scroll colour, and going from on advances to
                // the next colour.
                if (m_enLedType == enumLEDType.CLICK_SCROLL)
                {
                    ScrollLED();
                }

                m_bOn = value;
                Value = Convert.ToInt32(m_bOn);

                // A disabled control is drawn dark even when m_bOn is true.
                if (m_bOn && IsEnabled)
                {
                    // Scroll LEDs keep the image ScrollLED has just set, so they skip the colour
                    // switch.
                    if (m_enLedType != enumLEDType.CLICK_SCROLL)
                    {
                        switch (m_enLedColor)
                        {
                            case enumLEDColor.RED:
                                imgButtonLED.Source = imgSrcRedLED;
                                lblName.Foreground = new SolidColorBrush(Colors.Red);
                                break;
                            case enumLEDColor.ORANGE:
                                imgButtonLED.Source = imgSrcOrangeLED;
                                lblName.Foreground = new SolidColorBrush(Colors.Orange);
                                break;
                            case enumLEDColor.GREEN:
                                imgButtonLED.Source = imgSrcGreenLED;
                                lblName.Foreground = new SolidColorBrush(m_colEffectGreen);
                                break;
                            case enumLEDColor.RED_GREEN:
                                imgButtonLED.Source = imgSrcGreenLED;
                                lblName.Foreground = new SolidColorBrush(m_colEffectGreen);
                                break;
                            default:
                                break;
                        }
                    }
                    // Sets m_bFlashOn, which the mouse-down handler checks to choose a lit pressed
                    // image over a dark one.
                    m_bFlashOn = true;
                }
                else
                {
                    // A false value, or a disabled control, resets the label to white and shows
                    // the dark image.
                    m_bFlashOn = false;
                    lblName.Foreground = new SolidColorBrush(Colors.White);
                    // RED_GREEN has no dark state; red marks off.
                    if (m_enLedColor == enumLEDColor.RED_GREEN)
                    {
                        imgButtonLED.Source = imgSrcRedLED;
                    }
                    else
                    {
                        imgButtonLED.Source = imgSrcOffLED;
                    }
                }
            }
        }

        public enumLEDColor LEDColor
        {
            get
            {
                return m_enLedColor;
            }
            set
            {
                m_enLedColor = value;
            }
        }

        public enumLEDType LEDType
        {
            get
            {
                return m_enLedType;
            }
            set
            {
                m_enLedType = value;
            }
        }

        /// <summary>
        /// Starts or stops the rate timer. Its tick only lights the LED while On is also true, so
        /// Flashing on a dark LED shows nothing.
        /// </summary>
        public bool Flashing
        {
            get
            {
                return m_bFlashing;
            }
            set
            {
                // Stopping the rate timer leaves the on/off timer to finish any pending tick, so
                // the LED ends dark.
                m_bFlashing = value;
                if (m_bFlashing)
                {
                    m_tLedFlashRateTimer.Start();
                }
                else
                {
                    m_tLedFlashRateTimer.Stop();
                }
            }
        }

        /// <summary>
        /// Sets both timer periods from one value in milliseconds; for example, 800 gives an 800 ms
        /// flash cycle with the LED lit for 160 ms.
        /// </summary>
        public Int32 FlashRate
        {
            get
            {
                return m_nFlashRate;
            }
            set
            {
                m_nFlashRate = value;
                m_tLedFlashRateTimer.Interval = new TimeSpan(0, 0, 0, 0, m_nFlashRate);
                SetOnOffFlashRateInterval(m_nFlashRate);
            }
        }

        /// <summary>
        /// Only the CLICK_RATE_FLASH click logic reads this; setting it has no other effect.
        /// </summary>
        public Int32 MaxFlashRate
        {
            get
            {
                return m_nMaxFlashRate;
            }
            set
            {
                m_nMaxFlashRate = value;
            }
        }

        /// <summary>
        /// Stores the text and shows it at once in the label, which is visible only on RECTANGLE
        /// buttons.
        /// </summary>
        public string LabelText
        {
            get
            {
                return m_szLabel;
            }
            set
            {
                m_szLabel = value;
                lblName.Content = m_szLabel;
            }
        }

        public enumScrollColor ScrollColor
        {
            get { return m_enScrollColor; }
        }

        /// <summary>
        /// Read once by the Loaded handler; changing it after the control has loaded does not swap
        /// the images.
        /// </summary>
        public enumLEDShape LEDShape
        {
            get
            {
                return m_enLedShape;
            }
            set
            {
                m_enLedShape = value;
            }
        }
        #endregion public monitored member variables

        /// <summary>
        /// The timers are created here, so the Flashing and FlashRate setters, which use them, work
        /// on any constructed control.
        /// </summary>
        public LEDButton()
        {
            // Required to initialize variables
            InitializeComponent();
            UpdateData = true;
            ParameterID = enParameterMessageID.LED_BUTTON_CON;
            ControlType = ControlTypeEnum.LED_BUTTON;
            WhatsThisContent = "NOT SET";


            // Round LED images are loaded here as the default set; the Loaded handler reloads them
            // or replaces them by shape.
            imgSrcRedLED = new BitmapImage(new Uri(@"/IxvaBex;component/Images/Red-Led-OnV2.png", UriKind.Relative));
            imgSrcGreenLED = new BitmapImage(new Uri(@"/IxvaBex;component/Images/Green-Led-OnV2.png", UriKind.Relative));
            imgSrcOrangeLED = new BitmapImage(new Uri(@"/IxvaBex;component/Images/Orange-Led-On.png", UriKind.Relative));
            imgSrcOffLED = new BitmapImage(new Uri(@"/IxvaBex;component/Images/Led-OffV2.png", UriKind.Relative));
            imgSrcRedDownLED = new BitmapImage(new Uri(@"/IxvaBex;component/Images/Red-Led-On-downV2.png", UriKind.Relative));
            imgSrcGreenDownLED = new BitmapImage(new Uri(@"/IxvaBex;component/Images/Green-Led-On-downV2.png", UriKind.Relative));
            imgSrcOrangeDownLED = new BitmapImage(new Uri(@"/IxvaBex;component/Images/Orange-Led-On-down.png", UriKind.Relative));
            imgSrcOffDownLED = new BitmapImage(new Uri(@"/IxvaBex;component/Images/Led-Off-downV2.png", UriKind.Relative));

            // The label starts hidden; only the RECTANGLE branch of the Loaded handler shows it.
            lblName.Visibility = Visibility.Collapsed;
            imgButtonLED.Source = imgSrcOffLED;

            // Opaque green used for the label text whenever the LED shows green.
            m_colEffectGreen.A = 255;
            m_colEffectGreen.R = 85;
            m_colEffectGreen.G = 197;
            m_colEffectGreen.B = 34;

            // On/off timer
            m_tLedOnOffTimer = new DispatcherTimer();
            // The on/off timer must exist before SetOnOffFlashRateInterval runs, because that
            // method writes its Interval.
            m_tLedOnOffTimer.Tick += new EventHandler(ledOnOffTimer_Tick);
            SetOnOffFlashRateInterval(m_nFlashRate);

            // Flash rate timer
            m_tLedFlashRateTimer = new DispatcherTimer();
            m_tLedFlashRateTimer.Tick += new EventHandler(flashRateTimer_Tick);
            // The rate timer gets the default 500 ms period but is not started until Flashing is
            // set to true.
            m_tLedFlashRateTimer.Interval = new TimeSpan(0, 0, 0, 0, m_nFlashRate);
        }

        /// <summary>
        /// Sets the on/off timer period to 20 percent of the flash rate, with a 50 ms fallback for
        /// a rate of zero or less.
        /// </summary>
        private void SetOnOffFlashRateInterval(int nFlashRate)
        {
            // For example, a rate of 500 gives (500 / 100.0) * 20 = 100 ms, and 7 gives 1.4, which
            // Convert.ToInt32 rounds to 1 ms.
            double dNewInterval = (nFlashRate / 100.0) * 20;
            Int32 nInterval = 50;

            // Only a positive result replaces the 50 ms default, so a rate of zero or less never
            // gives a zero or negative period.
            if (dNewInterval > 0.0)
            {
                nInterval = Convert.ToInt32(dNewInterval);
            }
            m_tLedOnOffTimer.Interval = new TimeSpan(0, 0, 0, 0, nInterval);
        }

        // Scroll the LED scroll colour
        private void ScrollLED()
        {
            // When the LED is off, this shows the colour stored in m_enLastScrollColor and does
            // not advance; green is shown the first time.
            if (!On)
            {
                switch (m_enLastScrollColor)
                {
                    case enumLEDColor.RED:
                        imgButtonLED.Source = imgSrcRedLED;
                        lblName.Foreground = new SolidColorBrush(Colors.Red);
                        m_enScrollColor = enumScrollColor.SCROLL_RED;
                        break;
                    case enumLEDColor.ORANGE:
                        imgButtonLED.Source = imgSrcOrangeLED;
                        lblName.Foreground = new SolidColorBrush(Colors.Orange);
                        m_enScrollColor = enumScrollColor.SCROLL_ORANGE;
                        break;
                    case enumLEDColor.GREEN:
                        imgButtonLED.Source = imgSrcGreenLED;
                        lblName.Foreground = new SolidColorBrush(m_colEffectGreen);
                        m_enScrollColor = enumScrollColor.SCROLL_GREEN;
                        break;
                    default:
                        break;
                }
            }
            else
            {
                // When the LED is on, this moves one step around green, orange and red, and stores
                // the colour it moved away from as the one to restore later.
                switch (m_enScrollColor)
                {
                    case enumScrollColor.SCROLL_GREEN:
                        imgButtonLED.Source = imgSrcOrangeLED;
                        lblName.Foreground = new SolidColorBrush(Colors.Orange);
                        m_enScrollColor = enumScrollColor.SCROLL_ORANGE;
                        m_enLastScrollColor = enumLEDColor.GREEN;
                        break;
                    case enumScrollColor.SCROLL_ORANGE:
                        imgButtonLED.Source = imgSrcRedLED;
                        lblName.Foreground = new SolidColorBrush(Colors.Red);
                        m_enScrollColor = enumScrollColor.SCROLL_RED;
                        m_enLastScrollColor = enumLEDColor.ORANGE;
                        break;
                    case enumScrollColor.SCROLL_RED:
                        imgButtonLED.Source = imgSrcGreenLED;
                        lblName.Foreground = new SolidColorBrush(m_colEffectGreen);
                        m_enScrollColor = enumScrollColor.SCROLL_GREEN;
                        m_enLastScrollColor = enumLEDColor.RED;
                        break;
                    default:
                        break;
                }
            }
        }

        // Flash the LED based on the rate timer value
        private void flashRateTimer_Tick(Object sender, EventArgs e)
        {
            // Runs every FlashRate milliseconds and lights the LED, but only while it is both on
            // and flashing.
            if (m_bOn && m_bFlashing)
            {
                // RED_GREEN has no case here, so its image is left as it is on each flash.
                switch (m_enLedColor)
                {
                    case enumLEDColor.RED:
                        imgButtonLED.Source = imgSrcRedLED;
                        lblName.Foreground = new SolidColorBrush(Colors.Red);
                        break;
                    case enumLEDColor.ORANGE:
                        imgButtonLED.Source = imgSrcOrangeLED;
                        lblName.Foreground = new SolidColorBrush(Colors.Orange);
                        break;
                    case enumLEDColor.GREEN:
                        imgButtonLED.Source = imgSrcGreenLED;
                        lblName.Foreground = new SolidColorBrush(m_colEffectGreen);
                        break;

                }
                // Starts the one-shot timer that darkens the LED again after the on/off period.
                m_tLedOnOffTimer.Start();
            }
        }

        // On/Off timer elepsed
        private void ledOnOffTimer_Tick(Object sender, EventArgs e)
        {
            // Stops itself so that each flash goes dark exactly once until the rate timer starts
            // it again.
            m_tLedOnOffTimer.Stop();
            imgButtonLED.Source = imgSrcOffLED;
            lblName.Foreground = new SolidColorBrush(Colors.White);
        }
        #region User/Visual Interaction
        //Left mouse down on the button
        private void imgButtonLED_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // CLICK_RATE_FLASH buttons show no pressed image, and when UpdateData is false no
            // image changes at all.
            if (m_enLedType != enumLEDType.CLICK_RATE_FLASH)
            {
                if (UpdateData == true)
                {
                    // The pressed image follows the state: a dark pressed image when off (red for
                    // RED_GREEN), and the pressed colour when lit.
                    if (!On)
                    {
                        // On down image
                        if (m_enLedColor == enumLEDColor.RED_GREEN)
                        {
                            imgButtonLED.Source = imgSrcRedDownLED;
                        }
                        else
                        {
                            imgButtonLED.Source = imgSrcOffDownLED;
                        }
                        lblName.Foreground = new SolidColorBrush(Colors.White);
                    }
                    else if (m_bFlashOn == false)
                    {
                        imgButtonLED.Source = imgSrcOffDownLED;
                        lblName.Foreground = new SolidColorBrush(Colors.White);
                    }
                    else
                    {
                        // Scroll LEDs press in their current scroll colour, not in LEDColor.
                        if (m_enLedType == enumLEDType.CLICK_SCROLL)
                        {
                            switch (m_enScrollColor)
                            {
                                case enumScrollColor.SCROLL_GREEN:
                                    imgButtonLED.Source = imgSrcGreenDownLED;
                                    lblName.Foreground = new SolidColorBrush(m_colEffectGreen);
                                    break;
                                case enumScrollColor.SCROLL_ORANGE:
                                    imgButtonLED.Source = imgSrcOrangeDownLED;
                                    lblName.Foreground = new SolidColorBrush(Colors.Orange);
                                    break;
                                case enumScrollColor.SCROLL_RED:
                                    imgButtonLED.Source = imgSrcRedDownLED;
                                    lblName.Foreground = new SolidColorBrush(Colors.Red);
                                    break;
                                default:
                                    break;
                            }
                        }
                        else
                        {
                            switch (m_enLedColor)
                            {
                                case enumLEDColor.RED_GREEN:
                                    imgButtonLED.Source = imgSrcGreenDownLED;
                                    lblName.Foreground = new SolidColorBrush(m_colEffectGreen);
                                    break;
                                case enumLEDColor.GREEN:
                                    imgButtonLED.Source = imgSrcGreenDownLED;
                                    lblName.Foreground = new SolidColorBrush(m_colEffectGreen);
                                    break;
                                case enumLEDColor.ORANGE:
                                    imgButtonLED.Source = imgSrcOrangeDownLED;
                                    lblName.Foreground = new SolidColorBrush(Colors.Orange);
                                    break;
                                case enumLEDColor.RED:
                                    imgButtonLED.Source = imgSrcRedDownLED;
                                    lblName.Foreground = new SolidColorBrush(Colors.Red);
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }
            }
            // Set on every left press, even when no image changed; mouse-up only acts after a
            // press that began on this control.
            m_bLeftMouseDown = true;
        }

        // Left mouse up on button
        private void imgButtonLED_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // When UpdateData is false, clicks change neither state nor Value; only the press flag
            // is cleared.
            if (UpdateData == true)
            {
                // A release without a matching press on this control, such as a drag that ends
                // here, is ignored.
                if (m_bLeftMouseDown)
                {
                    switch (m_enLedType)
                    {
                        // Static types ignore clicks; these returns skip the reset at the end of
                        // the method, so m_bLeftMouseDown stays set.
                        case enumLEDType.STATIC:
                            return;
                        case enumLEDType.STATIC_FLASH:
                            return;
                        case enumLEDType.CLICK_TOGGLE:
                            // Goes through the On setter, so the image, the label and Value all
                            // follow the new state.
                            On = !On;
                            Value = Convert.ToInt32(On);
                            break;
                        case enumLEDType.CLICK_ON:
                            On = true;
                            Value = 1;
                            break;
                        // Calls ScrollLED directly without changing On, so a scroll LED that is
                        // off shows its stored colour on each click and does not advance.
                        case enumLEDType.CLICK_SCROLL:
                            ScrollLED();
                            Value = 1;
                            break;
                        case enumLEDType.CLICK_RATE_FLASH:
                            // Time since the previous click, or since construction for the first
                            // click.
                            TimeSpan dtElapsed = DateTime.Now - m_tClickTime;


                            // Gaps at or above MaxFlashRate only restart the timing. For example,
                            // clicks 600 ms apart set FlashRate to 600 and start flashing, while a
                            // 12 s gap with the default maximum of 10000 changes nothing.
                            if (dtElapsed.TotalMilliseconds < MaxFlashRate)
                            {
                                FlashRate = Convert.ToInt32(dtElapsed.TotalMilliseconds);
                                Flashing = true;
                            }

                            // Every release is stored, so the next click is timed from this one.
                            m_tClickTime = DateTime.Now;
                            break;
                        default:
                            break;
                    }
                }
            }
            // Cleared so that the next release counts only after a new press.
            m_bLeftMouseDown = false;
        }
        #endregion User/Visual Interaction

        // Executes when the user control is initialized.
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Replaces all eight image fields by LEDShape; an On setting made before loading keeps
            // its flags but may now show a different image.
            switch (m_enLedShape)
            {
                case enumLEDShape.RECTANGLE:
                    imgSrcRedLED = new BitmapImage(new Uri(@"/IxvaBex;component/Images/red-square-button.png", UriKind.Relative));
                    imgSrcGreenLED = new BitmapImage(new Uri(@"/IxvaBex;component/Images/green-square-button.png", UriKind.Relative));
                    imgSrcOrangeLED = new BitmapImage(new Uri(@"/IxvaBex;component/Images/orange-square-button.png", UriKind.Relative));
                    imgSrcOffLED = new BitmapImage(new Uri(@"/IxvaBex;component/Images/grey-square-button.png", UriKind.Relative));
                    imgSrcRedDownLED = new BitmapImage(new Uri(@"/IxvaBex;component/Images/red-square-button-down.png", UriKind.Relative));
                    imgSrcGreenDownLED = new BitmapImage(new Uri(@"/IxvaBex;component/Images/green-square-button-down.png", UriKind.Relative));
                    imgSrcOrangeDownLED = new BitmapImage(new Uri(@"/IxvaBex;component/Images/orange-square-button-down.png", UriKind.Relative));
                    imgSrcOffDownLED = new BitmapImage(new Uri(@"/IxvaBex;component/Images/grey-square-button-down.png", UriKind.Relative));

                    // Text on rectangle buttons is shown.
                    lblName.Visibility = Visibility.Visible;
                    // The rectangle branch always shows the dark image after loading, whatever On
                    // is set to.
                    imgButtonLED.Source = imgSrcOffLED;
                    break;
                case enumLEDShape.ROUND:
                    // The round branch loads the same images as the constructor and leaves the
                    // current image unchanged.
                    imgSrcRedLED = new BitmapImage(new Uri(@"/IxvaBex;component/Images/Red-Led-OnV2.png", UriKind.Relative));
                    imgSrcGreenLED = new BitmapImage(new Uri(@"/IxvaBex;component/Images/Green-Led-OnV2.png", UriKind.Relative));
                    imgSrcOrangeLED = new BitmapImage(new Uri(@"/IxvaBex;component/Images/Orange-Led-On.png", UriKind.Relative));
                    imgSrcOffLED = new BitmapImage(new Uri(@"/IxvaBex;component/Images/Led-OffV2.png", UriKind.Relative));
                    imgSrcRedDownLED = new BitmapImage(new Uri(@"/IxvaBex;component/Images/Red-Led-On-downV2.png", UriKind.Relative));
                    imgSrcGreenDownLED = new BitmapImage(new Uri(@"/IxvaBex;component/Images/Green-Led-On-downV2.png", UriKind.Relative));
                    imgSrcOrangeDownLED = new BitmapImage(new Uri(@"/IxvaBex;component/Images/Orange-Led-On-down.png", UriKind.Relative));
                    imgSrcOffDownLED = new BitmapImage(new Uri(@"/IxvaBex;component/Images/Led-Off-downV2.png", UriKind.Relative));

                    // Text on round buttons = never.
                    lblName.Visibility = Visibility.Collapsed;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Builds an EducationalInfoWindow from WhatsThisContent, which stays "NOT SET" unless a
        /// caller assigns it.
        /// </summary>
        private void menuWhatsThis_Click(object sender, RoutedEventArgs e)
        {
            EducationalInfoWindow window = new EducationalInfoWindow(WhatsThisContent, "CONTROLS", MessageBoxButton.OK);
        }
    }
}
