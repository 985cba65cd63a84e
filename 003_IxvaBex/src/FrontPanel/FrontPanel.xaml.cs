/*
 * Drives an amplifier front panel: it mirrors amp parameters into knobs, LED clusters and labels,
 * and sends the user's knob and button changes back to the amp. Every control sits in the Controls
 * list at the index given by EldarelControls, so GetControl depends on SetUpControls having added
 * them in that order. Amp reports reach UpdateControls, which queues per-control work on the UI
 * dispatcher, and every read of Amp happens under AmpLock. Loading a patch through CurrentPatch
 * pushes every stored value onto the panel in one pass, then clears the toolbar's edited flag.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using IxvaBex.Interfaces;
using FenvaVo;
using System.Windows.Media.Imaging;
using Silverlight.Controls.ToolTips;
using System.Windows.Resources;
using System.Windows.Threading;

namespace IxvaBex.FrontPanel
{
    public partial class FrontPanel : FrontPanelBase, IFrontPanel
    {
        #region Front panel controls enum

        /// <summary>
        /// Each value is an index into Controls and must match the Add order in SetUpControls. For
        /// example, KNB_TVP is 7, which selects knbTVP, and BTN_TVP is 8, which selects ledbtnTVP.
        /// </summary>
        enum EldarelControls
        {
            KNB_VOICE,
            KNB_GAIN,
            KNB_VOLUME,
            KNB_BASS,
            KNB_MIDDLE,
            KNB_TREBLE,
            KNB_ISF,
            KNB_TVP,
            BTN_TVP,
            KNB_MOD_TYPE,
            KNB_DLY_TYPE,
            KNB_RVB_TYPE
        };
        #endregion

        #region LED Enum

        /// <summary>
        /// Names the panel LEDs in groups: six voice and six TVP, then four each for modulation,
        /// delay and reverb type, 24 in all. The groups match the LED lists built in SetUpControls.
        /// </summary>
        enum LEDs
        {
            VOICE_0,
            VOICE_1,
            VOICE_2,
            VOICE_3,
            VOICE_4,
            VOICE_5,
            TVP_0,
            TVP_1,
            TVP_2,
            TVP_3,
            TVP_4,
            TVP_5,
            MOD_TYPE_0,
            MOD_TYPE_1,
            MOD_TYPE_2,
            MOD_TYPE_3,
            DLY_TYPE_0,
            DLY_TYPE_1,
            DLY_TYPE_2,
            DLY_TYPE_3,
            RVB_TYPE_0,
            RVB_TYPE_1,
            RVB_TYPE_2,
            RVB_TYPE_3
        };
        #endregion

        /// <summary>
        /// Pairs the voice knob with its six LEDs. It is created in SetUpControls, so the
        /// CurrentPatch setter and UpdateControl can only use it once construction has finished.
        /// </summary>
        private KnobCluster m_voiceCluster;
        private KnobCluster m_TVPCluster;
        /// <summary>
        /// Set when a left press starts on the TVP button and cleared on release. A press that
        /// starts elsewhere and ends on the button leaves it false, so the release handler does
        /// nothing in that case.
        /// </summary>
        private bool m_bTvpLeftMouseDown = false;
        private bool m_bModEffectPatchEdited = false;
        private bool m_bDlyEffectPatchEdited = false;
        private bool m_bRvbEffectPatchEdited = false;

        private bool Initialised { get; set; }
        private const int FX_VARIANT_STEPPED_KNOB_MODIFIER = 2;
        /// <summary>
        /// Passed to the TVP cluster in place of a real step (0 to 5) when TVP is off.
        /// </summary>
        private const int TURN_OFF_ALL_LEDS = -1;
        /// <summary>
        /// Captured once at construction. The amp callbacks use it to queue UI work on the UI
        /// thread, and work queued on it runs in the order it was queued.
        /// </summary>
        private Dispatcher thisDispatcher = Deployment.Current.Dispatcher;

        /// <summary>
        /// Starts as an empty Patch so that the TVP handler and ApplyEffectPatch have an object to
        /// write to before any patch is loaded.
        /// </summary>
        private Patch m_currentPatch = new Patch();
        /// <summary>
        /// The setter needs SetUpControls to have run, because it uses both clusters. It updates
        /// the voice LEDs first, then the effect variants and effect type knobs, then the
        /// continuous knobs, then TVP.
        /// </summary>
        public Patch CurrentPatch
        {
            get { return m_currentPatch; }
            set
            {
                m_currentPatch = value;

                // Need to switch out the LEDs to the first of the
                // cluster we just selected
                m_voiceCluster.SetKnobStepValue((int)m_currentPatch.Voice);

                // Switch the Chevrons to the correct ones for what we
                // have loaded.
                EffectsManager.Instance.SetEffectVariants(m_currentPatch);

                // Also to deal with the non-interpolated onces
                SetModWithStepValue((int)m_currentPatch.CurrentMod); // Just to set chevrons
                SetDlyWithStepValue((int)m_currentPatch.CurrentDly);
                SetRvbWithStepValue((int)m_currentPatch.CurrentRvb);

                // App.InterpolateOnPatchChange decides whether the patch values become
                // interpolation targets or are assigned directly. UpdateControl makes the same
                // choice for changes reported by the amp.
                if (App.InterpolateOnPatchChange)
                {
                    knbGain.InterpolationTargetValue = m_currentPatch.Gain;
                    knbVolume.InterpolationTargetValue = m_currentPatch.Volume;
                    knbBass.InterpolationTargetValue = m_currentPatch.Bass;
                    knbMiddle.InterpolationTargetValue = m_currentPatch.Middle;
                    knbTreble.InterpolationTargetValue = m_currentPatch.Treble;
                    knbISF.InterpolationTargetValue = m_currentPatch.ISF;
                }
                else
                {
                    knbGain.Value = m_currentPatch.Gain;
                    knbVolume.Value = m_currentPatch.Volume;
                    knbBass.Value = m_currentPatch.Bass;
                    knbMiddle.Value = m_currentPatch.Middle;
                    knbTreble.Value = m_currentPatch.Treble;
                    knbISF.Value = m_currentPatch.ISF;
                }

                // The TVP step is stored even when TVP is off. The LEDs show it only when the
                // button is on, so switching TVP on later restores this position.
                knbTVP.StepValue = Convert.ToInt32(m_currentPatch.TVP);

                bool on = m_currentPatch.TvpOn;
                ledbtnTVP.On = on;
                // Now set the LEDs correctly
                m_TVPCluster.SetKnobStepValue(on ? knbTVP.StepValue : TURN_OFF_ALL_LEDS);

                // Queued rather than run inline, so the flag is reset after the setter returns and
                // after any dispatcher work that was already queued. A patch named "NEW PATCH"
                // keeps its edited state, and manual mode is left alone.
                thisDispatcher.BeginInvoke(() =>
                {
                    if (App.UI.toolbar != null &&
                        !App.UI.toolbar.ManualMode &&
                        m_currentPatch.PatchName != "NEW PATCH")
                    {
                        App.UI.toolbar.PatchEdited = false;
                    }
                });
            }
        }

        /// <summary>
        /// Casts the enum to an int and uses it as a list index. It fails if SetUpControls has not
        /// filled Controls, or if the enum and the list order drift apart.
        /// </summary>
        private IEldarelControl GetControl(EldarelControls control)
        {
            return Controls[Convert.ToInt32(control)];
        }

        /// <summary>
        /// Serialises access to Amp and its CurrentAmpRange across the Loaded handler, the queued
        /// dispatcher callbacks and the TVP button handler.
        /// </summary>
        private object AmpLock = new object();

        #region Constructor

        /// <summary>
        /// InitializeComponent must run first, because SetUpControls uses the named elements it
        /// creates. The three effect type knobs then push their initial StepValue through the
        /// SetXWithValue helpers. Initialised is set last, so UpdateControls ignores amp reports
        /// until the panel is fully built.
        /// </summary>
        public FrontPanel()
        {
            InitializeComponent();

            SetUpControls();

            Knob fx = (Knob)GetControl(EldarelControls.KNB_MOD_TYPE);

            SetModWithValue(fx.StepValue);
            fx = (Knob)GetControl(EldarelControls.KNB_DLY_TYPE);
            SetDlyWithValue(fx.StepValue);
            fx = (Knob)GetControl(EldarelControls.KNB_RVB_TYPE);
            SetRvbWithValue(fx.StepValue);

            SetWhatsThisContent();

            this.Loaded += FrontPanel_Loaded;

            Initialised = true;
        }
        /// <summary>
        /// A null Amp or a null amp range counts as TVP available, so the panel shows the full TVP
        /// controls until a connected amp reports otherwise.
        /// </summary>
        private void FrontPanel_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateConnectionStatus(sender, e);

            lock (AmpLock)
            {
                SetTVPStatus(this.Amp == null || this.Amp.CurrentAmpRange == null || this.Amp.CurrentAmpRange.IsTVPAvailable);
                EffectsManager.Instance.SwitchEffectsIfNeeded(knbVoice.StepValue);

                // App.UI is checked first because the effects chain may not exist yet when the
                // panel loads.
                if (App.UI != null)
                    { App.UI.effectsChain.SwitchEffectsIfNeeded(1); }
            }

        }

        /// <summary>
        /// Reacts only to CurrentAmpRange changes. It queues the TVP availability update through
        /// the control's Dispatcher because that update changes UI elements, and the lock is taken
        /// inside the callback where Amp is read.
        /// </summary>
        protected override void amp_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentAmpRange")
            {
                // We need to grey out the TVP button if it's not available and
                // change the LEDs for the TVP knob if needed.
                Dispatcher.BeginInvoke(() =>
                {
                    lock (AmpLock)
                    {
                        SetTVPStatus(this.Amp == null || this.Amp.CurrentAmpRange == null || this.Amp.CurrentAmpRange.IsTVPAvailable);
                    }
                });
            }
        }

        /// <summary>
        /// Assigns static help text to each control. Nothing here depends on amp or patch state.
        /// </summary>
        private void SetWhatsThisContent()
        {
            knbVoice.WhatsThisContent = @"The Voice control changes the preamp voicing, ranging from ultra clean to extremely overdriven.

		CLEAN WARM
		Very clean, dynamic

		CLEAN BRIGHT
		‘Boutique’, will break up when pushed hard

		CRUNCH
		Classic medium gain overdrive

		SUPER CRUNCH
		More gain and punch than Crunch

		OD 1
		Hot-rodded Master Volume overdrive with medium power amp damping

		OD 2
		Mid boosted hot-rod overdrive";
            knbGain.WhatsThisContent = @"The Gain control adjusts the amount of overdrive or distortion. Depending on the Voice selected, low settings (counter clockwise) will deliver a clean sound on the edge of break-up. As the Gain control is turned clockwise the sound will become more overdriven, moving through beautiful crunch tones until, at its maximum position, a full distorted tone is achieved.";
            knbVolume.WhatsThisContent = @"This behaves like a valve amp’s master volume control. Turning it clockwise increases the volume. High levels of volume will introduce the effect of valve power amp distortion and compression, depending on the TVP setting you have selected";
            knbBass.WhatsThisContent = @"The bass control adjusts the amount of low-end frequencies in your tone. This amp has an advanced tone shaping circuit which allows the tone to be tight and cutting (counter clockwise) to warm and thumping (clockwise).";
            knbMiddle.WhatsThisContent = "The middle control adjusts the amount of middle (‘mid’) frequencies in your tone. The mid frequencies are particularly important in setting the amount of ‘body’ your tone has. With the middle control set to its minimum position (fully counter clockwise) the sound will be aggressive and scooped, a tone ideal for aggressive rhythm playing. As the middle control is increased (clockwise) the amount of ‘body’ is increased, which is more suitable for sustained lead guitar tones.";
            knbTreble.WhatsThisContent = @"The treble control allows exact adjustment of the treble frequencies within the sound. At low settings (counter clockwise) the sound will be warm and dark in character. As the treble control is increased (clockwise) the sound will become brighter. At the maximum settings the sound will be aggressive and cutting.";
            knbISF.WhatsThisContent = @"The patented ISF control works in conjunction with the Bass, Middle and Treble controls. It allows you to choose the exact tonal signature you prefer. Fully counter clockwise has a more American characteristic with a tight bottom-end and more aggressive middle, and fully clockwise has a British characteristic which is more ‘woody’ and less aggressive. Unlike conventional ‘contour’ controls and parametric equalisation systems, the Bass, Middle and Treble controls remain interactive with each other just like in a traditional guitar amplifier tone stack. This leads to a very familiar, musical response.";
            knbTVP.WhatsThisContent = @"Eldarel’s patent-applied-for True Valve Power offers six distinctly different power valve responses – EL84, 6V6, EL34, KT66, 6L6 and KT88. When engaged it delivers the response, dynamics, sag and break-up characteristics of a valve amp and uniquely delivers the same acoustic power output as an equivalent valve power amp. This means that these amps deliver live without compromise – True Valve Power means LOUD as Valve™.

TVP changes the characteristics of the sound from compressed and spongy to dynamic and tight.


		EL84
		Bell-like full bodied Class A with lots of compression

		6V6
		Crisp Class A with high compression and tight mids

		EL34
		Classic British Class A/B crunch with full bodied soft break-up

		KT66
		Rich and warm vintage British hot biased Class A/B

		6L6
		Tight dynamic Class A/B with extended high and lows

		KT88
		Tight, bold and dynamic Class A/B with strong low end


As you move from KT88 to EL84 the amount of compression and overdrive available from each valve response is increased. Additionally, when either of the two clean voices is selected the output compression and overdrive are affected by the gain control.";
            ledbtnTVP.WhatsThisContent = @"Pressing this switch turns TVP on and off. The internal button LED will light to show TVP is on. When the LED is off, TVP is not active and the TVP Selector will be deactivated. With TVP off the power amplifier has a linear response and you will not be able to achieve the valve-like sag, compression and power that TVP delivers.";

            knbModType.WhatsThisContent = @"Choose between 4 different studio quality modulation effects: each based on an iconic example of its type. Fully counter-clockwise the modulation effects will be switched off. By rotating the control clockwise you can select between phaser, flanger, chorus and tremolo (select a modulation effect, then right click on the pedal below for more information).";
            knbDlyType.WhatsThisContent = @"Choose between 4 different studio quality delay effects: each based on a classic example of its type. Fully counter-clockwise the delay effects will be switched off. By rotating the control clockwise you can select between linear, analogue, tape and multi delays (select a delay effect, then right click on the pedal below for more information).";
            knbRvbType.WhatsThisContent = @"Choose between 4 different studio quality reverb effects: each based on a classic example of its type. Fully counter-clockwise the reverb effects will be switched off. By rotating the control clockwise you can select between room, hall, spring and plate reverbs (select a reverb effect, then right click on the pedal below for more information).";
        }

        #endregion

        #region Control Updating

        /// <summary>
        /// Does nothing until the constructor finishes or while Amp is null, and it skips
        /// EFX_On_Off controls. A control is refreshed only when its value differs from the amp's.
        /// For example, if Gain shows 5 and the amp reports 7, UpdateControl queues the knob
        /// change, and the patch-modified check is queued after it, so the check runs after the
        /// knob moves.
        /// </summary>
        protected override void UpdateControls(object sender, EventArgs e)
        {
            if (Initialised)
            {
                foreach (IEldarelControl control in Controls)
                {
                    if (control.ParameterID != enParameterMessageID.EFX_On_Off &&
                        Amp != null && control.Value != Amp.GetParameter(control.ParameterID))
                    {
                        UpdateControl(control);
                        thisDispatcher.BeginInvoke(() =>
                        {
                            SetPatchModifiedIfNeeded(m_currentPatch);
                        });

                    }
                }
            }
        }

        /// <summary>
        /// Picks the update path from ControlType. Each branch reads the amp parameter again inside
        /// its queued callback under AmpLock, so it applies the value current at run time, not the
        /// value UpdateControls compared against.
        /// </summary>
        private void UpdateControl(IEldarelControl control)
        {
            if (control.ControlType == ControlTypeEnum.KNOB)
            {
                Knob knob = (Knob)control;

                thisDispatcher.BeginInvoke(() =>
                {
                    lock (AmpLock)
                    {
                        if (Amp != null)
                        {
                            if (App.InterpolateOnPatchChange)
                            {
                                knob.InterpolationTargetValue = Amp.GetParameter(knob.ParameterID);
                            }
                            else
                            {
                                knob.Value = Amp.GetParameter(knob.ParameterID);
                            }
                        }
                    }
                });
            }
            else if (control.ControlType == ControlTypeEnum.STEPPED_KNOB)
            {
                Knob knob = (Knob)control;

                thisDispatcher.BeginInvoke(() =>
                {
                    lock (AmpLock)
                    {
                        if (Amp != null)
                        {
                            // Voice and TVP steps are shown only when the knob's UpdateData is
                            // set. TVP is also skipped while the TVP button's Value is not 1, so
                            // its LEDs stay dark when TVP is off.
                            if (knob.ControlName.Equals(@"Voice") && knob.UpdateData)
                            {
                                m_voiceCluster.SetKnobStepValue(Amp.GetParameter(knob.ParameterID));
                            }
                            else if (knob.ControlName.Equals(@"TVP"))
                            {
                                if (GetControl(EldarelControls.BTN_TVP).Value == 1 && knob.UpdateData)
                                {
                                    m_TVPCluster.SetKnobStepValue(Amp.GetParameter(knob.ParameterID));
                                }
                            }
                        }
                    }
                });
            }
            else if (control.ControlType == ControlTypeEnum.LED_BUTTON)
            {
                LEDButton ledButton = (LEDButton)control;

                thisDispatcher.BeginInvoke(() =>
                {
                    lock (AmpLock)
                    {
                        if (Amp != null)
                        {
                            // Convert.ToBoolean treats any nonzero parameter as on. When on, the
                            // TVP cluster shows the amp's current TVP step; when off, it gets
                            // TURN_OFF_ALL_LEDS.
                            bool bTVP = Convert.ToBoolean(Amp.GetParameter(ledButton.ParameterID));
                            ledButton.On = bTVP;

                            m_TVPCluster.SetKnobStepValue(bTVP ? Amp.GetParameter(knbTVP.ParameterID) : TURN_OFF_ALL_LEDS);
                        }
                    }
                });
            }
            else if (control.ControlType == ControlTypeEnum.FX_TYPE_STEPPED_KNOB)
            {
                Knob knob = (Knob)control;

                thisDispatcher.BeginInvoke(() =>
                {
                    lock (AmpLock)
                    {
                        // Exits early when the knob already sits on the amp's step, so unchanged
                        // effect types do not refresh their LEDs and labels. Each of the three
                        // type knobs is routed by ControlName and only when UpdateData is set.
                        if (Amp != null && (knob.StepValue != Amp.GetParameter(knob.ParameterID)))
                        {
                            int fxValue = Amp.GetParameter(knob.ParameterID);

                            if (knob.ControlName.Equals(@"ModType") && knob.UpdateData)
                            {
                                SetModWithStepValue(fxValue);
                            }
                            else if (knob.ControlName.Equals(@"DlyType") && knob.UpdateData)
                            {
                                SetDlyWithStepValue(fxValue);
                            }
                            else if (knob.ControlName.Equals(@"RvbType") && knob.UpdateData)
                            {
                                SetRvbWithStepValue(fxValue);
                            }
                        }
                    }
                });
            }
        }

        #endregion

        #region Internal Functions

        private void SetUpControls()
        {
            // Add order is tied to EldarelControls; insert or move entries in both places
            // together.
            Controls = new List<IEldarelControl>();
            // Each entry's position here is the value of the matching EldarelControls member.
            Controls.Add(knbVoice);
            Controls.Add(knbGain);
            Controls.Add(knbVolume);
            Controls.Add(knbBass);
            Controls.Add(knbMiddle);
            Controls.Add(knbTreble);
            Controls.Add(knbISF);
            Controls.Add(knbTVP);
            Controls.Add(ledbtnTVP);
            Controls.Add(knbModType);
            Controls.Add(knbDlyType);
            Controls.Add(knbRvbType);

            // Set up LED Clusters
            List<LED> leds = new List<LED>
            {
                ledVoice0,
                ledVoice1,
                ledVoice2,
                ledVoice3,
                ledVoice4,
                ledVoice5
            };
            // The voice and TVP clusters each get their six LEDs in index order 0 to 5.
            m_voiceCluster = new KnobCluster(knbVoice, leds);

            List<LED> tvpLeds = new List<LED>
            {
                ledTVP0,
                ledTVP1,
                ledTVP2,
                ledTVP3,
                ledTVP4,
                ledTVP5
            };
            m_TVPCluster = new KnobCluster(knbTVP, tvpLeds);

            List<LED> modLeds = new List<LED>
            {
                ledModType0,
                ledModType1,
                ledModType2,
                ledModType3
            };
            List<string> modLabels = new List<string>
            {
                @"PHASER",
                @"FLANGER",
                @"CHORUS",
                @"TREMOLO"
            };
            // The labelled clusters each get four LEDs plus a label element and four names, listed
            // in the same order as the LEDs.
            ModCluster = new LabelledKnobCluster(knbModType, modLeds, lblModType, modLabels);

            List<LED> dlyLeds = new List<LED>
            {
                ledDlyType0,
                ledDlyType1,
                ledDlyType2,
                ledDlyType3
            };
            List<string> dlyLabels = new List<string>
            {
                @"LINEAR",
                @"ANALOGUE",
                @"TAPE",
                @"MULTI"
            };
            DlyCluster = new LabelledKnobCluster(knbDlyType, dlyLeds, lblDlyType, dlyLabels);

            List<LED> rvbLeds = new List<LED>
            {
                ledRvbType0,
                ledRvbType1,
                ledRvbType2,
                ledRvbType3
            };
            List<string> rvbLabels = new List<string>
            {
                @"ROOM",
                @"HALL",
                @"SPRING",
                @"PLATE"
            };
            RvbCluster = new LabelledKnobCluster(knbRvbType, rvbLeds, lblRvbType, rvbLabels);

            // Set up Effect Patch Display Managers
            ModPatchDisplay = new EffectPatchDisplayManager(lblModVariant);
            DlyPatchDisplay = new EffectPatchDisplayManager(lblDlyVariant);
            RvbPatchDisplay = new EffectPatchDisplayManager(lblRvbVariant);

            // Bind mouse events for the TVP button for invert operation
            ledbtnTVP.MouseLeftButtonDown += TVPButton_MouseLeftButtonDown;
            ledbtnTVP.MouseLeftButtonUp += TVPButton_MouseLeftButtonUp;
        }

        private void SetVoiceLEDs(double dKnobValue)
        {
            m_voiceCluster.SetKnobValue(dKnobValue);
        }

        /// <summary>
        /// true shows the normal background, hides the grayout overlay, enables the TVP button and
        /// shows the TVP knob and LEDs. false swaps in the alternate background and shows the
        /// overlay, whose click handler explains that TVP is unavailable. It also collapses the
        /// knob and all six LEDs.
        /// </summary>
        private void SetTVPStatus(bool active)
        {
            imgFrontPanel.Source = active ? (new BitmapImage(new Uri("/IxvaBex;component/Images/FrontPanelBackground.png", UriKind.Relative))) : (new BitmapImage(new Uri("/IxvaBex;component/Images/FrontPanelBackground_IDCore.png", UriKind.Relative)));
            TvpGrayout.Visibility = active ? Visibility.Collapsed : Visibility.Visible;
            ledbtnTVP.IsEnabled = active;
            ledbtnTVP.On = ledbtnTVP.On;

            // Hide the LEDs
            ledTVP0.Visibility = !active ? Visibility.Collapsed : Visibility.Visible;
            ledTVP1.Visibility = !active ? Visibility.Collapsed : Visibility.Visible;
            ledTVP2.Visibility = !active ? Visibility.Collapsed : Visibility.Visible;
            ledTVP3.Visibility = !active ? Visibility.Collapsed : Visibility.Visible;
            ledTVP4.Visibility = !active ? Visibility.Collapsed : Visibility.Visible;
            ledTVP5.Visibility = !active ? Visibility.Collapsed : Visibility.Visible;

            knbTVP.Visibility = !active ? Visibility.Collapsed : Visibility.Visible;
        }
        /// <summary>
        /// Releasing the mouse anywhere on the panel ends every control's drag by clearing
        /// MouseDown, and it also clears the TVP press flag.
        /// </summary>
        private void LayoutRoot_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            foreach (IEldarelControl control in Controls)
            {
                control.MouseDown = false;
            }

            m_bTvpLeftMouseDown = false;
        }

        /// <summary>
        /// Only forwards to the base handler.
        /// </summary>
        public override void LayoutRoot_MouseMove(object sender, MouseEventArgs e)
        {
            base.LayoutRoot_MouseMove(sender, e);
        }

        #endregion

        #region Internal Parameter Handlers

        /// <summary>
        /// Voice LEDs always follow the knob, while TVP LEDs follow it only when the TVP button's
        /// Value is 1. Either way, and for any other name, the knob's StepValue (not the raw value
        /// argument) is sent to the amp, so the TVP step still reaches the amp while TVP is off.
        /// </summary>
        protected override void MoveSteppedKnob(Knob knobControl, int value)
        {
            if (knobControl.ControlName.Equals(@"Voice"))
            {
                m_voiceCluster.SetKnobValue(value);
            }
            else if (knobControl.ControlName.Equals(@"TVP"))
            {
                // Only do anything if TVP is switched on.
                if (GetControl(EldarelControls.BTN_TVP).Value == 1)
                {
                    m_TVPCluster.SetKnobValue(value);
                }
            }
            SendValueToAmp(knobControl, knobControl.StepValue);
        }

        /// <summary>
        /// Routes the moving value to the matching effect type helper by ControlName, then sends
        /// the knob's StepValue to the amp. Unknown names are still sent.
        /// </summary>
        protected override void MoveFXSteppedKnob(Knob knobControl, int value)
        {
            if (knobControl.ControlName.Equals(@"ModType"))
            {
                SetModWithValue(value);
            }
            else if (knobControl.ControlName.Equals(@"DlyType"))
            {
                SetDlyWithValue(value);
            }
            else if (knobControl.ControlName.Equals(@"RvbType"))
            {
                SetRvbWithValue(value);
            }
            SendValueToAmp(knobControl, knobControl.StepValue);
        }

        private void TVPButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            m_bTvpLeftMouseDown = true;
        }

        /// <summary>
        /// Acts only on a release that follows a press on the button. The LEDs follow the button's
        /// On state, and its Value (the same button, read through GetControl) is sent to the amp as
        /// TVPOn and stored in the patch. Any nonzero value counts as on. The toolbar is then
        /// marked as edited.
        /// </summary>
        private void TVPButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (m_bTvpLeftMouseDown)
            {
                bool bEnabled = ledbtnTVP.On;
                m_TVPCluster.SetKnobStepValue(bEnabled ? knbTVP.StepValue : TURN_OFF_ALL_LEDS);

                int onOff = GetControl(EldarelControls.BTN_TVP).Value;

                lock (AmpLock)
                {
                    if (Amp != null)
                    {
                        Amp.SendParameter(enParameterMessageID.TVPOn, onOff);
                    }
                }
                m_currentPatch.TvpOn = Convert.ToBoolean(onOff);
                m_bTvpLeftMouseDown = false;

                App.UI.toolbar.PatchEdited = true;
            }
        }

        #endregion

        #region Context Menu Handlers

        private void menuUsbWhatsThis_Click(object sender, RoutedEventArgs e)
        {
            OpenWhatsThisForUSB();
        }

        /// <summary>
        /// Each clear item forwards to the matching base-class clear helper for its effect type.
        /// </summary>
        private void menuClearModEffectPatch_Click(object sender, RoutedEventArgs e)
        {
            ClearModClick();
        }

        private void menuClearDlyEffectPatch_Click(object sender, RoutedEventArgs e)
        {
            ClearDlyClick();
        }

        private void menuClearRvbEffectPatch_Click(object sender, RoutedEventArgs e)
        {
            ClearRvbClick();
        }

        /// <summary>
        /// The grayout overlay is only visible when TVP is unavailable, so this message appears
        /// only in that state.
        /// </summary>
        private void TvpGrayout_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MessageWindow mw = new MessageWindow("True Valve Power is not available on your amplifier. For more information, see www.vendor.example.", "TVP Not Available", MessageBoxButton.OK);
            mw.Show();
        }
        #endregion

        #region Base Class Drawing Functions

        /// <summary>
        /// Base-class drawing hook that puts the USB status text into the port's tooltip.
        /// </summary>
        protected override void SetUSBToolTip(string tooltip)
        {
            usbTooltip.Content = tooltip;
        }

        /// <summary>
        /// Base-class drawing hook that swaps the USB port image.
        /// </summary>
        protected override void SetUSBImage(ImageSource image)
        {
            imgUsbPort.Source = image;
        }

        #endregion

        #region Base Class Effect Patch Application

        /// <summary>
        /// Copies the effect patch's parameters into the loaded patch, so a later save or compare
        /// includes them.
        /// </summary>
        protected override void ApplyEffectPatch(IEffectPatch effectPatch)
        {
            m_currentPatch.ApplyEffectPatchParameters(effectPatch);
        }

        #endregion
    }
}
