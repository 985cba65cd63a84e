using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using System.Threading.Tasks;
using System.Windows.Threading;
using System.Windows.Input;
using System.Windows;
using System.Windows.Media.Imaging;
using IxvaBex.Interfaces;
using IxvaBex.USB;
using FenvaVo;

namespace IxvaBex.FrontPanel
{
	public class FrontPanelBase : UserControl
	{
		protected List<IEldarelControl> Controls { get; set; }
		protected LabelledKnobCluster ModCluster { get; set; }
		protected LabelledKnobCluster DlyCluster { get; set; }
		protected LabelledKnobCluster RvbCluster { get; set; }

		protected EffectPatchDisplayManager ModPatchDisplay
		{
			get;
			set;
		}
		protected EffectPatchDisplayManager DlyPatchDisplay
		{
			get;
			set;
		}
		protected EffectPatchDisplayManager RvbPatchDisplay
		{
			get;
			set;
		}

		const int KNOB_MODIFIER = 2;
		const int STEPPED_KNOB_MODIFIER = 2;
		const int FX_TYPE_STEPPED_KNOB_MODIFIER = 2;
		private AmpConnection _amp;
		private ImageSource _imgSrcUsbConnected;
		private ImageSource _imgSrcUsbDisconnected;
		private Task _sendQueue = Task.Factory.StartNew(() => { });

		/// <summary>
		/// Both USB images are built once and reused on every connection change.
		/// </summary>
		public FrontPanelBase()
		{
			Controls = new List<IEldarelControl>();

			_imgSrcUsbDisconnected = new BitmapImage(new Uri("/IxvaBex;component/Images/USBDisconnected.png", UriKind.RelativeOrAbsolute));
			_imgSrcUsbConnected = new BitmapImage(new Uri("/IxvaBex;component/Images/USBConnected.png", UriKind.RelativeOrAbsolute));
		}

		/// <summary>
		/// The AMP instance which will be used to communicate with the AMP
		/// </summary>
		public virtual AmpConnection Amp
		{
			get
			{
				return _amp;
			}
			set
			{
				// Detaching from the old connection first means a replaced amp no longer calls
				// into this panel, and setting the same amp again does not attach the handlers
				// twice.
				if (_amp != null)
				{
					_amp.PropertyChanged -= new PropertyChangedEventHandler(Call_amp_PropertyChanged);
					_amp.UsbDataReceived -= new EventHandler(this.Call_UpdateControls);
					_amp.AmpConnectedChanged -= new EventHandler(this.Call_UpdateConnectionStatus);
				}

				_amp = value;

				if (_amp != null)
				{
					_amp.PropertyChanged += new PropertyChangedEventHandler(Call_amp_PropertyChanged);
					_amp.UsbDataReceived += new EventHandler(this.Call_UpdateControls);
					_amp.AmpConnectedChanged += new EventHandler(this.Call_UpdateConnectionStatus);
				}
			}
		}

		/// <summary>
		/// Nothing happens in manual mode, for a null patch, or while the patch is named "NEW
		/// SOUND".
		/// </summary>
		public void SetPatchModifiedIfNeeded(Patch currentPatch)
		{
			if (App.UI != null && App.UI.toolbar != null && currentPatch != null && !App.UI.toolbar.ManualMode && (currentPatch.PatchName != "NEW SOUND"))
			{
				App.UI.toolbar.PatchEdited = true;
			}
		}

		/// <summary>
		/// Math.Floor maps 2.7 to 2 and -0.5 to -1.
		/// </summary>
		public void SetActiveLEDForGroup(double knobValue, List<LED> LEDGroup)
		{
			int intValue = (int)Math.Floor(knobValue);
			SetActiveLEDForGroup(intValue, LEDGroup);
		}

		/// <summary>
		/// Finds the specified LED in the group and activates it
		/// </summary>
		/// <param name="activeLEDIndex">The LED marker of the LED that should be turned on</param>
		/// <param name="LEDGroup">The group of LEDs that should be updated</param>
		public void SetActiveLEDForGroup(int activeLEDIndex, List<LED> LEDGroup)
		{
			for (int i = 0; i < LEDGroup.Count; i++)
			{
				LEDGroup[i].On = (i == activeLEDIndex);
			}
		}

