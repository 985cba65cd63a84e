/*
 * Binds a front-panel view to an amp model and a current patch, keeping both in step. Patch loads
 * come in through CurrentPatch, which pushes the patch onto every control. The user's knob moves
 * and TVP button clicks go out through SendValueToAmp and SendParameter. Amp changes come back
 * through UpdateControls, which queues per-control refreshes on the UI dispatcher. All reads and
 * writes of Amp that go through the dispatcher or the Loaded handler are serialised on AmpLock.
 * Controls is indexed by the EldarelControls ordinals, so SetUpControls must run before any
 * lookup.
 */
#pragma warning disable 108
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using FenvaVo;
using IxvaBex.Interfaces;

namespace IxvaBex.FrontPanel
{
    public partial class KennetFrontPanel : FrontPanelBase, IFrontPanel
    {
        #region Enums

        /// <summary>
        /// The ordinal of each member is its index in Controls, which GetControl relies on. For
        /// example, BTN_TVP is 8 and ledbtnTVP is the ninth control added in SetUpControls.
        /// Reordering either side without the other makes GetControl return the wrong control.
        /// </summary>
        private enum EldarelControls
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

        /// <summary>
        /// The members are grouped in the same order and sizes as the LED lists built in
        /// SetUpControls: six voice, six TVP, then four each for modulation, delay and reverb.
        /// </summary>
        private enum LEDs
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
        }

        #endregion

        #region Constants
        
        private const int FX_VARIANT_STEPPED_KNOB_MODIFIER = 2;
        /// <summary>
        /// Passed to the TVP cluster in place of a step index while TVP is off. All six TVP LEDs go
        /// dark, but knbTVP keeps its StepValue so the selection can be shown again when TVP is
        /// switched back on.
        /// </summary>
        private const int TURN_OFF_ALL_LEDS = -1;
        
        #endregion
        #region Data Members

        /// <summary>
        /// Both clusters are created in SetUpControls. Anything that uses them, including the
        /// CurrentPatch setter, must run after the constructor.
        /// </summary>
        private KnobCluster m_voiceCluster;
        private KnobCluster m_TVPCluster;
        /// <summary>
        /// Set only by a left press on the TVP button and consumed by its release handler. A
        /// release therefore acts only when the press started on the button.
        /// LayoutRoot_MouseLeftButtonUp also clears it.
        /// </summary>
        private bool m_bTvpLeftMouseDown = false;

        private bool m_bModEffectPatchEdited = false;
        private bool m_bDlyEffectPatchEdited = false;
        private bool m_bRvbEffectPatchEdited = false;

        #endregion
        #region Properties

        /// <summary>
        /// Becomes true only as the last step of the constructor. Until then UpdateControls does
        /// nothing, so amp refreshes cannot reach controls that are half set up.
        /// </summary>
        private bool Initialised { get; set; }
        
        /// <summary>
        /// Setting a patch pushes every stored value onto the panel, then queues a reset of the
        /// toolbar's edited flag. The value is dereferenced straight away, so it must not be null.
        /// </summary>
        public Patch CurrentPatch
        {
            get 
            {
                return m_currentPatch;
            }
            set
            {
                m_currentPatch = value;

                m_voiceCluster.SetKnobStepValue((int)m_currentPatch.Voice);
                // The effect variants come from the patch itself, so they are set before the three
                // stepped effect knobs are positioned from the patch's indices.
                EffectsManager.Instance.SetEffectVariants(m_currentPatch); // can't rely on array indexing being the same in both cases, so need to do this first

                SetModWithStepValue((int)m_currentPatch.CurrentMod);
                SetDlyWithStepValue((int)m_currentPatch.CurrentDly);
                SetRvbWithStepValue((int)m_currentPatch.CurrentRvb);

                // When interpolation is on, each continuous knob only gets a target and moves
                // toward it. Otherwise it jumps to the stored value at once.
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

                knbTVP.StepValue = Convert.ToInt32(m_currentPatch.TVP);

                bool tvpOn = m_currentPatch.TvpOn;
                ledbtnTVP.On = tvpOn;
                // The TVP knob always takes the stored step, but the LEDs show it only when TVP is
                // on. For example, a patch with TvpOn false and TVP 3 leaves knbTVP at step 3 with
                // every LED dark.
                m_TVPCluster.SetKnobStepValue(tvpOn ? knbTVP.StepValue : TURN_OFF_ALL_LEDS);

                // Queued on the dispatcher so the edited flag is cleared after work already
                // waiting there. A patch named "NEW PATCH", or a toolbar in manual mode, keeps its
                // current edited state.
                thisDispatcher.BeginInvoke(delegate
                {
                    if (App.UI.toolbar != null && !App.UI.toolbar.ManualMode && m_currentPatch.PatchName != "NEW PATCH")
                    {
                        App.UI.toolbar.PatchEdited = false;
                    }
                });
            }
        }

