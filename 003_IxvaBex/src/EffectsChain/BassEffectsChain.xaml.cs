/*
 * Code-behind for the bass amp's effects panel, which shows a patch's modulation, delay and
 * distortion settings on knobs, power buttons, tap buttons and LEDs, and sends power-button
 * changes to the amp. When a patch arrives, UpdateControlsForNewPatch first runs the three type
 * setters. Each setter stores its type, relabels the pedal and passes the matching Effect from
 * EffectsManager to KnobArranger to lay out the knobs. The knob values are then loaded, either
 * directly or as interpolation targets. The status and rate overrides update single LEDs, tap
 * buttons and the delay-time knob in place. Distortion is carried throughout in the patch's reverb
 * fields, enum values and message IDs.
 */
#region using

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using FenvaVo;
using static FenvaVo.Patch;
using IxvaBex.Interfaces;
using FenvaVo.Utilities;
using IxvaBex.Utilities;

#endregion

namespace IxvaBex.EffectsChain
{
	/// <summary>
	/// Effects chain editor for the bass amp: modulation, delay and distortion pedals
	/// </summary>
	public partial class BassEffectsChain : EffectsChainBase, IEffectsChain
	{
		#region Declarations

		/// <summary>
		/// Last type passed to SetCurrentDlyType; menuWhatDly_Click reads it to choose the
		/// educational text.
		/// </summary>
		private DlyTypes _currentDlyType;
		/// <summary>
		/// Distortion type cast from the patch's reverb type in SetCurrentRvbType, and read by
		/// menuWhatRvb_Click.
		/// </summary>
		private DistTypes _currentDistType;

		private int _lastDlyTapHi;
		private int _lastDlyTapLo;

		/// <summary>
		/// The five LEDs gathered in SetUpControls, held apart from the Controls list that receives
		/// mouse-up resets.
		/// </summary>
		private List<LED> _LEDs;

		#endregion

		#region Constructor

		/// <summary>
		/// InitializeComponent must run first, because it creates the XAML-named controls that
		/// SetUpControls and SetWhatsThisContent use; before it they are null.
		/// </summary>
		public BassEffectsChain()
		{
			InitializeComponent();

			SetUpControls();

			SetWhatsThisContent();
		}

		#endregion

		#region Methods