		/// <summary>
		/// Events are wired to these non-virtual methods, so a derived class can override the
		/// virtual targets without changing what the Amp setter attaches and detaches.
		/// </summary>
		protected void Call_amp_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			amp_PropertyChanged(sender, e);
		}

		protected void Call_UpdateControls(object sender, EventArgs e)
		{
			UpdateControls(sender, e);
		}

		protected void Call_UpdateConnectionStatus(object sender, EventArgs e)
		{
			UpdateConnectionStatus(sender, e);
		}

		protected virtual void amp_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{

		}

		protected virtual void UpdateControls(object sender, EventArgs e)
		{

		}

		/// <summary>
		/// All UI changes are queued through Dispatcher, so this handler can be raised from any
		/// thread.
		/// </summary>
		protected virtual void UpdateConnectionStatus(object sender, EventArgs e)
		{
			if (Amp != null && Amp.AmpConnected == true)
			{
				Dispatcher.BeginInvoke(() =>
				{
					SetUSBToolTip("CONNECTED");
					SetUSBImage(_imgSrcUsbConnected);

					App.UI.ShowSyncOption = true;
				});
			}
			else
			{
				Dispatcher.BeginInvoke(() =>
				{
					SetUSBToolTip("DISCONNECTED");
					SetUSBImage(_imgSrcUsbDisconnected);

					App.UI.ShowSyncOption = false;
					App.UI.effectsChain.UnsetMismatchIndications();
				});

				foreach (IEldarelControl ctrl in Controls)
				{
					if (ctrl.ControlType == ControlTypeEnum.KNOB || ctrl.ControlType == ControlTypeEnum.STEPPED_KNOB || ctrl.ControlType == ControlTypeEnum.FX_TYPE_STEPPED_KNOB)
					{
						// knob is declared inside the loop, so each queued lambda captures its own
						// control.
						Knob knob = (Knob)ctrl;
						Dispatcher.BeginInvoke(() => { knob.Mismatch = false;});
					}
				}
			}
		}

		protected virtual void SetUSBToolTip(string tooltip)
		{
			//DONE IN DERIVED CLASSES
		}

		protected virtual void SetUSBImage(ImageSource image)
		{
			//DONE IN DERIVED CLASSES
		}

		/// <summary>
		/// Mismatch is set on the calling thread, and only while connected. Each send runs on a
		/// worker task after the one before it, so the USB call does not block the UI thread and
		/// the amp gets the values in the order the knob moved.
		/// </summary>
		protected virtual void SendValueToAmp(Knob knobControl, int value)
		{
			if(_amp != null && _amp.AmpConnected)
			{
				knobControl.Mismatch = true;
			}

			_sendQueue = _sendQueue.ContinueWith(previous =>
			{
				// The connection is checked again because it can drop before the task runs.
				if (_amp != null && _amp.AmpConnected)
				{
					// The value is clamped to 0..127 here, not while dragging. For example, 130 is
					// sent as 127 and -3 as 0.
					int valueToSend = Math.Min(value, 127);
					valueToSend = Math.Max(valueToSend, 0);

					_amp.SendParameter(knobControl.ParameterID, valueToSend);
				}
			});

		}

		public virtual void LayoutRoot_MouseMove(object sender, MouseEventArgs e)
		{
			var ptThisMousePos = e.GetPosition(null);
			// Working out the change moves MouseStartPos and sets PatchEdited even when UpdateData
			// is false. The delta is measured against MouseStartPos, so both points must be in
			// this same root-relative frame.
			KnobChange change = CalculateKnobPosition(ptThisMousePos);
			if(change != null && change.ChangedKnob.UpdateData)
			{
				switch (change.ChangedKnob.ControlType)
				{
					case ControlTypeEnum.KNOB:
						MoveKnob(change.ChangedKnob, change.NewValue);
						break;
					case ControlTypeEnum.STEPPED_KNOB:
						MoveSteppedKnob(change.ChangedKnob, change.NewValue);
						break;
					case ControlTypeEnum.FX_TYPE_STEPPED_KNOB:
						MoveFXSteppedKnob(change.ChangedKnob, change.NewValue);
						break;
				}
			}
		}

