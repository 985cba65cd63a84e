/*
 * Implements an on-screen rotary control that holds an integer value and turns its knob image to
 * match. Setting Value clamps it to the range for the ControlType, turns stepped types into a
 * position index, redraws through UpdateDisplay and clears the mismatch highlight. Setting
 * InterpolationTargetValue starts a DispatcherTimer whose ticks move Value towards the target in
 * steps of 8, and the Value setter stops that timer once the target is reached. KnobType picks the
 * images and rotation centre, using the brushes and transform built in the constructor. Mouse
 * handlers capture the mouse and record a drag start point shared by every Knob.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using IxvaBex.Interfaces;
using FenvaVo;
using IxvaBex.Utilities;
using System.Windows.Threading;
using IxvaBex.SplashScreens;
using System.Resources;
using Silverlight.Controls.ToolTips;
using Silverlight.Controls.ToolTips.Animations;

namespace IxvaBex
{
    //
    // Knob object used on screen
    //      Virtually all on-screen control widgets implement IEldarelControl, though not all use the base Knob behaviour
    //      
    //      This can be bound to a channel and parameter to control and highlight knob movements and also track mismatches
    //      between GUI and amp values
    //

    public partial class Knob : UserControl, IEldarelControl
    {
        /// <summary>
        /// Upper bound for plain KNOB values; UpdateDisplay maps 0..127 onto a 300 degree sweep.
        /// </summary>
        public const double MAX_VALUE = 127.0;
        private int m_nSteps = -1;

        /// <summary>
        /// Amount Value moves per timer tick while interpolating; a remaining difference of this
        /// size or less is closed in one tick.
        /// </summary>
        private int m_nInterpolationStep = 8;
        /// <summary>
        /// Total duration in milliseconds, divided over the ticks when InterpolationTargetValue
        /// normalises the interval.
        /// </summary>
        private double m_dInterpolationTime = 500.0;     // in mS 

        /// <summary>
        /// Rotation centre of the knob image for FRONT_PANEL knobs, applied to m_RotateTransform by
        /// the KnobType setter; the EFFECT and BRIANS_BENCH pairs below are used the same way.
        /// </summary>
        public const double FRONT_PANEL_CENTER_X = 27.0;
        public const double FRONT_PANEL_CENTER_Y = 27.0;
        public const double EFFECT_CENTER_X = 19.0;
        public const double EFFECT_CENTER_Y = 19.0;
        public const double BRIANS_BENCH_CENTER_X = 34.0;
        public const double BRIANS_BENCH_CENTER_Y = 34.0;
        
        public const int LARGE_WHEEL_STEP = 13;
        public const int SMALL_WHEEL_STEP = 1;

        /// <summary>
        /// Stepped knob values: position n has value -4 + 12n, so the six positions 0..5 are -4, 8,
        /// 20, 32, 44 and 56.
        /// </summary>
        public const int STEP_START_VALUE = -4;
        public const int STEP_DIFF_VALUE = 12;
        /// <summary>
        /// Angle of position 0; each further position adds STEP_ANGLE, so position 5 sits at about
        /// -17.44 degrees.
        /// </summary>
        private const double STEP_0_ANGLE = -164.1731;
        private const double STEP_ANGLE =  29.3464;

        /// <summary>
        /// FX type knob values: position n has value 28 + 32n, so the four positions 0..3 are 28,
        /// 60, 92 and 124.
        /// </summary>
        public const int FX_TYPE_STEP_START_VALUE = 28;
        public const int FX_TYPE_STEP_DIFF_VALUE = 32;
        /// <summary>
        /// Angle of FX position 0; position 3 sits at -83.8583 + 3 × 75.5905 = 142.9132 degrees.
        /// </summary>
        private const double FX_TYPE_STEP_0_ANGLE = -83.8583;
        private const double FX_TYPE_STEP_ANGLE = 75.5905;
        

        /// <summary>
        /// Shows the knob's value near the pointer; with DisplayTime set to Forever it stays open
        /// until MouseDown is cleared.
        /// </summary>
        public Silverlight.Controls.ToolTips.ToolTip tooltip = new Silverlight.Controls.ToolTips.ToolTip();

        private int m_nValue;
        /// <summary>
        /// False until the first Value assignment, so the first assignment is applied and drawn
        /// even when it equals the default 0.
        /// </summary>
        private bool m_bValueSet;
        private bool m_bMouseDown;
        public Knob.KnobTypes m_enKnobType;
        /// <summary>
        /// Position index for stepped knobs (0..5 or 0..3); UpdateDisplay receives this instead of
        /// the raw value for those types.
        /// </summary>
        private int m_nSteppedValue;
        private bool m_bMismatch;

        /// <summary>
        /// Fill for the knob face while values agree; its image is set only by the KnobType setter.
        /// </summary>
        private ImageBrush imgBrMatch;
        private ImageBrush imgBrEffectBackground;
        private ImageBrush imgBrMismatch;


        /// <summary>
        /// Also assigned as ellKnob.RenderTransform, so changing Angle or the centre rotates the
        /// knob on screen without any further assignment.
        /// </summary>
        private RotateTransform m_RotateTransform;
        /// <summary>
        /// Static, so every Knob instance reads and writes the same drag start point.
        /// </summary>
        private static Point m_ptMouseStartPos;

        public enum KnobTypes
        {
            FRONT_PANEL,
            EFFECT,
            BRIANS_BENCH
        }

        /// <summary>
        /// Setting true captures the mouse so later mouse events keep reaching this control during
        /// a drag; the value tooltip opens only for plain KNOB controls. Setting false releases
        /// capture and closes the tooltip for every type.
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

                    if (this.ControlType == ControlTypeEnum.KNOB)
                    {
                        tooltip.IsOpen = true;
                    }
                }
                else
                {
                    this.ReleaseMouseCapture();
                    tooltip.IsOpen = false;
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

        public enParameterMessageID ParameterID
        {
            get;
            set;
        }

        public String ControlName
        {
            get;
            set;
        }

        public bool UpdateData
        {
            get;
            set;
        }

        public bool Interpolating
        {
            get;
            set;
        }

        public String WhatsThisContent
        {
            get;
            set;
        }

        /// <summary>
        /// Swaps the image sources of the existing brushes rather than the brushes themselves, so
        /// whichever brush currently fills ellKnob updates at once.
        /// </summary>
        public Knob.KnobTypes KnobType
        {
            get
            {
                return this.m_enKnobType;
            }
            set
            {
                m_enKnobType = value;

                if (m_enKnobType == KnobTypes.FRONT_PANEL)
                {
                    imgBrMatch.ImageSource = new BitmapImage(new Uri("/IxvaBex;component/Images/KnobTopAlpha.png", UriKind.Relative));
                    imgBrMismatch.ImageSource = new BitmapImage(new Uri("/IxvaBex;component/Images/KnobTopMismatch.png", UriKind.Relative));
                    m_RotateTransform.CenterX = FRONT_PANEL_CENTER_X;
                    m_RotateTransform.CenterY = FRONT_PANEL_CENTER_Y;
                    this.LayoutRoot.Background = null;
                }

                else if(m_enKnobType == KnobTypes.EFFECT)
                {
                    imgBrMatch.ImageSource = new BitmapImage(new Uri("/IxvaBex;component/Images/EffectKnobMarkerV3.png", UriKind.Relative));
                    imgBrMismatch.ImageSource = new BitmapImage(new Uri("/IxvaBex;component/Images/EffectKnobMismatch.png", UriKind.Relative));
                    m_RotateTransform.CenterX = EFFECT_CENTER_X;
                    m_RotateTransform.CenterY = EFFECT_CENTER_Y;
                    this.LayoutRoot.Background = imgBrEffectBackground;
                }
                else if(m_enKnobType == KnobTypes.BRIANS_BENCH)
                {
                    imgBrMatch.ImageSource = new BitmapImage(new Uri("/IxvaBex;component/Images/KnobTopAlpha.png", UriKind.Relative));
                    // Both brushes get the same image here, so Mismatch changes nothing visible on
                    // this type.
                    imgBrMismatch.ImageSource = new BitmapImage(new Uri("/IxvaBex;component/Images/KnobTopAlpha.png", UriKind.Relative));
                    m_RotateTransform.CenterX = BRIANS_BENCH_CENTER_X;
                    m_RotateTransform.CenterY = BRIANS_BENCH_CENTER_Y;
                    this.LayoutRoot.Background = null;
                }
                
            }
        }

        /// <summary>
        /// True for both stepped types; plain KNOB controls are continuous.
        /// </summary>
        public bool IsStepped
        {
            get
            {
                return (this.ControlType == ControlTypeEnum.STEPPED_KNOB || this.ControlType == ControlTypeEnum.FX_TYPE_STEPPED_KNOB);
            }
        }

        /// <summary>
        /// Holds the clamped value; after each accepted change it redraws, refreshes the tooltip
        /// text and clears Mismatch.
        /// </summary>
        public int Value
        {
            get
            {
                return m_nValue;
            }
            set
            {


                // Once a value has been set, setting the current value returns early: nothing is
                // redrawn and Mismatch is not cleared.
                if (value != m_nValue || !m_bValueSet)
                {
                    m_bValueSet = true;
                    switch (this.ControlType)
                    {
                        case ControlTypeEnum.STEPPED_KNOB:
                            {
                                // Clamps to -4..56. Out-of-range values also set the position
                                // here, but the band checks below recompute it for every value.
                                if (value > STEP_START_VALUE + 5 * STEP_DIFF_VALUE)
                                {
                                    m_nValue = STEP_START_VALUE + 5 * STEP_DIFF_VALUE;
                                    m_nSteppedValue = 5;
                                }
                                else if (value < STEP_START_VALUE)
                                {
                                    m_nValue = STEP_START_VALUE;
                                    m_nSteppedValue = 0;
                                }
                                else
                                {
                                    m_nValue = value;
                                }

                                // Each position covers the values above the previous position's
                                // value up to its own, e.g. 30 falls in 21..32 and gives position
                                // 3, drawn at -164.1731 + 3 × 29.3464 = -76.1339 degrees.
                                if (m_nValue > STEP_START_VALUE + 4 * STEP_DIFF_VALUE)
                                {
                                    m_nSteppedValue = 5;
                                }
                                else if (m_nValue > STEP_START_VALUE + 3 * STEP_DIFF_VALUE)
                                {
                                    m_nSteppedValue = 4;
                                }
                                else if (m_nValue > STEP_START_VALUE + 2 * STEP_DIFF_VALUE)
                                {
                                    m_nSteppedValue = 3;
                                }
                                else if (m_nValue > STEP_START_VALUE + STEP_DIFF_VALUE)
                                {
                                    m_nSteppedValue = 2;
                                }
                                else if (m_nValue > STEP_START_VALUE)
                                {
                                    m_nSteppedValue = 1;
                                }
                                else
                                {
                                    m_nSteppedValue = 0;
                                }

                                UpdateDisplay(m_nSteppedValue);

                                break;
                            }
                        case ControlTypeEnum.FX_TYPE_STEPPED_KNOB:
                            {
                                // Clamps to 28..124; the bands then give 1 for 29..60, 2 for
                                // 61..92 and 3 for 93..124, e.g. 70 gives 2.
                                if (value > FX_TYPE_STEP_START_VALUE + 3 * FX_TYPE_STEP_DIFF_VALUE)
                                {
                                    m_nValue = FX_TYPE_STEP_START_VALUE + 3 * FX_TYPE_STEP_DIFF_VALUE;
                                    m_nSteppedValue = 3;
                                }
                                else if (value < FX_TYPE_STEP_START_VALUE)
                                {
                                    m_nValue = FX_TYPE_STEP_START_VALUE;
                                    m_nSteppedValue = 0;
                                }
                                else
                                {
                                    m_nValue = value;
                                }

                                if (m_nValue > FX_TYPE_STEP_START_VALUE + 2 * FX_TYPE_STEP_DIFF_VALUE)
                                {
                                    m_nSteppedValue = 3;
                                }
                                else if (m_nValue > FX_TYPE_STEP_START_VALUE + FX_TYPE_STEP_DIFF_VALUE)
                                {
                                    m_nSteppedValue = 2;
                                }
                                else if (m_nValue > FX_TYPE_STEP_START_VALUE)
                                {
                                    m_nSteppedValue = 1;
                                }
                                else
                                {
                                    m_nSteppedValue = 0;
                                }

                                UpdateDisplay(m_nSteppedValue);

                                break;
                            }
                        case ControlTypeEnum.KNOB:
                            {
                                // Plain knobs clamp to 0..127.
                                if (value > MAX_VALUE)
                                {
                                    m_nValue = (int)MAX_VALUE;
                                }
                                else if (value < 0)
                                {
                                    m_nValue = 0;
                                }
                                else
                                {
                                    m_nValue = value;
                                }

                                // make sure we release timer 
                                if (!Interpolating)
                                {
                                    if (m_tInterpolationTimer.IsEnabled)
                                    {
                                        m_tInterpolationTimer.Stop();
                                        this.Interpolating = false;
                                    }
                                }
                                else if (m_nValue == m_nInterpolationTargetValue)
                                {
                                    m_tInterpolationTimer.Stop();
                                    this.Interpolating = false;
                                }

                                UpdateDisplay(m_nValue);

                                break;
                            }
                        default: break;
                    }

                    // Tooltip text derived from the clamped value with MAX_VALUE as the scale.
                    tooltip.Content = TaldatecConverters.Value_0to10(m_nValue, Knob.MAX_VALUE, 1).ToString();
                    // Every accepted change clears the mismatch highlight, so a caller that still
                    // sees a difference must set Mismatch again after setting Value.
                    Mismatch = false;
                }
            }

        }

        private int m_nInterpolationTargetValue;
        /// <summary>
        /// Defaults to false, and then the timer keeps its current interval, 10 ms from the
        /// constructor.
        /// </summary>
        private bool m_bNormaliseAnimationTime;
        /// <summary>
        /// Starts moving Value towards the new target on the timer; each tick then changes Value by
        /// up to m_nInterpolationStep.
        /// </summary>
        public int InterpolationTargetValue
        {
            get
            {
                return m_nInterpolationTargetValue;
            }
            set
            {
                m_nInterpolationTargetValue = value;

                if (m_bNormaliseAnimationTime)
                {
                    double dInterpolationTime = 0;

                    // When normalising, the 500 ms total is split over the number of steps: a
                    // distance of 64 gives 8 steps and a 62 ms interval, a distance of 1 gives
                    // 0.125 steps and 4000 ms, and a distance of 0 starts nothing.
                    double dDiff = Math.Abs(m_nInterpolationTargetValue - this.Value);
                    double dIterations = dDiff / m_nInterpolationStep;

                    if (dIterations > 0)
                    {
                        this.Interpolating = true;
                        dInterpolationTime = m_dInterpolationTime / dIterations;
                        m_tInterpolationTimer.Interval = new TimeSpan(0, 0, 0, 0, (int)dInterpolationTime);
                        m_tInterpolationTimer.Start();
                    }
                }
                else
                {
                    // Starts the timer even when the target equals Value; the first tick then
                    // finds no difference and stops it.
                    this.Interpolating = true;
                    m_tInterpolationTimer.Start();
                }
            }
        }

        /// <summary>
        /// Reading gives the current position index; writing maps a position to its value, e.g.
        /// position 2 on a STEPPED_KNOB gives 20, and passes it through Value so clamping and
        /// redraw apply. Plain KNOB controls ignore writes.
        /// </summary>
        public int StepValue
        {
            get
            {
                return m_nSteppedValue;
            }
            set
            {
                switch (this.ControlType)
                {
                    case ControlTypeEnum.STEPPED_KNOB: this.Value = STEP_START_VALUE + value * STEP_DIFF_VALUE; break;
                    case ControlTypeEnum.FX_TYPE_STEPPED_KNOB: this.Value = FX_TYPE_STEP_START_VALUE + value * FX_TYPE_STEP_DIFF_VALUE; break;
                }
                
            }
        }


        public Point MouseStartPos
        {
            get
            {
                return m_ptMouseStartPos;
            }
            set
            {
                m_ptMouseStartPos = value;
            }
        }

        public int NumSteps
        {
            get
            {
                return m_nSteps;
            }
            set
            {
                m_nSteps = value;
            }
        }


        /// <summary>
        /// Switches the knob face between the match and mismatch brushes; Value clears it on each
        /// accepted change.
        /// </summary>
        public bool Mismatch
        {
            get
            {
                return m_bMismatch;
            }
            set
            {
                m_bMismatch = value;

                if (m_bMismatch)
                {
                    this.ellKnob.Fill = imgBrMismatch;
                }
                else
                {
                    this.ellKnob.Fill = imgBrMatch;
                }
            }
        }






        /// <summary>
        /// Builds the brushes, rotation and tooltip, then the interpolation timer; the knob starts
        /// as a plain KNOB at -150 degrees, the angle UpdateDisplay gives for 0.
        /// </summary>
        public Knob()
        {
            InitializeComponent();
            this.ControlType = ControlTypeEnum.KNOB;
            this.WhatsThisContent = "NOT SET";

            imgBrMatch = new ImageBrush();
            imgBrEffectBackground = new ImageBrush();
            imgBrEffectBackground.ImageSource = new BitmapImage(new Uri("/IxvaBex;component/Images/EffectKnob0-10V3.png", UriKind.Relative));
            this.m_RotateTransform = new RotateTransform();
          
            // imgBrMatch has no image yet, so the face stays blank until KnobType is set.
            this.ellKnob.Fill = this.imgBrMatch;

            imgBrMismatch = new ImageBrush();
            imgBrMismatch.ImageSource = new BitmapImage(new Uri("/IxvaBex;component/Images/KnobTopMismatch.png", UriKind.Relative));
            

            m_RotateTransform.Angle = -150;
            this.ellKnob.RenderTransform = m_RotateTransform;

            tooltip.VerticalOffset = 5;
            tooltip.HorizontalOffset = 5;
            tooltip.DisplayTime = Duration.Forever;
            tooltip.InitialDelay = TimeSpan.Zero;
            Silverlight.Controls.ToolTips.ToolTipService.SetToolTip(ellKnob, tooltip);

            // Ticks every 10 ms unless InterpolationTargetValue computes another interval.
            m_tInterpolationTimer = new DispatcherTimer();
            m_tInterpolationTimer.Tick += new EventHandler(interpolationTimer_Tick);
            m_tInterpolationTimer.Interval = new TimeSpan(0, 0, 0, 0, 10);

            this.UpdateData = true;
            this.ParameterID = enParameterMessageID.END_PARAMETERS;

            
        }

        /// <summary>
        /// Moves Value one step towards InterpolationTargetValue per tick, e.g. from 10 to 30 it
        /// goes 18, 26, then 30, and the Value setter stops the timer on arrival.
        /// </summary>
        private void interpolationTimer_Tick(object sender, EventArgs e)
        {
            if (this.Interpolating)
            {
                int nDiff = this.InterpolationTargetValue - this.Value;

                if (nDiff == 0) // finished
                {
                    m_tInterpolationTimer.Stop();
                    return;
                }
                else if ((nDiff > SByte.MinValue) && (nDiff <= SByte.MaxValue))
                {
                    // deliberately fairly naive
                    int nPrevValue = this.Value;

                    if (Math.Abs(nDiff) <= m_nInterpolationStep)
                        this.Value = this.InterpolationTargetValue;
                    else
                    {
                        if (nDiff > m_nInterpolationStep)
                            this.Value += m_nInterpolationStep;
                        else if (nDiff < m_nInterpolationStep)
                            this.Value -= m_nInterpolationStep;
                    }

                    // Catches a Value that cannot move, e.g. a target of 200 with Value already at
                    // 127, where the setter clamps 135 back to 127.
                    if (this.Value == nPrevValue)
                    {
                        m_tInterpolationTimer.Stop();
                        this.Interpolating = false;
                    }
                }
            }
        }



        /// <summary>
        /// For KNOB, nValue is the raw value and 0..127 maps to -150..+150 degrees, e.g. 64 gives
        /// 50.39% and about 1.18 degrees; for stepped types it is the position index, e.g. FX
        /// position 2 gives 67.3227 degrees. Other types leave the angle unchanged.
        /// </summary>
        public void UpdateDisplay(int nValue)
        {
            switch (this.ControlType)
            {
                case ControlTypeEnum.KNOB:
                    {
                        double percent = ((double)nValue / MAX_VALUE) * 100;
                        m_RotateTransform.Angle = -150 + ((percent * 3));
                        break;
                    }
                case ControlTypeEnum.STEPPED_KNOB:
                    {
                        m_RotateTransform.Angle = STEP_0_ANGLE + nValue * STEP_ANGLE;
                        break;
                    }
                case ControlTypeEnum.FX_TYPE_STEPPED_KNOB:
                    {
                        m_RotateTransform.Angle = FX_TYPE_STEP_0_ANGLE + nValue * FX_TYPE_STEP_ANGLE;
                        break;
                    }

            }

            
           
        }

        private void ellKnob_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Position relative to the root visual (null argument), stored in the shared static
            // start point before capture begins.
            m_ptMouseStartPos = e.GetPosition(null);
            this.MouseDown = true;
        }

        private void ellKnob_MouseEnter(object sender, MouseEventArgs e)
        {
            this.MouseHover = true;
        }

        private void ellKnob_MouseLeave(object sender, MouseEventArgs e)
        {
            this.MouseHover = false;
        }

        private void menuWhatsThis_Click(object sender, RoutedEventArgs e)
        {
            // Passes WhatsThisContent, which stays "NOT SET" unless assigned, to a new
            // EducationalInfoWindow; the reference is not kept.
            EducationalInfoWindow eiw = new EducationalInfoWindow(this.WhatsThisContent, "CONTROLS");
        }

        private DispatcherTimer m_tInterpolationTimer;

       
        

    }
}
