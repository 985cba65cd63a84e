/*
 * Drives the modulation, delay and reverb section of an amp editor UI. It mirrors a Patch onto
 * knobs, on/off switches, tap-tempo buttons and LEDs, and sends user changes to Amp as parameter
 * messages. Choosing an effect type relabels the section, swaps its help text and has KnobArranger
 * lay out the knobs for the Effect that EffectsManager returns for that type, so type changes must
 * come before knob values are written. Controls and m_lstLEDs are built in the constructor and
 * indexed through the two private enums, which ties their orders together. Modulation rate is
 * stored as a knob value and converted to and from a period in milliseconds by mod type, while
 * delay time is stored in milliseconds and mapped linearly onto its knob.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Xna.Framework.Audio;
using IxvaBex.Interfaces;
using IxvaBex.Utilities;
using FenvaVo;
using System.Xml.Serialization;

namespace IxvaBex.EffectsChain
{
    public partial class KennetEffectsChain : EffectsChainBase, IEffectsChain
    {
        /// <summary>
        /// Set to true only as the final step of the constructor, after controls, per-effect
        /// patches and fixed help text are in place.
        /// </summary>
        private bool m_bInitialised;
        /// <summary>
        /// The LEDs in the order of enLEDs, so GetLED can index them by that enum's ordinal.
        /// </summary>
        private List<LED> m_lstLEDs;
        /// <summary>
        /// Delay type last applied by SetCurrentDlyType; menuWhatDly_Click reads it to pick the
        /// help text to show.
        /// </summary>
        private Patch.DlyTypes m_currentDlyType;
        /// <summary>
        /// Reverb type last applied by SetCurrentRvbType; menuWhatRvb_Click reads it in the same
        /// way.
        /// </summary>
        private Patch.RvbTypes m_currentRvbType;
        
        /// <summary>
        /// Each member's ordinal is its index into Controls, which SetUpControls fills in exactly
        /// this order. For example, BTN_MOD_ON is ordinal 4 and Controls[4] is btnModEffectOn.
        /// Adding, removing or reordering a member without changing SetUpControls to match makes
        /// GetControl return the wrong control.
        /// </summary>
        private enum enEffectControls
        {
            /// <summary>
            /// Ordinals 0–4 are the modulation group: four knobs, then the on switch.
            /// </summary>
            KNB_MOD_SEGMENT,
            KNB_MOD_LEVEL,
            KNB_MOD_SPEED,
            KNB_MOD_GUI,
            BTN_MOD_ON,

            /// <summary>
            /// Ordinals 5–9 are the delay group, laid out like the modulation group.
            /// </summary>
            KNB_DLY_SEGMENT,
            KNB_DLY_LEVEL,
            KNB_DLY_TIME,
            KNB_DLY_GUI,
            BTN_DLY_ON,

            /// <summary>
            /// Ordinals 10–13 are the reverb group, which has no time or speed knob, so it has one
            /// member fewer.
            /// </summary>
            KNB_RVB_SEGMENT,
            KNB_RVB_LEVEL,
            KNB_RVB_GUI,
            BTN_RVB_ON            
        }

        /// <summary>
        /// Ordinals index m_lstLEDs in the order SetUpControls adds them. For example, LED_DLY_TAP
        /// is 3, which is ledDlyEffectTap.
        /// </summary>
        private enum enLEDs
        {
            LED_MOD_STATUS,
            LED_MOD_RATE,

            LED_DLY_STATUS,
            LED_DLY_TAP,

            LED_RVB_STATUS                      
        }

        /// <summary>
        /// Applies a whole patch to the section. The three type setters run first because they
        /// re-lay out the knobs and set the tap-tempo limits. SetCurrentModType also reloads the
        /// speed knob from the amp, and the knob writes below then overwrite that value with the
        /// patch's own value.
        /// </summary>
        protected override void UpdateControlsForNewPatch(Patch newPatch)
        {
            // This also sets _currentModType, which ModulationKnobToMilliseconds reads further
            // down.
            SetCurrentModType(newPatch.CurrentMod);
            SetCurrentDlyType(newPatch.CurrentDly);
            SetCurrentRvbType(newPatch.CurrentRvb);

            // When interpolation is on and the app is not starting up, knobs get a target to move
            // towards. Otherwise they jump straight to the new value.
            if (App.InterpolateOnPatchChange && !App.StartingUp)
            {            
                // Segment knobs take the patch's Adjust value times four. For example, ModAdjust 3
                // puts the knob at 12. The same scaling is used for the delay and reverb segment
                // knobs.
                knbModSegment.InterpolationTargetValue = newPatch.ModAdjust * 4;
                knbModLevel.InterpolationTargetValue = newPatch.ModLevel;
                knbModSpeed.InterpolationTargetValue = newPatch.ModRate;
                knbModGUI.InterpolationTargetValue = newPatch.ModAdjust2;

                knbDlySegment.InterpolationTargetValue = newPatch.DlyAdjust * 4;
                knbDlyLevel.InterpolationTargetValue = newPatch.DlyLevel;
                // The patch stores delay time in milliseconds. It is mapped linearly onto the knob
                // between m_nMIN_DLY_TIME and m_nMAX_DLY_TIME.
                knbDlyTime.InterpolationTargetValue = TaldatecConverters.MillisecondsToKnob_Linear(Utilities.m_nMIN_DLY_TIME, Utilities.m_nMAX_DLY_TIME, newPatch.DlyTempo);
                knbDlyGUI.InterpolationTargetValue = newPatch.DlyAdjust2;

                knbRvbSegment.InterpolationTargetValue = newPatch.RvbAdjust * 4;
                knbRvbLevel.InterpolationTargetValue = newPatch.RvbLevel;
                knbRvbGUI.InterpolationTargetValue = newPatch.RvbAdjust2;
            }
            else
            {
                // Same values as the interpolating branch, written immediately.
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

            // Holds the modulation period in milliseconds. The tap button and the rate LED share
            // it.
            int nTime;

            // Each on switch and its status LED are set from the same patch flag, so they start
            // out in agreement.
            btnModEffectOn.Active = newPatch.ModOn;
            ledModStatus.On = newPatch.ModOn;
            
            // This reads newPatch.ModRate, which the knob may still be moving towards, and
            // converts it using the mod type set above.
            nTime = ModulationKnobToMilliseconds(newPatch.ModRate);                    
            // The tap button's tempo and the LED's flash rate are the same period, so the LED
            // blinks at the modulation rate.
            btnModEffectRate.Tempo = nTime;
            ledModEffectRate.FlashRate = nTime;

            btnDlyEffectOn.Active = newPatch.DlyOn;          
            ledDlyStatus.On = newPatch.DlyOn;

            // Delay tempo is already in milliseconds, so it goes to the button and LED
            // unconverted. This differs from the mod rate above, which is stored as a knob value.
            btnDlyEffectTap.Tempo = newPatch.DlyTempo;
            ledDlyEffectTap.FlashRate = newPatch.DlyTempo;

            btnRvbEffectOn.Active = newPatch.RvbOn;            
            ledRvbStatus.On = newPatch.RvbOn;
        }

        /// <summary>
        /// Looks up a control by casting the enum to its ordinal. It depends on the order set in
        /// SetUpControls.
        /// </summary>
        private IEldarelControl GetControl(enEffectControls control)
        {
            return Controls[Convert.ToInt32(control)];
        }

        /// <summary>
        /// Looks up an LED by ordinal in the same way, relying on the order of m_lstLEDs.
        /// </summary>
        private LED GetLED(enLEDs led)
        {
            return m_lstLEDs[Convert.ToInt32(led)];
        }

        /// <summary>
        /// Builds the XAML tree first, because SetUpControls and the help-text setters touch the
        /// named elements that InitializeComponent creates.
        /// </summary>
        public KennetEffectsChain()
        {
            this.InitializeComponent();

            // Must run before anything that calls GetControl or GetLED, since it creates both
            // lookup lists.
            SetUpControls();

            // Starts with no per-effect patch set for any of the three effects.
            CurrentModEffectPatch = null;
            CurrentDlyEffectPatch = null;
            CurrentRvbEffectPatch = null;
            
            // Sets help text that does not depend on effect type. Per-type knob help is set later
            // by the type setters.
            SetFixedWhatsThisContent();
            
            m_bInitialised = true; // do this last
        }

        public void EnableContextMenus(bool bEnable)
        {
        }

        /// <summary>
        /// Replaces Controls with a new list each time it runs. The handlers are attached with +=,
        /// so a second call would attach each click handler again.
        /// </summary>
        private void SetUpControls()
        {            
            // Controls is shared with the base class. UnsetMismatchIndications and
            // LayoutRoot_MouseLeftButtonUp both walk it.
            Controls = new List<IEldarelControl>();
            // note that order of the controls here has to match order of enEffectControls above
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

            // LED order here must match enLEDs, just as the control order must match
            // enEffectControls.
            m_lstLEDs = new List<LED>();
            m_lstLEDs.Add(ledModStatus);
            m_lstLEDs.Add(ledModEffectRate);

            m_lstLEDs.Add(ledDlyStatus);
            m_lstLEDs.Add(ledDlyEffectTap);

            m_lstLEDs.Add(ledRvbStatus);
                        
            // Only the three on switches get click handlers here. Each handler reads the switch's
            // Value when the left button is released.
            btnModEffectOn.MouseLeftButtonUp += new MouseButtonEventHandler(ModEffectOn_MouseLeftButtonUp);
            btnDlyEffectOn.MouseLeftButtonUp += new MouseButtonEventHandler(DlyEffectOn_MouseLeftButtonUp);
            btnRvbEffectOn.MouseLeftButtonUp += new MouseButtonEventHandler(RvbEffectOn_MouseLeftButtonUp);
        }

        /// <summary>
        /// Converts a speed-knob value to a period in milliseconds, using the mod type held in
        /// _currentModType.
        /// </summary>
        private int ModulationKnobToMilliseconds(int nKnobValue)
        {
            return Utilities.SecondGenerationModulationKnobToMilliseconds(nKnobValue, _currentModType);            
        }

        /// <summary>
        /// Inverse of the knob-to-milliseconds conversion. It turns a period into a frequency (1000
        /// / ms), subtracts the type's slow rate and scales the remaining range to 127. It picks
        /// the type from CurrentPatch.CurrentMod, not from _currentModType. A period of 0 ms gives
        /// infinity, and Convert.ToInt32 then throws OverflowException.
        /// </summary>
        private int ModulationMillisecondsToKnob(int nSpeed)
        {
            double dKnobValue = 0.0;            

            // Octaver and any value with no case leave the knob value at 0.
            switch ((Patch.KennetModTypes)CurrentPatch.CurrentMod)
            {
                case Patch.KennetModTypes.Phaser:
                    // Phaser spans 9.9 Hz above its slow rate. For example, 4.95 Hz above the slow
                    // rate gives 63.5, which rounds to 64.
                    dKnobValue = ((((1000.0 / nSpeed) - Utilities.m_dPHASER_SLOW_RATE_HZ) / 9.9) * 127);
                    break;

                case Patch.KennetModTypes.ChorusFlanger:
                    dKnobValue = ((((1000.0 / nSpeed) - Utilities.m_dCHORUS_SLOW_RATE_HZ) / 3.52) * 127);
                    break;

                case Patch.KennetModTypes.Octaver:
                    // Octaver has no rate, so the knob value stays at 0 whatever the tap tempo.
                    dKnobValue = 0;
                    break;

                case Patch.KennetModTypes.Tremolo:
                    dKnobValue = (((1000.0 / nSpeed) - Utilities.m_dTREMOLO_SLOW_RATE_HZ) / Utilities.m_dTREMOLO_RANGE_HZ) * 127;
                    break;
            }

            // Math.Round with no mode rounds halves to the even neighbour: 63.5 becomes 64 and
            // 62.5 becomes 62.
            return Convert.ToInt32(Math.Round(dKnobValue, 0));
        }

        /// <summary>
        /// Sends the switch state, updates the LED and patch, then tells the amp which effect has
        /// focus and marks the patch as edited. The delay and reverb handlers below follow the same
        /// steps with their own message IDs and flags.
        /// </summary>
        private void ModEffectOn_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            IEldarelControl pControl = GetControl(enEffectControls.BTN_MOD_ON);
            // Value is read as it stands when the button is released. Any non-zero value counts as
            // on.
            int nValue = pControl.Value;
            
            // The on/off message is sent before the focus message, with a pause between them.
            Amp.SendParameter(enParameterMessageID.ModOn, nValue);
            bool bOn = (Convert.ToBoolean(nValue));
            ledModStatus.On = bOn;
            CurrentPatch.ModOn = bOn;
            // Blocks the calling thread for 10 ms between the two amp messages.
            System.Threading.Thread.Sleep(10);
            if (bOn)
            {
                // focus on mod
                CurrentPatch.FocusedEffect = Patch.FocusedEffects.ModSelected;
            }
            else
            {
                CurrentPatch.FocusedEffect = Patch.FocusedEffects.ModDeselected;
            }
            
            // The focus is sent as the enum's integer value, so the amp sees Selected when the
            // effect is turned on and Deselected when it is turned off.
            Amp.SendParameter(enParameterMessageID.CurrentlyFocusedEffect, Convert.ToInt32(CurrentPatch.FocusedEffect));
            
            // Both the toolbar and the front panel are flagged, so the patch shows as edited in
            // both places.
            App.UI.toolbar.PatchEdited = true;
            App.UI.frontPanel.ModEffectPatchEdited = true;
        }

        /// <summary>
        /// Delay counterpart of ModEffectOn_MouseLeftButtonUp, using DlyOn and the Dly focus
        /// values.
        /// </summary>
        private void DlyEffectOn_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            IEldarelControl pControl = GetControl(enEffectControls.BTN_DLY_ON);
            int nValue = pControl.Value;
            
            Amp.SendParameter(enParameterMessageID.DlyOn, nValue);
            bool bOn = (Convert.ToBoolean(nValue));
            ledDlyStatus.On = bOn;
            CurrentPatch.DlyOn = bOn;
            System.Threading.Thread.Sleep(10);
            if (bOn)
            {
                // focus on dly
                CurrentPatch.FocusedEffect = Patch.FocusedEffects.DlySelected;
            }
            else
            {
                CurrentPatch.FocusedEffect = Patch.FocusedEffects.DlyDeselected;
            }
            
            Amp.SendParameter(enParameterMessageID.CurrentlyFocusedEffect, Convert.ToInt32(CurrentPatch.FocusedEffect));
            
            App.UI.toolbar.PatchEdited = true;
            App.UI.frontPanel.DlyEffectPatchEdited = true;
        }

        /// <summary>
        /// Reverb counterpart, using RvbOn and the Rvb focus values.
        /// </summary>
        private void RvbEffectOn_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            IEldarelControl pControl = GetControl(enEffectControls.BTN_RVB_ON);
            int nValue = pControl.Value;
            
            Amp.SendParameter(enParameterMessageID.RvbOn, nValue);
            bool bOn = (Convert.ToBoolean(nValue));
            ledRvbStatus.On = bOn;
            CurrentPatch.RvbOn = bOn;
            System.Threading.Thread.Sleep(10);
            if (bOn)
            {
                // focus on rvb
                CurrentPatch.FocusedEffect = Patch.FocusedEffects.RvbSelected;
            }
            else
            {
                CurrentPatch.FocusedEffect = Patch.FocusedEffects.RvbDeselected;
            }
            
            Amp.SendParameter(enParameterMessageID.CurrentlyFocusedEffect, Convert.ToInt32(CurrentPatch.FocusedEffect));
            
            App.UI.toolbar.PatchEdited = true;
            App.UI.frontPanel.RvbEffectPatchEdited = true;
        }

        /// <summary>
        /// Reloads the speed knob from the amp's current ModRate, then derives the tap tempo and
        /// LED rate from that knob value. It does nothing while Amp is null, for example before an
        /// amp is attached.
        /// </summary>
        public void RefreshModSpeedFromAmpValue()
        {
            if (Amp != null)
            {
                knbModSpeed.Value = Amp.GetParameter(enParameterMessageID.ModRate);
                // The conversion uses _currentModType, so the mod type must be set before this
                // runs. SetCurrentModType does this before it calls SetModEffectKnobs.
                btnModEffectRate.Tempo = ModulationKnobToMilliseconds(knbModSpeed.Value);
                ledModEffectRate.FlashRate = btnModEffectRate.Tempo;
            }
        }

        public void RefreshDlyTimeFromAmpValue()
        {
            
        }

        /// <summary>
        /// Stores the mod type, then for the four known types updates both labels, the knob help,
        /// the knob layout and the switch layout. The Effect is fetched by index 0–3 in the same
        /// order as the cases. A value with no case changes none of these but still triggers the
        /// relayout. Unlike the delay and reverb setters, it does not write the type into
        /// CurrentPatch.
        /// </summary>
        public void SetCurrentModType(Patch.ModTypes modType)
        {
            // Set before the switch because SetModEffectKnobs ends by converting the amp's rate
            // with this type.
            _currentModType = modType;
                
            // The general ModTypes value is cast to KennetModTypes, so the two enums' numeric
            // values must line up.
            switch ((Patch.KennetModTypes)modType)
            {
                case Patch.KennetModTypes.Phaser:
                    lblModPedalType.Content = "PHASER";
                    lblModType.Content = "MODULATION: PHASER";
                    SetModWhatsThisContent(Patch.KennetModTypes.Phaser);
                    SetModEffectKnobs(EffectsManager.Instance.GetEffect(Patch.EffectTypes.Modulation, 0));
                    SetModEffectSwitches(EffectsManager.Instance.GetEffect(Patch.EffectTypes.Modulation, 0));
                    break;

                case Patch.KennetModTypes.ChorusFlanger:
                    lblModPedalType.Content = "CHORUS-FLANGER";                            
                    lblModType.Content = "MODULATION: CHORUS-FLANGER";
                    SetModWhatsThisContent(Patch.KennetModTypes.ChorusFlanger);
                    SetModEffectKnobs(EffectsManager.Instance.GetEffect(Patch.EffectTypes.Modulation, 1));
                    SetModEffectSwitches(EffectsManager.Instance.GetEffect(Patch.EffectTypes.Modulation, 1));
                    break;

                case Patch.KennetModTypes.Octaver:
                    lblModPedalType.Content = "OCTAVER";
                    lblModType.Content = "MODULATION: OCTAVER";
                    SetModWhatsThisContent(Patch.KennetModTypes.Octaver);
                    SetModEffectKnobs(EffectsManager.Instance.GetEffect(Patch.EffectTypes.Modulation, 2));
                    SetModEffectSwitches(EffectsManager.Instance.GetEffect(Patch.EffectTypes.Modulation, 2));
                    break;

                case Patch.KennetModTypes.Tremolo:
                    lblModPedalType.Content = "TREMOLO";
                    lblModType.Content = "MODULATION: TREMOLO";
                    SetModWhatsThisContent(Patch.KennetModTypes.Tremolo);
                    SetModEffectKnobs(EffectsManager.Instance.GetEffect(Patch.EffectTypes.Modulation, 3));
                    SetModEffectSwitches(EffectsManager.Instance.GetEffect(Patch.EffectTypes.Modulation, 3));
                    break;
            }

            // Knob arrangement and switch visibility or margins may have changed, so measure and
            // arrange are invalidated to force a new layout pass.
            this.InvalidateMeasure();
            this.InvalidateArrange();
        }

        /// <summary>
        /// Hands the four mod knobs and their four labels to KnobArranger, paired by position. It
        /// then sets the tap button's limits for the current type and refreshes the speed from the
        /// amp.
        /// </summary>
        private void SetModEffectKnobs(Effect effect)
        {

            // The knob array and label array must stay the same length and order, so that label n
            // belongs to knob n.
            KnobArranger.Arrange(effect, new Knob[] { knbModSegment,
                                                               knbModLevel,
                                                               knbModSpeed,
                                                               knbModGUI},
                                                       new Label[] { lblModKnob1,
                                                               lblModKnob2,
                                                               lblModKnob3,
                                                               lblModKnob4 });

            // The limits are rounded to whole milliseconds. They are set before
            // RefreshModSpeedFromAmpValue writes a new tempo to the button.
            btnModEffectRate.MinTempo = Convert.ToInt32(Math.Round(GetCurrentModMinRateMS(true), 0));
            btnModEffectRate.MaxTempo = Convert.ToInt32(Math.Round(GetCurrentModMaxRateMS(true), 0));

            // Because of this call, each mod type change reads ModRate back from the amp, provided
            // Amp is set.
            RefreshModSpeedFromAmpValue();
        }

        /// <summary>
        /// Stores the delay type both locally and in CurrentPatch, and updates the labels, help and
        /// knob layout for the four known types. The Effect index 0–3 follows the case order.
        /// </summary>
        public void SetCurrentDlyType(Patch.DlyTypes dlyType)
        {
            m_currentDlyType = dlyType;
            // Writing the type into CurrentPatch keeps the patch in step when this is called from
            // the UI rather than from UpdateControlsForNewPatch.
            CurrentPatch.CurrentDly = dlyType;
            
            switch (dlyType)
            {
                case Patch.DlyTypes.Linear:
                    lblDlyPedalType.Content = "LINEAR";
                    lblDlyType.Content = "DELAY: LINEAR";
                    SetDlyWhatsThisContent(Patch.DlyTypes.Linear);
                    SetDlyEffectKnobs(EffectsManager.Instance.GetEffect(Patch.EffectTypes.Delay, 0));
                    break;

                case Patch.DlyTypes.Analogue:
                    lblDlyPedalType.Content = "ANALOGUE";             
                    lblDlyType.Content = "DELAY: ANALOGUE";
                    SetDlyWhatsThisContent(Patch.DlyTypes.Analogue);
                    SetDlyEffectKnobs(EffectsManager.Instance.GetEffect(Patch.EffectTypes.Delay, 1));
                    break;

                case Patch.DlyTypes.Tape:
                    lblDlyPedalType.Content = "TAPE";
                    lblDlyType.Content = "DELAY: TAPE";
                    SetDlyWhatsThisContent(Patch.DlyTypes.Tape);
                    SetDlyEffectKnobs(EffectsManager.Instance.GetEffect(Patch.EffectTypes.Delay, 2));
                    break;

                case Patch.DlyTypes.Multi:
                    lblDlyPedalType.Content = "MULTI";                                                    
                    lblDlyType.Content = "DELAY: MULTI";
                    SetDlyWhatsThisContent(Patch.DlyTypes.Multi);                    
                    SetDlyEffectKnobs(EffectsManager.Instance.GetEffect(Patch.EffectTypes.Delay, 3));
                    break;
            }

            // The tap limits are the same for every delay type, and they match the range the
            // delay-time knob is mapped across.
            btnDlyEffectTap.MinTempo = Utilities.m_nMIN_DLY_TIME;
            btnDlyEffectTap.MaxTempo = Utilities.m_nMAX_DLY_TIME;

            this.InvalidateMeasure();
            this.InvalidateArrange();
        }

        /// <summary>
        /// Hands the four delay knobs and labels to KnobArranger, paired by position. Delay has no
        /// switch layout to change.
        /// </summary>
        private void SetDlyEffectKnobs(Effect effect)
        {

            KnobArranger.Arrange(effect, new Knob[] { knbDlySegment,
                                                               knbDlyLevel,
                                                               knbDlyTime,
                                                               knbDlyGUI},
                                                       new Label[] { lblDlyKnob1,
                                                               lblDlyKnob2,
                                                               lblDlyKnob3,
                                                               lblDlyKnob4 });            
        }

        /// <summary>
        /// Reverb counterpart of SetCurrentDlyType. It stores the type locally and in CurrentPatch
        /// and re-lays out the three reverb knobs. It sets no tempo limits because reverb has no
        /// tap button.
        /// </summary>
        public void SetCurrentRvbType(Patch.RvbTypes rvbType)
        {
            m_currentRvbType = rvbType;
            CurrentPatch.CurrentRvb = rvbType;

            switch (rvbType)
            {
                case Patch.RvbTypes.Room:
                    lblRvbPedalType.Content = "ROOM";                    
                    lblRvbType.Content = "REVERB: ROOM";
                    SetRvbWhatsThisContent(Patch.RvbTypes.Room);                                        
                    SetRvbEffectKnobs(EffectsManager.Instance.GetEffect(Patch.EffectTypes.Reverb, 0));
                    break;

                case Patch.RvbTypes.Hall:
                    lblRvbPedalType.Content = "HALL";                    
                    lblRvbType.Content = "REVERB: HALL";
                    SetRvbWhatsThisContent(Patch.RvbTypes.Hall);                    
                    SetRvbEffectKnobs(EffectsManager.Instance.GetEffect(Patch.EffectTypes.Reverb, 1));
                    break;

                case Patch.RvbTypes.Spring:
                    lblRvbPedalType.Content = "SPRING";                    
                    lblRvbType.Content = "REVERB: SPRING";
                    SetRvbWhatsThisContent(Patch.RvbTypes.Spring);                    
                    SetRvbEffectKnobs(EffectsManager.Instance.GetEffect(Patch.EffectTypes.Reverb, 2));
                    break;

                case Patch.RvbTypes.Plate:
                    lblRvbPedalType.Content = "PLATE";                    
                    lblRvbType.Content = "REVERB: PLATE";
                    SetRvbWhatsThisContent(Patch.RvbTypes.Plate);                    
                    SetRvbEffectKnobs(EffectsManager.Instance.GetEffect(Patch.EffectTypes.Reverb, 3));
                    break;
            }

            this.InvalidateMeasure();
            this.InvalidateArrange();
        }

        /// <summary>
        /// Only three knobs and three labels are passed, matching the reverb members of
        /// enEffectControls.
        /// </summary>
        private void SetRvbEffectKnobs(Effect effect)
        {

            KnobArranger.Arrange(effect, new Knob[] { knbRvbSegment,
                                                               knbRvbLevel,                                                               
                                                               knbRvbGUI},
                                                       new Label[] { lblRvbKnob1,
                                                               lblRvbKnob2,
                                                               lblRvbKnob3 });
            
        }

        /// <summary>
        /// Shows or hides the mod tap-tempo button, its LED and their images, and moves the on
        /// switch and status LED to suit.
        /// </summary>
        private void SetModEffectSwitches(Effect effect)
        {
            // The variant is tested on the Effect object, not on the mod type enum.
            if (effect.EffectVariant == Patch.EffectVariants.FirstTremolo)
            {
                // If we're dealing with tremolo, the tap tempo isn't adjustable
                btnModEffectRate.Visibility = Visibility.Collapsed;                
                ledModEffectRate.Visibility = Visibility.Collapsed;
                imgModOn.Visibility = Visibility.Collapsed;
                imgModTap.Visibility = Visibility.Collapsed;
                // With the tap parts hidden, the switch moves from left 27 to 106 and its LED from
                // 32 to 111. The tops stay at 111 and 94, and the 5-pixel offset between switch
                // and LED is kept.
                btnModEffectOn.Margin = new Thickness(106, 111, 0, 0);
                ledModStatus.Margin = new Thickness(111, 94, 0, 0);
            }
            else
            {
                // Restores the layout used whenever the tap-tempo parts are shown.
                btnModEffectRate.Visibility = Visibility.Visible;
                ledModEffectRate.Visibility = Visibility.Visible;
                imgModOn.Visibility = Visibility.Visible;
                imgModTap.Visibility = Visibility.Visible;
                btnModEffectOn.Margin = new Thickness(27, 111, 0, 0);
                ledModStatus.Margin = new Thickness(32, 94, 0, 0);
            }
        }

        /// <summary>
        /// Applies a delay tempo in milliseconds that arrives from the amp side. Button, LED and
        /// knob are set directly, without interpolation, and nothing is sent back to the amp.
        /// </summary>
        protected override void UpdateDlyRate(ushort newTempo)
        {
            btnDlyEffectTap.Tempo = newTempo;
            ledDlyEffectTap.FlashRate = newTempo;

            // Uses the same linear mapping as UpdateControlsForNewPatch, so the knob matches the
            // tempo.
            knbDlyTime.Value = TaldatecConverters.MillisecondsToKnob_Linear(Utilities.m_nMIN_DLY_TIME, Utilities.m_nMAX_DLY_TIME, newTempo);        
        }

        /// <summary>
        /// Takes a rate already in milliseconds and applies it to the tap button and LED only. The
        /// speed knob is left unchanged.
        /// </summary>
        protected override void UpdateModRate(int rate)
        {
            btnModEffectRate.Tempo = rate;
            ledModEffectRate.FlashRate = rate;
        }

        /// <summary>
        /// Amp-driven status updates change only the LEDs. The on switches and CurrentPatch are not
        /// touched here.
        /// </summary>
        protected override void UpdateModStatus(bool status)
        {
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
        /// Clears the mismatch flag on every knob in Controls and skips buttons. Each reset is
        /// queued on the UI dispatcher, so the method can be called from another thread but returns
        /// before the flags are actually cleared.
        /// </summary>
        public void UnsetMismatchIndications()
        {
            foreach (IEldarelControl control in Controls)
            {
                // The cast to Knob relies on ControlType being KNOB only for Knob instances.
                if (control.ControlType == ControlTypeEnum.KNOB)
                {
                    Knob knob = (Knob)control;
                    
                    // knob is declared inside the loop, so each queued lambda captures its own
                    // knob and not the last one in the list.
                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                        {
                            knob.Mismatch = false;
                        }
                    );
                }
            }
        }

        #region Event Handlers        
        /// <summary>
        /// Mouse moves anywhere over the layout are passed on with a position relative to the
        /// application's root, not to this control.
        /// </summary>
        private void LayoutRoot_MouseMove(object sender, MouseEventArgs e)
        {
            ProcessMouseMove(e.GetPosition(null));
        }

        /// <summary>
        /// Releasing the button anywhere in the layout clears the drag state. This catches a
        /// release outside the knob that was pressed.
        /// </summary>
        private void LayoutRoot_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // If the mouse button is released anywhere while a knob is active, deactivate
            foreach (IEldarelControl control in Controls)
            {
                // This clears MouseDown on every control, buttons included, not only on the knob
                // that was pressed.
                control.MouseDown = false;
            }
        }

        /// <summary>
        /// Clicking the mod area re-sends focus only while the effect is on.
        /// CurrentPatch.FocusedEffect is not changed here.
        /// </summary>
        private void modEffect_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (CurrentPatch.ModOn)
            {
                Amp.SendParameter(enParameterMessageID.CurrentlyFocusedEffect, Convert.ToInt32(Patch.FocusedEffects.ModSelected));
            }
        }

        private void dlyEffect_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (CurrentPatch.DlyOn)
            {
                Amp.SendParameter(enParameterMessageID.CurrentlyFocusedEffect, Convert.ToInt32(Patch.FocusedEffects.DlySelected));
            }
        }

        private void rvbEffect_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (CurrentPatch.RvbOn)
            {
                Amp.SendParameter(enParameterMessageID.CurrentlyFocusedEffect, Convert.ToInt32(Patch.FocusedEffects.RvbSelected));
            }
        }

        private void menuSaveMod_Click(object sender, RoutedEventArgs e)
        {
            SaveMod();
        }

        /// <summary>
        /// The help window is built from the current type's integer value and is not kept after
        /// creation.
        /// </summary>
        private void menuWhatMod_Click(object sender, RoutedEventArgs e)
        {
            // This uses _currentModType, the same type that drives the rate conversion.
            new EducationalInfoWindow(EducationalInfo.KennetModEffectType(Convert.ToInt32(_currentModType)), "MODULATION EFFECT", MessageBoxButton.OK);
        }

        private void menuSaveDly_Click(object sender, RoutedEventArgs e)
        {
            SaveDly();
        }

        private void menuWhatDly_Click(object sender, RoutedEventArgs e)
        {
            // The help shown follows m_currentDlyType, set by the last SetCurrentDlyType call.
            new EducationalInfoWindow(EducationalInfo.DlyEffectType(Convert.ToInt32(m_currentDlyType)), "DELAY EFFECT", MessageBoxButton.OK);
        }

        private void menuSaveRvb_Click(object sender, RoutedEventArgs e)
        {
            SaveRvb();

        }

        private void menuWhatRvb_Click(object sender, RoutedEventArgs e)
        {
            new EducationalInfoWindow(EducationalInfo.RvbEffectType(Convert.ToInt32(m_currentRvbType)), "REVERB EFFECT", MessageBoxButton.OK);
        }
        #endregion Event Handlers

        #region Private Methods
        /// <summary>
        /// Help text for the switches and tap buttons. It is the same for every effect type, so the
        /// constructor sets it once.
        /// </summary>
        private void SetFixedWhatsThisContent()
        {
            // SWITCHES
            btnModEffectOn.WhatsThisContent = "Press this switch to turn the current modulation effect on or off.";
            btnModEffectRate.WhatsThisContent = "The Tap button is used to set the rate of the current modulation effect. The time between each press of the Tap button defines the rate set. Once set, the Tap LED will flash in time with the set modulation rate.";
            
            btnDlyEffectOn.WhatsThisContent = "Press this switch to turn the current delay effect on or off";
            btnDlyEffectTap.WhatsThisContent = "The Tap button is used to set the time of the current delay effect. The time between each press of the Tap button defines the time set. Once set, the Tap LED will flash in time with the set delay rate.";

            btnRvbEffectOn.WhatsThisContent = "Press this switch to turn the current reverb effect on or off";
        }

        /// <summary>
        /// Per-type help for the four mod knobs, keyed to their positions. SetCurrentModType calls
        /// this each time the type changes.
        /// </summary>
        private void SetModWhatsThisContent(Patch.KennetModTypes modType)
        {
            switch (modType)
            {
                case Patch.KennetModTypes.Tremolo:
                    // KNOBS            
                    knbModSegment.WhatsThisContent = "Tremolo itself is a modulation of volume. For an extra degree of sound-shaping, you can use the pitch control to introduce a gentle pitch modulation as well, similar to a classic vibrato pedal.";
                    knbModLevel.WhatsThisContent = "Controls the depth of the modulation effect. Counter-clockwise you’ll get subtle modulation. Turning the control clockwise increases the intensity of the effect.";
                    knbModSpeed.WhatsThisContent = "No surprises here! Turn the control clockwise to increase the speed of the effect, moving from a gentle shimmer to a fast pulsation.";
                    // "UNUSED" marks a knob position that this mod type does not use.
                    knbModGUI.WhatsThisContent = "UNUSED";                    
                    break;

                case Patch.KennetModTypes.ChorusFlanger:
                    // KNOBS            
                    knbModSegment.WhatsThisContent = "Turning the feedback control clockwise increases the amount of modulated signal ‘fed back’ into the effect. More feedback = more effect.";
                    knbModLevel.WhatsThisContent = "Controls the ratio of ‘dry to wet’ signal. Counter-clockwise you’ll hear more of your un-modulated ‘original’ guitar signal. Turn the control clockwise to add more modulation.";
                    knbModSpeed.WhatsThisContent = "No surprises here! Turn the control clockwise to increase the speed of the effect, moving from a gentle shimmer to a fast pulsation.";
                    knbModGUI.WhatsThisContent = "Controls the depth of the modulation effect. Counter-clockwise you’ll get subtle modulation. Turning the control clockwise increases the intensity of the effect.";
                    break;

                case Patch.KennetModTypes.Octaver:
                    // KNOBS            
                    knbModSegment.WhatsThisContent = "Sets the blend between the octave down (lower pitch) and octave up (higher pitch) of the effect. Counter-clockwise will be all/more octave down and clockwise will be all/more octave up.";
                    knbModLevel.WhatsThisContent = "Controls the ratio of ‘dry to wet’ signal. Counter-clockwise you’ll hear more of your un-modulated ‘original’ guitar signal. Turn the control clockwise to add more modulation.";
                    knbModSpeed.WhatsThisContent = "UNUSED";
                    knbModGUI.WhatsThisContent = "UNUSED";                    
                    break;

                case Patch.KennetModTypes.Phaser:
                    // KNOBS            
                    knbModSegment.WhatsThisContent = "Controls the ratio of ‘dry to wet’ signal. Counter-clockwise you’ll hear more of your un-modulated ‘original’ guitar signal. Turn the control clockwise to add more modulation.";
                    knbModLevel.WhatsThisContent = "Controls the depth of the modulation effect. Counter-clockwise you’ll get subtle modulation. Turning the control clockwise increases the intensity of the effect.";
                    knbModSpeed.WhatsThisContent = "No surprises here! Turn the control clockwise to increase the speed of the effect, moving from a gentle shimmer to a fast pulsation.";
                    knbModGUI.WhatsThisContent = "UNUSED";                    
                    break;
            }
        }

        /// <summary>
        /// Per-type help for the delay knobs. The four types share the same text, and the fourth
        /// knob is "UNUSED" for each of them.
        /// </summary>
        private void SetDlyWhatsThisContent(Patch.DlyTypes dlyType)
        {
            switch (dlyType)
            {
                case Patch.DlyTypes.Linear:
                    // KNOBS
                    knbDlySegment.WhatsThisContent = "Controls the number of repeats you’ll hear. As you turn the control clockwise, the number of repeats increases.";
                    knbDlyLevel.WhatsThisContent = "Controls the volume of the repeated notes, relative to your guitar’s volume. As you turn the control clockwise, your delayed notes will become more pronounced.";
                    knbDlyTime.WhatsThisContent = "Controls the time between repeated notes. Turning the control clockwise increases the time, up to the maximum of 2 seconds. For more accurate control over the delay time, or to match the tempo to a song, you can use the Tap Tempo button.";
                    knbDlyGUI.WhatsThisContent = "UNUSED";                    
                    break;

                case Patch.DlyTypes.Analogue:
                    // KNOBS            
                    knbDlySegment.WhatsThisContent = "Controls the number of repeats you’ll hear. As you turn the control clockwise, the number of repeats increases.";
                    knbDlyLevel.WhatsThisContent = "Controls the volume of the repeated notes, relative to your guitar’s volume. As you turn the control clockwise, your delayed notes will become more pronounced.";
                    knbDlyTime.WhatsThisContent = "Controls the time between repeated notes. Turning the control clockwise increases the time, up to the maximum of 2 seconds. For more accurate control over the delay time, or to match the tempo to a song, you can use the Tap Tempo button.";
                    knbDlyGUI.WhatsThisContent = "UNUSED";                    
                    break;

                case Patch.DlyTypes.Tape:
                    // KNOBS            
                    knbDlySegment.WhatsThisContent = "Controls the number of repeats you’ll hear. As you turn the control clockwise, the number of repeats increases.";
                    knbDlyLevel.WhatsThisContent = "Controls the volume of the repeated notes, relative to your guitar’s volume. As you turn the control clockwise, your delayed notes will become more pronounced.";
                    knbDlyTime.WhatsThisContent = "Controls the time between repeated notes. Turning the control clockwise increases the time, up to the maximum of 2 seconds. For more accurate control over the delay time, or to match the tempo to a song, you can use the Tap Tempo button.";
                    knbDlyGUI.WhatsThisContent = "UNUSED";                    
                    break;

                case Patch.DlyTypes.Multi:
                    // KNOBS            
                    knbDlySegment.WhatsThisContent = "Controls the number of repeats you’ll hear. As you turn the control clockwise, the number of repeats increases.";
                    knbDlyLevel.WhatsThisContent = "Controls the volume of the repeated notes, relative to your guitar’s volume. As you turn the control clockwise, your delayed notes will become more pronounced.";
                    knbDlyTime.WhatsThisContent = "Controls the time between repeated notes. Turning the control clockwise increases the time, up to the maximum of 2 seconds. For more accurate control over the delay time, or to match the tempo to a song, you can use the Tap Tempo button.";

                    knbDlyGUI.WhatsThisContent = "UNUSED";
                    break;
            }
        }

        /// <summary>
        /// Per-type help for the three reverb knobs. The four types share the same text, and the
        /// third knob is "UNUSED".
        /// </summary>
        private void SetRvbWhatsThisContent(Patch.RvbTypes rvbType)
        {
            switch (rvbType)
            {
                case Patch.RvbTypes.Room:
                    // KNOBS            
                    knbRvbSegment.WhatsThisContent = "Controls the ‘decay’ time of the reverb effect. Turning the control clockwise increases the time it takes for the effect to fade, giving the impression of playing in a larger space.";
                    knbRvbLevel.WhatsThisContent = "Controls the amount of reverb effect mixed with your ‘dry’ guitar signal. Counter-clockwise gives a subtle ambience effect, turning the control clockwise increases the amount of reverb, creating the impression of playing in a larger space.";
                    knbRvbGUI.WhatsThisContent = "UNUSED";                    
                    break;

                case Patch.RvbTypes.Hall:
                    // KNOBS            
                    knbRvbSegment.WhatsThisContent = "Controls the ‘decay’ time of the reverb effect. Turning the control clockwise increases the time it takes for the effect to fade, giving the impression of playing in a larger space.";
                    knbRvbLevel.WhatsThisContent = "Controls the amount of reverb effect mixed with your ‘dry’ guitar signal. Counter-clockwise gives a subtle ambience effect, turning the control clockwise increases the amount of reverb, creating the impression of playing in a larger space.";
                    knbRvbGUI.WhatsThisContent = "UNUSED";                    
                    break;

                case Patch.RvbTypes.Spring:
                    // KNOBS            
                    knbRvbSegment.WhatsThisContent = "Controls the ‘decay’ time of the reverb effect. Turning the control clockwise increases the time it takes for the effect to fade, giving the impression of playing in a larger space.";
                    knbRvbLevel.WhatsThisContent = "Controls the amount of reverb effect mixed with your ‘dry’ guitar signal. Counter-clockwise gives a subtle ambience effect, turning the control clockwise increases the amount of reverb, creating the impression of playing in a larger space.";
                    knbRvbGUI.WhatsThisContent = "UNUSED";                    
                    break;

                case Patch.RvbTypes.Plate:
                    // KNOBS            
                    knbRvbSegment.WhatsThisContent = "Controls the ‘decay’ time of the reverb effect. Turning the control clockwise increases the time it takes for the effect to fade, giving the impression of playing in a larger space.";
                    knbRvbLevel.WhatsThisContent = "Controls the amount of reverb effect mixed with your ‘dry’ guitar signal. Counter-clockwise gives a subtle ambience effect, turning the control clockwise increases the amount of reverb, creating the impression of playing in a larger space.";
                    knbRvbGUI.WhatsThisContent = "UNUSED";                    
                    break;
            }
        }
        #endregion Private Methods

        #region Private Event Handlers
        /// <summary>
        /// Runs when the mod tap button's tempo changes. The period in milliseconds goes to the
        /// LED, is converted to a knob value for the speed knob, and that knob value, not the
        /// milliseconds, is sent to the amp as ModRate. If the sender is not a PushButton, control
        /// is null and reading Tempo throws.
        /// </summary>
        private void btnModEffectRate_TempoChanged(object sender, EventArgs e)
        {
            // This event will be fired from a button
            PushButton control = sender as PushButton;

            // Retrieve the tempo of this button
            int value = control.Tempo;
            // The LED takes the raw period before any conversion or rounding.
            ledModEffectRate.FlashRate = value;

            // Now we have the parameter for the modulation, convert to knob value
            int knobValue = ModulationMillisecondsToKnob(value);

            // Update the knob to reflect the new position
            knbModSpeed.Value = knobValue;
            
            // Send value to amp
            Amp.SendParameter(enParameterMessageID.ModRate, knobValue);

            App.UI.toolbar.PatchEdited = true;
            App.UI.frontPanel.ModEffectPatchEdited = true;
        }

        /// <summary>
        /// Runs when the delay tap button's tempo changes. It updates the LED and knob, then sends
        /// the period to the amp as a 16-bit value split into two bytes.
        /// </summary>
        private void btnDlyEffectTap_TempoChanged(object sender, EventArgs e)
        {
            // This event will be fired from a button
            PushButton control = sender as PushButton;

            // Retrieve the tempo of this button
            int value = control.Tempo;
            // The LED and the knob are updated before the conversion below. If that conversion
            // throws, they still show the new tempo even though nothing was sent.
            ledDlyEffectTap.FlashRate = value;

            // Update the knob to reflect the new position
            knbDlyTime.Value = TaldatecConverters.MillisecondsToKnob_Linear(Utilities.m_nMIN_DLY_TIME, Utilities.m_nMAX_DLY_TIME, value);

            // Send value to amp
            List<byte> data = new List<byte>();

            // A failure here is caught and ignored. In that case no bytes are sent and the patch
            // is not flagged as edited.
            try
            {
                // Convert.ToUInt16 throws OverflowException for values below 0 or above 65535,
                // which ends up in the empty catch.
                ushort newTempo = Convert.ToUInt16(value);
                // Low byte first, then high byte. For example, 500 ms is 0x01F4, giving 0xF4 (244)
                // and then 0x01.
                data.Add(BitwiseHelper.GetLoByte(newTempo));
                data.Add(BitwiseHelper.GetHiByte(newTempo));

                // Both bytes go out in one call under the DlyTapLo ID, in the order they were
                // added.
                Amp.SendParameters(enParameterMessageID.DlyTapLo, data);

                App.UI.toolbar.PatchEdited = true;
                App.UI.frontPanel.DlyEffectPatchEdited = true;
            }
            catch
            {
            }
        }
        #endregion

        /// <summary>
        /// Handles right-button presses on the layout root.
        /// </summary>
        private void LayoutRoot_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the press as handled stops it bubbling to parent elements. In Silverlight it
            // also keeps the plug-in's built-in right-click menu from appearing.
            e.Handled = true;
        }
    }
}