		protected virtual void MoveKnob(Knob knobControl, int value)
		{
			knobControl.Value = value;

			SendValueToAmp(knobControl, value);
		}

		/// <summary>
		/// Should be overridden if needed.
		/// No action taken by default
		/// </summary>
		/// <param name="knob"></param>
		/// <param name="value"></param>
		protected virtual void MoveSteppedKnob(Knob knob, int value)
		{
		}

		/// <summary>
		/// Should be overridden if needed.
		/// No action taken by default
		/// </summary>
		/// <param name="knob"></param>
		/// <param name="value"></param>
		protected virtual void MoveFXSteppedKnob(Knob knob, int value)
		{
			//IGNORED, IF YOU WANT SPECIAL BEHAVIOUR FOR A USER CONTROL THEN OVERRIDE THIS METHOD
		}

		/// <summary>
		/// Only the first control with MouseDown is used. If none is pressed, the result is null.
		/// </summary>
		public KnobChange CalculateKnobPosition(Point position)
		{
			int newValue = 0;
			Knob changedKnob = null;
			foreach (IEldarelControl ctrl in Controls)
			{
				if (ctrl.MouseDown == true)
				{
					if (ctrl.ControlType == ControlTypeEnum.KNOB)
					{
						newValue = ApplyMovementToKnob(position, ctrl);
					}
					else if (ctrl.ControlType == ControlTypeEnum.STEPPED_KNOB)
					{
						newValue = ApplyMovementToSteppedKnob(position, ctrl);
					}
					else if (ctrl.ControlType == ControlTypeEnum.FX_TYPE_STEPPED_KNOB)
					{
						newValue = ApplyMovementToFXSteppedKnob(position, ctrl);
					}

					changedKnob = (Knob)ctrl;
					break;
				}
			}

			if (changedKnob != null)
			{
				return new KnobChange() { ChangedKnob = changedKnob, NewValue = newValue };
			}

			return null;
		}

		private int ApplyMovementToKnob(Point ptThisMousePos, IEldarelControl control)
		{
			ModifierKeys Modifiers = Keyboard.Modifiers;
			int changeMultipler = 4; //CONTROLS HOW QUICKLY THE KNOB TURNS
			if ((Modifiers & ModifierKeys.Shift) != 0)
				changeMultipler = 1; //SLOWS THINGS DOWN IF SHIFT IS PRESSED

			int newValue = ApplyMovementToAnyKnob(ptThisMousePos, control, changeMultipler, KNOB_MODIFIER);

			return newValue;
		}

		private int ApplyMovementToSteppedKnob(Point ptThisMousePos, IEldarelControl control)
		{
			Knob steppedKnob = (Knob)control;

			// With both factors at 2, the result is the vertical pixels plus half the horizontal
			// pixels.
			int newValue = ApplyMovementToAnyKnob(ptThisMousePos, control, STEPPED_KNOB_MODIFIER, STEPPED_KNOB_MODIFIER);

			return newValue;
		}

		private int ApplyMovementToFXSteppedKnob(Point ptThisMousePos, IEldarelControl control)
		{
			Knob fxSteppedKnob = (Knob)control;

			// Vertical drag here gives 4 / 2 = 2 steps per pixel.
			int newValue = ApplyMovementToAnyKnob(ptThisMousePos, control, FX_TYPE_STEPPED_KNOB_MODIFIER * 2, FX_TYPE_STEPPED_KNOB_MODIFIER);

			return newValue;
		}

