/*
 * Mirrors the amplifier's front panel on screen and keeps it in step with both the amp connection
 * and the current Patch. Two lists, one of knobs and the TVP button and one of LEDs, are filled in
 * enum order so GetControl and GetLED can index them directly. Changes arrive three ways.
 * UsbDataReceived runs UpdateControls, which compares every control with the amp's parameter and
 * queues dispatcher updates. Mouse drags over the layout root become new knob values sent with
 * SendParameter. Setting CurrentPatch pushes a whole patch at once. The SetXxxLEDs and SetXxxType
 * helpers turn a stepped value into one lit LED, and for effects also into a label and an
 * effects-chain type.
 */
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
using FenvaVo;
using FenvaVo.Messages;
using IxvaBex.Interfaces;
using IxvaBex.USB;
using IxvaBex.Messages;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

#pragma warning disable 1591

namespace IxvaBex
{	
	public partial class FrontPanel : UserControl
	{
		#region private constants

		const int KNOB_MODIFIER = 2;
		/// <summary>
		/// Vertical drag multiplier for STEPPED_KNOB controls in LayoutRoot_MouseMove; the plain
		/// and FX-type knob branches there use their own literal factors.
		/// </summary>
		const int STEPPED_KNOB_MODIFIER = 2;
		const int FX_TYPE_STEPPED_KNOB_MODIFIER = 2;
		const int FX_VARIANT_STEPPED_KNOB_MODIFIER = 2;

		#endregion private constants

        #region private enums

        /// <summary>
        /// To improve readability use an enum to reference the control in the m_lstControl list.
        /// </summary>
        enum EldarelControls
        {
            /// <summary>
            /// Each value is an index into m_lstControls, so the order must match the Add calls in
            /// SetUpControls. For example, KNB_TVP is 7 and maps to knbTVP, and BTN_TVP is 8 and
            /// maps to the LED button, the one entry that isn't a Knob.
            /// </summary>
            KNB_VOICE = 0,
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
        }

        /// <summary>
        /// Indexes m_lstLEDs in column order: voice LEDs 0 to 5, TVP LEDs 6 to 11, then four each
        /// for modulation (12 to 15), delay (16 to 19) and reverb (20 to 23). This matches the Add
        /// sequence in SetUpControls.
        /// </summary>
        enum LEDs
        {
            VOICE_0 = 0,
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

        #endregion private enums

        #region private properties

        /// <summary>
        /// Set to AmpConnection.Instance in the constructor and used for the receive and connection
        /// events, GetParameter reads and SendParameter writes. It is held apart from m_amp, which
        /// comes through the Amp property and supplies CurrentAmpRange.
        /// </summary>
        private AmpConnection m_ampConnection;
        /// <summary>
        /// Built by SetUpControls. UpdateControls, UpdateConnectionStatus and the mouse handlers
        /// iterate it, so it must exist before any of them run.
        /// </summary>
        private List<IEldarelControl> m_lstControls;
		private List<LED> m_lstLEDs;

        /// <summary>
        /// Dispatcher captured when the control is created. The USB handlers never touch controls
        /// directly; they queue each change through BeginInvoke on this dispatcher.
        /// </summary>
        private Dispatcher thisDispatcher = Deployment.Current.Dispatcher;
        /// <summary>
        /// Starts as an empty Patch because the constructor calls SetModType, and for a step of 3
        /// or more that reads m_currentPatch.TremoloType before any patch has been assigned.
        /// </summary>
        private Patch m_currentPatch = new Patch();

        /// <summary>
        /// Both USB icon images are created once in the constructor, and UpdateConnectionStatus
        /// swaps between them instead of loading new ones.
        /// </summary>
        ImageSource m_imgSrcUsbConnected;
        ImageSource m_imgSrcUsbDisconnected;

        /// <summary>
        /// Set when the left button is pressed on the TVP button, and cleared by that button's
        /// release handler and by any left release on the layout root. TVPButton_MouseLeftButtonUp
        /// acts only while it is still set, so a release with no press on the button does nothing.
        /// </summary>
        bool m_bTvpLeftMouseDown;

		/// <summary>
		/// Backing flags for the three EffectPatchEdited properties. Their setters compare against
		/// these, so the label asterisk changes and the effects chain is touched only on a real
		/// change of state.
		/// </summary>
		private bool m_bModEffectPatchEdited;
		private bool m_bDlyEffectPatchEdited;
		private bool m_bRvbEffectPatchEdited;
		
		/// <summary>
		/// Connection given through the Amp property. FrontPanel_Loaded and amp_PropertyChanged
		/// read its CurrentAmpRange, so it has to be assigned before the control loads.
		/// </summary>
		private AmpConnection m_amp;

        #endregion private properties

        #region public properties

        /// <summary>
        /// Set at the very end of the constructor. UpdateControls is subscribed before
        /// SetUpControls builds m_lstControls, and this flag keeps it from reading a list that
        /// doesn't exist yet.
        /// </summary>
        public bool Initialised { get; set; }