		/// <summary>
		/// The three type setters run first so labels and knob layouts match the new effects before
		/// any knob takes a value; the delay and distortion setters also write their type back into
		/// CurrentPatch.
		/// </summary>
		protected override void UpdateControlsForNewPatch(Patch newPatch)
		{
			SetCurrentModType(newPatch.CurrentMod);
			SetCurrentDlyType(newPatch.CurrentDly);
			SetCurrentRvbType(newPatch.CurrentRvb);

			// With interpolation on, and outside start-up, each knob is given a target to glide
			// to; otherwise the values are set at once.
			if (App.InterpolateOnPatchChange && !App.StartingUp)
			{
				// The patch's adjust values are multiplied by 4 to get the knob position, so a
				// ModAdjust of 10 puts knbModSegment at 40.
				knbModSegment.InterpolationTargetValue = newPatch.ModAdjust * 4;
				knbModLevel.InterpolationTargetValue = newPatch.ModLevel;
				knbModSpeed.InterpolationTargetValue = newPatch.ModRate;
				knbModGUI.InterpolationTargetValue = newPatch.ModAdjust2;

				knbDlySegment.InterpolationTargetValue = newPatch.DlyAdjust * 4;
				knbDlyLevel.InterpolationTargetValue = newPatch.DlyLevel;
				// DlyTempo is in milliseconds, so it is mapped linearly onto the knob between the
				// fixed minimum and maximum delay times.
				knbDlyTime.InterpolationTargetValue = TaldatecConverters.MillisecondsToKnob_Linear(Utilities.m_nMIN_DLY_TIME, Utilities.m_nMAX_DLY_TIME, newPatch.DlyTempo);
				knbDlyGUI.InterpolationTargetValue = newPatch.DlyAdjust2;

				// Distortion knobs are loaded from the patch's Rvb fields, with the same times-4
				// scaling on the adjust value.
				knbDistAdjust.InterpolationTargetValue = newPatch.RvbAdjust * 4;
				knbDistLevel.InterpolationTargetValue = newPatch.RvbLevel;
			}
			else
			{
				knbModSegment.Value = newPatch.ModAdjust * 4;
				knbModLevel.Value = newPatch.ModLevel;
				knbModSpeed.Value = newPatch.ModRate;
				knbModGUI.Value = newPatch.ModAdjust2;

				knbDlySegment.Value = newPatch.DlyAdjust * 4;
				knbDlyLevel.Value = newPatch.DlyLevel;
				knbDlyTime.Value = TaldatecConverters.MillisecondsToKnob_Linear(Utilities.m_nMIN_DLY_TIME, Utilities.m_nMAX_DLY_TIME, newPatch.DlyTempo);
				knbDlyGUI.Value = newPatch.DlyAdjust2;

				knbDistAdjust.Value = newPatch.RvbAdjust * 4;
				knbDistLevel.Value = newPatch.RvbLevel;
			}

			// Power buttons and status LEDs sit outside the interpolation branch, so they switch
			// immediately in either mode.
			btnModEffectOn.Active = newPatch.ModOn;
			ledModStatus.On = newPatch.ModOn;

			// This reads the new patch's mod rate, together with _currentModType from
			// SetCurrentModType, so it must stay after that call.
			int modTempo = Utilities.ModulationKnobToMilliseconds(newPatch.ModRate, _currentModType, true);
			btnModEffectRate.Tempo = modTempo;
			ledModEffectRate.FlashRate = modTempo;

			// The delay tap button and its LED take the patch's millisecond tempo as is, whereas
			// the modulation rate above needs conversion first.
			btnDlyEffectOn.Active = newPatch.DlyOn;
			ledDlyStatus.On = newPatch.DlyOn;
			btnDlyEffectTap.Tempo = newPatch.DlyTempo;
			ledDlyEffectTap.FlashRate = newPatch.DlyTempo;

			btnDistEffectOn.Active = newPatch.RvbOn;
			ledDistStatus.On = newPatch.RvbOn;
		}

		public void EnableContextMenus(bool bEnable)
		{
		}

		public void RefreshDlyTimeFromAmpValue()
		{
		}

		/// <summary>
		/// SetModEffectKnobs calls this after every mod type change, and with an empty body that
		/// call has no effect.
		/// </summary>
		public void RefreshModSpeedFromAmpValue()
		{
		}

		/// <summary>
		/// Sets the what's this content of the controls
		/// </summary>
		private void SetWhatsThisContent()
		{
			#region Current Modulation Effect Controls

			btnModEffectOn.WhatsThisContent = "Press this switch to turn the current modulation effect on or off.";

			btnModEffectRate.WhatsThisContent = "The Tap button is used to set the rate of the current modulation effect. The time between each press of the Tap button defines the rate set. Once set, the Tap LED will flash in time with the set modulation rate.";

			#endregion

			#region Dly controls

			btnDlyEffectOn.WhatsThisContent = "Press this switch to turn the current delay effect on or off";

			btnDlyEffectTap.WhatsThisContent = "The Tap button is used to set the time of the current delay effect. The time between each press of the Tap button defines the time set. Once set, the Tap LED will flash in time with the set delay rate.";
			
			#endregion

			#region Dist Controls

			btnDistEffectOn.WhatsThisContent = "Press this switch to turn the current distortion effect on or off";

			#endregion
		}

		#region Setters

