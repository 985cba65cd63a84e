/*
 * Drives the effects panel for modulation, delay and reverb, keeping its knobs, buttons and LEDs
 * in step with the amp connection in both directions. Assigning CurrentPatch first picks each
 * effect type, which sets labels, help text, knob layout and tap-tempo ranges, and then loads the
 * knob values either directly or as animation targets. Amp data arrives through the
 * UsbDataReceived handler, which compares each control with the amp's cached parameter and posts
 * UI changes to the dispatcher. User edits go the other way: knob drags, on/off clicks and tap
 * tempos send parameters to the amp and flag the patch as edited. Modulation speed uses per-type
 * conversions between knob steps and milliseconds, and delay time travels as a low and high byte
 * pair.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using IxvaBex.USB;
using IxvaBex.Interfaces;
using IxvaBex.Utilities;

namespace IxvaBex
{
    public partial class EffectsChain : UserControl
    {
        /// <summary>
        /// Each member's ordinal is its index in m_lstControls, so this order must match the order
        /// of the Add calls in SetUpControls. GetControl relies on that: BTN_MOD_ON is 4 and
        /// returns the fifth control added, btnModEffectOn.
        /// </summary>
        enum enEffectControls
        {
            KNB_MOD_SEGMENT = 0,
            KNB_MOD_LEVEL,
            KNB_MOD_SPEED,
            KNB_MOD_GUI,
            BTN_MOD_ON,
            KNB_DLY_SEGMENT,
            KNB_DLY_LEVEL,
            KNB_DLY_TIME,
            KNB_DLY_GUI,
            BTN_DLY_ON,
            KNB_RVB_SEGMENT,
            KNB_RVB_LEVEL,
            KNB_RVB_GUI,
            BTN_RVB_ON
        };

        /// <summary>
        /// Ordinals index m_lstLEDs in the same way, so LED_RVB_STATUS at 4 matches ledRvbStatus,
        /// the fifth LED added.
        /// </summary>
        enum enLEDs
        {
            LED_MOD_STATUS = 0,
            LED_MOD_RATE,

            LED_DLY_STATUS,
            LED_DLY_TAP,

            LED_RVB_STATUS,
        }

        // Dedicated setters/getters
        public EffectPatch CurrentModEffectPatch { get; set; }
        /// <summary>
        /// These effect patches start null in the constructor; the save menu handlers copy setup
        /// onto a freshly built effect patch only when the matching one has been set.
        /// </summary>
        public EffectPatch CurrentDlyEffectPatch  { get; set; }
        public EffectPatch CurrentRvbEffectPatch  { get; set; }

        /// <summary>
        /// Starts as an empty patch so that methods reading m_currentPatch, such as
        /// GetCurrentModMinRateMS, have an object to read before CurrentPatch is first assigned.
        /// </summary>
        private FenvaVo.Patch m_currentPatch = new FenvaVo.Patch();
        /// <summary>
        /// Assigning a patch rebuilds the panel. The three SetCurrent*Type calls run first, so
        /// labels, knob layout and tap-tempo limits match the new effect types before any knob
        /// receives its value.
        /// </summary>
        public FenvaVo.Patch CurrentPatch
        {
            get
            {
                return m_currentPatch;
            }
            set
            {
                m_currentPatch = value;
                SetCurrentModType(m_currentPatch.CurrentMod);
                SetCurrentDlyType(m_currentPatch.CurrentDly);
                SetCurrentRvbType(m_currentPatch.CurrentRvb);


                // Knobs animate towards their new values only when interpolation is enabled and
                // the app isn't starting up; otherwise, including during startup, values are set
                // at once in the else branch.
                if (App.InterpolateOnPatchChange && !App.StartingUp)
                {
                    // Segment knobs hold four knob steps per amp step, so a stored ModAdjust1 of 2
                    // becomes 8; the drag handler divides by 4 again before sending.
                    knbModSegment.InterpolationTargetValue = m_currentPatch.ModAdjust1 * 4;
                    knbModLevel.InterpolationTargetValue = m_currentPatch.ModLevel;
                    knbModSpeed.InterpolationTargetValue = m_currentPatch.ModRate;
                    knbModGUI.InterpolationTargetValue = m_currentPatch.ModAdjust2;

                    knbDlySegment.InterpolationTargetValue = m_currentPatch.DlyAdjust1 * 4;
                    knbDlyLevel.InterpolationTargetValue = m_currentPatch.DlyLevel;
                    // Delay time is kept in milliseconds in the patch and turned into a knob
                    // position by the shared linear converter over 100–2000 ms, the same bounds as
                    // m_nMIN_DLY_TIME and m_nMAX_DLY_TIME.
                    knbDlyTime.InterpolationTargetValue = TaldatecConverters.MillisecondsToKnob_Linear(100, 2000, m_currentPatch.DlyTempo);
                    knbDlyGUI.InterpolationTargetValue = m_currentPatch.DlyAdjust2;

                    knbRvbSegment.InterpolationTargetValue = m_currentPatch.RvbAdjust1 * 4;
                    knbRvbLevel.InterpolationTargetValue = m_currentPatch.RvbLevel;
                    knbRvbGUI.InterpolationTargetValue = m_currentPatch.RvbAdjust2;
                }
                else
                {
                    knbModSegment.Value = m_currentPatch.ModAdjust1 * 4;
                    knbModLevel.Value = m_currentPatch.ModLevel;
                    knbModSpeed.Value = m_currentPatch.ModRate;
                    knbModGUI.Value = m_currentPatch.ModAdjust2;

                    knbDlySegment.Value = m_currentPatch.DlyAdjust1 * 4;
                    knbDlyLevel.Value = m_currentPatch.DlyLevel;
                    knbDlyTime.Value = TaldatecConverters.MillisecondsToKnob_Linear(100, 2000, m_currentPatch.DlyTempo);
                    knbDlyGUI.Value = m_currentPatch.DlyAdjust2;

                    knbRvbSegment.Value = m_currentPatch.RvbAdjust1 * 4;
                    knbRvbLevel.Value = m_currentPatch.RvbLevel;
                    knbRvbGUI.Value = m_currentPatch.RvbAdjust2;
                }

                // Buttons, status LEDs and tap tempos are set directly after either branch,
                // whether or not the knobs animate.
                btnModEffectOn.Active = m_currentPatch.ModOn;
                ledModStatus.On = m_currentPatch.ModOn;
                // The tempo comes from knbModSpeed's current Value. In the direct branch that is
                // ModRate; in the animating branch it is the value SetModEffectKnobs just
                // refreshed from the amp. ModulationKnobToMilliseconds picks its formula from the
                // amp's effect mode, not from the patch.
                int modSpeedMS = ModulationKnobToMilliseconds(knbModSpeed.Value);
                btnModEffectRate.Tempo = modSpeedMS;
                ledModEffectRate.FlashRate = modSpeedMS;

                btnDlyEffectOn.Active = m_currentPatch.DlyOn;
                ledDlyStatus.On = m_currentPatch.DlyOn;
                // Delay tempo needs no conversion because the patch stores it in milliseconds, so
                // a value of 500 gives a 500 ms tap tempo and LED flash.
                btnDlyEffectTap.Tempo = m_currentPatch.DlyTempo;
                ledDlyEffectTap.FlashRate = m_currentPatch.DlyTempo;

                btnRvbEffectOn.Active = m_currentPatch.RvbOn;
                ledRvbStatus.On = m_currentPatch.RvbOn;
            }
        }

        // ----------------------------------------------------------------------------------------------------
        IEldarelControl GetControl(enEffectControls control)
        {
            // Converts the enum to its ordinal and indexes m_lstControls. This works only after
            // SetUpControls has built the list.
            return m_lstControls[Convert.ToInt32(control)];
        }

        // ----------------------------------------------------------------------------------------------------
        LED GetLED(enLEDs led)
        {
            // Same ordinal lookup, into m_lstLEDs.
            return m_lstLEDs[Convert.ToInt32(led)];
        }

        /// <summary>
        /// Set last in the constructor. UpdateControls_DoWork ignores amp updates until it is true,
        /// because the handler is registered before setup finishes.
        /// </summary>
        bool m_bInitialised = false;
        AmpConnection m_ampConnection = null;
        List<IEldarelControl> m_lstControls = null;
        List<LED> m_lstLEDs = null;

        /// <summary>
        /// Last delay tempo bytes seen from the amp. UpdateControls_DoWork compares them with the
        /// amp's current bytes, so the delay controls are updated only when either byte changes.
        /// Both start at 0.
        /// </summary>
        byte m_LastDlyTapLo = 0;
        byte m_LastDlyTapHi = 0;

        static double m_dPHASER_SLOW_RATE_MS = 10000;                                       // MS for slow-rate setting
        static double m_dPHASER_FAST_RATE_MS = 100;                                         // MS for fast-rate setting
        /// <summary>
        /// The phaser range works out to 9900 ms between the fast 100 ms end and the slow 10000 ms
        /// end. The increment is 9900 / 127, about 77.95 ms per knob step.
        /// </summary>
        static double m_dPHASER_RANGE_MS = m_dPHASER_SLOW_RATE_MS - m_dPHASER_FAST_RATE_MS; // Range in ms
        static double m_dPHASER_POT_INCREMENT = (m_dPHASER_RANGE_MS / 127);                 // Amount that pot value will change per ms (integers only due to ToString format)

        static double m_dFLANGER_SLOW_RATE_MS = 12500;                                      // MS for slow-rate setting
        /// <summary>
        /// The fast flanger rate is one cycle at 8.6 Hz, about 116.28 ms, so the range is about
        /// 12383.72 ms.
        /// </summary>
        static double m_dFLANGER_FAST_RATE_MS = (1 / 8.6) * 1000;                           // MS for fast-rate setting
        static double m_dFLANGER_RANGE_MS = m_dFLANGER_SLOW_RATE_MS - m_dFLANGER_FAST_RATE_MS; // Range in ms
        static double m_dFLANGER_POT_INCREMENT = (m_dFLANGER_RANGE_MS / 127);               // Amount that pot value will change per ms (integers only due to ToString format)

        /// <summary>
        /// The chorus slow and fast periods are the reciprocals of 0.28 Hz and 3.8 Hz, about
        /// 3571.43 ms and 263.16 ms.
        /// </summary>
        static double m_dCHORUS_SLOW_RATE_MS = (1 / 0.28) * 1000;                           // MS for slow-rate setting
        static double m_dCHORUS_FAST_RATE_MS = (1 / 3.8) * 1000;                            // MS for fast-rate setting
        static double m_dCHORUS_RANGE_HZ = (3.8 - 0.28);                                    // Range in Hz - Hz value seems to represent what the ampregisters to be the processing per second
        /// <summary>
        /// Used by the linear chorus conversion as Hz per knob step: 3.52 / 127, about 0.0277 Hz.
        /// Knob 127 therefore adds 3.52 Hz to the 0.28 Hz base and reaches 3.8 Hz.
        /// </summary>
        static double m_dCHORUS_POT_INCREMENT = (m_dCHORUS_RANGE_HZ / 127);                 // Amount that pot value will change per ms (integers only due to ToString format)

        /// <summary>
        /// The tremolo periods are the reciprocals of 0.7 Hz and 12 Hz, about 1428.57 ms and 83.33
        /// ms.
        /// </summary>
        static double m_dTREMOLO_SLOW_RATE_MS = (1 / 0.7) * 1000;                                       // MS for slow-rate setting
        static double m_dTREMOLO_FAST_RATE_MS = (1 / 12.0) * 1000;                          // MS for fast-rate setting
        static double m_dTREMOLO_RANGE_HZ = (12.0 - 0.7);                                  // Range in Hz - Hz value seems to represent what the ampregisters to be the processing per second
        /// <summary>
        /// 11.3 / 127 is about 0.089 Hz per knob step, so knob 0 gives 0.7 Hz and knob 127 gives 12
        /// Hz.
        /// </summary>
        static double m_dTREMOLO_POT_INCREMENT = (m_dTREMOLO_RANGE_HZ / 127);              // Amount that pot value will change per ms (integers only due to ToString format)


        /// <summary>
        /// LayoutRoot_MouseMove scales vertical drag by twice this value (4) normally, or by half
        /// of it (1) while Shift is held.
        /// </summary>
        const int m_nKNOB_MODIFIER = 2;                                                     // Increase or decrease in-sync with number of modes in 'effectMode' on-amp setting

        /// <summary>
        /// Also used as the lower bound for the delay tap button's MinTempo and in the delay
        /// knob/millisecond conversions in the update loop, the drag handler and the tap handler.
        /// </summary>
        public const int m_nMIN_DLY_TIME = 100; // Max speed of the SM57s DLY Tap LEDs (from data sheet = 100ms for both free-RUN and DLY_TAP time)
        public const int m_nMAX_DLY_TIME = 2000;// Name says it all. 2000ms is max for both free-RUN and DLY_TAP time.

        // Uses the same values as defined within the digisid.h class for the GLOBALAMT0 register (R128 can be observed in GLOBALAMT0 value while DLYTMPLO/HI are in use)
        const double m_dLOG_LAW = 1.586470998;  

        /// <summary>
        /// Maps the 0–127 knob range onto the 0–10 scale used by the phaser and flanger curves:
        /// knob 127 gives 10.0 and knob 64 gives about 5.04.
        /// </summary>
        const double m_dPOT_INCREMENT_STEP = 0.07874015748031496;                           // 10 / 127 per knob step

        /// <summary>
        /// The phaser and flanger formulas add the (fast − slow) Hz span to the slow rate. 10.0 −
        /// 0.1 = 9.9 and 8.6 − 0.08 = 8.52 are the factors written into
        /// ModulationKnobToMilliseconds and ModulationMillisecondsToKnob.
        /// </summary>
        const double m_dPHASER_SLOW_RATE_HZ = 0.1;
        const double m_dPHASER_FAST_RATE_HZ = 10.0;
        const double m_dFLANGER_SLOW_RATE_HZ = 0.08;
        const double m_dFLANGER_FAST_RATE_HZ = 8.6;
        const double m_dCHORUS_SLOW_RATE_HZ = 0.28;
        const double m_dCHORUS_FAST_RATE_HZ = 3.8;
        const double m_dTREMOLO_SLOW_RATE_HZ = 0.7;
        const double m_dTREMOLO_FAST_RATE_HZ = 12.0;

        #region Constructor ---------------------------------------------------------------------------------------------------

        /// <summary>
        /// Order matters here. InitializeComponent creates the named controls that SetUpControls
        /// puts in the lookup lists. m_bInitialised is set only after everything else, so amp
        /// updates arriving after the handler is registered are ignored until the lists and help
        /// text exist.
        /// </summary>
        public EffectsChain()
        {
            InitializeComponent();
            
            // The panel uses the shared AmpConnection instance, so parameters sent here and values
            // read back through GetParameter go through that one connection.
            m_ampConnection = AmpConnection.Instance;
            SetUpControls();

            // Register for their GUI updates
            m_ampConnection.UsbDataReceived += new EventHandler(UpdateControls_DoWork);

            // With these null, the save handlers build fresh effect patches without copying any
            // earlier setup.
            CurrentModEffectPatch = null;
            CurrentDlyEffectPatch = null;
            CurrentRvbEffectPatch = null;

            SetFixedWhatsThisContent();

            m_bInitialised = true;
        }

        #endregion

        #region Whats This Content -------------------------------------------------------------------

        /// <summary>
        /// Help text for the on/off and tap buttons does not depend on the effect type, so it is
        /// set once here; the knob texts change with the type in the Set*WhatsThisContent methods.
        /// </summary>
        void SetFixedWhatsThisContent()
        {
            btnModEffectOn.WhatsThisContent = "Press this switch to turn the current modulation effect on or off.";
            btnModEffectRate.WhatsThisContent = "The Tap button is used to set the rate of the current modulation effect. The time between each press of the Tap button defines the rate set. Once set, the Tap LED will flash in time with the set modulation rate.";

            btnDlyEffectOn.WhatsThisContent = "Press this switch to turn the current delay effect on or off";
            btnDlyEffectTap.WhatsThisContent = "The Tap button is used to set the time of the current delay effect. The time between each press of the Tap button defines the time set. Once set, the Tap LED will flash in time with the set delay rate.";

            btnRvbEffectOn.WhatsThisContent = "Press this switch to turn the current reverb effect on or off";
        }
        // ----------------------------------------------------------------------------------------------------

        void SetModWhatsThisContent(FenvaVo.Patch.ModTypes modType)
        {
            // Any unlisted mod type falls through to the Phaser texts. The Level and Speed texts
            // are the same for every type; only the first knob's text and, for Flanger, the fourth
            // knob's text differ.
            switch (modType)
            {
                case FenvaVo.Patch.ModTypes.Phaser:
                default:
                    {
                        knbModSegment.WhatsThisContent = "Controls the ratio of ‘dry to wet’ signal. Counter-clockwise you’ll hear more of your un-modulated ‘original’ guitar signal. Turn the control clockwise to add more modulation.";
                        knbModLevel.WhatsThisContent = "Controls the depth of the modulation effect. Counter-clockwise you’ll get subtle modulation. Turning the control clockwise increases the intensity of the effect.";
                        knbModSpeed.WhatsThisContent = "No surprises here! Turn the control clockwise to increase the speed of the effect, moving from a gentle shimmer to a fast pulsation.";
                        knbModGUI.WhatsThisContent = "UNUSED";
                    }
                    break;

                case FenvaVo.Patch.ModTypes.Flanger:
                    {
                        knbModSegment.WhatsThisContent = "Turning the feedback control clockwise increases the amount of modulated signal ‘fed back’ into the effect. More feedback = more effect.";
                        knbModLevel.WhatsThisContent = "Controls the depth of the modulation effect. Counter-clockwise you’ll get subtle modulation. Turning the control clockwise increases the intensity of the effect.";
                        knbModSpeed.WhatsThisContent = "No surprises here! Turn the control clockwise to increase the speed of the effect, moving from a gentle shimmer to a fast pulsation.";
                        knbModGUI.WhatsThisContent = "Controls the amount of phase shift and the centre frequency of the delayed flange effect. Turn the control clockwise to increase the amount of delay in the modulated signal, making the effect more pronounced.";
                    }
                    break;

                case FenvaVo.Patch.ModTypes.Chorus:
                    {
                        knbModSegment.WhatsThisContent = "Controls the ratio of ‘dry to wet’ signal. Counter-clockwise you’ll hear more of your un-modulated ‘original’ guitar signal. Turn the control clockwise to add more modulation.";
                        knbModLevel.WhatsThisContent = "Controls the depth of the modulation effect. Counter-clockwise you’ll get subtle modulation. Turning the control clockwise increases the intensity of the effect.";
                        knbModSpeed.WhatsThisContent = "No surprises here! Turn the control clockwise to increase the speed of the effect, moving from a gentle shimmer to a fast pulsation.";
                        knbModGUI.WhatsThisContent = "UNUSED";
                    }
                    break;

                case FenvaVo.Patch.ModTypes.Tremolo:
                    {
                        knbModSegment.WhatsThisContent = "Tremolo itself is a modulation of volume. For an extra degree of sound-shaping, you can use the pitch control to introduce a gentle pitch modulation as well, similar to a classic vibrato pedal.";
                        knbModLevel.WhatsThisContent = "Controls the depth of the modulation effect. Counter-clockwise you’ll get subtle modulation. Turning the control clockwise increases the intensity of the effect.";
                        knbModSpeed.WhatsThisContent = "No surprises here! Turn the control clockwise to increase the speed of the effect, moving from a gentle shimmer to a fast pulsation.";
                        knbModGUI.WhatsThisContent = "UNUSED";
                    }
                    break;
            }
        }
        // ----------------------------------------------------------------------------------------------------

        void SetDlyWhatsThisContent(FenvaVo.Patch.DlyTypes dlyType)
        {
            // All four delay types and the default case assign identical texts.
            switch (dlyType)
            {
                case FenvaVo.Patch.DlyTypes.Linear:
                default:
                    {
                        knbDlySegment.WhatsThisContent = "Controls the number of repeats you’ll hear. As you turn the control clockwise, the number of repeats increases.";
                        knbDlyLevel.WhatsThisContent = "Controls the volume of the repeated notes, relative to your guitar’s volume. As you turn the control clockwise, your delayed notes will become more pronounced.";
                        knbDlyTime.WhatsThisContent = "Controls the time between repeated notes. Turning the control clockwise increases the time, up to the maximum of 2 seconds. For more accurate control over the delay time, or to match the tempo to a song, you can use the Tap Tempo button.";
                        knbDlyGUI.WhatsThisContent = "UNUSED";
                    }
                    break;

                case FenvaVo.Patch.DlyTypes.Analogue:
                    {
                        knbDlySegment.WhatsThisContent = "Controls the number of repeats you’ll hear. As you turn the control clockwise, the number of repeats increases.";
                        knbDlyLevel.WhatsThisContent = "Controls the volume of the repeated notes, relative to your guitar’s volume. As you turn the control clockwise, your delayed notes will become more pronounced.";
                        knbDlyTime.WhatsThisContent = "Controls the time between repeated notes. Turning the control clockwise increases the time, up to the maximum of 2 seconds. For more accurate control over the delay time, or to match the tempo to a song, you can use the Tap Tempo button.";
                        knbDlyGUI.WhatsThisContent = "UNUSED";
                    }
                    break;

                case FenvaVo.Patch.DlyTypes.Tape:
                    {
                        knbDlySegment.WhatsThisContent = "Controls the number of repeats you’ll hear. As you turn the control clockwise, the number of repeats increases.";
                        knbDlyLevel.WhatsThisContent = "Controls the volume of the repeated notes, relative to your guitar’s volume. As you turn the control clockwise, your delayed notes will become more pronounced.";
                        knbDlyTime.WhatsThisContent = "Controls the time between repeated notes. Turning the control clockwise increases the time, up to the maximum of 2 seconds. For more accurate control over the delay time, or to match the tempo to a song, you can use the Tap Tempo button.";
                        knbDlyGUI.WhatsThisContent = "UNUSED";
                    }
                    break;

                case FenvaVo.Patch.DlyTypes.Multi:
                    {
                        knbDlySegment.WhatsThisContent = "Controls the number of repeats you’ll hear. As you turn the control clockwise, the number of repeats increases.";
                        knbDlyLevel.WhatsThisContent = "Controls the volume of the repeated notes, relative to your guitar’s volume. As you turn the control clockwise, your delayed notes will become more pronounced.";
                        knbDlyTime.WhatsThisContent = "Controls the time between repeated notes. Turning the control clockwise increases the time, up to the maximum of 2 seconds. For more accurate control over the delay time, or to match the tempo to a song, you can use the Tap Tempo button.";
                        knbDlyGUI.WhatsThisContent = "UNUSED";
                    }
                    break;
            }
        }
        // ----------------------------------------------------------------------------------------------------

        void SetRvbWhatsThisContent(FenvaVo.Patch.RvbTypes rvbType)
        {
            // All four reverb types and the default case assign identical texts.
            switch (rvbType)
            {
                case FenvaVo.Patch.RvbTypes.Room:
                default:
                    {
                        knbRvbSegment.WhatsThisContent = "Controls the ‘decay’ time of the reverb effect. Turning the control clockwise increases the time it takes for the effect to fade, giving the impression of playing in a larger space.";
                        knbRvbLevel.WhatsThisContent = "Controls the amount of reverb effect mixed with your ‘dry’ guitar signal. Counter-clockwise gives a subtle ambience effect, turning the control clockwise increases the amount of reverb, creating the impression of playing in a larger space.";
                        knbRvbGUI.WhatsThisContent = "UNUSED";
                    }
                    break;

                case FenvaVo.Patch.RvbTypes.Hall:
                    {
                        knbRvbSegment.WhatsThisContent = "Controls the ‘decay’ time of the reverb effect. Turning the control clockwise increases the time it takes for the effect to fade, giving the impression of playing in a larger space.";
                        knbRvbLevel.WhatsThisContent = "Controls the amount of reverb effect mixed with your ‘dry’ guitar signal. Counter-clockwise gives a subtle ambience effect, turning the control clockwise increases the amount of reverb, creating the impression of playing in a larger space.";
                        knbRvbGUI.WhatsThisContent = "UNUSED";
                    }
                    break;

                case FenvaVo.Patch.RvbTypes.Spring:
                    {
                        knbRvbSegment.WhatsThisContent = "Controls the ‘decay’ time of the reverb effect. Turning the control clockwise increases the time it takes for the effect to fade, giving the impression of playing in a larger space.";
                        knbRvbLevel.WhatsThisContent = "Controls the amount of reverb effect mixed with your ‘dry’ guitar signal. Counter-clockwise gives a subtle ambience effect, turning the control clockwise increases the amount of reverb, creating the impression of playing in a larger space.";
                        knbRvbGUI.WhatsThisContent = "UNUSED";
                    }
                    break;

                case FenvaVo.Patch.RvbTypes.Plate:
                    {
                        knbRvbSegment.WhatsThisContent = "Controls the ‘decay’ time of the reverb effect. Turning the control clockwise increases the time it takes for the effect to fade, giving the impression of playing in a larger space.";
                        knbRvbLevel.WhatsThisContent = "Controls the amount of reverb effect mixed with your ‘dry’ guitar signal. Counter-clockwise gives a subtle ambience effect, turning the control clockwise increases the amount of reverb, creating the impression of playing in a larger space.";
                        knbRvbGUI.WhatsThisContent = "UNUSED";
                    }
                    break;
            }
        }
        #endregion

        #region Set Up --------------------------------------------------------------------------------------------------------
        public void EnableContextMenus(bool bEnable)
        {
        }

        /// <summary>
        /// Builds the lookup lists that GetControl, GetLED and the update and drag loops walk. The
        /// Add order must follow the enum order.
        /// </summary>
        void SetUpControls()
        {
            // Add all controls to our list for quick accessor
            m_lstControls = new List<IEldarelControl>();
            m_lstControls.Add(knbModSegment); // KNB_MOD_SEGMENT
            m_lstControls.Add(knbModLevel);   // KNB_MOD_LEVEL
            m_lstControls.Add(knbModSpeed);   // KNB_MOD_SPEED
            m_lstControls.Add(knbModGUI);     // KNB_MOD_GUI
            m_lstControls.Add(btnModEffectOn);// BTN_MOD_ON

            m_lstControls.Add(knbDlySegment); // KNB_DLY_SEGMENT
            m_lstControls.Add(knbDlyLevel);   // KNB_DLY_LEVEL
            m_lstControls.Add(knbDlyTime);    // KNB_DLY_TIME
            m_lstControls.Add(knbDlyGUI);     // KNB_DLY_GUI
            m_lstControls.Add(btnDlyEffectOn);// BTN_DLY_ON

            m_lstControls.Add(knbRvbSegment); // KNB_RVB_SEGMENT
            m_lstControls.Add(knbRvbLevel);   // KNB_RVB_LEVEL
            m_lstControls.Add(knbRvbGUI);     // KNB_RVB_GUI
            m_lstControls.Add(btnRvbEffectOn);// BTN_RVB_ON

            // Add all controls to our list for quick accessor
            m_lstLEDs = new List<LED>();
            m_lstLEDs.Add(ledModStatus);      // LED_MOD_STATUS
            m_lstLEDs.Add(ledModEffectRate);  // LED_MOD_RATE
            m_lstLEDs.Add(ledDlyStatus);      // LED_DLY_STATUS
            m_lstLEDs.Add(ledDlyEffectTap);   // LED_DLY_TAP
            m_lstLEDs.Add(ledRvbStatus);      // LED_RVB_STATUS

            // Register mouse responses for fx on/off buttons
            btnModEffectOn.MouseLeftButtonUp += new MouseButtonEventHandler(ModEffectOn_MouseLeftButtonUp);
            // Only the on/off buttons get click handlers here; each handler sends its effect's
            // status to the amp.
            btnDlyEffectOn.MouseLeftButtonUp += new MouseButtonEventHandler(DlyEffectOn_MouseLeftButtonUp);
            btnRvbEffectOn.MouseLeftButtonUp += new MouseButtonEventHandler(RvbEffectOn_MouseLeftButtonUp);
        }


        /// <summary>
        /// Returns the shortest cycle (fastest rate) in milliseconds for the patch's mod type,
        /// falling back to the phaser value for any other type. SetModEffectKnobs rounds it into
        /// the rate button's MinTempo; Chorus gives about 263.16, rounded to 263.
        /// </summary>
        public double GetCurrentModMinRateMS()
        {
            switch (m_currentPatch.CurrentMod)
            {
                case FenvaVo.Patch.ModTypes.Phaser:  { return m_dPHASER_FAST_RATE_MS; }   
                case FenvaVo.Patch.ModTypes.Flanger: { return m_dFLANGER_FAST_RATE_MS; }  
                case FenvaVo.Patch.ModTypes.Chorus:  { return m_dCHORUS_FAST_RATE_MS; }   
                case FenvaVo.Patch.ModTypes.Tremolo: { return m_dTREMOLO_FAST_RATE_MS; }  
            }

            return m_dPHASER_FAST_RATE_MS;
        }

        /// <summary>
        /// Returns the longest cycle (slowest rate) in the same way, for MaxTempo. Flanger gives
        /// 12500, and Tremolo gives about 1428.57, rounded to 1429.
        /// </summary>
        public double GetCurrentModMaxRateMS()
        {
            switch (m_currentPatch.CurrentMod)
            {
                case FenvaVo.Patch.ModTypes.Phaser:  { return m_dPHASER_SLOW_RATE_MS; }   
                case FenvaVo.Patch.ModTypes.Flanger: { return m_dFLANGER_SLOW_RATE_MS; }  
                case FenvaVo.Patch.ModTypes.Chorus:  { return m_dCHORUS_SLOW_RATE_MS; }   
                case FenvaVo.Patch.ModTypes.Tremolo: { return m_dTREMOLO_SLOW_RATE_MS; }  
            }

            return m_dPHASER_SLOW_RATE_MS;
        }

        /// <summary>
        /// Converts a 0–127 speed knob value into a modulation period in whole milliseconds. The
        /// formula is chosen by the amp's current effect-mode parameter, and an unknown mode
        /// returns 0.
        /// </summary>
        int ModulationKnobToMilliseconds(int nKnobValue)
        {
            switch ((FenvaVo.Patch.ModTypes)m_ampConnection.GetParameter(FenvaVo.enParameterMessageID.SET_EFFECTMODE))
            {
                case FenvaVo.Patch.ModTypes.Phaser:
                    {
                        double dSpeedPercent = (double)(nKnobValue * m_dPOT_INCREMENT_STEP);
                        // Phaser and flanger use a curve on the 0–10 scale: s·0.5 / (5 + 2.5s −
                        // 0.25s²) runs from 0 at s = 0 to 1 at s = 10, since 5 / (5 + 25 − 25) =
                        // 1. Knob 64 gives s ≈ 5.039, a ratio ≈ 0.224 and 0.1 + 9.9·0.224 ≈ 2.317
                        // Hz, so about 432 ms. Knob 0 gives 10000 ms and knob 127 gives 100 ms.
                        double dFreqHZ = m_dPHASER_SLOW_RATE_HZ + 9.9 * ((dSpeedPercent * 0.5 / (5 + dSpeedPercent * 2.5 - (dSpeedPercent * dSpeedPercent * 0.25)) * 1));
                        double dFreqMS = (1 / dFreqHZ) * 1000;

                        return Convert.ToInt32(System.Math.Round(dFreqMS, 0));
                    }

                case FenvaVo.Patch.ModTypes.Flanger:
                    {
                        double dSpeedPercent = (double)(nKnobValue * m_dPOT_INCREMENT_STEP);
                        // Same curve with the flanger's 0.08 Hz base and 8.52 Hz span: knob 0
                        // gives 12500 ms, and knob 127 gives 8.6 Hz, rounded to 116 ms.
                        double dFreqHZ = m_dFLANGER_SLOW_RATE_HZ + 8.52 * ((dSpeedPercent * 0.5 / (5 + dSpeedPercent * 2.5 - (dSpeedPercent * dSpeedPercent * 0.25)) * 1));
                        double dFreqMS = (1 / dFreqHZ) * 1000;

                        return Convert.ToInt32(System.Math.Round(dFreqMS, 0));
                    }

                case FenvaVo.Patch.ModTypes.Chorus:
                    {
                        // Chorus is linear in Hz: knob 0 gives 0.28 Hz (3571 ms) and knob 127
                        // gives 3.8 Hz (263 ms). The tap button and LED take the period, not the
                        // frequency.
                        double dFreqHZ = (nKnobValue * m_dCHORUS_POT_INCREMENT) + m_dCHORUS_SLOW_RATE_HZ;
                        double dFreqMS = 1000 / dFreqHZ;

                        return Convert.ToInt32(System.Math.Round(dFreqMS, 0));
                    }

                case FenvaVo.Patch.ModTypes.Tremolo:
                    {
                        // Tremolo is linear in Hz as well: knob 0 gives 0.7 Hz (1429 ms) and knob
                        // 127 gives 12 Hz (83 ms).
                        double dFreqHZ = (nKnobValue * m_dTREMOLO_POT_INCREMENT) + m_dTREMOLO_SLOW_RATE_HZ;
                        double dFreqMS = 1000 / dFreqHZ;

                        return Convert.ToInt32(System.Math.Round(dFreqMS, 0));
                    }
            }

            return 0;
        }

        /// <summary>
        /// Inverse of ModulationKnobToMilliseconds, turning a tapped period back into a knob step.
        /// It chooses the formula from the patch's CurrentMod rather than from the amp's mode, and
        /// an unknown type leaves the knob at 0.
        /// </summary>
        int ModulationMillisecondsToKnob(int nSpeed)
        {
            double dKnobValue = 0;
            switch (m_currentPatch.CurrentMod)
            {
                case FenvaVo.Patch.ModTypes.Phaser:  
                    {
                        // Solves s·0.5 / (5 + 2.5s − 0.25s²) = y for s, where y is the fraction of
                        // the 9.9 Hz span. Rearranged, this is s² − (10 − 2/y)s − 20 = 0, whose
                        // positive root is 5 − 1/y + √((1/y − 5)² + 20). For example, 432 ms gives
                        // 2.315 Hz, y ≈ 0.2237 and s ≈ 5.03, which is knob 64 after dividing by
                        // the step.
                        double dFreqHZ = 1000.0 / nSpeed;
                        double dSpeedPercent = (dFreqHZ - m_dPHASER_SLOW_RATE_HZ) / 9.9;  //divide by 9.9                                        
                        // A period at or beyond the slow end gives y ≤ 0; the root is then skipped
                        // and the knob stays at 0.
                        if (dSpeedPercent > 0)
                            dKnobValue = 5 - (1/dSpeedPercent) + Math.Sqrt(Math.Pow((1/dSpeedPercent) - 5 ,2) + 20);  
                        dKnobValue /= m_dPOT_INCREMENT_STEP;                        
                    }
                    break;

                case FenvaVo.Patch.ModTypes.Flanger:
                    {
                        // Same inversion, using the flanger's 0.08 Hz base and 8.52 Hz span.
                        double dFreqHZ = 1000.0 / nSpeed;
                        double dSpeedPercent = (dFreqHZ - m_dFLANGER_SLOW_RATE_HZ) / 8.52; //divide by 8.52 
                        if (dSpeedPercent > 0)
                            dKnobValue = 5 - (1 / dSpeedPercent) + Math.Sqrt(Math.Pow((1 / dSpeedPercent) - 5, 2) + 20); //sq rt 20 of 'PowerXY (((1/Ydisplay)-5) ^ 2) + 20
                        dKnobValue /= m_dPOT_INCREMENT_STEP;                        
                    }
                    break;

                // Linear inverse: 1000 ms is 1 Hz, and (1 − 0.28) / 3.52 · 127 ≈ 25.98, which
                // rounds to knob 26.
                case FenvaVo.Patch.ModTypes.Chorus:  { dKnobValue = ((((1000.0 / nSpeed) - m_dCHORUS_SLOW_RATE_HZ) / m_dCHORUS_RANGE_HZ) * 127); }   // Grow the new value from 0 
                    break;

                // For example, 250 ms is 4 Hz, and (4 − 0.7) / 11.3 · 127 ≈ 37.09, which rounds to
                // knob 37.
                case FenvaVo.Patch.ModTypes.Tremolo: { dKnobValue = ((((1000.0 / nSpeed) - m_dTREMOLO_SLOW_RATE_HZ) / m_dTREMOLO_RANGE_HZ) * 127); } // Grow the new value from 0 
                    break;
            }

            return Convert.ToInt32(Math.Round(dKnobValue,0));
        }
        #endregion

        #region Mouse Up Events -----------------------------------------------------------------------------------------------

        /// <summary>
        /// Sends the mod on/off state the button now holds and mirrors it on the status LED. It
        /// then tells the amp which effect is focused, using the ModOn or ModOff value, and marks
        /// both the whole patch and the mod effect patch as edited. Any non-zero button value
        /// counts as on.
        /// </summary>
        void ModEffectOn_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            int nValue = GetControl(enEffectControls.BTN_MOD_ON).Value;
            m_ampConnection.SendParameter(FenvaVo.enParameterMessageID.SET_PEDALSTATUSPEDAL, nValue);
            bool bOn = Convert.ToBoolean(nValue);
            ledModStatus.On = bOn;

            // Swap focused pedal using on/off status
            System.Threading.Thread.Sleep(10);
            // The thread pauses 10 ms between the status message and the focused-effect message.
            // This happens inside the click handler, so the UI is held for that time.
            if (bOn == true)
            {
                m_currentPatch.FocusedEffect = FenvaVo.Patch.FocusedEffects.ModOn;
            }
            else
            {
                m_currentPatch.FocusedEffect = FenvaVo.Patch.FocusedEffects.ModOff;
            }

            // Explicitly set the parameter
            m_ampConnection.SendParameter(FenvaVo.enParameterMessageID.SET_MEDWAYANDEXPMODE, (int)m_currentPatch.FocusedEffect);

            App.UI.toolbar.PatchEdited = true;
            App.UI.frontPanel.ModEffectPatchEdited = true;
        }

        // ----------------------------------------------------------------------------------------------------

        void DlyEffectOn_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Delay counterpart of ModEffectOn_MouseLeftButtonUp, using the amp-delay status
            // parameter and the DlyOn/DlyOff focus values.
            int nValue = GetControl(enEffectControls.BTN_DLY_ON).Value;
            m_ampConnection.SendParameter(FenvaVo.enParameterMessageID.SET_PEDALSTATUSAMPDELAY, nValue);
            bool bOn = Convert.ToBoolean(nValue);
            ledDlyStatus.On = bOn;

            // Swap focused pedal using on/off status
            System.Threading.Thread.Sleep(10);

            if (bOn == true)
            {
                m_currentPatch.FocusedEffect = FenvaVo.Patch.FocusedEffects.DlyOn;
            }
            else
            {
                m_currentPatch.FocusedEffect = FenvaVo.Patch.FocusedEffects.DlyOff;
            }

            // Explicitly set the parameter
            m_ampConnection.SendParameter(FenvaVo.enParameterMessageID.SET_MEDWAYANDEXPMODE, (int)m_currentPatch.FocusedEffect);

            App.UI.toolbar.PatchEdited = true;
            App.UI.frontPanel.DlyEffectPatchEdited = true;
        }

        // ----------------------------------------------------------------------------------------------------

        void RvbEffectOn_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Reverb counterpart, using the reverb assignment status parameter and the
            // RevOn/RevOff focus values.
            int nValue = GetControl(enEffectControls.BTN_RVB_ON).Value;
            m_ampConnection.SendParameter(FenvaVo.enParameterMessageID.SET_ASSIGNMENTSTATUSAMPREVERB, nValue);
           
            bool bOn = Convert.ToBoolean(nValue);
            ledRvbStatus.On = bOn;

            // Swap focused pedal using on/off status
            System.Threading.Thread.Sleep(10);

            if (bOn == true)
            {
                m_currentPatch.FocusedEffect = FenvaVo.Patch.FocusedEffects.RevOn;
            }
            else
            {
                m_currentPatch.FocusedEffect = FenvaVo.Patch.FocusedEffects.RevOff;
            }
                        
            // Explicitly set the parameter
            m_ampConnection.SendParameter(FenvaVo.enParameterMessageID.SET_MEDWAYANDEXPMODE, (int)m_currentPatch.FocusedEffect);

            App.UI.toolbar.PatchEdited = true;
            App.UI.frontPanel.RvbEffectPatchEdited = true;
        }
        #endregion

        #region Manual Settings -----------------------------------------------------------------------------------------------

        /// <summary>
        /// Reads the amp's cached effect-speed value into the speed knob, then derives the rate
        /// button tempo and LED flash period from it; a tremolo speed of 0 gives 1429 ms.
        /// SetModEffectKnobs calls this at its end, so the tempo is recomputed after the type and
        /// its tempo limits change.
        /// </summary>
        public void RefreshModSpeedFromAmpValue()
        {
            knbModSpeed.Value = m_ampConnection.GetParameter(FenvaVo.enParameterMessageID.SET_EFFECTSPEED);
            btnModEffectRate.Tempo = ModulationKnobToMilliseconds(knbModSpeed.Value);
            ledModEffectRate.FlashRate = btnModEffectRate.Tempo;
        }

        public void RefreshDlyTimeFromAmpValue()
        {
            knbModSpeed.Value = m_ampConnection.GetParameter(FenvaVo.enParameterMessageID.SET_EFFECTSPEED);
            btnModEffectRate.Tempo = ModulationKnobToMilliseconds(knbModSpeed.Value);
            ledModEffectRate.FlashRate = btnModEffectRate.Tempo;
        }

        /// <summary>
        /// Updates the labels and help text for the mod type and lays out the knobs from the effect
        /// description that EffectsManager holds at index 0–3, in the same order as the cases.
        /// Unknown types use the Phaser setup. The layout is invalidated at the end because margins
        /// and visibility have changed.
        /// </summary>
        public void SetCurrentModType(FenvaVo.Patch.ModTypes modType)
        {
            switch (modType)
            {
                case FenvaVo.Patch.ModTypes.Phaser:
                default:
                    {
                        lblModPedalType.Content = "PHASER";
                        lblModType.Content = "MODULATION: PHASER";

                        SetModWhatsThisContent(FenvaVo.Patch.ModTypes.Phaser);
                        SetModEffectKnobs(EffectsManager.Instance.GetEffect(FenvaVo.Patch.EffectTypes.Mod, 0));
                    }
                    break;

                case FenvaVo.Patch.ModTypes.Flanger:
                    {
                        lblModPedalType.Content = "FLANGER";
                        lblModType.Content = "MODULATION: FLANGER";
                        
                        SetModWhatsThisContent(FenvaVo.Patch.ModTypes.Flanger);
                        SetModEffectKnobs(EffectsManager.Instance.GetEffect(FenvaVo.Patch.EffectTypes.Mod, 1));
                    }
                    break;

                case FenvaVo.Patch.ModTypes.Chorus:
                    {
                        lblModPedalType.Content = "CHORUS";
                        lblModType.Content = "MODULATION: CHORUS";

                        SetModWhatsThisContent(FenvaVo.Patch.ModTypes.Chorus);
                        SetModEffectKnobs(EffectsManager.Instance.GetEffect(FenvaVo.Patch.EffectTypes.Mod, 2));
                    }
                    break;

                case FenvaVo.Patch.ModTypes.Tremolo:
                    {
                        lblModPedalType.Content = "TREMOLO";

                        // The labels read ROTARY when the current patch's TremoloType is Rotor or
                        // any later value. The front panel label is only touched when App.UI is
                        // set.
                        if ((FenvaVo.Patch.TremoloTypes)CurrentPatch.TremoloType >= FenvaVo.Patch.TremoloTypes.Rotor)
                        {
                            lblModType.Content = "MODULATION: ROTARY";
                            if (App.UI != null)
                            {
                                App.UI.frontPanel.lblModType.Text = "ROTARY";
                            }
                        }
                        else
                        {
                            lblModType.Content = "MODULATION: TREMOLO";
                            if (App.UI != null)
                            {
                                App.UI.frontPanel.lblModType.Text = "TREMOLO";
                            }
                        }

                        SetModWhatsThisContent(FenvaVo.Patch.ModTypes.Tremolo);
                        SetModEffectKnobs(EffectsManager.Instance.GetEffect(FenvaVo.Patch.EffectTypes.Mod, 3));
                    }
                    break;
            }

            InvalidateMeasure();
            InvalidateArrange();
        }

        /// <summary>
        /// Places the mod labels and knobs for two, three or four knobs; any other count uses the
        /// three-knob layout. Each label's left and right margins add up to 203 (48+155, 32+171,
        /// 101+102, 30+173 and so on), so labels keep the same width while they move. Each knob
        /// takes only its label's left margin.
        /// </summary>
        void SetModEffectKnobs(Effect effect)
        {
            switch (effect.NumKnobs)
            {
                // Only two knobs
                case 2:
                    {
                        lblModKnob1.Content = effect.Control1Name;
                        lblModKnob1.Margin = new Thickness(48, lblModKnob1.Margin.Top, 155, lblModKnob1.Margin.Bottom);
                        knbModSegment.Margin = new Thickness(48, knbModSegment.Margin.Top, knbModSegment.Margin.Right, knbModSegment.Margin.Bottom);

                        lblModKnob2.Content = effect.Control2Name;
                        lblModKnob2.Margin = new Thickness(155, lblModKnob2.Margin.Top, 48, lblModKnob2.Margin.Bottom);
                        knbModLevel.Margin = new Thickness(155, knbModLevel.Margin.Top, knbModLevel.Margin.Right, knbModLevel.Margin.Bottom);

                        // With two knobs, the speed knob and the fourth knob are hidden, but they
                        // keep their values and stay in m_lstControls.
                        lblModKnob3.Visibility = Visibility.Collapsed;
                        knbModSpeed.Visibility = Visibility.Collapsed;
                        lblModKnob4.Visibility = Visibility.Collapsed;
                        knbModGUI.Visibility = Visibility.Collapsed;
                    }
                    break;

                // Most common, controls 4/5 on main chore, 3 knobs
                case 3:
                default:
                    {
                        lblModKnob1.Content = effect.Control1Name;
                        lblModKnob1.Margin = new Thickness(32, lblModKnob1.Margin.Top, 171, lblModKnob1.Margin.Bottom);
                        knbModSegment.Margin = new Thickness(32, knbModSegment.Margin.Top, knbModSegment.Margin.Right, knbModSegment.Margin.Bottom);

                        lblModKnob2.Content = effect.Control2Name;
                        lblModKnob2.Margin = new Thickness(101, lblModKnob2.Margin.Top, 102, lblModKnob2.Margin.Bottom);
                        knbModLevel.Margin = new Thickness(101, knbModLevel.Margin.Top, knbModLevel.Margin.Right, knbModLevel.Margin.Bottom);

                        lblModKnob3.Visibility = Visibility.Visible;
                        lblModKnob3.Content = effect.Control3Name;
                        lblModKnob3.Margin = new Thickness(170, lblModKnob3.Margin.Top, 33, lblModKnob3.Margin.Bottom);
                        knbModSpeed.Visibility = Visibility.Visible;
                        knbModSpeed.Margin = new Thickness(170, knbModSpeed.Margin.Top, knbModSpeed.Margin.Right, knbModSpeed.Margin.Bottom);

                        lblModKnob4.Visibility = Visibility.Collapsed;
                        knbModGUI.Visibility = Visibility.Collapsed;
                    }
                    break;

                // With 5 controls
                case 4:
                    {
                        lblModKnob1.Content = effect.Control1Name;
                        lblModKnob1.Margin = new Thickness(30, lblModKnob1.Margin.Top, 173, lblModKnob1.Margin.Bottom);
                        knbModSegment.Margin = new Thickness(30, knbModSegment.Margin.Top, knbModSegment.Margin.Right, knbModSegment.Margin.Bottom);

                        lblModKnob2.Content = effect.Control2Name;
                        lblModKnob2.Margin = new Thickness(78, lblModKnob2.Margin.Top, 125, lblModKnob2.Margin.Bottom);
                        knbModLevel.Margin = new Thickness(78, knbModLevel.Margin.Top, knbModLevel.Margin.Right, knbModLevel.Margin.Bottom);

                        lblModKnob3.Visibility = Visibility.Visible;
                        lblModKnob3.Content = effect.Control3Name;
                        lblModKnob3.Margin = new Thickness(126, lblModKnob3.Margin.Top, 77, lblModKnob3.Margin.Bottom);
                        knbModSpeed.Visibility = Visibility.Visible;
                        knbModSpeed.Margin = new Thickness(126, knbModSpeed.Margin.Top, knbModSpeed.Margin.Right, knbModSpeed.Margin.Bottom);

                        lblModKnob4.Visibility = Visibility.Visible;
                        lblModKnob4.Content = effect.Control4Name;
                        lblModKnob4.Margin = new Thickness(174, lblModKnob4.Margin.Top, 29, lblModKnob4.Margin.Bottom);
                        knbModGUI.Visibility = Visibility.Visible;
                        knbModGUI.Margin = new Thickness(174, knbModGUI.Margin.Top, knbModGUI.Margin.Right, knbModGUI.Margin.Bottom);
                    }
                    break;
            }

            // The rate button gets the type's period range after each layout change, for example
            // 100–10000 ms for Phaser or 83–1429 ms for Tremolo.
            btnModEffectRate.MinTempo = Convert.ToInt32(Math.Round(GetCurrentModMinRateMS(), 0));
            btnModEffectRate.MaxTempo = Convert.ToInt32(Math.Round(GetCurrentModMaxRateMS(), 0));
            RefreshModSpeedFromAmpValue();
        }
        // ----------------------------------------------------------------------------------------------------

        public void SetCurrentDlyType(FenvaVo.Patch.DlyTypes dlyType)
        {
            // Same pattern as SetCurrentModType for the delay types, with EffectsManager indices
            // 0–3 and Linear as the default.
            switch (dlyType)
            {
                case FenvaVo.Patch.DlyTypes.Linear:
                default:
                    {
                        lblDlyPedalType.Content = "LINEAR";
                        lblDlyType.Content = "DELAY: LINEAR";

                        SetDlyWhatsThisContent(FenvaVo.Patch.DlyTypes.Linear);
                        SetDlyEffectKnobs(EffectsManager.Instance.GetEffect(FenvaVo.Patch.EffectTypes.Dly, 0));
                    }
                    break;

                case FenvaVo.Patch.DlyTypes.Analogue:
                    {
                        lblDlyPedalType.Content = "ANALOGUE";
                        lblDlyType.Content = "DELAY: ANALOGUE";

                        SetDlyWhatsThisContent(FenvaVo.Patch.DlyTypes.Analogue);
                        SetDlyEffectKnobs(EffectsManager.Instance.GetEffect(FenvaVo.Patch.EffectTypes.Dly, 1));
                    }
                    break;

                case FenvaVo.Patch.DlyTypes.Tape:
                    {
                        lblDlyPedalType.Content = "TAPE";
                        lblDlyType.Content = "DELAY: TAPE";

                        SetDlyWhatsThisContent(FenvaVo.Patch.DlyTypes.Tape);
                        SetDlyEffectKnobs(EffectsManager.Instance.GetEffect(FenvaVo.Patch.EffectTypes.Dly, 2));
                    }
                    break;

                case FenvaVo.Patch.DlyTypes.Multi:
                    {
                        lblDlyPedalType.Content = "MULTI";
                        lblDlyType.Content = "DELAY: MULTI";

                        SetDlyWhatsThisContent(FenvaVo.Patch.DlyTypes.Multi);
                        SetDlyEffectKnobs(EffectsManager.Instance.GetEffect(FenvaVo.Patch.EffectTypes.Dly, 3));
                    }
                    break;
            }

            // The delay tap limits are the fixed 100–2000 ms for every delay type.
            btnDlyEffectTap.MinTempo = m_nMIN_DLY_TIME;
            btnDlyEffectTap.MaxTempo = m_nMAX_DLY_TIME;

            InvalidateMeasure();
            InvalidateArrange();
        }

        /// <summary>
        /// Same layout rules and margins as SetModEffectKnobs, applied to the delay labels and
        /// knobs. Unlike the mod version, it leaves tempo limits to SetCurrentDlyType.
        /// </summary>
        void SetDlyEffectKnobs(Effect effect)
        {
            switch (effect.NumKnobs)
            {
                // Only two knobs
                case 2:
                    {
                        lblDlyKnob1.Content = effect.Control1Name;
                        lblDlyKnob1.Margin = new Thickness(48, lblDlyKnob1.Margin.Top, 155, lblDlyKnob1.Margin.Bottom);
                        knbDlySegment.Margin = new Thickness(48, knbDlySegment.Margin.Top, knbDlySegment.Margin.Right, knbDlySegment.Margin.Bottom);

                        lblDlyKnob2.Content = effect.Control2Name;
                        lblDlyKnob2.Margin = new Thickness(155, lblDlyKnob2.Margin.Top, 48, lblDlyKnob2.Margin.Bottom);
                        knbDlyLevel.Margin = new Thickness(155, knbDlyLevel.Margin.Top, knbDlyLevel.Margin.Right, knbDlyLevel.Margin.Bottom);

                        lblDlyKnob3.Visibility = Visibility.Collapsed;
                        knbDlyTime.Visibility = Visibility.Collapsed;
                        lblDlyKnob4.Visibility = Visibility.Collapsed;
                        knbDlyGUI.Visibility = Visibility.Collapsed;
                    }
                    break;

                // Most common, controls 4/5 on main chore, 3 knobs
                case 3:
                default:
                    {
                        lblDlyKnob1.Content = effect.Control1Name;
                        lblDlyKnob1.Margin = new Thickness(32, lblDlyKnob1.Margin.Top, 171, lblDlyKnob1.Margin.Bottom);
                        knbDlySegment.Margin = new Thickness(32, knbDlySegment.Margin.Top, knbDlySegment.Margin.Right, knbDlySegment.Margin.Bottom);

                        lblDlyKnob2.Content = effect.Control2Name;
                        lblDlyKnob2.Margin = new Thickness(101, lblDlyKnob2.Margin.Top, 102, lblDlyKnob2.Margin.Bottom);
                        knbDlyLevel.Margin = new Thickness(101, knbDlyLevel.Margin.Top, knbDlyLevel.Margin.Right, knbDlyLevel.Margin.Bottom);

                        lblDlyKnob3.Visibility = Visibility.Visible;
                        lblDlyKnob3.Content = effect.Control3Name;
                        lblDlyKnob3.Margin = new Thickness(170, lblDlyKnob3.Margin.Top, 33, lblDlyKnob3.Margin.Bottom);
                        knbDlyTime.Visibility = Visibility.Visible;
                        knbDlyTime.Margin = new Thickness(170, knbDlyTime.Margin.Top, knbDlyTime.Margin.Right, knbDlyTime.Margin.Bottom);

                        lblDlyKnob4.Visibility = Visibility.Collapsed;
                        knbDlyGUI.Visibility = Visibility.Collapsed;
                    }
                    break;

                // With 5 controls
                case 4:
                    {
                        lblDlyKnob1.Content = effect.Control1Name;
                        lblDlyKnob1.Margin = new Thickness(30, lblDlyKnob1.Margin.Top, 173, lblDlyKnob1.Margin.Bottom);
                        knbDlySegment.Margin = new Thickness(30, knbDlySegment.Margin.Top, knbDlySegment.Margin.Right, knbDlySegment.Margin.Bottom);

                        lblDlyKnob2.Content = effect.Control2Name;
                        lblDlyKnob2.Margin = new Thickness(78, lblDlyKnob2.Margin.Top, 125, lblDlyKnob2.Margin.Bottom);
                        knbDlyLevel.Margin = new Thickness(78, knbDlyLevel.Margin.Top, knbDlyLevel.Margin.Right, knbDlyLevel.Margin.Bottom);

                        lblDlyKnob3.Visibility = Visibility.Visible;
                        lblDlyKnob3.Content = effect.Control3Name;
                        lblDlyKnob3.Margin = new Thickness(126, lblDlyKnob3.Margin.Top, 77, lblDlyKnob3.Margin.Bottom);
                        knbDlyTime.Visibility = Visibility.Visible;
                        knbDlyTime.Margin = new Thickness(126, knbDlyTime.Margin.Top, knbDlyTime.Margin.Right, knbDlyTime.Margin.Bottom);

                        lblDlyKnob4.Visibility = Visibility.Visible;
                        lblDlyKnob4.Content = effect.Control4Name;
                        lblDlyKnob4.Margin = new Thickness(174, lblDlyKnob4.Margin.Top, 29, lblDlyKnob4.Margin.Bottom);
                        knbDlyGUI.Visibility = Visibility.Visible;
                        knbDlyGUI.Margin = new Thickness(174, knbDlyGUI.Margin.Top, knbDlyGUI.Margin.Right, knbDlyGUI.Margin.Bottom);
                    }
                    break;
            }
        }
        // ----------------------------------------------------------------------------------------------------

        public void SetCurrentRvbType(FenvaVo.Patch.RvbTypes rvbType)
        {
            // Reverb version, with Room as the default and indices 0–3 into the reverb effects.
            switch (rvbType)
            {
                case FenvaVo.Patch.RvbTypes.Room:
                default:
                    {
                        lblRvbPedalType.Content = "ROOM";
                        lblRvbType.Content = "REVERB: ROOM";

                        SetRvbWhatsThisContent(FenvaVo.Patch.RvbTypes.Room);
                        SetRvbEffectKnobs(EffectsManager.Instance.GetEffect(FenvaVo.Patch.EffectTypes.Rvb, 0));
                    }
                    break;

                case FenvaVo.Patch.RvbTypes.Hall:
                    {
                        lblRvbPedalType.Content = "HALL";
                        lblRvbType.Content = "REVERB: HALL";

                        SetRvbWhatsThisContent(FenvaVo.Patch.RvbTypes.Hall);
                        SetRvbEffectKnobs(EffectsManager.Instance.GetEffect(FenvaVo.Patch.EffectTypes.Rvb, 1));
                    }
                    break;

                case FenvaVo.Patch.RvbTypes.Spring:
                    {
                        lblRvbPedalType.Content = "SPRING";
                        lblRvbType.Content = "REVERB: SPRING";

                        SetRvbWhatsThisContent(FenvaVo.Patch.RvbTypes.Spring);
                        SetRvbEffectKnobs(EffectsManager.Instance.GetEffect(FenvaVo.Patch.EffectTypes.Rvb, 2));
                    }
                    break;

                case FenvaVo.Patch.RvbTypes.Plate:
                    {
                        lblRvbPedalType.Content = "PLATE";
                        lblRvbType.Content = "REVERB: PLATE";

                        SetRvbWhatsThisContent(FenvaVo.Patch.RvbTypes.Plate);
                        SetRvbEffectKnobs(EffectsManager.Instance.GetEffect(FenvaVo.Patch.EffectTypes.Rvb, 3));
                    }
                    break;
            }

            InvalidateMeasure();
            InvalidateArrange();
        }

        /// <summary>
        /// Reverb has at most three knobs. The two-knob layout is also the default for any other
        /// count, and only a count of exactly 3 shows the third knob at 170.
        /// </summary>
        void SetRvbEffectKnobs(Effect effect)
        {
            switch (effect.NumKnobs)
            {
                // Only two knobs
                case 2:
                default:
                    {
                        lblRvbKnob1.Content = effect.Control1Name;
                        lblRvbKnob1.Margin = new Thickness(48, lblRvbKnob1.Margin.Top, 155, lblRvbKnob1.Margin.Bottom);
                        knbRvbSegment.Margin = new Thickness(48, knbRvbSegment.Margin.Top, knbRvbSegment.Margin.Right, knbRvbSegment.Margin.Bottom);

                        lblRvbKnob2.Content = effect.Control2Name;
                        lblRvbKnob2.Margin = new Thickness(155, lblRvbKnob2.Margin.Top, 48, lblRvbKnob2.Margin.Bottom);
                        knbRvbLevel.Margin = new Thickness(155, knbRvbLevel.Margin.Top, knbRvbLevel.Margin.Right, knbRvbLevel.Margin.Bottom);

                        lblRvbKnob3.Visibility = Visibility.Collapsed;
                        knbRvbGUI.Visibility = Visibility.Collapsed;
                    }
                    break;

                // Three knobs
                case 3:
                    {
                        lblRvbKnob1.Content = effect.Control1Name;
                        lblRvbKnob1.Margin = new Thickness(32, lblRvbKnob1.Margin.Top, 171, lblRvbKnob1.Margin.Bottom);
                        knbRvbSegment.Margin = new Thickness(32, knbRvbSegment.Margin.Top, knbRvbSegment.Margin.Right, knbRvbSegment.Margin.Bottom);

                        lblRvbKnob2.Content = effect.Control2Name;
                        lblRvbKnob2.Margin = new Thickness(101, lblRvbKnob2.Margin.Top, 102, lblRvbKnob2.Margin.Bottom);
                        knbRvbLevel.Margin = new Thickness(101, knbRvbLevel.Margin.Top, knbRvbLevel.Margin.Right, knbRvbLevel.Margin.Bottom);

                        lblRvbKnob3.Visibility = Visibility.Visible;
                        lblRvbKnob3.Content = effect.Control3Name;
                        lblRvbKnob3.Margin = new Thickness(170, lblRvbKnob3.Margin.Top, 33, lblRvbKnob3.Margin.Bottom);
                        knbRvbGUI.Visibility = Visibility.Visible;
                        knbRvbGUI.Margin = new Thickness(170, knbRvbGUI.Margin.Top, knbRvbGUI.Margin.Right, knbRvbGUI.Margin.Bottom);
                    }
                    break;
            }
        }
        #endregion

        #region Worker Threads ------------------------------------------------------------------------------------------------

        /// <summary>
        /// Runs on every UsbDataReceived event. It first checks the delay tempo bytes, then walks
        /// each registered control. Where a control differs from the amp's cached parameter, or the
        /// app is starting up, it posts an update to the dispatcher.
        /// </summary>
        void UpdateControls_DoWork(object sender, EventArgs e)
        {
            if (m_bInitialised == true)
            {
                // Check the delay tap via its' lo/hi bytes only if there is change. This check is faster than the others
                // because these values are appended as part of the 'frontPanel' packet request per vsync
                // therefore we don't need to perform additional requests
                if (m_LastDlyTapHi != m_ampConnection.GetParameter(FenvaVo.enParameterMessageID.SET_DLYTEMPOHI))
                {
                    // Both bytes are re-read whichever one changed, and the tempo is rebuilt as lo
                    // + (hi << 8), so lo 244 and hi 1 give 500 ms.
                    m_LastDlyTapLo = Convert.ToByte(m_ampConnection.GetParameter(FenvaVo.enParameterMessageID.SET_DLYTEMPOLO));
                    m_LastDlyTapHi = Convert.ToByte(m_ampConnection.GetParameter(FenvaVo.enParameterMessageID.SET_DLYTEMPOHI));
                    ushort newTempo = Convert.ToUInt16(m_LastDlyTapLo + (m_LastDlyTapHi << 8));

                    // The new tempo is computed before BeginInvoke and captured by the delegate,
                    // so the queued update uses the value read on this pass.
                    Deployment.Current.Dispatcher.BeginInvoke(delegate()
                    {                       
                            btnDlyEffectTap.Tempo = newTempo;
                            ledDlyEffectTap.FlashRate = newTempo;
                            knbDlyTime.Value = TaldatecConverters.MillisecondsToKnob_Linear(m_nMIN_DLY_TIME, m_nMAX_DLY_TIME, newTempo);
                    });
                }
                else if(m_LastDlyTapLo != m_ampConnection.GetParameter(FenvaVo.enParameterMessageID.SET_DLYTEMPOLO))
                {
                    // Reached only when the high byte matched but the low byte changed; the steps
                    // are the same as above.
                    m_LastDlyTapLo = Convert.ToByte(m_ampConnection.GetParameter(FenvaVo.enParameterMessageID.SET_DLYTEMPOLO));
                    m_LastDlyTapHi = Convert.ToByte(m_ampConnection.GetParameter(FenvaVo.enParameterMessageID.SET_DLYTEMPOHI));
                    ushort newTempo = Convert.ToUInt16(m_LastDlyTapLo + (m_LastDlyTapHi << 8));

                    Deployment.Current.Dispatcher.BeginInvoke(delegate()
                    {
                            btnDlyEffectTap.Tempo = newTempo;
                            ledDlyEffectTap.FlashRate = newTempo;
                            knbDlyTime.Value = TaldatecConverters.MillisecondsToKnob_Linear(m_nMIN_DLY_TIME, m_nMAX_DLY_TIME, newTempo);
                    });
                }


                foreach (IEldarelControl control in m_lstControls)
                {
                    // Controls tied to the tap-switch patch parameter are skipped. During startup
                    // every other control is refreshed; afterwards only those whose Value differs
                    // from the amp's value are refreshed.
                    if (control.ParameterID != FenvaVo.enParameterMessageID.SET_TAPSWITCHPATCH)
                    {
                        if (App.StartingUp || control.Value != m_ampConnection.GetParameter(control.ParameterID))
                        {
                            if (control.ControlType == ControlTypeEnum.CONTINUOUS_KNOB)
                            {
                                Knob knob = (Knob)control;

                                // Assume amp value is always set it's issued
                                Deployment.Current.Dispatcher.BeginInvoke(delegate()
                                {
                                    // Knob updates branch on ControlName. Segment knobs get the
                                    // amp's 0–3 value times 4 (amp 3 becomes knob 12). The mod
                                    // speed knob also updates the rate button and LED through
                                    // ModulationKnobToMilliseconds, and all other knobs take the
                                    // amp value as it is. With interpolation on, the same values
                                    // become animation targets.
                                    if (App.InterpolateOnPatchChange)
                                    {
                                        // These knobs are 0-3 assignments, setting their interpolation target as-is for the main GUI patch
                                        // controls is just going to look daftly unsynchronised and rude for the user 
                                        if (knob.ControlName.Contains("Segment Knob"))
                                        {
                                            knob.InterpolationTargetValue = m_ampConnection.GetParameter(knob.ParameterID) * 4; // mulistepETC is assumed to take place
                                        }
                                        else if (knob.ControlName.Contains("Mod Speed Knob"))
                                        {
                                            knob.InterpolationTargetValue = m_ampConnection.GetParameter(knob.ParameterID);
                                            // The tempo is derived from the target, not from the
                                            // knob's current animated position, so the LED shows
                                            // the final speed at once.
                                            btnModEffectRate.Tempo = ModulationKnobToMilliseconds(knob.InterpolationTargetValue);
                                            ledModEffectRate.FlashRate = btnModEffectRate.Tempo; 
                                        }
                                        else
                                        {
                                            knob.InterpolationTargetValue = m_ampConnection.GetParameter(knob.ParameterID);
                                        }                                       
                                    }
                                    else
                                    {
                                        // These knobs are 0-3 assignments, setting their interpolation target as-is for the main GUI patch
                                        // controls is just going to look daftly unsynchronised and rude for the user 
                                        if (knob.ControlName.Contains("Segment Knob"))
                                        {
                                            knob.Value = m_ampConnection.GetParameter(knob.ParameterID) * 4; // mulistepETC is assumed to take place
                                        }
                                        else if (knob.ControlName.Contains("Mod Speed Knob"))
                                        {
                                            knob.Value = m_ampConnection.GetParameter(knob.ParameterID);                                        
                                            btnModEffectRate.Tempo = ModulationKnobToMilliseconds(knob.Value);
                                            ledModEffectRate.FlashRate = btnModEffectRate.Tempo; 
                                            
                                        }
                                        else
                                        {
                                            knob.Value = m_ampConnection.GetParameter(knob.ParameterID);
                                        }
                                    }
                                    

                                    // A change coming from the amp marks the patch as edited only
                                    // outside manual mode and only when the current patch isn't
                                    // named "NEW SOUND".
                                    if (App.UI != null && App.UI.toolbar.ManualMode == false && m_currentPatch.PatchName != "NEW SOUND")
                                    {
                                        App.UI.toolbar.PatchEdited = true;
                                    }
                                });
                            }
                            else if (control.ControlType == ControlTypeEnum.BUTTON)
                            {
                                PushButton button = (PushButton)control;

                                // Assume amp value is always set it's issued
                                Deployment.Current.Dispatcher.BeginInvoke(delegate()
                                {
                                    // Any non-zero amp value turns the button on, and the matching
                                    // status LED is chosen by the button's parameter ID.
                                    bool bActive = Convert.ToBoolean(m_ampConnection.GetParameter(button.ParameterID));
                                    button.Active = bActive;
                                    
                                    // Swap LED for parameter
                                    if (button.ParameterID == FenvaVo.enParameterMessageID.SET_PEDALSTATUSPEDAL)
                                    {
                                        ledModStatus.On = bActive;
                                    }
                                    else if (button.ParameterID == FenvaVo.enParameterMessageID.SET_PEDALSTATUSAMPDELAY)
                                    {
                                        ledDlyStatus.On = bActive;
                                    }
                                    else if (button.ParameterID == FenvaVo.enParameterMessageID.SET_ASSIGNMENTSTATUSAMPREVERB)
                                    {
                                        ledRvbStatus.On = bActive;
                                    }

                                    if (App.UI != null && App.UI.toolbar.ManualMode == false && m_currentPatch.PatchName != "NEW SOUND")
                                    {
                                        App.UI.toolbar.PatchEdited = true;
                                    }
                                });
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region LayoutRoot Events
        /// <summary>
        /// Clears the mismatch marker on every knob; buttons are skipped. Each clear is posted to
        /// the dispatcher, so it takes effect after the current UI work.
        /// </summary>
        public void UnsetMismatchIndications()
        {
            // Clear control mismatches, when we load the most recent sound
            foreach (IEldarelControl control in m_lstControls)
            {
                if (control.ControlType == ControlTypeEnum.CONTINUOUS_KNOB)
                {
                    Knob knob = (Knob)control;
                    Deployment.Current.Dispatcher.BeginInvoke(delegate()
                    {
                        knob.Mismatch = false;
                    });
                }
            }
        }

        /// <summary>
        /// Releasing the mouse anywhere on the panel ends any drag, because it clears MouseDown on
        /// every control and LayoutRoot_MouseMove checks that flag.
        /// </summary>
        void LayoutRoot_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            foreach (IEldarelControl control in m_lstControls)
            {
                control.MouseDown = false;
            }
        }

        /// <summary>
        /// Handles a knob drag. Only the first control with MouseDown is looked at, and the loop
        /// stops there whether or not it is a knob. The drag distance since the last move becomes a
        /// knob change. That change is sent to the amp in the form the knob's parameter needs, and
        /// the patch and matching effect patch are flagged as edited.
        /// </summary>
        void LayoutRoot_MouseMove(object sender, MouseEventArgs e)
        {
            Point mousePos = e.GetPosition(null);

            foreach (IEldarelControl control in m_lstControls)
            {
                if (control.MouseDown == true)
                {
                    if (control.ControlType != ControlTypeEnum.CONTINUOUS_KNOB)
                    {
                        break;
                    }

                    ModifierKeys mods = Keyboard.Modifiers;
                    // With 'Shift' we're dealing with manual tweaks which should be MUCH
                    // slower to respond and thus we use a different variable
                    int nScaler = (int)(m_nKNOB_MODIFIER * 2); // Increase sensitivity          
                    if ((mods & ModifierKeys.Shift) != 0)
                    {
                        nScaler = (int)(m_nKNOB_MODIFIER * 0.5); // Decrease sensitivity
                    }


                    // Upward movement counts as positive and is multiplied by the scaler,
                    // horizontal movement adds one per pixel, and the total is halved with integer
                    // division. For example, 5 px up without Shift gives 5·4 = 20, so the knob
                    // rises by 10; with Shift it gives 5, so the knob rises by 2. MouseStartPos
                    // then moves to the current point, so each event adds only the new movement.
                    Knob knob = (Knob)control;

                    // Emulate mouse up/down in same way as Mod Rate Knob buttons.
                    // Starting point is when user first presses button
                    int newValPW = Convert.ToInt32((knob.MouseStartPos.Y - mousePos.Y) * nScaler);

                    // Add or subtract amount of x mouse movement            
                    newValPW += Convert.ToInt32(mousePos.X - knob.MouseStartPos.X);

                    // Increase/decrease by the calculated amount
                    knob.Value = knob.Value + newValPW / 2;

                    // Reset start pos for next run
                    knob.MouseStartPos = mousePos;   
                   
                    // Segment needs its' value divided by 4
                    if (knob.ControlName.Contains("Segment Knob"))
                    {
                        // Segment knobs run four steps per amp value, so knob 11 sends 11 / 4 = 2.
                        m_ampConnection.SendParameter(knob.ParameterID, knob.Value / 4);
                    }
                    // Delay Time actually needs two amp values, not one and its transformed like below
                    else if (knob.ControlName.Contains("Dly Time Knob"))
                    {
                        // Emulate new linear lined for on-amp dly time 100-2000ms.
                        ushort nValue = TaldatecConverters.KnobToMilliseconds_Linear(m_nMIN_DLY_TIME, m_nMAX_DLY_TIME, knob.Value);
                        btnDlyEffectTap.Tempo = nValue;
                        ledDlyEffectTap.FlashRate = nValue;

                        // The period is sent as the two bytes from BitwiseHelper, low first,
                        // starting at SET_DLYTEMPOLO. This matches how UpdateControls_DoWork
                        // rebuilds lo + (hi << 8).
                        List<byte> vals = new List<byte>();
                        // Any exception while building or sending the bytes is caught and dropped;
                        // the tap tempo and LED set above keep the new value.
                        try
                        {
                            vals.Add(BitwiseHelper.GetLoByte(nValue));
                            vals.Add(BitwiseHelper.GetHiByte(nValue));
                            m_ampConnection.SendParameters(FenvaVo.enParameterMessageID.SET_DLYTEMPOLO, vals);
                        }
                        catch
                        {

                        }
                    }
                    else if (knob.ControlName.Contains("Mod Speed Knob"))
                    {
                        
                        // The LED flash period is updated from the new knob value before that
                        // value is sent unchanged.
                        ledModEffectRate.FlashRate = ModulationKnobToMilliseconds(knob.Value);
                        m_ampConnection.SendParameter(knob.ParameterID, knob.Value);
                    }                   
                    else
                    {
                        m_ampConnection.SendParameter(knob.ParameterID, knob.Value);

                    }

                    // Mismatch is raised only while an amp is connected; UnsetMismatchIndications
                    // clears it again.
                    if (m_ampConnection.AmpConnected == true)
                    {
                        // Set dot moving to indicate something is changing internally
                        knob.Mismatch = true;
                    }
                    
                    // Edited the patch
                    App.UI.toolbar.PatchEdited = true;

                    // And our subeffect patch
                    if (knob.ControlName.Contains("Mod"))
                    {
                        // The effect patch flag follows the first of Mod, Dly or Rvb found in the
                        // control name.
                        App.UI.frontPanel.ModEffectPatchEdited = true;
                    }
                    else if (knob.ControlName.Contains("Dly"))
                    {
                        App.UI.frontPanel.DlyEffectPatchEdited = true;
                    }
                    else if (knob.ControlName.Contains("Rvb"))
                    {
                        App.UI.frontPanel.RvbEffectPatchEdited = true;
                    }

                    // Only one dragged control is handled per move event.
                    break;
                }
            }
        }

        void LayoutRoot_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // No native mouse wheel support
        }
        #endregion

        #region Unused custom combobox events below

        private void cmbPhaserVariants_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void cmbFlangerVariants_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void cmbChorusVariants_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void cmbTremoloVariants_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void cmbAnalogueVariants_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void cmbTapeVariants_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void cmbMultiVariants_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void cmbRoomVariants_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void cmbHallVariants_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void cmbSpringVariants_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void cmbPlateVariants_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }
        #endregion

        void modEffect_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking a mod effect that is on sends the fixed value 1 for the focused-effect
            // parameter; clicks on an effect that is off send nothing. The delay and reverb
            // handlers below use 2 and 3.
            if (m_currentPatch.ModOn == true)
            {
                m_ampConnection.SendParameter(FenvaVo.enParameterMessageID.SET_MEDWAYANDEXPMODE, 1);
            }
        }

        void dlyEffect_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (m_currentPatch.DlyOn == true)
            {
                m_ampConnection.SendParameter(FenvaVo.enParameterMessageID.SET_MEDWAYANDEXPMODE, 2);
            }
        }

        void rvbEffect_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (m_currentPatch.RvbOn == true)
            {
                m_ampConnection.SendParameter(FenvaVo.enParameterMessageID.SET_MEDWAYANDEXPMODE, 3);
            }
        }

        /// <summary>
        /// Builds a patch from the current amp data, wraps it as a mod effect patch, copies over
        /// any setup from the current mod effect patch and passes it to a new
        /// EffectPatchInfoWindow. The window object isn't stored, so showing and saving depend on
        /// its constructor.
        /// </summary>
        private void menuSaveMod_Click(object sender, RoutedEventArgs e)
        {
            // Create a new patch and its' effect patch from current amp-data + setup any loaded data
            FenvaVo.Patch newSoundPatch = App.UI.CreatePatchFromAmpData();
            EffectPatch newEffectPatch = new EffectPatch(ref newSoundPatch, FenvaVo.Patch.EffectTypes.Mod);
            if (CurrentModEffectPatch != null)
            {
                // Transfer existing setups from this effect patch onto it
                newEffectPatch.ApplyEffectPatchInfo(CurrentModEffectPatch);
            }

            // Show info via the reusable window (handles save too)
            new EffectPatchInfoWindow(ref newEffectPatch);
        }

        private void menuWhatMod_Click(object sender, RoutedEventArgs e)
        {
            // The educational text is picked by the front panel mod-type knob's StepValue, not by
            // this panel's patch.
            new EducationalInfoWindow(EducationalInfo.ModEffectType(App.UI.frontPanel.knbModType.StepValue), "MODULATION EFFECT", MessageBoxButton.OK);
        }

        /// <summary>
        /// Delay version of menuSaveMod_Click.
        /// </summary>
        private void menuSaveDly_Click(object sender, RoutedEventArgs e)
        {
            // Create a new patch and its' effect patch from current amp-data + setup any loaded data
            FenvaVo.Patch newSoundPatch = App.UI.CreatePatchFromAmpData();
            EffectPatch newEffectPatch = new EffectPatch(ref newSoundPatch, FenvaVo.Patch.EffectTypes.Dly);
            if (CurrentDlyEffectPatch != null)
            {
                // Transfer existing setups from this effect patch onto it
                newEffectPatch.ApplyEffectPatchInfo(CurrentDlyEffectPatch);
            }

            // Show info via the reusable window (handles save too)
            new EffectPatchInfoWindow(ref newEffectPatch);
        }

        private void menuWhatDly_Click(object sender, RoutedEventArgs e)
        {
            new EducationalInfoWindow(EducationalInfo.DlyEffectType(App.UI.frontPanel.knbDlyType.StepValue), "DELAY EFFECT", MessageBoxButton.OK);
        }

        /// <summary>
        /// Reverb version of menuSaveMod_Click.
        /// </summary>
        private void menuSaveRvb_Click(object sender, RoutedEventArgs e)
        {
            // Create a new patch and its' effect patch from current amp-data + setup any loaded data
            FenvaVo.Patch newSoundPatch = App.UI.CreatePatchFromAmpData();
            EffectPatch newEffectPatch = new EffectPatch(ref newSoundPatch, FenvaVo.Patch.EffectTypes.Rvb);
            if (CurrentRvbEffectPatch != null)
            {
                // Transfer existing setups from this effect patch onto it
                newEffectPatch.ApplyEffectPatchInfo(CurrentRvbEffectPatch);
            }

            // Show info via the reusable window (handles save too)
            new EffectPatchInfoWindow(ref newEffectPatch);
        }

        private void menuWhatRvb_Click(object sender, RoutedEventArgs e)
        {
            new EducationalInfoWindow(EducationalInfo.RvbEffectType(App.UI.frontPanel.knbRvbType.StepValue), "REVERB EFFECT", MessageBoxButton.OK);
        }

        /// <summary>
        /// Runs when the rate button's tempo changes. The LED takes the period as it is,
        /// ModulationMillisecondsToKnob turns the period into a speed knob step, and that step is
        /// both shown and sent as the effect speed. A 1000 ms chorus tap sets the knob and the amp
        /// speed to 26.
        /// </summary>
        private void btnModEffectRate_TempoChanged(object sender, EventArgs e)
        {
            PushButton btn = sender as PushButton;
            int nSpeed = btn.Tempo;

            ledModEffectRate.FlashRate = nSpeed;

            // Determine new knob value
            int nKnobValue = ModulationMillisecondsToKnob(nSpeed);
            knbModSpeed.Value = nKnobValue;

            m_ampConnection.SendParameter(FenvaVo.enParameterMessageID.SET_EFFECTSPEED, nKnobValue);

            App.UI.toolbar.PatchEdited = true;
            App.UI.frontPanel.ModEffectPatchEdited = true;
        }

        // ----------------------------------------------------------------------------------------------------

        private void btnDlyEffectTap_TempoChanged(object sender, EventArgs e)
        {
            // For the delay tap, the tempo in milliseconds sets the LED and the time knob, then
            // goes to the amp as low and high bytes; 750 ms is sent as 238 and then 2.
            PushButton btn = sender as PushButton;
            int nTempo = btn.Tempo;

            ledDlyEffectTap.FlashRate = nTempo;

            knbDlyTime.Value = TaldatecConverters.MillisecondsToKnob_Linear(m_nMIN_DLY_TIME, m_nMAX_DLY_TIME, nTempo);
            
            List<byte> vals = new List<byte>();
            try
            {
                // Convert.ToUInt16 throws OverflowException for a negative tempo or one above
                // 65535. The catch then skips the send and the edited flags, while the LED and
                // knob have already changed.
                ushort nValue = Convert.ToUInt16(nTempo);
                vals.Add(BitwiseHelper.GetLoByte(nValue));
                vals.Add(BitwiseHelper.GetHiByte(nValue));
                m_ampConnection.SendParameters(FenvaVo.enParameterMessageID.SET_DLYTEMPOLO, vals);

                // Edited the patch
                App.UI.toolbar.PatchEdited = true;
                App.UI.frontPanel.DlyEffectPatchEdited = true;
            }
            catch
            {

            }
        }

        void LayoutRoot_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Cancel all right clicks because silverlight doesn't have a way to stop its internal default
            // context menu ability.
            // See this for more information: http://forums.silverlight.net/p/233763/537605.aspx#537605
            e.Handled = true;
        }
        // ----------------------------------------------------------------------------------------------------
    }
}