		/// <summary>
		/// Moves the PropertyChanged subscription from the old connection to the new one, so one
		/// handler stays attached. Assigning the same object again detaches it and then attaches it
		/// once more.
		/// </summary>
		public AmpConnection Amp {

			get { return m_amp ;}
			set {
				if( m_amp != null ) {
					m_amp.PropertyChanged -= amp_PropertyChanged;
				}
				m_amp = value;
				m_amp.PropertyChanged += amp_PropertyChanged;
			}
		}
        /// <summary>
        /// Assigning a patch pushes it onto the panel in a fixed order: voice, then the effect
        /// variants and types, then the continuous knobs, then TVP. Finally a deferred step resets
        /// the toolbar's edited mark.
        /// </summary>
        public Patch CurrentPatch 
        {
            get { return m_currentPatch; }
            set 
            {
                // Stored first because SetModType, called a few lines below, reads TremoloType
                // from m_currentPatch. It must therefore see the new patch, not the old one.
                m_currentPatch = value;

                // The LED helper receives the knob's StepValue after assignment, not the raw patch
                // field, so the lit LED follows whatever step the knob accepted.
                knbVoice.StepValue = Convert.ToInt32(m_currentPatch.Voice);
                SetVoiceLEDs(knbVoice.StepValue);

				// EffectsManager gets the patch before the three effect-type helpers run. Those
				// helpers in turn pass the chosen types on to App.UI.effectsChain.
				EffectsManager.Instance.SetEffectVariants( m_currentPatch );

                knbModType.StepValue = Convert.ToInt32(m_currentPatch.CurrentMod);
                SetModType(knbModType.StepValue);
                knbDlyType.StepValue = Convert.ToInt32(m_currentPatch.CurrentDly);
                SetDlyType(knbDlyType.StepValue);
                knbRvbType.StepValue = Convert.ToInt32(m_currentPatch.CurrentRvb);
                SetRvbType(knbRvbType.StepValue);

                // App.InterpolateOnPatchChange decides between giving the knob an
                // InterpolationTargetValue and setting Value directly. UpdateControls makes the
                // same choice for values read back from the amp.
                if( App.InterpolateOnPatchChange ) {
                    knbGain.InterpolationTargetValue = m_currentPatch.Gain;
                    knbVolume.InterpolationTargetValue = m_currentPatch.Volume;
                    knbBass.InterpolationTargetValue = m_currentPatch.Bass;
                    knbMiddle.InterpolationTargetValue = m_currentPatch.Middle;
                    knbTreble.InterpolationTargetValue = m_currentPatch.Treble;
                    knbISF.InterpolationTargetValue = m_currentPatch.ISF;
                } else {
                    knbGain.Value = m_currentPatch.Gain;
                    knbVolume.Value = m_currentPatch.Volume;
                    knbBass.Value = m_currentPatch.Bass;
                    knbMiddle.Value = m_currentPatch.Middle;
                    knbTreble.Value = m_currentPatch.Treble;
                    knbISF.Value = m_currentPatch.ISF;
                }
                
                // The TVP LEDs light only while the button is on. -1 fails every threshold in
                // SetTVPLEDs and turns all six off.
                knbTVP.StepValue = Convert.ToInt32(m_currentPatch.TVP);
                ledbtnTVP.On = m_currentPatch.TvpOn;
                if( ledbtnTVP.On ) {
                    SetTVPLEDs(knbTVP.StepValue);
                } else {
                    SetTVPLEDs(-1);
                }

                // switch off the "edited" asterisk if the patch selected is not named "NEW PATCH
                // (which only occurs if no patches were found on the amp and "load from amp" setting
                //  is set to true)
                thisDispatcher.BeginInvoke( () => {
                    // Queued with BeginInvoke, so it runs after the work already waiting on the
                    // dispatcher, including edited-mark requests queued by UpdateControls. It is
                    // skipped when the toolbar doesn't exist or is in manual mode.
                    if( App.UI.toolbar != null && App.UI.toolbar.ManualMode == false && m_currentPatch.PatchName != "NEW PATCH" ) {
                        App.UI.toolbar.PatchEdited = false;
                    }
                });
            }

        }

		/// <summary>
		/// Marks the modulation variant as edited by appending a single '*' to lblModVariant.
		/// Clearing it strips the asterisk and drops the effects chain's current modulation effect
		/// patch. Setting the value it already has does nothing.
		/// </summary>
		public bool ModEffectPatchEdited
		{
			get { return m_bModEffectPatchEdited; }
			set
			{
				if( value != m_bModEffectPatchEdited )
				{
					m_bModEffectPatchEdited = value;
					if( m_bModEffectPatchEdited )
					{
						// The last character is checked so a repeat set can't stack asterisks. The
						// label must hold at least one character here, because Length - 1 is used
						// as an index.
						if( !( lblModVariant.Text[lblModVariant.Text.Length - 1] == '*') )
						{
							lblModVariant.Text = lblModVariant.Text + '*';
						}
					}
					else
					{
						// TrimEnd removes every trailing asterisk, for example "ABC**" becomes
						// "ABC", before the chain's current modulation patch is set to null.
						lblModVariant.Text = lblModVariant.Text.TrimEnd('*');
						App.UI.effectsChain.CurrentModEffectPatch = null;
					}
				}
			}
		}

		/// <summary>
		/// Same pattern as ModEffectPatchEdited, applied to lblDlyVariant and the effects chain's
		/// current delay effect patch.
		/// </summary>
		public bool DlyEffectPatchEdited
		{
			get { return m_bDlyEffectPatchEdited; }
			set
			{
				if( value != m_bDlyEffectPatchEdited )
				{
					m_bDlyEffectPatchEdited = value;
					if( m_bDlyEffectPatchEdited )
					{
						// The label must be non-empty here, since its last character is read to
						// avoid adding a second '*'.
						if( !( lblDlyVariant.Text[lblDlyVariant.Text.Length - 1] == '*') )
						{
							lblDlyVariant.Text = lblDlyVariant.Text + '*';
						}
					}
					else
					{
						lblDlyVariant.Text = lblDlyVariant.Text.TrimEnd('*');
						App.UI.effectsChain.CurrentDlyEffectPatch = null;
					}
				}
			}
		}

		/// <summary>
		/// Same pattern as ModEffectPatchEdited, applied to lblRvbVariant and the effects chain's
		/// current reverb effect patch.
		/// </summary>
		public bool RvbEffectPatchEdited
		{
			get { return m_bRvbEffectPatchEdited; }
			set
			{
				if( value != m_bRvbEffectPatchEdited )
				{
					m_bRvbEffectPatchEdited = value;
					if( m_bRvbEffectPatchEdited )
					{
						// The label must be non-empty here, since its last character is read to
						// avoid adding a second '*'.
						if( !( lblRvbVariant.Text[lblRvbVariant.Text.Length - 1] == '*') )
						{
							lblRvbVariant.Text = lblRvbVariant.Text + '*';
						}
					}
					else
					{
						lblRvbVariant.Text = lblRvbVariant.Text.TrimEnd('*');
						App.UI.effectsChain.CurrentRvbEffectPatch = null;
					}
				}
			}
		}

		#endregion public properties

		#region private functions
		
		/// <summary>
		/// Turns the enum into its integer position and indexes m_lstControls. It depends on
		/// SetUpControls having added controls in enum order, and it is only valid after that call.
		/// </summary>
		private IEldarelControl GetControl( EldarelControls control )
        {
            
            return m_lstControls[Convert.ToInt32(control)];
            
        }

        /// <summary>
        /// Same lookup for LEDs. For example, MOD_TYPE_0 is 12 and returns ledModType0, the
        /// thirteenth LED added.
        /// </summary>
        private LED GetLED( LEDs led )
        {
            
            return m_lstLEDs[Convert.ToInt32(led)];

        }

        #endregion private functions

        #region constructor

		/// <summary>
		/// Order matters here. The USB handlers are attached before SetUpControls builds the lists,
		/// which is why UpdateControls checks Initialised. The LED columns are then set from
		/// whatever step values the knobs start with.
		/// </summary>
		public FrontPanel()
		{			
			this.InitializeComponent();

            m_imgSrcUsbDisconnected = new System.Windows.Media.Imaging.BitmapImage( new Uri( "/IxvaBex;component/Images/USBDisconnected.png", UriKind.RelativeOrAbsolute ) );
            m_imgSrcUsbConnected = new System.Windows.Media.Imaging.BitmapImage( new Uri( "/IxvaBex;component/Images/USBConnected.png", UriKind.RelativeOrAbsolute ) );

            m_ampConnection = AmpConnection.Instance;

            // UpdateControls and UpdateConnectionStatus subscribe to the shared connection
            // singleton's events.
            m_ampConnection.UsbDataReceived += UpdateControls;
            m_ampConnection.AmpConnectedChanged += UpdateConnectionStatus;

			SetUpControls();

			// set the leds for each column to match the depressed knob values.
			Knob knb = (Knob)GetControl( EldarelControls.KNB_VOICE );
			SetVoiceLEDs( knb.StepValue );

			// The effect-type helpers also try to update App.UI.effectsChain. Their App.UI null
			// checks, and for delay and reverb the App.StartingUp check, guard these calls made
			// during construction.
			knb = (Knob)GetControl( EldarelControls.KNB_MOD_TYPE );
            SetModType(knb.StepValue);
			knb = (Knob)GetControl( EldarelControls.KNB_DLY_TYPE );
            SetDlyType(knb.StepValue);
			knb = (Knob)GetControl( EldarelControls.KNB_RVB_TYPE );
            SetRvbType(knb.StepValue);

            SetWhatsThisContent();            

            // Connection status and TVP availability are applied on Loaded rather than here.
            // FrontPanel_Loaded reads m_amp, which is set through the Amp property.
            this.Loaded += FrontPanel_Loaded;

			Initialised = true;
        }