		/// <summary>
		/// Sets the Delay editor to reflect the current delay type
		/// </summary>
		/// <param name="dlyType"></param>
		public void SetCurrentDlyType(DlyTypes dlyType)
		{
			#region Set the current effect type

			// The type is kept in the field for the What's this menu and in CurrentPatch, so both
			// agree on the current delay.
			_currentDlyType = dlyType;
			CurrentPatch.CurrentDly = dlyType;

			#endregion

			#region handle the bottom label that says what the current delay is

			// A value outside these four cases leaves both labels unchanged, though the tap range
			// and knobs below are still reset.
			switch (dlyType)
			{
				case DlyTypes.Linear:
					lblDlyPedalType.Content = "LINEAR";
					lblDlyType.Content = "DELAY: LINEAR";
					break;
				case DlyTypes.Analogue:
					lblDlyPedalType.Content = "ANALOGUE";
					lblDlyType.Content = "DELAY: ANALOGUE";
					break;
				case DlyTypes.Tape:
					lblDlyPedalType.Content = "TAPE";
					lblDlyType.Content = "DELAY: TAPE";
					break;
				case DlyTypes.Multi:
					lblDlyPedalType.Content = "MULTI";
					lblDlyType.Content = "DELAY: MULTI";
					break;
			}
			#endregion

			#region Set the delay time range for the tap button

			// The tap range is the same fixed delay-time range for every delay type.
			btnDlyEffectTap.MinTempo = Utilities.m_nMIN_DLY_TIME;
			btnDlyEffectTap.MaxTempo = Utilities.m_nMAX_DLY_TIME;

			#endregion

			SetDlyWhatsThisContent();

			// The enum's integer value selects the delay effect from EffectsManager, so DlyTypes
			// values must line up with its delay entries.
			SetDlyEffectKnobs
				(
				EffectsManager.Instance.GetEffect(EffectTypes.Delay, (int)dlyType)
				);

			// Requests a fresh layout pass so the changed label text and knob arrangement are
			// measured and drawn again.
			this.InvalidateMeasure();
			this.InvalidateArrange();
		}

		/// <summary>
		/// Sets the Mod editor to reflect the current mod type
		/// </summary>
		/// <param name="modType"></param>
		public void SetCurrentModType(ModTypes modType)
		{
			#region Set the current effect type

			// Unlike the delay and distortion setters, this does not write the type into
			// CurrentPatch; UpdateControlsForNewPatch reads _currentModType right after calling
			// it.
			_currentModType = modType;

			#endregion

			#region handle the bottom label that says what the current mod is

			// Each case relabels the pedal, sets help text, arranges knobs and shows or hides the
			// rate controls; an unknown type changes none of these.
			switch (modType)
			{
				case ModTypes.Phaser:
					lblModPedalType.Content = "PHASER";
					lblModType.Content = "MODULATION: PHASER";
					SetModWhatsThisContent(ModTypes.Phaser);

					SetModEffectKnobs
						(
						EffectsManager.Instance.GetEffect(EffectTypes.Modulation, (int)ModTypes.Phaser)
						);

					SetModEffectSwitches
						(
						EffectsManager.Instance.GetEffect(EffectTypes.Modulation, (int)ModTypes.Phaser)
						);

					break;
				case ModTypes.Flanger:
					// Flanger takes its pedal label from the effect definition's EffectName
					// instead of a fixed string.
					lblModPedalType.Content = EffectsManager.Instance.GetEffect(EffectTypes.Modulation, (int)ModTypes.Flanger).EffectName;
					lblModType.Content = "MODULATION: FLANGER";
					SetModWhatsThisContent(ModTypes.Flanger);

					SetModEffectKnobs
						(
						EffectsManager.Instance.GetEffect(EffectTypes.Modulation, (int)ModTypes.Flanger)
						);

					SetModEffectSwitches
						(
						EffectsManager.Instance.GetEffect(EffectTypes.Modulation, (int)ModTypes.Flanger)
						);

					break;
				case ModTypes.Chorus:
					lblModPedalType.Content = "CHORUS";
					lblModType.Content = "MODULATION: CHORUS";
					SetModWhatsThisContent(ModTypes.Chorus);

					SetModEffectKnobs
						(
						EffectsManager.Instance.GetEffect(EffectTypes.Modulation, (int)ModTypes.Chorus)
						);

					SetModEffectSwitches
						(
						EffectsManager.Instance.GetEffect(EffectTypes.Modulation, (int)ModTypes.Chorus)
						);

					break;
				case ModTypes.Tremolo:
					lblModPedalType.Content = "TREMOLO";
					lblModType.Content = "MODULATION: TREMOLO";
					SetModWhatsThisContent(ModTypes.Tremolo);

					SetModEffectKnobs
						(
						EffectsManager.Instance.GetEffect(EffectTypes.Modulation, (int)ModTypes.Tremolo)
						);

					SetModEffectSwitches
						(
						EffectsManager.Instance.GetEffect(EffectTypes.Modulation, (int)ModTypes.Tremolo)
						);
					break;
			}
			#endregion

			this.InvalidateMeasure();
			this.InvalidateArrange();
		}