		private int ApplyMovementToAnyKnob(Point ptThisMousePos, IEldarelControl control, int nChangeMultiplier, int knobModifier)
		{
			Knob knob = (Knob)control;
			int nChange;
			int newValue;

			Point ptPreviousMousePos;

			ptPreviousMousePos = knob.MouseStartPos;
			// Dragging up raises the value: (old Y - new Y) is positive when the mouse moves up.
			// Convert.ToInt32 rounds to the nearest integer, with halves going to the even number.
			nChange = System.Convert.ToInt32((ptPreviousMousePos.Y - ptThisMousePos.Y) * nChangeMultiplier); //SLOWS MOVEMENT DOWN (BACKWARDS)
			// Horizontal movement adds one unit per pixel and is not scaled by nChangeMultiplier.
			nChange = nChange + System.Convert.ToInt32(ptThisMousePos.X - knob.MouseStartPos.X); //SLOWS MOVEMENT DOWN

			// Integer division truncates toward zero. For a plain knob moved 3 px up and 1 px
			// right: (3*4 + 1) / 2 = 6.
			newValue = knob.Value + (nChange / knobModifier);
			// The start point moves to the current point on every call, so a change smaller than
			// knobModifier is dropped, not carried over. For example, 1 px sideways gives 1 / 2 =
			// 0.
			knob.MouseStartPos = ptThisMousePos;
			// This marks the patch edited on every drag step, without the manual-mode and "NEW
			// SOUND" checks in SetPatchModifiedIfNeeded.
			App.UI.toolbar.PatchEdited = true;

			return newValue;
		}

		protected virtual void SetModWithValue(int value)
		{
			// StepValue is read after SetKnobValue, so the UI follows the step the cluster worked
			// out from the value.
			ModCluster.SetKnobValue(value);
			SetUIForMod(ModCluster.StepValue);
		}
		protected virtual void SetDlyWithValue(int value)
		{
			DlyCluster.SetKnobValue(value);
			SetUIForDly(DlyCluster.StepValue);
		}
		protected virtual void SetRvbWithValue(int value)
		{
			RvbCluster.SetKnobValue(value);
			SetUIForRvb(RvbCluster.StepValue); 
		}

		protected virtual void SetModWithStepValue(int stepValue)
		{
			//HIGHLIGHT CORRECT MOD KNOB
			ModCluster.SetKnobStepValue(stepValue);
			//MAKE SURE TYPE IS SELECTED
			SetUIForMod(stepValue);
		}
		protected virtual void SetDlyWithStepValue(int stepValue)
		{
			//HIGHLIGHT CORRECT DLY KNOB
			DlyCluster.SetKnobStepValue(stepValue);
			//MAKE SURE TYPE IS SELECTED
			SetUIForDly(stepValue);
		}
		protected virtual void SetRvbWithStepValue(int stepValue)
		{
			//HIGHLIGHT CORRECT RVB KNOB
			RvbCluster.SetKnobStepValue(stepValue);
			//MAKE SURE TYPE IS SELECTED
			SetUIForRvb(stepValue);
		}

		/// <summary>
		/// Choosing a type on the panel clears any loaded modulation preset.
		/// </summary>
		private void SetUIForMod(int stepValue)
		{
			if (App.UI != null)
			{
				//SET EFFECTS CHAIN TO SELECT CORRECT TYPE
				App.UI.effectsChain.SetCurrentModType((Patch.ModTypes)stepValue);
				//CLEAR UP EFFECT PATCH DISPLAY THAT MIGHT BE LOADED
				App.UI.ClearLoadedEffectPatch(Patch.EffectTypes.Modulation);
			}
		}
		private void SetUIForDly(int stepValue)
		{
			if (App.UI != null)
			{
				//SET EFFECTS CHAIN TO SELECT CORRECT TYPE
				App.UI.effectsChain.SetCurrentDlyType((Patch.DlyTypes)stepValue);
				//CLEAR UP EFFECT PATCH DISPLAY THAT MIGHT BE LOADED
				App.UI.ClearLoadedEffectPatch(Patch.EffectTypes.Delay);
			}
		}
		private void SetUIForRvb(int stepValue)
		{
			if (App.UI != null)
			{
				//SET EFFECTS CHAIN TO SELECT CORRECT TYPE
				App.UI.effectsChain.SetCurrentRvbType((Patch.RvbTypes)stepValue);
				//CLEAR UP EFFECT PATCH DISPLAY THAT MIGHT BE LOADED
				App.UI.ClearLoadedEffectPatch(Patch.EffectTypes.Reverb);
			}
		}