        /// <summary>
        /// Runs UpdateConnectionStatus once at load, so the USB icon matches the current state
        /// without waiting for AmpConnectedChanged. It then applies TVP availability for the
        /// current amp range.
        /// </summary>
        private void FrontPanel_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateConnectionStatus(sender, e);

			SetTVPStatus(m_amp.CurrentAmpRange.IsTVPAvailable);
        }

		/// <summary>
		/// Reacts only to CurrentAmpRange changes. SetTVPStatus changes images, visibility and
		/// enabled state, so it is queued on the control's own dispatcher.
		/// </summary>
		private void amp_PropertyChanged(object sender,System.ComponentModel.PropertyChangedEventArgs e)
		{
			if( e.PropertyName == "CurrentAmpRange" )
			{
				this.Dispatcher.BeginInvoke( () =>
					{
						SetTVPStatus(m_amp.CurrentAmpRange.IsTVPAvailable);
					} );
			}
		}

        /// <summary>
        /// Assigns the help text each control shows. The verbatim @ strings keep their line breaks
        /// and tab indentation, so editing that whitespace changes what is displayed.
        /// </summary>
        private void SetWhatsThisContent()
        {
            knbVoice.WhatsThisContent  =

@"The Voice control changes the preamp voicing, ranging from ultra clean to extremely overdriven.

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

            knbGain.WhatsThisContent =

"The Gain control adjusts the amount of overdrive or distortion. Depending on the Voice selected, low settings (counter clockwise) will deliver a clean sound on the edge of break-up. As the Gain control is turned clockwise the sound will become more overdriven, moving through beautiful crunch tones until, at its maximum position, a full distorted tone is achieved.";

            knbVolume.WhatsThisContent =

"This behaves like a valve amp’s master volume control. Turning it clockwise increases the volume. High levels of volume will introduce the effect of valve power amp distortion and compression, depending on the TVP setting you have selected";

            knbBass.WhatsThisContent =

"The bass control adjusts the amount of low-end frequencies in your tone. This amp has an advanced tone shaping circuit which allows the tone to be tight and cutting (counter clockwise) to warm and thumping (clockwise).";

            knbMiddle.WhatsThisContent =

"The middle control adjusts the amount of middle (‘mid’) frequencies in your tone. The mid frequencies are particularly important in setting the amount of ‘body’ your tone has. With the middle control set to its minimum position (fully counter clockwise) the sound will be aggressive and scooped, a tone ideal for aggressive rhythm playing. As the middle control is increased (clockwise) the amount of ‘body’ is increased, which is more suitable for sustained lead guitar tones.";

            knbTreble.WhatsThisContent =

"The treble control allows exact adjustment of the treble frequencies within the sound. At low settings (counter clockwise) the sound will be warm and dark in character. As the treble control is increased (clockwise) the sound will become brighter. At the maximum settings the sound will be aggressive and cutting.";

            knbISF.WhatsThisContent =

"The patented ISF control works in conjunction with the Bass, Middle and Treble controls. It allows you to choose the exact tonal signature you prefer. Fully counter clockwise has a more American characteristic with a tight bottom-end and more aggressive middle, and fully clockwise has a British characteristic which is more ‘woody’ and less aggressive. Unlike conventional ‘contour’ controls and parametric equalisation systems, the Bass, Middle and Treble controls remain interactive with each other just like in a traditional guitar amplifier tone stack. This leads to a very familiar, musical response.";

            knbTVP.WhatsThisContent =

@"Eldarel’s patent-applied-for True Valve Power offers six distinctly different power valve responses – EL84, 6V6, EL34, KT66, 6L6 and KT88. When engaged it delivers the response, dynamics, sag and break-up characteristics of a valve amp and uniquely delivers the same acoustic power output as an equivalent valve power amp. This means that these amps deliver live without compromise – True Valve Power means LOUD as Valve™.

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
            
			ledbtnTVP.WhatsThisContent =

"Pressing this switch turns TVP on and off. The internal button LED will light to show TVP is on. When the LED is off, TVP is not active and the TVP Selector will be deactivated. With TVP off the power amplifier has a linear response and you will not be able to achieve the valve-like sag, compression and power that TVP delivers.";

            knbModType.WhatsThisContent =

"Choose between 4 different studio quality modulation effects: each based on an iconic example of its type. Fully counter-clockwise the modulation effects will be switched off. By rotating the control clockwise you can select between phaser, flanger, chorus and tremolo (select a modulation effect, then right click on the pedal below for more information).";

            knbDlyType.WhatsThisContent =

"Choose between 4 different studio quality delay effects: each based on a classic example of its type. Fully counter-clockwise the delay effects will be switched off. By rotating the control clockwise you can select between linear, analogue, tape and multi delays (select a delay effect, then right click on the pedal below for more information).";

            knbRvbType.WhatsThisContent =

"Choose between 4 different studio quality reverb effects: each based on a classic example of its type. Fully counter-clockwise the reverb effects will be switched off. By rotating the control clockwise you can select between room, hall, spring and plate reverbs (select a reverb effect, then right click on the pedal below for more information).";
        
        }