		public void SetCurrentRvbType(RvbTypes rvbType)
		{
			// The patch's reverb slot holds the distortion type, so it is written there.
			CurrentPatch.CurrentRvb = rvbType;

			#region Set the current effect type

			// RvbTypes is cast to DistTypes by underlying value, so the two enums must keep
			// matching numbering.
			_currentDistType = (DistTypes)rvbType;

			#endregion

			
			#region handle the bottom label that says what the current distortion is

			// The pedal label comes from the enum value's description rather than from a switch
			// like the other setters.
			var name = Enumeration.GetDescription(_currentDistType);

			lblDistPedalType.Content = name;

			#endregion


			SetDistEffectKnobs
				(
				EffectsManager.Instance.GetEffect(EffectTypes.Distortion, (int)rvbType)
				);

			SetDistWhatsThisContent(_currentDistType);
			
			this.InvalidateMeasure();
			this.InvalidateArrange();
		}

		#endregion

		public void UnsetMismatchIndications()
		{

		}

		#endregion

		#region Default controls code

		#region Status and rate updates

		/// <summary>
		/// Each status override only lights or clears the LED; the matching power button's Active
		/// state is left as it is.
		/// </summary>
		protected override void UpdateModStatus(bool status)
		{
			this.ledModStatus.On = status;
		}

		protected override void UpdateDlyStatus(bool status)
		{
			this.ledDlyStatus.On = status;
		}

		protected override void UpdateRvbStatus(bool status)
		{
			this.ledDistStatus.On = status;
		}

		/// <summary>
		/// Keeps the tap button, its LED and the delay-time knob on the same millisecond tempo; the
		/// knob uses the linear mapping from UpdateControlsForNewPatch and is set directly, without
		/// interpolation.
		/// </summary>
		protected override void UpdateDlyRate(ushort newTempo)
		{
			this.btnDlyEffectTap.Tempo = newTempo;

			this.ledDlyEffectTap.FlashRate = newTempo;

			this.knbDlyTime.Value = TaldatecConverters.MillisecondsToKnob_Linear
				(
				Utilities.m_nMIN_DLY_TIME,
				Utilities.m_nMAX_DLY_TIME,
				newTempo
				);
		}

		/// <summary>
		/// The rate is already in milliseconds here; unlike UpdateDlyRate, no knob is moved.
		/// </summary>
		protected override void UpdateModRate(int rate)
		{
			this.btnModEffectRate.Tempo = rate;
			this.ledModEffectRate.FlashRate = rate;
		}

		#endregion

		#region Knob and switch handlers

		private void SetDlyEffectKnobs(Effect effect)
		{
			// Knobs and labels are listed in the same positional order, the first knob with the
			// first label and so on.
			KnobArranger.Arrange
				(
				effect,
				new Knob[] { knbDlySegment, knbDlyLevel, knbDlyTime, knbDlyGUI },
				new Label[] { lblDlyKnob1, lblDlyKnob2, lblDlyKnob3, lblDlyKnob4 }
				);
		}

