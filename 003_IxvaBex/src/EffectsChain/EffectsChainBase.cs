/*
 * Base control that keeps a set of effect knobs and buttons in step with an amp in both
 * directions. Each UsbDataReceived event runs UpdateControls: the delay tempo is refreshed first,
 * then each control whose value differs from the amp's parameter. Those UI writes are queued on
 * the dispatcher and copied into CurrentPatch. Mouse drags go the other way: ProcessMouseMove
 * moves the pressed knob, stores the value in the patch and sends it to the amp. Derived classes
 * fill Controls and override the empty status and rate hooks, while the Save methods snapshot amp
 * data into an effect patch and open an info window for it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using FenvaVo;
using System.Windows.Controls.Primitives;

using IxvaBex.Utilities;
using IxvaBex.Logging;
using IxvaBex.Interfaces;




namespace IxvaBex.EffectsChain {
    public class EffectsChainBase : UserControl {

        /// <summary>
        /// Fast (minimum) and slow (maximum) modulation periods in milliseconds, both indexed by
        /// the integer value of the patch's CurrentMod, so the two tables must keep the same order.
        /// </summary>
        readonly double [] _minRates = {  Utilities.m_dPHASER_FAST_RATE_MS, 
                                            Utilities.m_dFLANGER_FAST_RATE_MS, 
                                            Utilities.m_dCHORUS_FAST_RATE_MS,
                                            Utilities.m_dTREMOLO_FAST_RATE_MS };
        readonly double [] _maxRates = {    Utilities.m_dPHASER_SLOW_RATE_MS, 
                                            Utilities.m_dFLANGER_SLOW_RATE_MS, 
                                            Utilities.m_dCHORUS_SLOW_RATE_MS,
                                            Utilities.m_dTREMOLO_SLOW_RATE_MS };

        /// <summary>
        /// Second-generation tables put the chorus rates at index 1 and 0 at index 2, so a given
        /// index does not pick the same effect as in the first-generation tables; index 2 yields 0
        /// ms for both minimum and maximum.
        /// </summary>
        readonly double [] _secondGenMinRates = {   Utilities.m_dPHASER_FAST_RATE_MS, 
                                                    Utilities.m_dCHORUS_FAST_RATE_MS,
                                                    0,
                                                    Utilities.m_dTREMOLO_FAST_RATE_MS };
        readonly double [] _secondGenMaxRates = {    Utilities.m_dPHASER_SLOW_RATE_MS, 
                                                    Utilities.m_dCHORUS_SLOW_RATE_MS,
                                                    0,
                                                    Utilities.m_dTREMOLO_SLOW_RATE_MS };

        /// <summary>
        /// Passed to both knob-to-milliseconds conversions; nothing in this class assigns it.
        /// </summary>
        protected Patch.ModTypes _currentModType;

        IxvaBex.USB.AmpConnection _amp;
        public IxvaBex.USB.AmpConnection Amp {
            get {
                return _amp;
            }
            // The handler is detached from the old amp before any change, so an amp never holds it
            // twice. A null value keeps the current amp, which is then detached and attached
            // again.
            set {
                if (_amp != null) {
                    _amp.UsbDataReceived -= new EventHandler(CallUpdateControls);
                }

                if (value != null) {
                    _amp = value;
                }

                if (_amp != null) {
                    _amp.UsbDataReceived += new EventHandler(CallUpdateControls);
                }
            }
        }


        /// <summary>
        /// Last delay tap bytes seen, so the delay rate is redrawn only when either byte changes;
        /// both start at 0, so an amp reporting 0 and 0 first causes no redraw.
        /// </summary>
        byte _lastDlyTapLo, _lastDlyTapHi;

        Patch _currentPatch;
        public Patch CurrentPatch {
            get {
                return _currentPatch;
            }
            // Assigning a patch, null included, calls the UpdateControlsForNewPatch hook at once.
            set {
                _currentPatch = value;
                UpdateControlsForNewPatch(_currentPatch);
            }
        }


        public EffectPatch CurrentModEffectPatch { get; set; }
        public EffectPatch CurrentDlyEffectPatch { get; set; }
        public EffectPatch CurrentRvbEffectPatch { get; set; }



        /// <summary>
        /// Throws if _currentPatch is null or CurrentMod casts to a value outside 0 to 3, the
        /// length of each table.
        /// </summary>
        public virtual double GetCurrentModMinRateMS(bool bIsSecondGeneration = false)
        {
            if (bIsSecondGeneration)
            {
                return _secondGenMinRates[(int)_currentPatch.CurrentMod];
            }

            return _minRates[(int)_currentPatch.CurrentMod];
        }
        public virtual double GetCurrentModMaxRateMS(bool bIsSecondGeneration = false)
        {
            if (bIsSecondGeneration)
            {
                return _secondGenMaxRates[(int)_currentPatch.CurrentMod];
            }

            return _maxRates[(int)_currentPatch.CurrentMod];
        }




        /// <summary>
        /// Assigned by derived classes; UpdateControls and ProcessMouseMove enumerate it, so it
        /// must be set before amp data arrives or a knob is dragged.
        /// </summary>
        protected List<IEldarelControl> Controls { get; set; }


        /// <summary>
        /// Runs on each UsbDataReceived through CallUpdateControls; Amp must be set, since every
        /// step reads parameters from it.
        /// </summary>
        protected virtual void UpdateControls(object sender, EventArgs e) {
            UpdateDlyTempo();

            foreach (var control in Controls) {
                {
                    // A control left on the default ID has no amp parameter (the delay time knob
                    // is refreshed by UpdateDlyTempo), so it is never refreshed from amp data.
                    if (control.ParameterID == enParameterMessageID.END_PARAMETERS)
                    {
                        continue;
                    }

                    // Controls that already match the amp are skipped, except while the app is
                    // starting up, when every control is refreshed.
                    if (!App.StartingUp && control.Value == Amp.GetParameter(control.ParameterID))
                    {
                        continue;
                    }

                    // Only knobs and buttons are refreshed; any other control type is passed over.
                    if (control.ControlType == ControlTypeEnum.KNOB)
                    {
                        UpdateKnob(control);
                    }

                    if (control.ControlType == ControlTypeEnum.BUTTON)
                    {
                        UpdateButton(control);
                    }
                }
            }
        }

        protected virtual void UpdateDlyTempo() {
            // Tap bytes are combined little-endian: lo 44 and hi 1 give 44 + 1 * 256 = 300.
            byte dlyHi = (byte)Amp.GetParameter(enParameterMessageID.DlyTapHi);
            byte dlyLo = (byte)Amp.GetParameter(enParameterMessageID.DlyTapLo);

            if( _lastDlyTapHi == dlyHi &&
                _lastDlyTapLo == dlyLo )
            {
                return;
            }

            _lastDlyTapLo = dlyLo;
            _lastDlyTapHi = dlyHi;

            var newTempo = (ushort)(dlyLo + (dlyHi << 8));

		    // The derived redraw is queued on the UI dispatcher rather than run here.
		    Deployment.Current.Dispatcher.BeginInvoke(() => UpdateDlyRate(newTempo));
        }

        /// <summary>
        /// Assumes the control is a Knob. The amp value is read when the queued delegate runs, not
        /// when it is queued.
        /// </summary>
        protected virtual void UpdateKnob(IEldarelControl control) {
            var knob = control as Knob;


            Deployment.Current.Dispatcher.BeginInvoke(() => {

                int value = Amp.GetParameter(knob.ParameterID);

                // Segment knobs show four times the amp value, and ProcessAndSend divides by four
                // on the way back: amp 10 shows as 40.
                if( knob.ControlName.Contains( "Segment Knob" ) ) {
                    value *= 4;
                } else if( knob.ControlName.Contains( "Mod Speed Knob" ) ) {
                    // The second-generation conversion is used only for a connected amp in that
                    // range. Otherwise the first-generation conversion is used, with its flag true
                    // for every range but the one compared, and false when there is no amp.
                    if( Amp != null ) {
                        if( Amp.AmpConnected && Amp.CurrentAmpRange == FenvaVo.Amp.Amps.Kennet ) {
                            UpdateModRate( Utilities.SecondGenerationModulationKnobToMilliseconds( value, _currentModType ) );
                        } else {
                            UpdateModRate( Utilities.ModulationKnobToMilliseconds( value, _currentModType, Amp.CurrentAmpRange != FenvaVo.Amp.Amps.IDSeries ) );
                        }
                    } else {
                        UpdateModRate( Utilities.ModulationKnobToMilliseconds( value, _currentModType, false ) );
                    }
                }

                // With interpolation on, only the target is set and the knob moves there itself.
                if (App.InterpolateOnPatchChange) {
                    knob.InterpolationTargetValue = value;
                } else {
                    knob.Value = value;
                }

                if (CurrentPatch != null) {
                    CurrentPatch[knob.ParameterID] = value;
                }

                // The toolbar marks the patch as edited unless it is in manual mode or the patch
                // is named "NEW SOUND".
                if (App.UI != null && !App.UI.toolbar.ManualMode && CurrentPatch != null && CurrentPatch.PatchName != "NEW SOUND" ) {
                    App.UI.toolbar.PatchEdited = true;
                }
            });
        }

        protected virtual void UpdateButton(IEldarelControl control) {
            var button = control as PushButton;

            // Any nonzero amp value means on; the value is read before the UI update is queued.
            bool bOn = Convert.ToBoolean(Amp.GetParameter(button.ParameterID));

            Deployment.Current.Dispatcher.BeginInvoke(() => {


                button.Active = bOn;


                // The on switches of the three effect sections also drive the derived status
                // hooks.
                if (button.ParameterID == enParameterMessageID.ModOn) {
                    UpdateModStatus(bOn);
                } else if (button.ParameterID == enParameterMessageID.DlyOn) {
                    UpdateDlyStatus(bOn);
                } else if (button.ParameterID == enParameterMessageID.RvbOn) {
                    UpdateRvbStatus(bOn);
                }

                if (CurrentPatch != null) {
                    CurrentPatch[button.ParameterID] = bOn;
                }

                if (App.UI != null && !App.UI.toolbar.ManualMode && CurrentPatch != null && CurrentPatch.PatchName != "NEW SOUND") {
                    App.UI.toolbar.PatchEdited = true;
                }
            });
        }



        protected void ProcessMouseMove(Point ptThisMousePos) {
            // Only the first knob flagged as pressed is handled. The delay time knob sends a
            // two-byte tempo, and every other knob sends one parameter.
            var knobControl = Controls.FirstOrDefault(x => x.MouseDown) as Knob;


            if( knobControl != null ) {
                int newValue = SetNewKnobValue( ptThisMousePos, knobControl );
 
                if( knobControl.ControlName.Contains( "Dly Time Knob" ) ) {
                    ProcessAndSendDlyRate(knobControl);
                } else {
                    ProcessAndSend( knobControl, newValue );
                }

                // The mismatch flag follows whether the amp is connected.
                knobControl.Mismatch = Amp.AmpConnected;

                UpdateUI( knobControl );
            }
        }



        /// <summary>
        /// Vertical motion counts four times (once with Shift held) and horizontal motion once, and
        /// the sum is halved by integer division. Example without Shift: 3 px up and 2 px right
        /// give 12 + 2 = 14, so the value rises by 7. The start point is reset each call, so each
        /// delta counts only the motion since the previous move.
        /// </summary>
        static int SetNewKnobValue( Point ptThisMousePos, Knob knobControl ) {
            // Shift keyboard modifier will reduce our rate of change to allow finer control
            var modifiers = Keyboard.Modifiers;
            int nModifierDampening = ( modifiers & ModifierKeys.Shift ) == ModifierKeys.Shift ? 1 : 4;

            // dY is inverted because the 0,0 point is at the top-left of our window
            int dY = Convert.ToInt32( ( knobControl.MouseStartPos.Y - ptThisMousePos.Y ) * nModifierDampening );

            // dX is not inverted here because I think it feels more natural to have
            // the knob incrementing on x as we +move, which happens to be the opposite
            // of that on the y axis.
            int dX = Convert.ToInt32( ptThisMousePos.X
                - knobControl.MouseStartPos.X );

            int deltaPos = dY + dX;

            knobControl.Value += ( deltaPos / 2 );

            knobControl.MouseStartPos = ptThisMousePos;

            return knobControl.Value;
        }

        void ProcessAndSendDlyRate(Knob knobControl) {
            // The knob is mapped linearly onto the range between the minimum and maximum delay
            // time.
            ushort tempo = TaldatecConverters.KnobToMilliseconds_Linear(Utilities.m_nMIN_DLY_TIME, Utilities.m_nMAX_DLY_TIME, knobControl.Value);

            UpdateDlyRate(tempo);

            // Low byte first, sent under DlyTapLo, matching the order UpdateDlyTempo reads back.
            List<byte> tempoBytes = new List<byte>   {
                                                BitwiseHelper.GetLoByte(tempo),
                                                BitwiseHelper.GetHiByte(tempo)
                                                };
            // A failure here, such as a null CurrentPatch, is logged and not rethrown; the redraw
            // above has already happened.
            try {
                CurrentPatch.DlyTempo = tempo;
                Amp.SendParameters(enParameterMessageID.DlyTapLo, tempoBytes);
            } catch (Exception e ) {
                InsiderLogger.Log( e );
            }
        }


        /// <summary>
        /// The patch and the amp both get the value after the segment division: knob 40 sends 10.
        /// </summary>
        void ProcessAndSend( Knob knobControl, int newValue ) {
            if( knobControl.ControlName.Contains( "Segment Knob" ) ) {
                newValue /= 4;
            } else if( knobControl.ControlName.Contains( "Mod Speed Knob" ) ) {
                if( Amp != null ) {
                    if( Amp.AmpConnected && Amp.CurrentAmpRange == FenvaVo.Amp.Amps.Kennet ) {
                        UpdateModRate( Utilities.SecondGenerationModulationKnobToMilliseconds( newValue, _currentModType ) );
                    } else {
                        UpdateModRate( Utilities.ModulationKnobToMilliseconds( newValue, _currentModType, Amp.CurrentAmpRange != FenvaVo.Amp.Amps.IDSeries ) );
                    }
                } else {
                    UpdateModRate( Utilities.ModulationKnobToMilliseconds( newValue, _currentModType, false ) );
                }
            }

            CurrentPatch[knobControl.ParameterID] = newValue;
            Amp.SendParameter( knobControl.ParameterID, newValue );
        }



        /// <summary>
        /// The toolbar is always marked as edited. The section is chosen by name substring, and
        /// "Mod" is tested first, so a name holding both "Mod" and "Dly" marks only modulation.
        /// "Rvb" and "Dist" both mark the reverb section.
        /// </summary>
        static void UpdateUI(Knob knobControl) {
            App.UI.toolbar.PatchEdited = true;

            if (knobControl.ControlName.Contains("Mod")) {
                App.UI.frontPanel.ModEffectPatchEdited = true;                
            } else if (knobControl.ControlName.Contains("Dly")) {
                App.UI.frontPanel.DlyEffectPatchEdited = true;
            } else if (knobControl.ControlName.Contains("Rvb") || knobControl.ControlName.Contains("Dist")) {
                App.UI.frontPanel.RvbEffectPatchEdited = true;
            }
        }



        /// <summary>
        /// Empty hooks that derived controls override to redraw their own visuals.
        /// </summary>
        protected virtual void UpdateModStatus(bool status) {
        }

        protected virtual void UpdateDlyStatus(bool status) {
        }

        protected virtual void UpdateRvbStatus(bool status) {
        }

        protected virtual void UpdateDlyRate(ushort newTempo) {
        }

        protected virtual void UpdateModRate(int rate ) {
        }
        protected virtual void UpdateControlsForNewPatch(Patch newPatch) {

        }


        /// <summary>
        /// The whole current amp state becomes a patch, is wrapped as a modulation effect patch and
        /// takes any stored info from the current modulation effect patch before the info window is
        /// created.
        /// </summary>
        protected virtual void SaveMod() {
            Patch p = App.UI.CreatePatchFromAmpData();

            EffectPatch mod = new EffectPatch(ref p, Patch.EffectTypes.Modulation);

            if (CurrentModEffectPatch != null) {
                mod.ApplyEffectPatchInfo(CurrentModEffectPatch);
            }

            new EffectPatchInfoWindow(ref mod);
        }


        protected virtual void SaveDly() {
            Patch p = App.UI.CreatePatchFromAmpData();

            EffectPatch dly = new EffectPatch(ref p, Patch.EffectTypes.Delay);

            if (CurrentDlyEffectPatch != null) {
                dly.ApplyEffectPatchInfo(CurrentDlyEffectPatch);
            }

            new EffectPatchInfoWindow(ref dly);
        }


        protected virtual void SaveRvb() {
            Patch p = App.UI.CreatePatchFromAmpData();
            
            EffectPatch rvb = new EffectPatch(ref p, Patch.EffectTypes.Reverb);

            if (CurrentRvbEffectPatch != null) {
                rvb.ApplyEffectPatchInfo(CurrentRvbEffectPatch);
            }

            new EffectPatchInfoWindow(ref rvb);
        }


        /// <summary>
        /// Same steps as SaveRvb, with the distortion effect type.
        /// </summary>
        protected virtual void SaveDist() {
            Patch p = App.UI.CreatePatchFromAmpData();

            EffectPatch dist = new EffectPatch(ref p, Patch.EffectTypes.Distortion);

            if (CurrentRvbEffectPatch != null) {
                dist.ApplyEffectPatchInfo(CurrentRvbEffectPatch);
            }

            new EffectPatchInfoWindow(ref dist);
        }




        /// <summary>
        /// A fixed non-virtual method, so the delegate removed in the Amp setter equals the one
        /// added. Overrides of UpdateControls still run through the virtual call.
        /// </summary>
        void CallUpdateControls(object sender, EventArgs e) {
            UpdateControls(sender, e);
        }




    }
}