		/// <summary>
		/// Handles UsbDataReceived. Each control whose Value differs from the amp's parameter gets
		/// a dispatcher update chosen by its ControlType, followed by a request to mark the patch
		/// edited. The comparison runs when the event fires, and the knob writes run later on the
		/// dispatcher.
		/// </summary>
		private void UpdateControls(object sender, EventArgs e)
        {
            if( Initialised )
            {                
                foreach( var control in m_lstControls )
                {
                    // Controls bound to PARAM_GLOBAL_MEMORY_BANK are skipped. A control whose
                    // value already matches the amp queues nothing, not even the edited mark.
                    if( control.ParameterID != enParameterMessageID.PARAM_GLOBAL_MEMORY_BANK  &&  ( control.Value != m_ampConnection.GetParameter( control.ParameterID ) ) )
                    {
                        if( control.ControlType == ControlTypeEnum.KNOB )
                        {
                            Knob knb = (Knob)control;
                            // The lambda captures this iteration's knob and calls GetParameter
                            // again when it runs, so it applies the amp's value at that later
                            // moment rather than the value compared above.
                            thisDispatcher.BeginInvoke( () => 
                            {
                                if( App.InterpolateOnPatchChange ) {
                                    knb.InterpolationTargetValue = m_ampConnection.GetParameter(knb.ParameterID);
                                } else {
                                    knb.Value = m_ampConnection.GetParameter(knb.ParameterID);
                                }
                            } );
                        }
                        else if( control.ControlType == ControlTypeEnum.STEPPED_KNOB )
                        {
                            Knob knb = (Knob)control;
                            thisDispatcher.BeginInvoke(() => 
                            {
                                // Stepped knobs take the amp value as StepValue. LED columns then
                                // follow only when UpdateData is true, and for TVP only while the
                                // TVP button's Value is 1.
                                knb.StepValue = m_ampConnection.GetParameter(knb.ParameterID);

                                if (knb.ControlName.Equals("Voice") && (knb.UpdateData == true))
                                {
                                    SetVoiceLEDs(knb.StepValue);
                                }
                                else if (knb.ControlName.Equals("TVP") && GetControl(EldarelControls.BTN_TVP).Value == 1 && (knb.UpdateData == true))
                                {
                                    SetTVPLEDs(knb.StepValue);
                                }
                            });
                        }
                        else if( control.ControlType == ControlTypeEnum.LED_BUTTON )
                        {
                            LEDButton btn = (LEDButton)control;
                            thisDispatcher.BeginInvoke(() =>
                            {
                                // The button parameter is read with Convert.ToBoolean, so zero
                                // means off and any nonzero value means on. When on, the TVP LEDs
                                // come from the amp's TVP parameter rather than from knbTVP's
                                // StepValue.
                                bool tvpOn = Convert.ToBoolean(m_ampConnection.GetParameter(btn.ParameterID));
                                btn.On = tvpOn;

                                if (tvpOn)
                                {
                                    SetTVPLEDs(Convert.ToDouble(m_ampConnection.GetParameter(knbTVP.ParameterID)));
                                }
                                else
                                {
                                    SetTVPLEDs(-1);
                                }
                            });
                        }
                        else if( control.ControlType == ControlTypeEnum.FX_TYPE_STEPPED_KNOB )
                        {
                            Knob knb = (Knob)control;
                            thisDispatcher.BeginInvoke(() =>
                            {
                                // Re-checked inside the queued call, so the type helper and
                                // ClearLoadedEffectPatch run only if the step still differs when
                                // the dispatcher gets to it.
                                if (knb.StepValue != m_ampConnection.GetParameter(knb.ParameterID))
                                {
                                    knb.StepValue = m_ampConnection.GetParameter(knb.ParameterID);

                                    if (knb.ControlName.Equals("ModType") && (knb.UpdateData == true))
                                    {
                                        // A type change coming from the amp updates the LEDs and
                                        // label first, then clears any loaded effect patch for
                                        // that slot, the same steps LayoutRoot_MouseMove takes for
                                        // a manual change.
                                        SetModType(knb.StepValue);
										if( App.UI != null ) {
											App.UI.ClearLoadedEffectPatch( Patch.EffectTypes.MOD );
										}
                                    }
                                    else if (knb.ControlName.Equals("DlyType") && (knb.UpdateData == true))
                                    {
                                        SetDlyType(knb.StepValue);
										if( App.UI != null ) {
											App.UI.ClearLoadedEffectPatch( Patch.EffectTypes.DLY );
										}
                                    }
                                    else if (knb.ControlName.Equals("RvbType") && (knb.UpdateData == true))
                                    {
                                        SetRvbType(knb.StepValue);
										if( App.UI != null ) {
											App.UI.ClearLoadedEffectPatch( Patch.EffectTypes.RVB );
										}
                                    }
                                }
                            });

                        }

                        // tell user they have edited a patch
                        thisDispatcher.BeginInvoke(() =>
                                                       {
                            // Queued for every differing control, including the TVP button. The
                            // toolbar is left alone in manual mode, when App.UI or the toolbar
                            // doesn't exist, or for a patch named "NEW SOUND".
                            if (App.UI != null && App.UI.toolbar != null && App.UI.toolbar.ManualMode == false && m_currentPatch.PatchName != "NEW SOUND")
                            {
                                App.UI.toolbar.PatchEdited = true;
                            }
                        });
                    }
                }
            }
        }

		/// <summary>
		/// Updates the USB icon, tooltip and sync option. When connected it returns right after
		/// queuing that, so the loop below that clears knob Mismatch flags runs only on disconnect.
		/// </summary>
		private void UpdateConnectionStatus(object sender, EventArgs e)
        {
            if( m_ampConnection.AmpConnected )
            {
                thisDispatcher.BeginInvoke( () => 
                    {
                        usbTooltip.Content = "CONNECTED";
                        imgUsbPort.Source = m_imgSrcUsbConnected;
                        App.UI.ShowSyncOption = true;
                    } );
                return;
            }
            else 
            {
                thisDispatcher.BeginInvoke( () => 
                    {
                        usbTooltip.Content = "DISCONNECTED";
                        imgUsbPort.Source = m_imgSrcUsbDisconnected;
                        App.UI.ShowSyncOption = false;
                        // On disconnect the effects chain's mismatch indications are cleared here,
                        // and the loop below clears the knobs' Mismatch flags.
                        App.UI.effectsChain.UnsetMismatchIndications();
                    } );
            }

            // Only the control types that are cast to Knob are included. The LED button is left
            // out of the condition, so it is never cast.
            foreach( var control in m_lstControls )
            {
                if( control.ControlType == ControlTypeEnum.KNOB ||
                    control.ControlType == ControlTypeEnum.STEPPED_KNOB ||
                    control.ControlType == ControlTypeEnum.FX_TYPE_STEPPED_KNOB ) // we dont show asterik next to fx variant controls, only the TYPE
                {
                    Knob knb = (Knob)control;
                    thisDispatcher.BeginInvoke( () =>
                        {
                           knb.Mismatch = false;
                        } );
                }
            }
        }