		private void SetModEffectKnobs(Effect effect)
		{
			KnobArranger.Arrange
				(
				effect,
				new Knob[] { knbModSegment, knbModLevel, knbModSpeed, knbModGUI },
				new Label[] { lblModKnob1, lblModKnob2, lblModKnob3, lblModKnob4 }
				);

			// The tap range follows the current mod type's rate limits rounded to whole
			// milliseconds; Math.Round sends midpoints to the even number, so 12.5 becomes 12 and
			// 13.5 becomes 14.
			btnModEffectRate.MinTempo = Convert.ToInt32(Math.Round(this.GetCurrentModMinRateMS(false), 0));
			btnModEffectRate.MaxTempo = Convert.ToInt32(Math.Round(this.GetCurrentModMaxRateMS(false), 0));

			RefreshModSpeedFromAmpValue();
		}

		private void SetModEffectSwitches(Effect effect)
		{
			// For an Envelope variant the tap button, its LED and both images are collapsed, so
			// they take no layout space. The On button and status LED shift 79 px right (27 to
			// 106, 32 to 111), and the LED stays 5 px right of and 17 px above the button in both
			// layouts.
			if (effect.EffectVariant == EffectVariants.Envelope)
			{
				//move the rate controls out of the way
				btnModEffectRate.Visibility = Visibility.Collapsed;
				ledModEffectRate.Visibility = Visibility.Collapsed;
				imgModOnText.Visibility = Visibility.Collapsed;
				imgModTap.Visibility = Visibility.Collapsed;

				//shift the main controls over
				btnModEffectOn.Margin = new Thickness(106, 111, 0, 0);
				ledModStatus.Margin = new Thickness(111, 94, 0, 0);
			}
			else
			{
				// Every other variant brings back the rate controls and the original left-hand
				// positions.
				btnModEffectRate.Visibility = Visibility.Visible;
				ledModEffectRate.Visibility = Visibility.Visible;
				imgModOnText.Visibility = Visibility.Visible;
				imgModTap.Visibility = Visibility.Visible;

				//shift the main controls over
				btnModEffectOn.Margin = new Thickness(27, 111, 0, 0);
				ledModStatus.Margin = new Thickness(32, 94, 0, 0);
			}
		}

		private void SetDistEffectKnobs(Effect effect)
		{
			KnobArranger.Arrange
				(
				effect,
				new Knob[] { knbDistLevel, knbDistAdjust },
				new Label[] { lblDistLevel, lblDistAdjust }
				);
		}

		#endregion

		#region Control code

		private void SetUpControls()
		{
			// Only these 13 knobs and power buttons go in Controls, so they are the ones
			// LayoutRoot_MouseLeftButtonUp resets; the two tap buttons are not listed.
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
			Controls.Add(knbDistAdjust);
			Controls.Add(knbDistLevel);
			Controls.Add(btnDistEffectOn);

			_LEDs = new List<LED>();
			_LEDs.Add(ledModStatus);
			_LEDs.Add(ledModEffectRate);
			_LEDs.Add(ledDlyStatus);
			_LEDs.Add(ledDlyEffectTap);
			_LEDs.Add(ledDistStatus);

			// wire up the power buttons
			btnModEffectOn.MouseLeftButtonUp += ModEffectOn_MouseLeftButtonUp;
			btnDlyEffectOn.MouseLeftButtonUp += DlyEffectOn_MouseLeftButtonUp;
			btnDistEffectOn.MouseLeftButtonUp += DistEffectOn_MouseLeftButtonUp;
		}

		private void LayoutRoot_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
		{
			// Passing null makes the position relative to the top-level element rather than this
			// control before it goes to ProcessMouseMove.
			ProcessMouseMove(e.GetPosition(null));
		}