        #endregion
        #region Methods

        /// <summary>
        /// Looks a control up by the enum ordinal, as a plain list index. This only works after
        /// SetUpControls has filled Controls in enum order.
        /// </summary>
        private IEldarelControl GetControl(EldarelControls control)
        { 
            return this.Controls[Convert.ToInt32(control)];
        }

        #endregion

        #region Variables

        /// <summary>
        /// The UI-thread dispatcher. Every closure queued on it touches UI elements, so that work
        /// runs on the UI thread whichever thread raised the update.
        /// </summary>
        private Dispatcher thisDispatcher = System.Windows.Deployment.Current.Dispatcher;
        private Patch m_currentPatch = new Patch();
        /// <summary>
        /// Serialises use of Amp across the Loaded handler, the amp-range callback, the queued
        /// control refreshes and the TVP button send.
        /// </summary>
        private System.Object AmpLock = new System.Object();

        #endregion

        #region Constructors

        /// <summary>
        /// InitializeComponent must run first because SetUpControls reads the named XAML elements.
        /// SetUpControls must come before GetControl, which indexes the list it builds. The three
        /// calls after it sync each effect cluster's LEDs and label with the knob's starting step.
        /// </summary>
        public KennetFrontPanel()
        {
            InitializeComponent();

            SetUpControls();

            Knob fxTypeKnob = (Knob)(GetControl(EldarelControls.KNB_MOD_TYPE));
            SetModWithValue(fxTypeKnob.StepValue);
            fxTypeKnob = (Knob)(GetControl(EldarelControls.KNB_DLY_TYPE));
            SetDlyWithValue(fxTypeKnob.StepValue);
            fxTypeKnob = (Knob)(GetControl(EldarelControls.KNB_RVB_TYPE));
            SetRvbWithValue(fxTypeKnob.StepValue);

            this.SetWhatsThisContent();
        
            this.Loaded += FrontPanel_Loaded;
            this.Initialised = true;
        }

        /// <summary>
        /// Runs once the panel is in the visual tree. It refreshes the USB status, applies TVP
        /// availability, and lets the effects manager and the effects chain switch effects to match
        /// the current voice.
        /// </summary>
        private void FrontPanel_Loaded(object sender, RoutedEventArgs e)
        {
            this.UpdateConnectionStatus(sender, e);

            lock (AmpLock)
            {
                // TVP counts as available unless a connected amp reports a range without it. With
                // no amp, or no range yet, the full panel is shown.
                SetTVPStatus(this.Amp == null || this.Amp.CurrentAmpRange == null || this.Amp.CurrentAmpRange.IsTVPAvailable);
                EffectsManager.Instance.SwitchEffectsIfNeeded(knbVoice.StepValue, true);
                
                if(App.UI != null)
                {
                    App.UI.effectsChain.SwitchEffectsIfNeeded(1, true);
                }
            }
        }

        #endregion