        private void SetUpControls()
        {
            // set up the list of controls (knobs, buttons) on the interface
            // note that the order must match the EldarelControl enum for this to work
            m_lstControls = new List<IEldarelControl>();
            // The Add order must match the EldarelControls and LEDs enums, because GetControl and
            // GetLED index these lists directly.
            m_lstControls.Add( knbVoice );
            m_lstControls.Add( knbGain );
            m_lstControls.Add( knbVolume );
            m_lstControls.Add( knbBass );
            m_lstControls.Add( knbMiddle );
            m_lstControls.Add( knbTreble );
            m_lstControls.Add( knbISF );
            m_lstControls.Add( knbTVP );
            m_lstControls.Add( ledbtnTVP );
			m_lstControls.Add( knbModType );
			m_lstControls.Add( knbDlyType );
			m_lstControls.Add( knbRvbType );

			// Added in the same sequence as the LEDs enum, so GetLED(LEDs.RVB_TYPE_3) reaches
			// index 23, the last LED added.
			m_lstLEDs = new List<LED>();
			// col1
			m_lstLEDs.Add( ledVoice0 );
			m_lstLEDs.Add( ledVoice1 );
			m_lstLEDs.Add( ledVoice2 );
			m_lstLEDs.Add( ledVoice3 );
			m_lstLEDs.Add( ledVoice4 );
			m_lstLEDs.Add( ledVoice5 );
			// col2
			m_lstLEDs.Add( ledTVP0 );
			m_lstLEDs.Add( ledTVP1 );
			m_lstLEDs.Add( ledTVP2 );
			m_lstLEDs.Add( ledTVP3 );
			m_lstLEDs.Add( ledTVP4 );
			m_lstLEDs.Add( ledTVP5 );
			// col3
			m_lstLEDs.Add( ledModType0 );
			m_lstLEDs.Add( ledModType1 );
			m_lstLEDs.Add( ledModType2 );
			m_lstLEDs.Add( ledModType3 );
			// col4
			m_lstLEDs.Add( ledDlyType0 );
			m_lstLEDs.Add( ledDlyType1 );
			m_lstLEDs.Add( ledDlyType2 );
			m_lstLEDs.Add( ledDlyType3 );
			//col5
			m_lstLEDs.Add( ledRvbType0 );
			m_lstLEDs.Add( ledRvbType1 );
			m_lstLEDs.Add( ledRvbType2 );
			m_lstLEDs.Add( ledRvbType3 );

            // Press and release on the TVP button are paired through m_bTvpLeftMouseDown.
            // LayoutRoot_MouseLeftButtonUp also clears that flag.
            ledbtnTVP.MouseLeftButtonDown += TVPButton_MouseLeftButtonDown;
            ledbtnTVP.MouseLeftButtonUp += TVPButton_MouseLeftButtonUp;
        }

        /// <summary>
        /// Sets the LEDs for Column 1 on the interface, reflecting the current knob values.
        /// </summary>
        /// <param name="dKnobValue">Double representing value of one of the stepped knobs</param>
        private void SetVoiceLEDs( double dKnobValue )
        {
            // decode the received voice knob value and update the LEDs on screen accordingly
            if( dKnobValue >= 5 )
            {
                // Thresholds are tested from the top down. Any value of 5 or more lights VOICE_5,
                // and fractional values fall to the step below, so 2.7 lights VOICE_2.
                GetLED( LEDs.VOICE_0 ).On = false;
                GetLED( LEDs.VOICE_1 ).On = false;
                GetLED( LEDs.VOICE_2 ).On = false;
                GetLED( LEDs.VOICE_3 ).On = false;
                GetLED( LEDs.VOICE_4 ).On = false;
                GetLED( LEDs.VOICE_5 ).On = true;
            }
            else if( dKnobValue >= 4 )
            {
                GetLED( LEDs.VOICE_0 ).On = false;
                GetLED( LEDs.VOICE_1 ).On = false;
                GetLED( LEDs.VOICE_2 ).On = false;
                GetLED( LEDs.VOICE_3 ).On = false;
                GetLED( LEDs.VOICE_4 ).On = true;
                GetLED( LEDs.VOICE_5 ).On = false;
            }
            else if( dKnobValue >= 3 )
            {
                GetLED( LEDs.VOICE_0 ).On = false;
                GetLED( LEDs.VOICE_1 ).On = false;
                GetLED( LEDs.VOICE_2 ).On = false;
                GetLED( LEDs.VOICE_3 ).On = true;
                GetLED( LEDs.VOICE_4 ).On = false;
                GetLED( LEDs.VOICE_5 ).On = false;
            }
            else if( dKnobValue >= 2 )
            {
                GetLED( LEDs.VOICE_0 ).On = false;
                GetLED( LEDs.VOICE_1 ).On = false;
                GetLED( LEDs.VOICE_2 ).On = true;
                GetLED( LEDs.VOICE_3 ).On = false;
                GetLED( LEDs.VOICE_4 ).On = false;
                GetLED( LEDs.VOICE_5 ).On = false;
            }
            else if( dKnobValue >= 1 )
            {
                GetLED( LEDs.VOICE_0 ).On = false;
                GetLED( LEDs.VOICE_1 ).On = true;
                GetLED( LEDs.VOICE_2 ).On = false;
                GetLED( LEDs.VOICE_3 ).On = false;
                GetLED( LEDs.VOICE_4 ).On = false;
                GetLED( LEDs.VOICE_5 ).On = false;
            }
            else if( dKnobValue >= 0 )
            {
                GetLED( LEDs.VOICE_0 ).On = true;
                GetLED( LEDs.VOICE_1 ).On = false;
                GetLED( LEDs.VOICE_2 ).On = false;
                GetLED( LEDs.VOICE_3 ).On = false;
                GetLED( LEDs.VOICE_4 ).On = false;
                GetLED( LEDs.VOICE_5 ).On = false;
            }
            else
            {
                // Reached for any negative value, such as -1, and leaves all six voice LEDs off.
                GetLED( LEDs.VOICE_0 ).On = false;
                GetLED( LEDs.VOICE_1 ).On = false;
                GetLED( LEDs.VOICE_2 ).On = false;
                GetLED( LEDs.VOICE_3 ).On = false;
                GetLED( LEDs.VOICE_4 ).On = false;
                GetLED( LEDs.VOICE_5 ).On = false;
            }
        }


        /// <summary>
        /// Switches between TVP and non-TVP presentation. It picks one of two background images,
        /// shows a clickable grayout when TVP is unavailable, disables the TVP button, and hides
        /// the TVP LEDs and knob. A new BitmapImage is created on every call.
        /// </summary>
        private void SetTVPStatus( bool active )
        {
            imgFrontPanel.Source = active ? new System.Windows.Media.Imaging.BitmapImage( new Uri( "/IxvaBex;component/Images/FrontPanelBackground.png", UriKind.Relative ) ) :
                                            new System.Windows.Media.Imaging.BitmapImage( new Uri( "/IxvaBex;component/Images/FrontPanelBackground_IDCore.png", UriKind.Relative ) );
			// The grayout covers the TVP area only when inactive, and clicking it runs
			// TvpGrayout_MouseLeftButtonDown.
			TvpGrayout.Visibility = active ? Visibility.Collapsed : Visibility.Visible;
            ledbtnTVP.IsEnabled = active;
			ledbtnTVP.On = ledbtnTVP.On; // grayout not applied by changing IsEnabled most likely a silverlight bug. Setting 
										 // the On property after changing IsEnabled fixes
            ledTVP0.Visibility = !active ? Visibility.Collapsed : Visibility.Visible;
            ledTVP1.Visibility = !active ? Visibility.Collapsed : Visibility.Visible;
            ledTVP2.Visibility = !active ? Visibility.Collapsed : Visibility.Visible;
            ledTVP3.Visibility = !active ? Visibility.Collapsed : Visibility.Visible;
            ledTVP4.Visibility = !active ? Visibility.Collapsed : Visibility.Visible;
            ledTVP5.Visibility = !active ? Visibility.Collapsed : Visibility.Visible;
            knbTVP.Visibility = !active ? Visibility.Collapsed : Visibility.Visible;			
        }

