/*
 * Keeps a panel of modulation, delay and reverb effect controls in step with an amplifier patch,
 * and sends the user's changes on that panel back to the amp. A new patch first sets each effect
 * type, which relabels the pedal, loads its help text and lets KnobArranger lay out the knobs for
 * that effect; the knob values, switches, tap tempos and LEDs are loaded after that. Clicks on the
 * on/off switches, tap buttons and effect areas become parameter messages to the amp, and most of
 * them also flag the patch as edited on the toolbar and front panel. The Controls and m_lstLEDs
 * lists are indexed by the two private enums, so the order in which SetUpControls fills them must
 * match the enum order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using IxvaBex.Interfaces;
using static FenvaVo.Patch;
using FenvaVo;
using IxvaBex.Utilities;
using FenvaVo.Amp;

namespace IxvaBex.EffectsChain
{
    public partial class EffectsChain : EffectsChainBase, IEffectsChain
    {
        //============================= STATIC MEMBERS ==================================

        //============================= CONSTANTS =======================================

        //============================= MEMBERS =========================================
        private bool m_bInitialised;
        /// <summary>
        /// Status and tap LEDs in the order of enLEDs, filled by SetUpControls, so that GetLED can
        /// index them by enum value.
        /// </summary>
        private List<LED> m_lstLEDs;
        /// <summary>
        /// Last delay type passed to SetCurrentDlyType; the delay help menu uses it as the index
        /// for the educational text.
        /// </summary>
        private DlyTypes m_currentDlyType;
        /// <summary>
        /// Last reverb type passed to SetCurrentRvbType; the reverb help menu uses it as the index
        /// for the educational text.
        /// </summary>
        private RvbTypes m_currentRvbType;

        //============================= ENUMERATIONS ====================================
        private enum enEffectControls
        {
            /// <summary>
            /// Each value's integer is the index of the matching control in the Controls list, so
            /// the order here must match the Add calls in SetUpControls. Reverb has no speed or
            /// time control, so its three entries follow straight on.
            /// </summary>
            KNB_MOD_SEGMENT,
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
        }

        /// <summary>
        /// Each value's integer is the index of the matching LED in m_lstLEDs, so this order must
        /// match the Add calls in SetUpControls.
        /// </summary>
        private enum enLEDs
        {
            LED_MOD_STATUS,
            LED_MOD_RATE,
            LED_DLY_STATUS,
            LED_DLY_TAP,
            LED_RVB_STATUS
        }

        //============================= INNER CLASSES ===================================

        //============================= EVENTS ==========================================

        //============================= PROPERTIES ======================================

        //============================= STATIC METHODS ==================================

        //============================= METHODS =========================================

        protected override void UpdateControlsForNewPatch(Patch newPatch)
        {
            // The effect types are applied first because each setter rearranges and relabels the
            // knobs for its effect; the knob values below then land on the final layout.
            // SetCurrentModType also reads the speed from the amp, and the patch value set below
            // replaces that reading.
            SetCurrentModType(newPatch.CurrentMod);
            SetCurrentDlyType(newPatch.CurrentDly);
            SetCurrentRvbType(newPatch.CurrentRvb);

            // When interpolation is enabled and the app is not starting up, the knobs are given
            // targets to move towards. Otherwise they jump straight to the patch values.
            if (App.InterpolateOnPatchChange && !App.StartingUp)
            {
                // The segment knobs take the stored adjust value times four, so an adjust of 10
                // becomes a knob target of 40. The same scaling is used for delay, reverb and the
                // direct branch.
                knbModSegment.InterpolationTargetValue = newPatch.ModAdjust * 4;
                knbModLevel.InterpolationTargetValue = newPatch.ModLevel;
                knbModSpeed.InterpolationTargetValue = newPatch.ModRate;
                knbModGUI.InterpolationTargetValue = newPatch.ModAdjust2;

                knbDlySegment.InterpolationTargetValue = newPatch.DlyAdjust * 4;
                knbDlyLevel.InterpolationTargetValue = newPatch.DlyLevel;
                // The delay tempo is stored in milliseconds and is mapped linearly onto a knob
                // position between the minimum and maximum delay-time constants.
                knbDlyTime.InterpolationTargetValue = TaldatecConverters.MillisecondsToKnob_Linear(Utilities.m_nMIN_DLY_TIME, Utilities.m_nMAX_DLY_TIME, newPatch.DlyTempo);
                knbDlyGUI.InterpolationTargetValue = newPatch.DlyAdjust2;

                knbRvbSegment.InterpolationTargetValue = newPatch.RvbAdjust * 4;
                knbRvbLevel.InterpolationTargetValue = newPatch.RvbLevel;
                knbRvbGUI.InterpolationTargetValue = newPatch.RvbAdjust2;
            }
            else
            {
                // The same mapping as the interpolation branch, but written to Value so the knobs
                // change at once.
                knbModSegment.Value = newPatch.ModAdjust * 4;
                knbModLevel.Value = newPatch.ModLevel;
                knbModSpeed.Value = newPatch.ModRate;
                knbModGUI.Value = newPatch.ModAdjust2;

                knbDlySegment.Value = newPatch.DlyAdjust * 4;
                knbDlyLevel.Value = newPatch.DlyLevel;
                knbDlyTime.Value = TaldatecConverters.MillisecondsToKnob_Linear(Utilities.m_nMIN_DLY_TIME, Utilities.m_nMAX_DLY_TIME, newPatch.DlyTempo);
                knbDlyGUI.Value = newPatch.DlyAdjust2;

                knbRvbSegment.Value = newPatch.RvbAdjust * 4;
                knbRvbLevel.Value = newPatch.RvbLevel;
                knbRvbGUI.Value = newPatch.RvbAdjust2;
            }

            // Switch states, LEDs and tap tempos are set outside the if/else, so they are updated
            // straight away whether or not the knobs are interpolating.
            btnModEffectOn.Active = newPatch.ModOn;
            ledModStatus.On = newPatch.ModOn;
            // The tempo is derived from newPatch.ModRate, since the interpolation branch above
            // sets only InterpolationTargetValue. Linear laws are used only when an amp range is
            // known and it is not IDSeries.
            int nTempo = ModulationKnobToMilliseconds(newPatch.ModRate, (Amp.CurrentAmpRange != null && Amp.CurrentAmpRange != Amps.IDSeries));
            // The tap button and the rate LED share one period in milliseconds, so the LED flashes
            // at the modulation rate.
            btnModEffectRate.Tempo = nTempo;
            ledModEffectRate.FlashRate = nTempo;

            btnDlyEffectOn.Active = newPatch.DlyOn;
            ledDlyStatus.On = newPatch.DlyOn;
            // The delay tempo goes to the tap button and LED unchanged, because the patch already
            // holds it in milliseconds.
            btnDlyEffectTap.Tempo = newPatch.DlyTempo;
            ledDlyEffectTap.FlashRate = newPatch.DlyTempo;

            btnRvbEffectOn.Active = newPatch.RvbOn;
            ledRvbStatus.On = newPatch.RvbOn;
        }

        /// <summary>
        /// Looks up a control by its enum position. It relies on SetUpControls having filled
        /// Controls in enum order.
        /// </summary>
        private IEldarelControl GetControl(enEffectControls control)
        {
            return Controls[(int)control];
        }

        /// <summary>
        /// Looks up an LED by its enum position. It relies on SetUpControls having filled m_lstLEDs
        /// in enum order.
        /// </summary>
        private LED GetLED(enLEDs led)
        {
            return m_lstLEDs[(int)led];
        }

        public EffectsChain()
        {
            InitializeComponent();

            // The lists must be built before anything indexes Controls or m_lstLEDs, so
            // SetUpControls runs straight after the XAML elements are created.
            SetUpControls();
            // The three per-effect patches start out empty.
            CurrentModEffectPatch = null;
            CurrentDlyEffectPatch = null;
            CurrentRvbEffectPatch = null;
            SetFixedWhatsThisContent();

            m_bInitialised = true;
        }

        public void EnableContextMenus(bool bEnable)
        {
        }

        private void SetUpControls()
        {
            // The Add order below is the index contract for enEffectControls. Inserting or
            // reordering a control here without changing the enum makes GetControl return the
            // wrong control.
            Controls = new List<IEldarelControl>();
            Controls.Add(knbModSegment);
            Controls.Add(knbModLevel);
            Controls.Add(knbModSpeed);
            Controls.Add(knbModGUI);
            Controls.Add(btnModEffectOn);

            Controls.Add(knbDlySegment);
            Controls.Add(knbDlyLevel);
            Controls.Add(knbDlyTime);
            Controls.Add(knbDlyGUI);
            Controls.Add(btnDlyEffectOn);

            Controls.Add(knbRvbSegment);
            Controls.Add(knbRvbLevel);
            Controls.Add(knbRvbGUI);
            Controls.Add(btnRvbEffectOn);

            // The Add order below must follow enLEDs.
            m_lstLEDs = new List<LED>();
            m_lstLEDs.Add(ledModStatus);
            m_lstLEDs.Add(ledModEffectRate);
            m_lstLEDs.Add(ledDlyStatus);
            m_lstLEDs.Add(ledDlyEffectTap);
            m_lstLEDs.Add(ledRvbStatus);

            // The on/off switches act on mouse-up, after the button has updated its own Value. The
            // handlers read that Value.
            btnModEffectOn.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(ModEffectOn_MouseLeftButtonUp);
            btnDlyEffectOn.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(DlyEffectOn_MouseLeftButtonUp);
            btnRvbEffectOn.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(RvbEffectOn_MouseLeftButtonUp);
        }

        /// <summary>
        /// Converts a speed knob position to a period in milliseconds for the current modulation
        /// type, using the Utilities helper. The flag selects linear laws for every type.
        /// </summary>
        private int ModulationKnobToMilliseconds(int nKnobValue, bool bAllLinearLaws = false)
        {
            return Utilities.ModulationKnobToMilliseconds(nKnobValue, _currentModType, bAllLinearLaws);
        }

        /// <summary>
        /// The inverse of ModulationKnobToMilliseconds. It turns a tap period in milliseconds into
        /// a knob position by taking the frequency as 1000 / nSpeed, so 500 ms gives 2 Hz. nSpeed
        /// must be non-zero. A mod type not matched below leaves the result at 0.
        /// </summary>
        private int ModulationMillisecondsToKnob(int nSpeed, bool bAllLinearLaws = false)
        {
            double dKnobValue = 0;

            // This switch reads the type from CurrentPatch, while the forward conversion uses
            // _currentModType, so both must hold the same type for the two conversions to
            // round-trip.
            switch (CurrentPatch.CurrentMod)
            {
                case ModTypes.Phaser:
                    if (bAllLinearLaws)
                    {
                        // Linear law: the frequency above the phaser's slow rate, as a fraction of
                        // 9.9, scaled to 127. If that fraction is 0.5, the result is 63.5, which
                        // rounds to 64 at the end.
                        dKnobValue = (((1000d / nSpeed) - Utilities.m_dPHASER_SLOW_RATE_HZ) / 9.9d) * 127d;
                    }
                    else
                    {
                        double dFreqHz = 1000d / nSpeed;
                        double dNewSpeed = (dFreqHz - Utilities.m_dPHASER_SLOW_RATE_HZ) / 9.9d;
                        // Non-linear law: the closed-form root 5 - 1/s + sqrt((1/s - 5)^2 + 20),
                        // where s is the normalised speed. With s = 0.5 this gives 5 - 2 + sqrt(9
                        // + 20) ≈ 8.385, before the division by the pot step below.
                        dKnobValue = (5d - (1d / dNewSpeed) + Math.Sqrt(Math.Pow(((1d / dNewSpeed) - 5d), 2d) + 20d));
                        // Dividing by the pot increment step turns the curve value into knob
                        // steps.
                        dKnobValue /= Utilities.m_dPOT_INCREMENT_STEP;
                    }
                    break;

                case ModTypes.Flanger:
                    if (bAllLinearLaws)
                    {
                        // The flanger uses the same linear form as the phaser, but over a range of
                        // 8.52 above its own slow rate.
                        dKnobValue = (((1000d / nSpeed) - Utilities.m_dFLANGER_SLOW_RATE_HZ) / 8.52d) * 127d;
                    }
                    else
                    {
                        double dFreqHz = 1000d / nSpeed;
                        double dNewSpeed = (dFreqHz - Utilities.m_dFLANGER_SLOW_RATE_HZ) / 8.52d;
                        // The same closed-form root as the phaser branch, applied to the flanger's
                        // normalised speed.
                        dKnobValue = (5d - (1d / (dNewSpeed)) + Math.Sqrt(Math.Pow(((1d / dNewSpeed) - 5d), 2d) + 20d));
                        dKnobValue /= Utilities.m_dPOT_INCREMENT_STEP;
                    }
                    break;

                case ModTypes.Chorus:
                    // Chorus and tremolo use only the linear law, over their own slow rate and
                    // range constants, so the flag has no effect on them.
                    dKnobValue = (((1000d / nSpeed) - Utilities.m_dCHORUS_SLOW_RATE_HZ) / Utilities.m_dCHORUS_RANGE_HZ) * 127d;
                    break;

                case ModTypes.Tremolo:
                    dKnobValue = (((1000d / nSpeed) - Utilities.m_dTREMOLO_SLOW_RATE_HZ) / Utilities.m_dTREMOLO_RANGE_HZ) * 127d;
                    break;
            }

            // Math.Round with no MidpointRounding argument rounds halves to even, so 2.5 becomes 2
            // and 63.5 becomes 64.
            return Convert.ToInt32(Math.Round(dKnobValue, 0));
        }

        private void ModEffectOn_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The switch has already toggled its own Value by mouse-up, so this reads the new
            // state. Any non-zero value counts as on.
            int nValue = GetControl(enEffectControls.BTN_MOD_ON).Value;
            Amp.SendParameter(enParameterMessageID.ModOn, nValue);
            bool bOn = Convert.ToBoolean(nValue);
            ledModStatus.On = bOn;
            CurrentPatch.ModOn = bOn;
            // Blocks the UI thread for 10 ms between the on/off message and the focused-effect
            // message to the amp.
            System.Threading.Thread.Sleep(10);
            // Turning the effect on makes it the focused effect. Turning it off sends the
            // deselected form, and both are stored on the patch before they are sent.
            if (bOn)
            {
                CurrentPatch.FocusedEffect = FocusedEffects.ModSelected;
            }
            else
            {
                CurrentPatch.FocusedEffect = FocusedEffects.ModDeselected;
            }
            Amp.SendParameter(enParameterMessageID.CurrentlyFocusedEffect, (int)CurrentPatch.FocusedEffect);

            // Marks the patch as edited on the toolbar, and marks the modulation effect as edited
            // on the front panel.
            App.UI.toolbar.PatchEdited = true;
            App.UI.frontPanel.ModEffectPatchEdited = true;
        }

        private void DlyEffectOn_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Same sequence as the modulation switch: send DlyOn, update the LED and patch, pause,
            // send the focused-effect state, then flag the delay as edited.
            int nValue = GetControl(enEffectControls.BTN_DLY_ON).Value;
            Amp.SendParameter(enParameterMessageID.DlyOn, nValue);
            bool bOn = Convert.ToBoolean(nValue);
            ledDlyStatus.On = bOn;
            CurrentPatch.DlyOn = bOn;
            System.Threading.Thread.Sleep(10);
            if (bOn)
            {
                CurrentPatch.FocusedEffect = FocusedEffects.DlySelected;
            }
            else
            {
                CurrentPatch.FocusedEffect = FocusedEffects.DlyDeselected;
            }
            Amp.SendParameter(enParameterMessageID.CurrentlyFocusedEffect, (int)CurrentPatch.FocusedEffect);

            App.UI.toolbar.PatchEdited = true;
            App.UI.frontPanel.DlyEffectPatchEdited = true;
        }

        private void RvbEffectOn_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Same sequence as the other two switches, applied to the reverb parameters and the
            // reverb edited flag.
            int nValue = GetControl(enEffectControls.BTN_RVB_ON).Value;
            Amp.SendParameter(enParameterMessageID.RvbOn, nValue);
            bool bOn = Convert.ToBoolean(nValue);
            ledRvbStatus.On = bOn;
            CurrentPatch.RvbOn = bOn;
            System.Threading.Thread.Sleep(10);
            if (bOn)
            {
                CurrentPatch.FocusedEffect = FocusedEffects.RvbSelected;
            }
            else
            {
                CurrentPatch.FocusedEffect = FocusedEffects.RvbDeselected;
            }
            Amp.SendParameter(enParameterMessageID.CurrentlyFocusedEffect, (int)CurrentPatch.FocusedEffect);

            App.UI.toolbar.PatchEdited = true;
            App.UI.frontPanel.RvbEffectPatchEdited = true;
        }

        /// <summary>
        /// Reads the modulation rate held by the amp into the speed knob, then derives the tap
        /// tempo and LED flash rate from that knob value. It does nothing when no amp is set.
        /// </summary>
        public void RefreshModSpeedFromAmpValue()
        {
            if (Amp != null)
            {
                knbModSpeed.Value = Amp.GetParameter(enParameterMessageID.ModRate);
                // Linear laws apply only when an amp range is known and it is not IDSeries. The
                // same test is used wherever modulation speed is converted.
                btnModEffectRate.Tempo = ModulationKnobToMilliseconds(knbModSpeed.Value, (Amp.CurrentAmpRange != null && Amp.CurrentAmpRange != Amps.IDSeries));
                ledModEffectRate.FlashRate = btnModEffectRate.Tempo;
            }
        }

        public void RefreshDlyTimeFromAmpValue()
        {
        }

        public void SetCurrentModType(ModTypes modType)
        {
            // The type is stored before the knobs are rearranged, because SetModEffectKnobs ends
            // with a speed refresh that converts using _currentModType.
            _currentModType = modType;

            switch (modType)
            {
                case ModTypes.Phaser:
                    lblModPedalType.Content = "PHASER";
                    lblModType.Content = "MODULATION: PHASER";
                    SetModWhatsThisContent(ModTypes.Phaser);
                    // The effect index passed to GetEffect follows the order of the cases: phaser
                    // 0, flanger 1, chorus 2, tremolo 3. A type not matched here leaves the
                    // labels, help text and layout unchanged.
                    SetModEffectKnobs(EffectsManager.Instance.GetEffect(EffectTypes.Modulation, 0));
                    break;

                case ModTypes.Flanger:
                    lblModPedalType.Content = "FLANGER";
                    lblModType.Content = "MODULATION: FLANGER";
                    SetModWhatsThisContent(ModTypes.Flanger);
                    SetModEffectKnobs(EffectsManager.Instance.GetEffect(EffectTypes.Modulation, 1));
                    break;

                case ModTypes.Chorus:
                    lblModPedalType.Content = "CHORUS";
                    lblModType.Content = "MODULATION: CHORUS";
                    SetModWhatsThisContent(ModTypes.Chorus);
                    SetModEffectKnobs(EffectsManager.Instance.GetEffect(EffectTypes.Modulation, 2));
                    break;

                case ModTypes.Tremolo:
                    lblModPedalType.Content = "TREMOLO";
                    lblModType.Content = "MODULATION: TREMOLO";
                    SetModWhatsThisContent(ModTypes.Tremolo);
                    SetModEffectKnobs(EffectsManager.Instance.GetEffect(EffectTypes.Modulation, 3));
                    break;
            }

            // Rearranging the knobs can change which controls are shown, so the layout is measured
            // and arranged again.
            InvalidateMeasure();
            InvalidateArrange();
        }

        private void SetModEffectKnobs(Effect effect)
        {
            // The four knobs and four labels are passed in matching order, so the first label goes
            // with the segment knob.
            KnobArranger.Arrange(effect,
                new Knob[]
                {
                    knbModSegment,
                    knbModLevel,
                    knbModSpeed,
                    knbModGUI

                },
                new Label[]
                {
                    lblModKnob1,
                    lblModKnob2,
                    lblModKnob3,
                    lblModKnob4
                });

            // The tap button's tempo limits come from the current mod type's rate range, rounded
            // to whole milliseconds. They are set before the refresh below so that the new tempo
            // is judged against the new limits.
            btnModEffectRate.MinTempo = Convert.ToInt32(Math.Round(GetCurrentModMinRateMS(), 0));
            btnModEffectRate.MaxTempo = Convert.ToInt32(Math.Round(GetCurrentModMaxRateMS(), 0));
            RefreshModSpeedFromAmpValue();
        }

        public void SetCurrentDlyType(DlyTypes dlyType)
        {
            // Delay follows the same pattern as modulation, with GetEffect indices 0 to 3 for
            // linear, analogue, tape and multi.
            m_currentDlyType = dlyType;

            switch (dlyType)
            {
                case DlyTypes.Linear:
                    lblDlyPedalType.Content = "LINEAR";
                    lblDlyType.Content = "DELAY: LINEAR";
                    SetDlyWhatsThisContent(DlyTypes.Linear);
                    SetDlyEffectKnobs(EffectsManager.Instance.GetEffect(EffectTypes.Delay, 0));
                    break;

                case DlyTypes.Analogue:
                    lblDlyPedalType.Content = "ANALOGUE";
                    lblDlyType.Content = "DELAY: ANALOGUE";
                    SetDlyWhatsThisContent(DlyTypes.Analogue);
                    SetDlyEffectKnobs(EffectsManager.Instance.GetEffect(EffectTypes.Delay, 1));
                    break;

                case DlyTypes.Tape:
                    lblDlyPedalType.Content = "TAPE";
                    lblDlyType.Content = "DELAY: TAPE";
                    SetDlyWhatsThisContent(DlyTypes.Tape);
                    SetDlyEffectKnobs(EffectsManager.Instance.GetEffect(EffectTypes.Delay, 2));
                    break;

                case DlyTypes.Multi:
                    lblDlyPedalType.Content = "MULTI";
                    lblDlyType.Content = "DELAY: MULTI";
                    SetDlyWhatsThisContent(DlyTypes.Multi);
                    SetDlyEffectKnobs(EffectsManager.Instance.GetEffect(EffectTypes.Delay, 3));
                    break;
            }

            // The tap limits are the fixed delay-time constants, the same ones the knob mapping
            // uses. They are set whether or not the type matched.
            btnDlyEffectTap.MinTempo = Utilities.m_nMIN_DLY_TIME;
            btnDlyEffectTap.MaxTempo = Utilities.m_nMAX_DLY_TIME;

            InvalidateMeasure();
            InvalidateArrange();
        }

        private void SetDlyEffectKnobs(Effect effect)
        {
            KnobArranger.Arrange(effect,
                new Knob[]
                {
                    knbDlySegment,
                    knbDlyLevel,
                    knbDlyTime,
                    knbDlyGUI

                },
                new Label[]
                {
                    lblDlyKnob1,
                    lblDlyKnob2,
                    lblDlyKnob3,
                    lblDlyKnob4
                });
        }

        public void SetCurrentRvbType(RvbTypes rvbType)
        {
            // Reverb follows the same pattern, with GetEffect indices 0 to 3 for room, hall,
            // spring and plate.
            m_currentRvbType = rvbType;

            switch (rvbType)
            {
                case RvbTypes.Room:
                    lblRvbPedalType.Content = "ROOM";
                    lblRvbType.Content = "REVERB: ROOM";
                    SetRvbWhatsThisContent(RvbTypes.Room);
                    SetRvbEffectKnobs(EffectsManager.Instance.GetEffect(EffectTypes.Reverb, 0));
                    break;

                case RvbTypes.Hall:
                    lblRvbPedalType.Content = "HALL";
                    lblRvbType.Content = "REVERB: HALL";
                    SetRvbWhatsThisContent(RvbTypes.Hall);
                    SetRvbEffectKnobs(EffectsManager.Instance.GetEffect(EffectTypes.Reverb, 1));
                    break;

                case RvbTypes.Spring:
                    lblRvbPedalType.Content = "SPRING";
                    lblRvbType.Content = "REVERB: SPRING";
                    SetRvbWhatsThisContent(RvbTypes.Spring);
                    SetRvbEffectKnobs(EffectsManager.Instance.GetEffect(EffectTypes.Reverb, 2));
                    break;

                case RvbTypes.Plate:
                    lblRvbPedalType.Content = "PLATE";
                    lblRvbType.Content = "REVERB: PLATE";
                    SetRvbWhatsThisContent(RvbTypes.Plate);
                    SetRvbEffectKnobs(EffectsManager.Instance.GetEffect(EffectTypes.Reverb, 3));
                    break;
            }

            InvalidateMeasure();
            InvalidateArrange();
        }

        private void SetRvbEffectKnobs(Effect effect)
        {
            // Reverb has only three knobs and three labels, so KnobArranger is given shorter
            // arrays here than for the other two effects.
            KnobArranger.Arrange(effect,
                new Knob[]
                {
                    knbRvbSegment,
                    knbRvbLevel,
                    knbRvbGUI
                },
                new Label[]
                {
                    lblRvbKnob1,
                    lblRvbKnob2,
                    lblRvbKnob3
                });
        }

        protected override void UpdateDlyRate(ushort newTempo)
        {
            // Applies an incoming delay time to the tap button, the LED and the time knob
            // together. The knob uses the same linear mapping as a patch load.
            btnDlyEffectTap.Tempo = newTempo;
            ledDlyEffectTap.FlashRate = newTempo;
            knbDlyTime.Value = TaldatecConverters.MillisecondsToKnob_Linear(Utilities.m_nMIN_DLY_TIME, Utilities.m_nMAX_DLY_TIME, newTempo);
        }

        protected override void UpdateModRate(int rate)
        {
            // The rate is already in milliseconds, so it goes to the button and LED without
            // conversion. The speed knob is not touched here.
            btnModEffectRate.Tempo = rate;
            ledModEffectRate.FlashRate = rate;
        }

        protected override void UpdateModStatus(bool status)
        {
            // The three status overrides change only the LED. The on/off switch keeps its own
            // state.
            ledModStatus.On = status;
        }

        protected override void UpdateDlyStatus(bool status)
        {
            ledDlyStatus.On = status;
        }

        protected override void UpdateRvbStatus(bool status)
        {
            ledRvbStatus.On = status;
        }

        /// <summary>
        /// Clears the mismatch flag on every knob in Controls. Buttons are skipped because their
        /// ControlType is not KNOB.
        /// </summary>
        public void UnsetMismatchIndications()
        {
            foreach (IEldarelControl control in Controls)
            {
                if (control.ControlType == ControlTypeEnum.KNOB)
                {
                    Knob knob = control as Knob;

                    // Each clear is queued on the Silverlight dispatcher rather than run inline.
                    // Because knob is declared inside the loop, each queued delegate captures its
                    // own knob.
                    Deployment.Current.Dispatcher.BeginInvoke(
                          delegate()
                          {
                              knob.Mismatch = false;
                          });
                }
            }
        }

        private void LayoutRoot_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // GetPosition(null) gives the position relative to the application root, which the
            // base ProcessMouseMove then uses.
            ProcessMouseMove(e.GetPosition(null));
        }

        private void LayoutRoot_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Releasing the button anywhere over the layout root clears the pressed state of every
            // control, so a drag that ends away from its control still stops.
            foreach (IEldarelControl control in Controls)
            {
                control.MouseDown = false;
            }
        }

        /// <summary>
        /// Clicking an effect's area sends it as the focused effect only while that effect is
        /// switched on. Nothing is stored on the patch here.
        /// </summary>
        private void modEffect_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (CurrentPatch.ModOn)
            {
                Amp.SendParameter(enParameterMessageID.CurrentlyFocusedEffect, (int)FocusedEffects.ModSelected);
            }
        }

        private void dlyEffect_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (CurrentPatch.DlyOn)
            {
                Amp.SendParameter(enParameterMessageID.CurrentlyFocusedEffect, (int)FocusedEffects.DlySelected);
            }
        }

        private void rvbEffect_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (CurrentPatch.RvbOn)
            {
                Amp.SendParameter(enParameterMessageID.CurrentlyFocusedEffect, (int)FocusedEffects.RvbSelected);
            }
        }

        private void menuSaveMod_Click(object sender, RoutedEventArgs e)
        {
            // Saving is handled by the base class; the delay and reverb menu items below do the
            // same for their effects.
            SaveMod();
        }

        private void menuWhatMod_Click(object sender, RoutedEventArgs e)
        {
            // The current type's integer selects the educational text shown in the window for the
            // modulation effect.
            new EducationalInfoWindow(EducationalInfo.ModEffectType((int)_currentModType), "MODULATION EFFECT", MessageBoxButton.OK);
        }

        private void menuSaveDly_Click(object sender, RoutedEventArgs e)
        {
            SaveDly();
        }

        private void menuWhatDly_Click(object sender, RoutedEventArgs e)
        {
            // The delay help window is indexed by m_currentDlyType, so it shows the type last set
            // by SetCurrentDlyType.
            new EducationalInfoWindow(EducationalInfo.DlyEffectType((int)m_currentDlyType), "DELAY EFFECT", MessageBoxButton.OK);
        }

        private void menuSaveRvb_Click(object sender, RoutedEventArgs e)
        {
            SaveRvb();
        }

        private void menuWhatRvb_Click(object sender, RoutedEventArgs e)
        {
            // The reverb help window is indexed by m_currentRvbType.
            new EducationalInfoWindow(EducationalInfo.RvbEffectType((int)m_currentRvbType), "REVERB EFFECT", MessageBoxButton.OK);
        }

        private void SetFixedWhatsThisContent()
        {
            // This help text does not depend on the effect type, so it is set once, from the
            // constructor.
            btnModEffectOn.WhatsThisContent = "Press this switch to turn the current modulation effect on or off.";
            btnModEffectRate.WhatsThisContent = "The Tap button is used to set the rate of the current modulation effect. The time between each press of the Tap button defines the rate set. Once set, the Tap LED will flash in time with the set modulation rate.";

            btnDlyEffectOn.WhatsThisContent = "Press this switch to turn the current delay effect on or off";
            btnDlyEffectTap.WhatsThisContent = "The Tap button is used to set the time of the current delay effect. The time between each press of the Tap button defines the time set. Once set, the Tap LED will flash in time with the set delay rate.";

            btnRvbEffectOn.WhatsThisContent = "Press this switch to turn the current reverb effect on or off";
        }

        /// <summary>
        /// Sets the knob help text for the chosen modulation type. A type with no case here keeps
        /// the previous text.
        /// </summary>
        private void SetModWhatsThisContent(ModTypes modType)
        {
            switch (modType)
            {
                case ModTypes.Phaser:
                    knbModSegment.WhatsThisContent = "Controls the ratio of ‘dry to wet’ signal. Counter-clockwise you’ll hear more of your un-modulated ‘original’ guitar signal. Turn the control clockwise to add more modulation.";
                    knbModLevel.WhatsThisContent = "Controls the depth of the modulation effect. Counter-clockwise you’ll get subtle modulation. Turning the control clockwise increases the intensity of the effect.";
                    knbModSpeed.WhatsThisContent = "No surprises here! Turn the control clockwise to increase the speed of the effect, moving from a gentle shimmer to a fast pulsation.";
                    knbModGUI.WhatsThisContent = "UNUSED";
                    break;

                case ModTypes.Flanger:
                    knbModSegment.WhatsThisContent = "Turning the feedback control clockwise increases the amount of modulated signal ‘fed back’ into the effect. More feedback = more effect.";
                    knbModLevel.WhatsThisContent = "Controls the depth of the modulation effect. Counter-clockwise you’ll get subtle modulation. Turning the control clockwise increases the intensity of the effect.";
                    knbModSpeed.WhatsThisContent = "No surprises here! Turn the control clockwise to increase the speed of the effect, moving from a gentle shimmer to a fast pulsation.";
                    knbModGUI.WhatsThisContent = "Controls the amount of phase shift and the centre frequency of the delayed flange effect. Turn the control clockwise to increase the amount of delay in the modulated signal, making the effect more pronounced.";
                    break;

                case ModTypes.Chorus:
                    knbModSegment.WhatsThisContent = "Controls the ratio of ‘dry to wet’ signal. Counter-clockwise you’ll hear more of your un-modulated ‘original’ guitar signal. Turn the control clockwise to add more modulation.";
                    knbModLevel.WhatsThisContent = "Controls the depth of the modulation effect. Counter-clockwise you’ll get subtle modulation. Turning the control clockwise increases the intensity of the effect.";
                    knbModSpeed.WhatsThisContent = "No surprises here! Turn the control clockwise to increase the speed of the effect, moving from a gentle shimmer to a fast pulsation.";
                    knbModGUI.WhatsThisContent = "UNUSED";
                    break;

                case ModTypes.Tremolo:
                    knbModSegment.WhatsThisContent = "Tremolo itself is a modulation of volume. For an extra degree of sound-shaping, you can use the pitch control to introduce a gentle pitch modulation as well, similar to a classic vibrato pedal.";
                    knbModLevel.WhatsThisContent = "Controls the depth of the modulation effect. Counter-clockwise you’ll get subtle modulation. Turning the control clockwise increases the intensity of the effect.";
                    knbModSpeed.WhatsThisContent = "No surprises here! Turn the control clockwise to increase the speed of the effect, moving from a gentle shimmer to a fast pulsation.";
                    knbModGUI.WhatsThisContent = "UNUSED";
                    break;
            }
        }

        /// <summary>
        /// Every delay type gets the same text, one case per type.
        /// </summary>
        private void SetDlyWhatsThisContent(DlyTypes dlyType)
        {
            switch (dlyType)
            {
                case DlyTypes.Linear:
                    knbDlySegment.WhatsThisContent = "Controls the number of repeats you’ll hear. As you turn the control clockwise, the number of repeats increases.";
                    knbDlyLevel.WhatsThisContent = "Controls the volume of the repeated notes, relative to your guitar’s volume. As you turn the control clockwise, your delayed notes will become more pronounced.";
                    knbDlyTime.WhatsThisContent = "Controls the time between repeated notes. Turning the control clockwise increases the time, up to the maximum of 2 seconds. For more accurate control over the delay time, or to match the tempo to a song, you can use the Tap Tempo button.";
                    knbDlyGUI.WhatsThisContent = "UNUSED";
                    break;

                case DlyTypes.Analogue:
                    knbDlySegment.WhatsThisContent = "Controls the number of repeats you’ll hear. As you turn the control clockwise, the number of repeats increases.";
                    knbDlyLevel.WhatsThisContent = "Controls the volume of the repeated notes, relative to your guitar’s volume. As you turn the control clockwise, your delayed notes will become more pronounced.";
                    knbDlyTime.WhatsThisContent = "Controls the time between repeated notes. Turning the control clockwise increases the time, up to the maximum of 2 seconds. For more accurate control over the delay time, or to match the tempo to a song, you can use the Tap Tempo button.";
                    knbDlyGUI.WhatsThisContent = "UNUSED";
                    break;

                case DlyTypes.Tape:
                    knbDlySegment.WhatsThisContent = "Controls the number of repeats you’ll hear. As you turn the control clockwise, the number of repeats increases.";
                    knbDlyLevel.WhatsThisContent = "Controls the volume of the repeated notes, relative to your guitar’s volume. As you turn the control clockwise, your delayed notes will become more pronounced.";
                    knbDlyTime.WhatsThisContent = "Controls the time between repeated notes. Turning the control clockwise increases the time, up to the maximum of 2 seconds. For more accurate control over the delay time, or to match the tempo to a song, you can use the Tap Tempo button.";
                    knbDlyGUI.WhatsThisContent = "UNUSED";
                    break;

                case DlyTypes.Multi:
                    knbDlySegment.WhatsThisContent = "Controls the number of repeats you’ll hear. As you turn the control clockwise, the number of repeats increases.";
                    knbDlyLevel.WhatsThisContent = "Controls the volume of the repeated notes, relative to your guitar’s volume. As you turn the control clockwise, your delayed notes will become more pronounced.";
                    knbDlyTime.WhatsThisContent = "Controls the time between repeated notes. Turning the control clockwise increases the time, up to the maximum of 2 seconds. For more accurate control over the delay time, or to match the tempo to a song, you can use the Tap Tempo button.";
                    knbDlyGUI.WhatsThisContent = "UNUSED";
                    break;
            }
        }

        /// <summary>
        /// Every reverb type gets the same text for its three knobs.
        /// </summary>
        private void SetRvbWhatsThisContent(RvbTypes rvbType)
        {
            switch (rvbType)
            {
                case RvbTypes.Room:
                    knbRvbSegment.WhatsThisContent = "Controls the ‘decay’ time of the reverb effect. Turning the control clockwise increases the time it takes for the effect to fade, giving the impression of playing in a larger space.";
                    knbRvbLevel.WhatsThisContent = "Controls the amount of reverb effect mixed with your ‘dry’ guitar signal. Counter-clockwise gives a subtle ambience effect, turning the control clockwise increases the amount of reverb, creating the impression of playing in a larger space.";
                    knbRvbGUI.WhatsThisContent = "UNUSED";
                    break;

                case RvbTypes.Hall:
                    knbRvbSegment.WhatsThisContent = "Controls the ‘decay’ time of the reverb effect. Turning the control clockwise increases the time it takes for the effect to fade, giving the impression of playing in a larger space.";
                    knbRvbLevel.WhatsThisContent = "Controls the amount of reverb effect mixed with your ‘dry’ guitar signal. Counter-clockwise gives a subtle ambience effect, turning the control clockwise increases the amount of reverb, creating the impression of playing in a larger space.";
                    knbRvbGUI.WhatsThisContent = "UNUSED";
                    break;

                case RvbTypes.Spring:
                    knbRvbSegment.WhatsThisContent = "Controls the ‘decay’ time of the reverb effect. Turning the control clockwise increases the time it takes for the effect to fade, giving the impression of playing in a larger space.";
                    knbRvbLevel.WhatsThisContent = "Controls the amount of reverb effect mixed with your ‘dry’ guitar signal. Counter-clockwise gives a subtle ambience effect, turning the control clockwise increases the amount of reverb, creating the impression of playing in a larger space.";
                    knbRvbGUI.WhatsThisContent = "UNUSED";
                    break;

                case RvbTypes.Plate:
                    knbRvbSegment.WhatsThisContent = "Controls the ‘decay’ time of the reverb effect. Turning the control clockwise increases the time it takes for the effect to fade, giving the impression of playing in a larger space.";
                    knbRvbLevel.WhatsThisContent = "Controls the amount of reverb effect mixed with your ‘dry’ guitar signal. Counter-clockwise gives a subtle ambience effect, turning the control clockwise increases the amount of reverb, creating the impression of playing in a larger space.";
                    knbRvbGUI.WhatsThisContent = "UNUSED";
                    break;
            }
        }

        private void btnModEffectRate_TempoChanged(object sender, EventArgs e)
        {
            PushButton button = sender as PushButton;
            // The tap button's Tempo is the new period in milliseconds.
            int nNewSpeed = button.Tempo;
            ledModEffectRate.FlashRate = nNewSpeed;
            // Converts the tapped period to a knob position, using the same amp-range test for
            // linear laws as the forward conversion.
            int nNewKnobValue = ModulationMillisecondsToKnob(nNewSpeed, (Amp.CurrentAmpRange != null && Amp.CurrentAmpRange != Amps.IDSeries));
            knbModSpeed.Value = nNewKnobValue;
            // The amp is sent the knob position, not the period in milliseconds.
            Amp.SendParameter(enParameterMessageID.ModRate, nNewKnobValue);

            App.UI.toolbar.PatchEdited = true;
            App.UI.frontPanel.ModEffectPatchEdited = true;
        }

        private void btnDlyEffectTap_TempoChanged(object sender, EventArgs e)
        {
            PushButton button = sender as PushButton;
            int nNewSpeed = button.Tempo;
            ledDlyEffectTap.FlashRate = nNewSpeed;
            // The delay knob uses the fixed linear mapping, so the tapped period is shown on the
            // knob whatever the delay type.
            knbDlyTime.Value = TaldatecConverters.MillisecondsToKnob_Linear(Utilities.m_nMIN_DLY_TIME, Utilities.m_nMAX_DLY_TIME, nNewSpeed);

            List<byte> lstParams = new List<byte>();

            // Convert.ToUInt16 throws OverflowException for values outside 0 to 65535. In that
            // case the empty catch skips the send and the edited flags, but the LED and knob above
            // have already changed.
            try
            {
                ushort newTempo = Convert.ToUInt16(nNewSpeed);
                // The 16-bit tempo is split into two bytes, added low first and then high, to
                // match the list sent with DlyTapLo.
                lstParams.Add(BitwiseHelper.GetLoByte(newTempo));
                lstParams.Add(BitwiseHelper.GetHiByte(newTempo));

                // Both bytes go out in one SendParameters call, starting at the DlyTapLo message
                // id.
                Amp.SendParameters(enParameterMessageID.DlyTapLo, lstParams);

                App.UI.toolbar.PatchEdited = true;
                App.UI.frontPanel.DlyEffectPatchEdited = true;
            }
            catch
            {
            }
        }

        private void LayoutRoot_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true; // prevent default right-click handling within Silverlight (Custom MouseRightButton events fired on parent controls)
        }
    }
}