		private void ModEffectOn_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			// The button's Value is sent as the amp's on/off parameter; Convert.ToBoolean then
			// treats any non-zero value as on.
			int value = btnModEffectOn.Value;
			Amp.SendParameter(enParameterMessageID.ModOn, value);

			bool status = Convert.ToBoolean(value);
			ledModStatus.On = status;
			CurrentPatch.ModOn = status;

			// Blocks the UI thread for 10 ms, leaving a gap between the on/off message and the
			// focused-effect message that follows.
			System.Threading.Thread.Sleep(10);

			// Turning the effect on marks it selected and turning it off marks it deselected, and
			// that focus state goes to the amp as the second message.
			if (status)
				CurrentPatch.FocusedEffect = FocusedEffects.ModSelected;
			else
				CurrentPatch.FocusedEffect = FocusedEffects.ModDeselected;

			Amp.SendParameter(enParameterMessageID.CurrentlyFocusedEffect, (int)CurrentPatch.FocusedEffect);

			// Raises the edited flags on the toolbar and on the front panel's modulation entry
			// after both messages are sent.
			App.UI.toolbar.PatchEdited = true;

			App.UI.frontPanel.ModEffectPatchEdited = true;
		}

		private void DlyEffectOn_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			// Same sequence as the modulation handler: send on/off, update the LED and patch,
			// pause 10 ms, then send the focused-effect state.
			int value = btnDlyEffectOn.Value;

			Amp.SendParameter(enParameterMessageID.DlyOn, value);

			bool status = Convert.ToBoolean(value);

			ledDlyStatus.On = status;
			CurrentPatch.DlyOn = status;

			System.Threading.Thread.Sleep(10);

			if (status)
				CurrentPatch.FocusedEffect = FocusedEffects.DlySelected;
			else
				CurrentPatch.FocusedEffect = FocusedEffects.DlyDeselected;

			Amp.SendParameter(enParameterMessageID.CurrentlyFocusedEffect, (int)CurrentPatch.FocusedEffect);

			App.UI.toolbar.PatchEdited = true;