        /// <summary>
        /// Sets the LEDs for Column 2 on the interface, reflecting the current knob values.
        /// </summary>
        /// <param name="dKnobValue">Double representing value of one of the stepped knobs</param>
        private void SetTVPLEDs(double dKnobValue)
        {
 
            if (dKnobValue >= 5)
            {
                // Same top-down thresholds as SetVoiceLEDs, applied to the TVP column: 5 or more
                // lights TVP_5, and 0 up to just under 1 lights TVP_0.
                GetLED(LEDs.TVP_0).On = false;
                GetLED(LEDs.TVP_1).On = false;
                GetLED(LEDs.TVP_2).On = false;
                GetLED(LEDs.TVP_3).On = false;
                GetLED(LEDs.TVP_4).On = false;
                GetLED(LEDs.TVP_5).On = true;
            }
            else if (dKnobValue >= 4)
            {
                GetLED(LEDs.TVP_0).On = false;
                GetLED(LEDs.TVP_1).On = false;
                GetLED(LEDs.TVP_2).On = false;
                GetLED(LEDs.TVP_3).On = false;
                GetLED(LEDs.TVP_4).On = true;
                GetLED(LEDs.TVP_5).On = false;
            }
            else if (dKnobValue >= 3)
            {
                GetLED(LEDs.TVP_0).On = false;
                GetLED(LEDs.TVP_1).On = false;
                GetLED(LEDs.TVP_2).On = false;
                GetLED(LEDs.TVP_3).On = true;
                GetLED(LEDs.TVP_4).On = false;
                GetLED(LEDs.TVP_5).On = false;
            }
            else if (dKnobValue >= 2)
            {
                GetLED(LEDs.TVP_0).On = false;
                GetLED(LEDs.TVP_1).On = false;
                GetLED(LEDs.TVP_2).On = true;
                GetLED(LEDs.TVP_3).On = false;
                GetLED(LEDs.TVP_4).On = false;
                GetLED(LEDs.TVP_5).On = false;
            }
            else if (dKnobValue >= 1)
            {
                GetLED(LEDs.TVP_0).On = false;
                GetLED(LEDs.TVP_1).On = true;
                GetLED(LEDs.TVP_2).On = false;
                GetLED(LEDs.TVP_3).On = false;
                GetLED(LEDs.TVP_4).On = false;
                GetLED(LEDs.TVP_5).On = false;
            }
            else if (dKnobValue >= 0)
            {
                GetLED(LEDs.TVP_0).On = true;
                GetLED(LEDs.TVP_1).On = false;
                GetLED(LEDs.TVP_2).On = false;
                GetLED(LEDs.TVP_3).On = false;
                GetLED(LEDs.TVP_4).On = false;
                GetLED(LEDs.TVP_5).On = false;
            }
            else
            {
                // Callers pass -1 to show TVP switched off; it lands here and turns all six TVP
                // LEDs off.
                GetLED(LEDs.TVP_0).On = false;
                GetLED(LEDs.TVP_1).On = false;
                GetLED(LEDs.TVP_2).On = false;
                GetLED(LEDs.TVP_3).On = false;
                GetLED(LEDs.TVP_4).On = false;
                GetLED(LEDs.TVP_5).On = false;
            }
        }

        /// <summary>
        /// similar to SetVoiceLEDs but updates the LEDs for modulation effect type.
        /// </summary>
        /// <param name="dKnobValue">Double representing value of one of the stepped knobs</param>
        private void SetModType(double dKnobValue)
        {
            // decode the received modulation effect knob value and update the LEDs on screen accordingly
            if (dKnobValue >= 3)
            {
                // Four positions: 0 phaser, 1 flanger, 2 chorus, 3 and above tremolo. At position
                // 3 the label reads ROTARY instead when the current patch's TremoloType is ROTARY
                // or later in the enum.
                GetLED(LEDs.MOD_TYPE_0).On = false;
                GetLED(LEDs.MOD_TYPE_1).On = false;
                GetLED(LEDs.MOD_TYPE_2).On = false;
                GetLED(LEDs.MOD_TYPE_3).On = true;
                if( m_currentPatch.TremoloType >= Patch.TremoloTypes.ROTARY ) {
                    lblModType.Text = "ROTARY";
                } else {
                    lblModType.Text = "TREMOLO";
                }
            }
            else if (dKnobValue >= 2)
            {
                GetLED(LEDs.MOD_TYPE_0).On = false;
                GetLED(LEDs.MOD_TYPE_1).On = false;
                GetLED(LEDs.MOD_TYPE_2).On = true;
                GetLED(LEDs.MOD_TYPE_3).On = false;
                lblModType.Text = "CHORUS";
            }
            else if (dKnobValue >= 1)
            {
                GetLED(LEDs.MOD_TYPE_0).On = false;
                GetLED(LEDs.MOD_TYPE_1).On = true;
                GetLED(LEDs.MOD_TYPE_2).On = false;
                GetLED(LEDs.MOD_TYPE_3).On = false;
                lblModType.Text = "FLANGER";
            }
            else if (dKnobValue >= 0)
            {
                GetLED(LEDs.MOD_TYPE_0).On = true;
                GetLED(LEDs.MOD_TYPE_1).On = false;
                GetLED(LEDs.MOD_TYPE_2).On = false;
                GetLED(LEDs.MOD_TYPE_3).On = false;
                lblModType.Text = "PHASER";
            }
            else
            {
                // A negative value clears the column and label and returns before the effects
                // chain is told anything.
                GetLED(LEDs.MOD_TYPE_0).On = false;
                GetLED(LEDs.MOD_TYPE_1).On = false;
                GetLED(LEDs.MOD_TYPE_2).On = false;
                GetLED(LEDs.MOD_TYPE_3).On = false;
                lblModType.Text = "";

                return;
            }

            // Convert.ToInt32 rounds a double to the nearest whole number, with ties going to the
            // even one, so 2.5 gives 2 and 3.5 gives 4. Whole step values pass through unchanged.
            int modType = Convert.ToInt32(dKnobValue);

            // Unlike SetDlyType and SetRvbType, this call isn't held back while App.StartingUp is
            // set; only App.UI being null stops it.
            if( App.UI != null ) {
				App.UI.effectsChain.SetCurrentModType( (Patch.ModTypes)modType );
			}
        }