        /// <summary>
        /// Only CurrentAmpRange changes matter here. The event may come from a non-UI thread, so
        /// the panel work is queued on the dispatcher and Amp is read under AmpLock when it runs.
        /// </summary>
        protected override void amp_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentAmpRange")
            {
                base.Dispatcher.BeginInvoke(delegate
                {
                    lock (AmpLock)
                    {
                        SetTVPStatus(this.Amp == null || this.Amp.CurrentAmpRange == null || this.Amp.CurrentAmpRange.IsTVPAvailable);
                    }
                });
            }
        }

        /// <summary>
        /// Sets the right-click help text for each control. The strings use CR-LF pairs and tab
        /// pairs to lay out headed, indented entries.
        /// </summary>
        private void SetWhatsThisContent()
        {
            knbVoice.WhatsThisContent = "The Voice control changes the preamp voicing, ranging from ultra clean to " +
                                        "extremely overdriven.\r\n\r\n" +
                                        "\t\tCLEAN WARM\r\n" +
                                        "\t\tVery clean, dynamic\r\n\r\n" +
                                        "\t\tCLEAN BRIGHT\r\n" +
                                        "\t\t‘Boutique’, will break up when pushed hard\r\n\r\n" +
                                        "\t\tCRUNCH\r\n" +
                                        "\t\tClassic medium gain overdrive\r\n\r\n" +
                                        "\t\tSUPER CRUNCH\r\n" +
                                        "\t\tMore gain and punch than Crunch\r\n\r\n" +
                                        "\t\tOD 1\r\n" +
                                        "\t\tHot-rodded Master Volume overdrive with medium power amp damping\r\n\r\n" +
                                        "\t\tOD 2\r\n" +
                                        "\t\tMid boosted hot-rod overdrive";

            knbGain.WhatsThisContent = "The Gain control adjusts the amount of overdrive or distortion. Depending on " +
                                       "the Voice selected, low settings (counter clockwise) will deliver a clean " +
                                       "sound on the edge of break-up. As the Gain control is turned clockwise the " +
                                       "sound will become more overdriven, moving through beautiful crunch tones " +
                                       "until, at its maximum position, a full distorted tone is achieved.";

            knbVolume.WhatsThisContent = "This behaves like a valve amp’s master volume control. Turning it " +
                                         "clockwise increases the volume. High levels of volume will introduce the " +
                                         "effect of valve power amp distortion and compression, depending on the TVP " +
                                         "setting you have selected";

            knbBass.WhatsThisContent = "The bass control adjusts the amount of low-end frequencies in your tone. " +
                                       "This amp has an advanced tone shaping circuit which allows the tone to be " +
                                       "tight and cutting (counter clockwise) to warm and thumping (clockwise).";

            knbMiddle.WhatsThisContent = "The middle control adjusts the amount of middle (‘mid’) frequencies in " +
                                         "your tone. The mid frequencies are particularly important in setting the " +
                                         "amount of ‘body’ your tone has. With the middle control set to its minimum " +
                                         "position (fully counter clockwise) the sound will be aggressive and scooped," +
                                         " a tone ideal for aggressive rhythm playing. As the middle control is " +
                                         "increased (clockwise) the amount of ‘body’ is increased, which is more " +
                                         "suitable for sustained lead guitar tones.";

            knbTreble.WhatsThisContent = "The treble control allows exact adjustment of the treble frequencies within " +
                                         "the sound. At low settings (counter clockwise) the sound will be warm and " +
                                         "dark in character. As the treble control is increased (clockwise) the sound " +
                                         "will become brighter. At the maximum settings the sound will be aggressive " +
                                         "and cutting.";

            knbISF.WhatsThisContent = "The patented ISF control works in conjunction with the Bass, Middle and " +
                                      "Treble controls. It allows you to choose the exact tonal signature you " +
                                      "prefer. Fully counter clockwise has a more American characteristic with a " +
                                      "tight bottom-end and more aggressive middle, and fully clockwise has a " +
                                      "British characteristic which is more ‘woody’ and less aggressive. Unlike " +
                                      "conventional ‘contour’ controls and parametric equalisation systems, the " +
                                      "Bass, Middle and Treble controls remain interactive with each other just " +
                                      "like in a traditional guitar amplifier tone stack. This leads to a very " +
                                      "familiar, musical response.";

            knbTVP.WhatsThisContent = "Eldarel’s patent-applied-for True Valve Power offers six distinctly " +
                                      "different power valve responses – EL84, 6V6, EL34, KT66, 6L6 and KT88. When " +
                                      "engaged it delivers the response, dynamics, sag and break-up " +
                                      "characteristics of a valve amp and uniquely delivers the same acoustic power " +
                                      "output as an equivalent valve power amp. This means that these amps deliver " +
                                      "live without compromise – True Valve Power means LOUD as Valve™.\r\n\r\n" +
                                      "TVP changes the characteristics of the sound from compressed and spongy to " +
                                      "dynamic and tight.\r\n\r\n\r\n" +
                                      "\t\tEL84\r\n" +
                                      "\t\tBell-like full bodied Class A with lots of compression\r\n\r\n" +
                                      "\t\t6V6\r\n" +
                                      "\t\tCrisp Class A with high compression and tight mids\r\n\r\n" +
                                      "\t\tEL34\r\n" +
                                      "\t\tClassic British Class A/B crunch with full bodied soft break-up\r\n\r\n" +
                                      "\t\tKT66\r\n" +
                                      "\t\tRich and warm vintage British hot biased Class A/B\r\n\r\n" +
                                      "\t\t6L6\r\n" +
                                      "\t\tTight dynamic Class A/B with extended high and lows\r\n\r\n" +
                                      "\t\tKT88\r\n" +
                                      "\t\tTight, bold and dynamic Class A/B with strong low end\r\n\r\n\r\n" +
                                      "As you move from KT88 to EL84 the amount of compression and overdrive " +
                                      "available from each valve response is increased. Additionally, when either " +
                                      "of the two clean voices is selected the output compression and overdrive are " +
                                      "affected by the gain control.";

            ledbtnTVP.WhatsThisContent = "Pressing this switch turns TVP on and off. The internal button LED will " +
                                         "light to show TVP is on. When the LED is off, TVP is not active and the TVP " +
                                         "Selector will be deactivated. With TVP off the power amplifier has a " +
                                         "linear response and you will not be able to achieve the valve-like sag, " +
                                         "compression and power that TVP delivers.";

            knbModType.WhatsThisContent = "Choose between 4 different studio quality modulation effects: each based " +
                                          "on an iconic example of its type. Fully counter-clockwise the modulation " +
                                          "effects will be switched off. By rotating the control clockwise you can " +
                                          "select between phaser, flanger, chorus and tremolo (select a modulation " +
                                          "effect, then right click on the pedal below for more information).";

            knbDlyType.WhatsThisContent = "Choose between 4 different studio quality delay effects: each based on a " +
                                          "classic example of its type. Fully counter-clockwise the delay effects " +
                                          "will be switched off. By rotating the control clockwise you can select " +
                                          "between linear, analogue, tape and multi delays (select a delay effect, " +
                                          "then right click on the pedal below for more information).";

            knbRvbType.WhatsThisContent = "Choose between 4 different studio quality reverb effects: each based on a " +
                                          "classic example of its type. Fully counter-clockwise the reverb effects " +
                                          "will be switched off. By rotating the control clockwise you can select " +
                                          "between room, hall, spring and plate reverbs (select a reverb effect, " +
                                          "then right click on the pedal below for more information).";
        }

        #region Overrides

        /// <summary>
        /// Compares each control that has a real amp parameter with the amp's current value and
        /// refreshes only those that differ. END_PARAMETERS marks a control with no amp parameter.
        /// </summary>
        protected override void UpdateControls(object sender, EventArgs e)
        {
            if (this.Initialised)
            {
                foreach (IEldarelControl control in this.Controls)
                {
                    if (control.ParameterID != enParameterMessageID.END_PARAMETERS &&
                        this.Amp != null && control.Value != this.Amp.GetParameter(control.ParameterID))
                    {
                        this.UpdateControl(control);

                        // One check is queued for each changed control, so several changes in a
                        // single pass queue several checks of the same patch.
                        thisDispatcher.BeginInvoke(delegate
                        {
                            this.SetPatchModifiedIfNeeded(m_currentPatch);
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Chooses the refresh by control type. Each branch queues its work, then rechecks Amp
        /// under AmpLock when it runs, because the amp may have gone by then.
        /// </summary>
        private void UpdateControl(IEldarelControl control)
        {
            if (control.ControlType == ControlTypeEnum.KNOB)
            {
                Knob knob = (Knob)control;
                thisDispatcher.BeginInvoke(delegate
                {
                    lock (AmpLock)
                    {
                        if (this.Amp != null)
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
                thisDispatcher.BeginInvoke(delegate
                {
                    lock (AmpLock)
                    {
                        if (this.Amp != null)
                        {
                            // Stepped knobs are told apart by ControlName. A knob with UpdateData
                            // false is left as it is, which stops incoming values from overriding
                            // it.
                            if (knob.ControlName.Equals("Voice") && knob.UpdateData == true)
                            {
                                m_voiceCluster.SetKnobStepValue(Amp.GetParameter(knob.ParameterID));
                            }
                            else if (knob.ControlName.Equals("TVP") &&
                                     GetControl(EldarelControls.BTN_TVP).Value == 1 &&
                                     knob.UpdateData == true)
                            {
                                m_TVPCluster.SetKnobStepValue(Amp.GetParameter(knob.ParameterID));
                            }
                        }
                    }
                });
            }
            else if (control.ControlType == ControlTypeEnum.LED_BUTTON)
            {
                LEDButton ledButton = (LEDButton)control;
                thisDispatcher.BeginInvoke(delegate
                {
                    lock (AmpLock)
                    {
                        if (this.Amp != null)
                        {
                            // The button's parameter is read as a boolean, where any non-zero
                            // value means on. Turning TVP on also redraws the LEDs from the amp's
                            // TVP knob parameter, not from the knob on screen.
                            bool tvpOn = Convert.ToBoolean(this.Amp.GetParameter(ledButton.ParameterID));
                            ledButton.On = tvpOn;

                            m_TVPCluster.SetKnobStepValue(tvpOn ? this.Amp.GetParameter(knbTVP.ParameterID) : TURN_OFF_ALL_LEDS);
                        }
                    }
                });
            }
            else if (control.ControlType == ControlTypeEnum.FX_TYPE_STEPPED_KNOB)
            {
                Knob knob = (Knob)control;
                thisDispatcher.BeginInvoke(delegate
                {
                    lock (AmpLock)
                    {
                        // Nothing happens if the knob already shows the amp's step, so an
                        // unchanged value does not re-run the effect selection.
                        if ((this.Amp != null) && (knob.StepValue != Amp.GetParameter(knob.ParameterID)))
                        {
                            int newValue = Amp.GetParameter(knob.ParameterID);
                            if (knob.ControlName.Equals("ModType") && knob.UpdateData == true)
                            {
                                SetModWithStepValue(newValue);
                            }
                            else if (knob.ControlName.Equals("DlyType") && knob.UpdateData == true)
                            {
                                SetDlyWithStepValue(newValue);
                            }
                            else if (knob.ControlName.Equals("RvbType") && knob.UpdateData == true)
                            {
                                SetRvbWithStepValue(newValue);
                            }
                        }
                    }
                });
            }
        }

        /// <summary>
        /// The add order below must match the EldarelControls enum. Each label list is ordered to
        /// match its LEDs, so label 0 goes with LED 0.
        /// </summary>
        private void SetUpControls()
        {
            Controls = new List<IEldarelControl>();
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

            // Each cluster links a stepped knob to its LEDs by list position. The voice and TVP
            // clusters have six LEDs each.
            var VoiceClusterLEDs = new List<LED>(){ledVoice0, ledVoice1, ledVoice2, ledVoice3, ledVoice4, ledVoice5};
            m_voiceCluster = new KnobCluster(knbVoice, VoiceClusterLEDs);

            var TVPClusterLEDs = new List<LED>(){ledTVP0, ledTVP1, ledTVP2, ledTVP3, ledTVP4, ledTVP5};
            m_TVPCluster = new KnobCluster(knbTVP, TVPClusterLEDs);

            var ModClusterLEDs = new List<LED>() { ledModType0, ledModType1, ledModType2, ledModType3 };
            // The label strings are in LED order, so step 0 shows the first string.
            var ModClusterLabelStrings = new List<string>() { "PHASER", "CHR-FLNG", "OCTAVER", "TREMOLO" };
            ModCluster = new LabelledKnobCluster(knbModType, ModClusterLEDs, lblModType, ModClusterLabelStrings);

            var DlyClusterLEDs = new List<LED>() { ledDlyType0, ledDlyType1, ledDlyType2, ledDlyType3 };
            var DlyClusterLabelStrings = new List<string>() { "LINEAR", "ANALOGUE", "TAPE", "MULTI" };
            DlyCluster = new LabelledKnobCluster(knbDlyType, DlyClusterLEDs, lblDlyType, DlyClusterLabelStrings);

            var RvbClusterLEDs = new List<LED>() { ledRvbType0, ledRvbType1, ledRvbType2, ledRvbType3 };
            var RvbClusterLabelStrings = new List<string>() { "ROOM", "HALL", "SPRING", "PLATE" };
            RvbCluster = new LabelledKnobCluster(knbRvbType, RvbClusterLEDs, lblRvbType, RvbClusterLabelStrings);

            // Each display manager drives the label that shows the chosen variant for one effect
            // slot.
            ModPatchDisplay = new EffectPatchDisplayManager(lblModVariant);
            DlyPatchDisplay = new EffectPatchDisplayManager(lblDlyVariant);
            RvbPatchDisplay = new EffectPatchDisplayManager(lblRvbVariant);

            // These handlers make the TVP button's press and release work as a pair, using
            // m_bTvpLeftMouseDown.
            ledbtnTVP.MouseLeftButtonDown += TVPButton_MouseLeftButtonDown;
            ledbtnTVP.MouseLeftButtonUp += TVPButton_MouseLeftButtonUp;
        }

        /// <summary>
        /// Passes a continuous knob value to the voice cluster, which works out which LED to light.
        /// </summary>
        private void SetVoiceLEDs(double dKnobValue)
        {
            m_voiceCluster.SetKnobValue(dKnobValue);
        }
        
        /// <summary>
        /// Switches the panel between the layout with TVP and the one without. When TVP is not
        /// available, the button is disabled and the TVP knob and its LEDs are hidden. The grey
        /// overlay is shown so it can catch clicks on that area.
        /// </summary>
        private void SetTVPStatus(bool active)
        {
            // Each call builds a new BitmapImage from a relative resource URI in this assembly.
            imgFrontPanel.Source = active ? new BitmapImage(new Uri("/IxvaBex;component/Images/FrontPanelBackground.png", UriKind.Relative))
                                          : new BitmapImage(new Uri("/IxvaBex;component/Images/FrontPanelBackground_IDCore.png", UriKind.Relative));
            TvpGrayout.Visibility = active ? Visibility.Collapsed : Visibility.Visible;

            ledbtnTVP.IsEnabled = active; // IDCore doesn't support TVP

            ledbtnTVP.On = ledbtnTVP.On; // To re-layout when the image changes

            ledTVP0.Visibility = (!active) ? Visibility.Collapsed : Visibility.Visible;
            ledTVP1.Visibility = (!active) ? Visibility.Collapsed : Visibility.Visible;
            ledTVP2.Visibility = (!active) ? Visibility.Collapsed : Visibility.Visible;
            ledTVP3.Visibility = (!active) ? Visibility.Collapsed : Visibility.Visible;
            ledTVP4.Visibility = (!active) ? Visibility.Collapsed : Visibility.Visible;
            ledTVP5.Visibility = (!active) ? Visibility.Collapsed : Visibility.Visible;
            knbTVP.Visibility = (!active) ? Visibility.Collapsed : Visibility.Visible;
        }
        
        #endregion

        /// <summary>
        /// A left-button release anywhere on the root clears the mouse-down state of every control
        /// and of the TVP button. This ends any drag that was in progress.
        /// </summary>
        private void LayoutRoot_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            foreach (IEldarelControl control in this.Controls)
            {
                control.MouseDown = false;
            }

            m_bTvpLeftMouseDown = false;
        }

        #region Events

        /// <summary>
        /// Only passes the event to the base handler.
        /// </summary>
        public override void LayoutRoot_MouseMove(object sender, MouseEventArgs e)
        {
            base.LayoutRoot_MouseMove(sender, e);
        }

        /// <summary>
        /// While a stepped knob is dragged, its LEDs are updated from the raw value. The TVP LEDs
        /// change only when the button's Value is 1. The knob's StepValue, not the value argument,
        /// is always sent to the amp afterwards.
        /// </summary>
        protected override void MoveSteppedKnob(Knob knobControl, int value)
        {
            if (knobControl.ControlName.Equals("Voice"))
            {
                m_voiceCluster.SetKnobValue(value);
            }
            else if (knobControl.ControlName.Equals("TVP") && GetControl(EldarelControls.BTN_TVP).Value == 1)
            {
                m_TVPCluster.SetKnobValue(value);
            }
            SendValueToAmp(knobControl, knobControl.StepValue);
        }

        /// <summary>
        /// Same pattern for the three effect-type knobs, matched by ControlName. A name that
        /// matches none of them still sends its StepValue.
        /// </summary>
        protected override void MoveFXSteppedKnob(Knob knobControl, int value)
        {
            if (knobControl.ControlName.Equals("ModType"))
            {
                SetModWithValue(value);
            }
            else if (knobControl.ControlName.Equals("DlyType"))
            {
                SetDlyWithValue(value);
            }
            else if (knobControl.ControlName.Equals("RvbType"))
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
        /// Acts only when the press began on the button. It reads the button's On state to set the
        /// TVP LEDs, sends its Value to the amp as TVPOn, and stores it on the current patch, where
        /// any non-zero value means on.
        /// </summary>
        private void TVPButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (m_bTvpLeftMouseDown)
            {
                bool bTvpOn = ledbtnTVP.On;
                m_TVPCluster.SetKnobStepValue(bTvpOn ? knbTVP.StepValue : TURN_OFF_ALL_LEDS);

                int value = GetControl(EldarelControls.BTN_TVP).Value;

                lock (AmpLock)
                {
                    if (this.Amp != null)
                    {
                        this.Amp.SendParameter(enParameterMessageID.TVPOn, value);
                    }
                }
                m_currentPatch.TvpOn = Convert.ToBoolean(value);

                // The flag is cleared so a later release without a new press on the button does
                // nothing.
                m_bTvpLeftMouseDown = false;

                // The patch now differs from what was loaded, so the toolbar is flagged as edited.
                App.UI.toolbar.PatchEdited = true;
            }
        }

        /// <summary>
        /// Each context-menu handler below only passes the click to the matching base-class action.
        /// </summary>
        private void menuUsbWhatsThis_Click(object sender, RoutedEventArgs e)
        {
            OpenWhatsThisForUSB();
        }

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
        /// The grey overlay is visible only when TVP is not available, so clicking it explains why
        /// the TVP controls are missing.
        /// </summary>
        private void TvpGrayout_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MessageWindow message = new MessageWindow("True Valve Power is not available on your amplifier. For more information, see www.eldarelamps.com.", "TVP Not Available", MessageBoxButton.OK);
            message.Show();
        }

        #endregion

        /// <summary>
        /// The base class decides the USB tooltip text. This override only sets it on the panel's
        /// label.
        /// </summary>
        protected override void SetUSBToolTip(string tooltip)
        {
            usbTooltip.Content = tooltip;
        }

        /// <summary>
        /// Sets the USB port image chosen by the base class.
        /// </summary>
        protected override void SetUSBImage(ImageSource image)
        {
            imgUsbPort.Source = image;
        }

        /// <summary>
        /// Copies the effect patch's parameters into the current patch without refreshing any
        /// controls.
        /// </summary>
        protected override void ApplyEffectPatch(IEffectPatch effectPatch)
        {
            m_currentPatch.ApplyEffectPatchParameters(effectPatch);
        }
    }
}