			App.UI.frontPanel.DlyEffectPatchEdited = true;
		}

		private void DistEffectOn_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			int value = btnDistEffectOn.Value;

			// Distortion reuses the reverb message ID, the patch's RvbOn field and the Rvb focus
			// values.
			Amp.SendParameter(enParameterMessageID.RvbOn, value);

			bool status = Convert.ToBoolean(value);

			ledDistStatus.On = status;
			CurrentPatch.RvbOn = status;

			System.Threading.Thread.Sleep(10);

			if (status)
				CurrentPatch.FocusedEffect = FocusedEffects.RvbSelected;
			else
				CurrentPatch.FocusedEffect = FocusedEffects.RvbDeselected;

			Amp.SendParameter(enParameterMessageID.CurrentlyFocusedEffect, (int)CurrentPatch.FocusedEffect);

			App.UI.toolbar.PatchEdited = true;

			App.UI.frontPanel.RvbEffectPatchEdited = true;
		}

		#region Event Handlers

		private void LayoutRoot_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			// send the global mouse up on to each control
			foreach (IEldarelControl control in Controls)
			{
				// Clearing MouseDown on every listed control ends a press even when the button is
				// released away from the control that took it.
				control.MouseDown = false;
			}
		}

		private void LayoutRoot_MouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
		{

		}

		private void LayoutRoot_MouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{

		}

		#region Unused event hanlders

		private void modEffect_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{

		}

		private void btnDlyEffectTap_TempoChanged(object sender, EventArgs e)
		{

		}

		private void btnModEffectRate_TempoChanged(object sender, EventArgs e)
		{

		}

		private void dlyEffect_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{

		}

		private void rvbEffect_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{

		}

		#endregion

		#region Context menu handlers

		private void menuSaveDly_Click(object sender, RoutedEventArgs e)
		{
			SaveDly();
		}

		private void menuWhatDly_Click(object sender, RoutedEventArgs e)
		{
			// The stored delay type's integer value selects the educational text, shown under a
			// fixed title with an OK button.
			new EducationalInfoWindow
				(
				EducationalInfo.DlyEffectType((int)_currentDlyType),
				"DELAY EFFECT",
				MessageBoxButton.OK
				);
		}

		private void menuSaveMod_Click(object sender, RoutedEventArgs e)
		{
			SaveMod();
		}

		private void menuWhatMod_Click(object sender, RoutedEventArgs e)
		{
			// Uses the bass-specific modulation text, indexed by _currentModType.
			new EducationalInfoWindow
				(
				EducationalInfo.BassModEffectType((int)_currentModType),
				"MODULATION EFFECT",
				MessageBoxButton.OK
				);
		}

		private void menuSaveRvb_Click(object sender, RoutedEventArgs e)
		{
			SaveDist();
		}

		private void menuWhatRvb_Click(object sender, RoutedEventArgs e)
		{
			// The distortion text is indexed by _currentDistType, which SetCurrentRvbType cast
			// from the patch's reverb type.
			new EducationalInfoWindow
				(
				EducationalInfo.DistEffectType((int)_currentDistType),
				"DISTORTION EFFECT",
				MessageBoxButton.OK
				);
		}

		#endregion

		#region WhatsThis? code

		/// <summary>
		/// The text is the same for every delay type, so SetCurrentDlyType calls this without
		/// passing a type.
		/// </summary>
		private void SetDlyWhatsThisContent()
		{
			knbDlySegment.WhatsThisContent = "Controls the number of repeats you’ll hear. As you turn the control clockwise, the number of repeats increases.";
			knbDlyLevel.WhatsThisContent = "Controls the volume of the repeated notes, relative to your guitar’s volume. As you turn the control clockwise, your delayed notes will become more pronounced.";
			knbDlyTime.WhatsThisContent = "Controls the time between repeated notes. Turning the control clockwise increases the time, up to the maximum of 2 seconds. For more accurate control over the delay time, or to match the tempo to a song, you can use the Tap Tempo button.";
			knbDlyGUI.WhatsThisContent = "UNUSED";
		}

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
				// This case sets help text for only two knobs, so knbModSpeed and knbModGUI keep
				// whatever text the previous type gave them.
				case ModTypes.Flanger:
					knbModSegment.WhatsThisContent = "The Sensitivity control allows you to set the 'threshold' of when the Envelope filter effect kicks in. Counter-clockwise sets a low sensitivity, meaning that you will have to hit the strings much harder before the dynamic Enveloper filter effect is triggered. Turning the control clockwise increases the sensitivity, making the Envelope effect trigger much earlier with a softer touch.\r\n\r\nUse this control to find your sweet spot, matching the effect to your playing style and pickup output.";
					knbModLevel.WhatsThisContent = "Controls the depth of the modulation effect. Counter-clockwise you’ll get subtle modulation. Turning the control clockwise increases the intensity of the effect.";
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
		/// The distTypes parameter does not change the result: both distortion knobs get the same
		/// text for every type.
		/// </summary>
		private void SetDistWhatsThisContent(DistTypes distTypes)
		{
			knbDistLevel.WhatsThisContent = "Controls the ratio of ‘dry to wet’ signal. Counter-clockwise you’ll hear more of your clean, un-distorted bass signal. Turn the control clockwise to add more distortion.\r\n\r\nThe ability to create a blend of clean and distorted bass tones is particularly useful for recording, helping the bass 'cut through' the mix.";
			knbDistAdjust.WhatsThisContent = "The Gain control adjusts the amount of overdrive or distortion. As the Gain control is turned clockwise the sound will become more overdriven until, at its maximum position, a full distorted tone is achieved.";
		}

		#endregion

		#endregion

		#endregion

		#endregion
	}
}