        /// <summary>
        /// similar to SetVoiceLEDs but updates the LEDs for delay effect type.
        /// </summary>
        /// <param name="dKnobValue">Double representing value of one of the stepped knobs</param>
        private void SetDlyType(double dKnobValue)
        {
            // decode the received delay effect knob value and update the LEDs on screen accordingly
            if (dKnobValue >= 3)
            {
                // Four positions: 0 linear, 1 analogue, 2 tape, 3 and above multi. A negative
                // value clears the column and the label.
                GetLED(LEDs.DLY_TYPE_0).On = false;
                GetLED(LEDs.DLY_TYPE_1).On = false;
                GetLED(LEDs.DLY_TYPE_2).On = false;
                GetLED(LEDs.DLY_TYPE_3).On = true;
                lblDlyType.Text = "MULTI";
            }
            else if (dKnobValue >= 2)
            {
                GetLED(LEDs.DLY_TYPE_0).On = false;
                GetLED(LEDs.DLY_TYPE_1).On = false;
                GetLED(LEDs.DLY_TYPE_2).On = true;
                GetLED(LEDs.DLY_TYPE_3).On = false;
                lblDlyType.Text = "TAPE";
            }
            else if (dKnobValue >= 1)
            {
                GetLED(LEDs.DLY_TYPE_0).On = false;
                GetLED(LEDs.DLY_TYPE_1).On = true;
                GetLED(LEDs.DLY_TYPE_2).On = false;
                GetLED(LEDs.DLY_TYPE_3).On = false;
                lblDlyType.Text = "ANALOGUE";
            }
            else if (dKnobValue >= 0)
            {
                GetLED(LEDs.DLY_TYPE_0).On = true;
                GetLED(LEDs.DLY_TYPE_1).On = false;
                GetLED(LEDs.DLY_TYPE_2).On = false;
                GetLED(LEDs.DLY_TYPE_3).On = false;
                lblDlyType.Text = "LINEAR";
            }
            else
            {
                GetLED(LEDs.DLY_TYPE_0).On = false;
                GetLED(LEDs.DLY_TYPE_1).On = false;
                GetLED(LEDs.DLY_TYPE_2).On = false;
                GetLED(LEDs.DLY_TYPE_3).On = false;
                lblDlyType.Text = "";                
            }

            // Rounded to the nearest whole number before the cast to Patch.DlyTypes, and left
            // unused during start-up or when App.UI is null.
            int dlyType = Convert.ToInt32(dKnobValue);

            if( !App.StartingUp && App.UI != null ) {
				App.UI.effectsChain.SetCurrentDlyType( (Patch.DlyTypes)dlyType );
			}
        }

        /// <summary>
        /// similar to SetVoiceLEDs but updates the LEDs for reverb effect type. 
        /// </summary>
        /// <param name="dKnobValue">Double representing value of one of the stepped knobs</param>
        private void SetRvbType(double dKnobValue)
        {
            // decode the received reverb effect knob value and update the LEDs on screen accordingly
            if (dKnobValue >= 3)
            {
                // Four positions: 0 room, 1 hall, 2 spring, 3 and above plate. A negative value
                // clears the column and the label.
                GetLED(LEDs.RVB_TYPE_0).On = false;
                GetLED(LEDs.RVB_TYPE_1).On = false;
                GetLED(LEDs.RVB_TYPE_2).On = false;
                GetLED(LEDs.RVB_TYPE_3).On = true;
                lblRvbType.Text = "PLATE";
            }
            else if (dKnobValue >= 2)
            {
                GetLED(LEDs.RVB_TYPE_0).On = false;
                GetLED(LEDs.RVB_TYPE_1).On = false;
                GetLED(LEDs.RVB_TYPE_2).On = true;
                GetLED(LEDs.RVB_TYPE_3).On = false;
                lblRvbType.Text = "SPRING";
            }
            else if (dKnobValue >= 1)
            {
                GetLED(LEDs.RVB_TYPE_0).On = false;
                GetLED(LEDs.RVB_TYPE_1).On = true;
                GetLED(LEDs.RVB_TYPE_2).On = false;
                GetLED(LEDs.RVB_TYPE_3).On = false;
                lblRvbType.Text = "HALL";
            }
            else if (dKnobValue >= 0)
            {
                GetLED(LEDs.RVB_TYPE_0).On = true;
                GetLED(LEDs.RVB_TYPE_1).On = false;
                GetLED(LEDs.RVB_TYPE_2).On = false;
                GetLED(LEDs.RVB_TYPE_3).On = false;
                lblRvbType.Text = "ROOM";
            }
            else
            {
                GetLED(LEDs.RVB_TYPE_0).On = false;
                GetLED(LEDs.RVB_TYPE_1).On = false;
                GetLED(LEDs.RVB_TYPE_2).On = false;
                GetLED(LEDs.RVB_TYPE_3).On = false;
                lblRvbType.Text = "";                
            }

            // Rounded to the nearest whole number before the cast to Patch.RvbTypes, and left
            // unused during start-up or when App.UI is null.
            int rvbType = Convert.ToInt32(dKnobValue);

            if( !App.StartingUp && App.UI != null ) {
				App.UI.effectsChain.SetCurrentRvbType( (Patch.RvbTypes)rvbType );
			}
        }

        #endregion functions

        #region event handlers

        /// <summary>
        /// A left release anywhere on the layout root ends every drag. MouseDown is cleared on all
        /// controls, not only the one being turned, and the TVP press flag is cleared too.
        /// </summary>
        private void LayoutRoot_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // set all controls to 'no mouse down'
            foreach( var a in m_lstControls ) {
                a.MouseDown = false;
            }
            m_bTvpLeftMouseDown = false;
        }        