		protected void OpenWhatsThisForUSB()
		{
			string message = "When your amplifier is connected via USB the USB cable icon will be present.";
			EducationalInfoWindow popup = new EducationalInfoWindow(message, "USB", MessageBoxButton.OK);
		}

		//as this is a footswitch then clear as we don't want the effect anymore
		protected void ClearModClick()
		{
			App.UI.ClearLoadedEffectPatch(Patch.EffectTypes.Modulation);
		}
		protected void ClearDlyClick()
		{
			App.UI.ClearLoadedEffectPatch(Patch.EffectTypes.Delay);
		}
		protected void ClearRvbClick()
		{
			App.UI.ClearLoadedEffectPatch(Patch.EffectTypes.Reverb);
		}

		public virtual void ClearEffects()
		{
			ModPatchDisplay.Clear();
			DlyPatchDisplay.Clear();
			RvbPatchDisplay.Clear();
		}

		/// <summary>
		/// Any other effect type leaves all displays as they are.
		/// </summary>
		public virtual void ClearEffectPatch(Patch.EffectTypes effectType)
		{
			switch (effectType)
			{
				case Patch.EffectTypes.Modulation:
					ModPatchDisplay.Clear();
					break;

				case Patch.EffectTypes.Delay:
					DlyPatchDisplay.Clear();
					break;

				case Patch.EffectTypes.Reverb:
					RvbPatchDisplay.Clear();
					break;
			}
		}

		/// <summary>
		/// ApplyEffectPatch runs before the displays are set. SetKnobStepValue is called directly
		/// because SetModWithStepValue and its siblings would clear the effect patch that was just
		/// loaded.
		/// </summary>
		public virtual void SetLoadedEffectPatch(ref EffectPatch effectPatch)
		{
			ApplyEffectPatch(effectPatch);

			int slot = EffectsManager.Instance.GetSlotForEffect(effectPatch);

			switch (effectPatch.EffectType)
			{
				case Patch.EffectTypes.Modulation:
					ModPatchDisplay.Set(effectPatch);

					ModCluster.SetKnobStepValue(slot);
					App.UI.effectsChain.SetCurrentModType((Patch.ModTypes)slot);
					break;

				case Patch.EffectTypes.Delay:
					DlyPatchDisplay.Set(effectPatch);

					DlyCluster.SetKnobStepValue(slot);
					App.UI.effectsChain.SetCurrentDlyType((Patch.DlyTypes)slot);
					break;

				case Patch.EffectTypes.Reverb:
				// Distortion presets use the reverb display and cluster.
				case Patch.EffectTypes.Distortion:
					RvbPatchDisplay.Set(effectPatch);

					RvbCluster.SetKnobStepValue(slot);
					App.UI.effectsChain.SetCurrentRvbType((Patch.RvbTypes)slot);
					break;
			}
		}

		protected virtual void ApplyEffectPatch(IEffectPatch effectPatch)
		{

		}

		public virtual bool DlyEffectPatchEdited
		{
			get { return DlyPatchDisplay.IsEdited; }
			set
			{
				DlyPatchDisplay.IsEdited = value;
			}
		}

		public virtual bool ModEffectPatchEdited
		{
			get
			{
				return ModPatchDisplay.IsEdited;
			}
			set
			{
				ModPatchDisplay.IsEdited = value;
			}
		}

		public virtual bool RvbEffectPatchEdited
		{
			get
			{
				return RvbPatchDisplay.IsEdited;
			}
			set
			{
				RvbPatchDisplay.IsEdited = value;
			}
		}
	}
}