        private void TVPButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            m_bTvpLeftMouseDown = true;
        }

        /// <summary>
        /// Runs the TVP switch after a press and release on the button. It reads the button's
        /// Value, where 1 means on, and updates the TVP LEDs from the knob step or -1. It then
        /// sends PARAM_POWERAMP_TVP_ON, stores the state in the current patch and marks the patch
        /// edited.
        /// </summary>
        private void TVPButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if( m_bTvpLeftMouseDown )
            {
                if (GetControl(EldarelControls.BTN_TVP).Value == 1)
                {
                    Knob knb = (Knob)GetControl(EldarelControls.KNB_TVP);
                    SetTVPLEDs(knb.StepValue);                  
                }
                else
                {
                    SetTVPLEDs(-1);                    
                }

                int nValue = GetControl(EldarelControls.BTN_TVP).Value;
                m_ampConnection.SendParameter( enParameterMessageID.PARAM_POWERAMP_TVP_ON, nValue );
                // Convert.ToBoolean maps 0 to false and any other value to true, the same reading
                // UpdateControls applies to the amp's copy of this parameter.
                m_currentPatch.TvpOn = Convert.ToBoolean(nValue);

                m_bTvpLeftMouseDown = false;

                App.UI.toolbar.PatchEdited = true;
            }
        }


        /// <summary>
        /// The bulk of FrontPatch.LayoutRoot_MouseMove is taken up with handling the control knobs, so we are only interested in
        /// a single event for which ever knob is being operated, and can calulate the new value here.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LayoutRoot_MouseMove(object sender, MouseEventArgs e)
        {
            // obtain current mouse coordinates relative to the top-level of the application, and compare with the last position
            // to obtain the relative displacement in x and y.
            Point point = e.GetPosition(null);

            // The first control with MouseDown set is handled, and every branch then breaks out of
            // the loop, so a single mouse-move event moves at most one control.
            foreach( IEldarelControl control in m_lstControls )
            {
                if( control.MouseDown == true )
                {
                    // Default physical control
                    if( control.ControlType == ControlTypeEnum.KNOB )
                    {
                        // handle modifier key pressed which vary the knob by a fraction of the normal amount - used by 
                        // effect knobs.
                        ModifierKeys modifierKeys = System.Windows.Input.Keyboard.Modifiers;
                        // Without Shift, vertical movement counts four times; with Shift it counts
                        // once, for finer adjustment. Horizontal movement counts once in both
                        // cases.
                        int nModifier = 4;
                        if( ( modifierKeys & ModifierKeys.Shift ) != 0 )
                        {
                            nModifier = 1;
                        }

                        Knob knb = (Knob)control;
                        // Worked example: moving up 10 px and right 3 px gives 10*4 + 3 = 43, and
                        // integer division by 2 adds 21 to Value. With Shift it is (10 + 3)/2 = 6.
                        // Moving up counts as positive because screen Y grows downward.
                        int nValue = Convert.ToInt32( ( knb.MouseStartPos.Y - point.Y ) * nModifier );
                        nValue += Convert.ToInt32( ( point.X - knb.MouseStartPos.X ) );
                        knb.Value += ( nValue / 2 );
                        // Resetting the start point makes each event apply only the movement since
                        // the previous event, not since the press.
                        knb.MouseStartPos = point;
                        // The plain knob sends its Value, while the stepped branches below send
                        // StepValue instead.
                        m_ampConnection.SendParameter( knb.ParameterID, knb.Value );
                        if( m_ampConnection.AmpConnected )
                        {
                            // Mismatch is flagged only while connected, and UpdateConnectionStatus
                            // clears it again on disconnect.
                            knb.Mismatch = true;
                        }
                        App.UI.toolbar.PatchEdited = true;
                        break;
                    }
                    else if( control.ControlType == ControlTypeEnum.STEPPED_KNOB )
                    {
                        Knob knb = (Knob)control;
                        // Vertical drag is weighted by STEPPED_KNOB_MODIFIER (2). For example, 10
                        // px up adds (20 + 0)/2 = 10 to Value, and the resulting StepValue is what
                        // gets sent.
                        int nValue = Convert.ToInt32( ( knb.MouseStartPos.Y - point.Y ) * STEPPED_KNOB_MODIFIER );
                        nValue += Convert.ToInt32( ( point.X - knb.MouseStartPos.X ) );
                        knb.Value += ( nValue / 2 );
                        knb.MouseStartPos = point;
                        m_ampConnection.SendParameter( knb.ParameterID, knb.StepValue );
                        if( m_ampConnection.AmpConnected )
                        {
                            knb.Mismatch = true;
                        }

                        if (knb.UpdateData == true)
                        {
                            // LED columns follow only when UpdateData is true. The TVP column also
                            // requires the TVP button's Value to be 1, so turning the knob while
                            // TVP is off leaves its LEDs dark.
                            if (knb.ControlName.Equals("Voice"))
                            {
                                SetVoiceLEDs(knb.StepValue);
                            }
                            else if (knb.ControlName.Equals("TVP") && (GetControl(EldarelControls.BTN_TVP).Value == 1))
                            {
                                SetTVPLEDs(knb.StepValue);
                            }
                        }
                        App.UI.toolbar.PatchEdited = true;
                        break;
                    }
                    else if( control.ControlType == ControlTypeEnum.FX_TYPE_STEPPED_KNOB )
                    {
                        Knob knb = (Knob)control;

                        // FX-type knobs weight vertical drag by 4, like an unshifted plain knob,
                        // but they don't check for Shift.
                        int nValue = Convert.ToInt32( ( knb.MouseStartPos.Y - point.Y ) * 4 );
                        nValue += Convert.ToInt32( ( point.X - knb.MouseStartPos.X ) );
                        knb.Value = knb.Value + ( nValue / 2 );
                        knb.MouseStartPos = point;
                        m_ampConnection.SendParameter( knb.ParameterID, knb.StepValue );
                        if( m_ampConnection.AmpConnected )
                        {
                            knb.Mismatch = true;
                        }

                        // update front panel LEDs - updates the effects front panel and the loaded FX 
                        // if any effect controls are turned.
						if( knb.UpdateData == true )
						{
							// A manual type change updates the LEDs, label and effects chain type,
							// then clears the loaded effect patch for that slot, matching what
							// UpdateControls does for a change reported by the amp.
							if( knb.ControlName.Equals( "ModType" ) ) {
								SetModType( knb.StepValue );
								App.UI.ClearLoadedEffectPatch( Patch.EffectTypes.MOD );
							} else if( knb.ControlName.Equals( "DlyType" ) ) {
								SetDlyType( knb.StepValue );
								App.UI.ClearLoadedEffectPatch( Patch.EffectTypes.DLY );
							} else if( knb.ControlName.Equals( "RvbType" ) ) {
								SetRvbType( knb.StepValue );
								App.UI.ClearLoadedEffectPatch( Patch.EffectTypes.RVB );
							}
						}
                        App.UI.toolbar.PatchEdited = true;
                        break;
                    }
                    else
                    {							// ignore LED buttons
                        // Breaking here means a pressed LED button also ends the search, so no
                        // knob later in the list is moved by this event.
                        break;
                    }
                }
            }
        }

        private void LayoutRoot_MouseWheel(object sender, MouseWheelEventArgs e)
        {
        }

        private void menuUsbWhatsThis_Click( object sender, RoutedEventArgs e )
        {
            
            EducationalInfoWindow fmXmtWarning = new EducationalInfoWindow("When your amplifier is connected via USB the USB cable icon will be present.", "USB", System.Windows.MessageBoxButton.OK );
        }

		/// <summary>
		/// Context-menu handlers, each clearing the loaded effect patch for one slot through
		/// App.UI.
		/// </summary>
		private void menuClearModEffectPatch_Click( object sender, RoutedEventArgs e )
		{
			App.UI.ClearLoadedEffectPatch( Patch.EffectTypes.MOD );
		}

		private void menuClearDlyEffectPatch_Click( object sender, RoutedEventArgs e )
		{
			App.UI.ClearLoadedEffectPatch( Patch.EffectTypes.DLY );
		}

		private void menuClearRvbEffectPatch_Click( object sender, RoutedEventArgs e )
		{
			App.UI.ClearLoadedEffectPatch( Patch.EffectTypes.RVB );
		}

		/// <summary>
		/// The grayout is visible only after SetTVPStatus(false), so this message appears when the
		/// TVP area is clicked on an amp range without TVP.
		/// </summary>
		private void TvpGrayout_MouseLeftButtonDown( object sender,MouseButtonEventArgs e )
		{
			MessageWindow msgWarning = new MessageWindow("True Valve Power is not available on your amplifier. For more information, see www.amp-support.example.", "TVP Not Available", System.Windows.MessageBoxButton.OK );
			msgWarning.Show();
		}

        #endregion
	}    
}

#pragma warning restore 1591
