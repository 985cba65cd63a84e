/*
 * Code-behind for an amplifier front panel with tone knobs, a two-bank voice selector and three
 * effect-type selectors, each type selector driving a cluster of LEDs and a label. User input goes
 * out to the amp through MoveSteppedKnob, MoveFXSteppedKnob and the bank switch handler, which all
 * end in SendValueToAmp. UpdateControls reads values back from the amp and posts the UI changes to
 * the dispatcher. The shared _alternativeBank flag shifts voice numbers by BankModifier and
 * decides whether the modulation and reverb knobs drive their regular or bass clusters. After any
 * bank or voice change, SwitchEffectsIfNeeded must run so that labels, LEDs and effect chains
 * match the voice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using FenvaVo;
using IxvaBex.Interfaces;

namespace IxvaBex.FrontPanel
{
  public partial class GLEMFrontPanel : FrontPanelBase, IFrontPanel
  {
    /// <summary>
    /// Offset between a voice knob step and its voice number in the alternative bank. Voice numbers
    /// below 6 belong to the first bank, and 6 or above to the alternative bank.
    /// </summary>
    private const int BankModifier = 6;
    /// <summary>
    /// Stays null until the CurrentPatch setter runs. Both the setter and ApplyEffectPatch read and
    /// write through it.
    /// </summary>
    private Patch _currentPatch;
    
    /// <summary>
    /// Six-LED voice selector. Its step value is the knob position, not the bank voice number.
    /// </summary>
    private KnobCluster _voiceCluster;
    private LabelledKnobCluster _reverbCluster;
    /// <summary>
    /// Shares knbRvbType, its LEDs and its label with _reverbCluster, and replaces it for bass
    /// voices.
    /// </summary>
    private LabelledKnobCluster _distortionCluster;
    private LabelledKnobCluster _regularModulationCluster;
    /// <summary>
    /// Shares knbModType, its LEDs and its label with _regularModulationCluster, and replaces it
    /// for bass voices.
    /// </summary>
    private LabelledKnobCluster _bassModulationCluster;
    private BitmapImage _classicImage;
    private BitmapImage _alternativeImage;
    /// <summary>
    /// False selects the first (red) bank and true the alternative (green) bank. The conversion
    /// helpers, IsBassVoice and the bank-dependent help texts all read it.
    /// </summary>
    private bool _alternativeBank;

    public GLEMFrontPanel()
    {
      InitializeComponent();
      // SetupControls must run before the Set*WithStepValue calls below, because those calls use
      // the clusters it creates.
      SetupControls();
      SetWhatsThisContent();
      _classicImage = new BitmapImage(new
          Uri(string.Format("/IxvaBex;component/Images/{0}",
          "FrontPanelBackground_GLEM_Classic.png"),
          UriKind.RelativeOrAbsolute));

      _alternativeImage = new BitmapImage(new
          Uri(string.Format("/IxvaBex;component/Images/{0}",
          "FrontPanelBackground_GLEM_alt.png"),
          UriKind.RelativeOrAbsolute));

      // Brings the voice cluster and the effect clusters in line with the knob's initial position.
      SetVoiceForValue(knbVoice.StepValue);
      SetModWithStepValue(knbModType.StepValue);
      SetDlyWithStepValue(knbDlyType.StepValue);
      SetRvbWithStepValue(knbRvbType.StepValue);
      
      bankSwitchButton.LEDColor = LEDButton.enumLEDColor.RED_GREEN;
      bankSwitchButton.MouseLeftButtonUp +=
        new MouseButtonEventHandler(bankSwitchButton_MouseLeftButtonUp);
      bankSwitchButton.WhatsThisContent =
          "Pressing this switch toggles between the Electric Guitar " +
          "and Alternative Instrument Voice banks of your ID:Core BEAM.\r\n\r\n" +
          "The Alternative Instument Voice bank contains Acoustic " +
          "Guitar, Acoustic Simulator and Bass Guitar Voices.";
      bankSwitchButton.On = bankSwitchButton.On;
      // The connection status is updated only once the control is loaded into the visual tree.
      this.Loaded += (sender, e) =>
      {
        UpdateConnectionStatus(sender, e);
      };
    }

    public Patch CurrentPatch
    {
      get { return _currentPatch; }
      // The bank must be chosen before the voice is converted, because ConvertBankVoiceToKnobValue
      // reads _alternativeBank. For example, voice 9 sets the alternative bank, and the knob then
      // shows step 3.
      set
      {
        _currentPatch = value;
        int voiceValue = (int)_currentPatch.Voice;

        SetCorrectBankForVoice(voiceValue);
        SetVoiceForStepValue(ConvertBankVoiceToKnobValue(voiceValue));

        // Called before the three effect type selectors are updated from the patch.
        EffectsManager.Instance.SetEffectVariants(_currentPatch);
        
        SetModWithStepValue((int)_currentPatch.CurrentMod);
        SetDlyWithStepValue((int)_currentPatch.CurrentDly);
        SetRvbWithStepValue((int)_currentPatch.CurrentRvb);

        
        // With interpolation on, the knobs animate toward the patch values. Otherwise they jump to
        // them at once.
        if (App.InterpolateOnPatchChange)
        {
          knbGain.InterpolationTargetValue = _currentPatch.Gain;
          knbVolume.InterpolationTargetValue = _currentPatch.Volume;
          knbBass.InterpolationTargetValue = _currentPatch.Bass;
          knbMiddle.InterpolationTargetValue = _currentPatch.Middle;
          knbTreble.InterpolationTargetValue = _currentPatch.Treble;
          knbISF.InterpolationTargetValue = _currentPatch.ISF;
        }
        else
        {
          knbGain.Value = _currentPatch.Gain;
          knbVolume.Value = _currentPatch.Volume;
          knbBass.Value = _currentPatch.Bass;
          knbMiddle.Value = _currentPatch.Middle;
          knbTreble.Value = _currentPatch.Treble;
          knbISF.Value = _currentPatch.ISF;
        }
        
        // Posting this makes it run after the dispatcher work queued earlier in this setter, such
        // as the bank UI refresh. A loaded patch is then shown as unedited, except in manual mode
        // or for a patch named "NEW PATCH".
        Dispatcher.BeginInvoke(() =>
          {
            if (App.UI.toolbar != null && !App.UI.toolbar.ManualMode && _currentPatch.PatchName != "NEW PATCH")
            {
              App.UI.toolbar.PatchEdited = false;  
            }
          }
        );
      }
    }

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
    /// Takes a raw knob value and lets the cluster work out the step. Effects are then switched
    /// using the resulting step, not the raw value.
    /// </summary>
    private void SetVoiceForValue(int value)
    {
      _voiceCluster.SetKnobValue(value);
      SwitchEffectsIfNeeded(_voiceCluster.StepValue);   
    }

    /// <summary>
    /// Used when the step index is already known, for example from a patch or the amp, after the
    /// bank offset has been removed.
    /// </summary>
    private void SetVoiceForStepValue(int stepValue)
    {
      _voiceCluster.SetKnobStepValue(stepValue);
      SwitchEffectsIfNeeded(stepValue);
    }

    /// <summary>
    /// The step is converted to a bank voice number first, so the same knob position means a
    /// different voice in each bank.
    /// </summary>
    private void SwitchEffectsIfNeeded(int stepValue)
    {
      int bankVoice = ConvertKnobValueToBankVoice(stepValue);

      EffectsManager.Instance.SwitchEffectsIfNeeded(bankVoice);

      // The shared knobs and LEDs get the bass cluster's names, so step 1 on the modulation knob
      // reads ENVELOPE instead of FLANGER. The reverb knob selects distortion types.
      if (IsBassVoice(stepValue))
      {
        ModCluster = _bassModulationCluster;
        RvbCluster = _distortionCluster;
        lblBassEffect.Text = "DISTORTION";
      }
      else
      {
        ModCluster = _regularModulationCluster;
        RvbCluster = _reverbCluster;
        lblBassEffect.Text = "REVERB";
      }

      // Re-applying each cluster's current step refreshes the shared label and LEDs with the name
      // list of the newly chosen cluster.
      ModCluster.SetKnobStepValue(ModCluster.StepValue);
      RvbCluster.SetKnobStepValue(RvbCluster.StepValue);

      // App.UI can still be null while the constructor runs, so the effects chain is updated only
      // when it exists.
      if (App.UI != null)
      {
        App.UI.effectsChain.SwitchEffectsIfNeeded(bankVoice);   
      }
    }

    /// <summary>
    /// The amp receives the bank voice number, not the knob step. In the alternative bank, step 2
    /// is sent as 8.
    /// </summary>
    protected override void MoveSteppedKnob(Knob knobControl, int value)
    {
      SetVoiceForValue(value);
      SendValueToAmp(knobControl, ConvertKnobValueToBankVoice(knobControl.StepValue));
    }

    /// <summary>
    /// The knob is identified by its ControlName string. The value is sent unchanged, because
    /// effect types have no bank offset.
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

    protected override void UpdateControls(object sender, EventArgs e)
    {
      // Each control's value is read from the amp here. The UI update is then posted to the
      // dispatcher with the value captured per control. A control with no amp parameter (the bank
      // switch button keeps LEDButton's default ID) is skipped.
      foreach (IEldarelControl control in Controls)
      {
        if (Amp != null && control.ParameterID < enParameterMessageID.END_PARAMETERS)
        {
          // The ID and the read value are copied into locals so that each queued lambda keeps its
          // own control's values.
          enParameterMessageID parameterID = control.ParameterID;
          int newValue = Amp.GetParameter(parameterID);
          Knob knob = control as Knob;

          Dispatcher.BeginInvoke(() =>
            {
              if (knob != null)
              {
                // The voice knob needs the bank decoded from the amp's voice number. Every other
                // knob takes the value directly.
                if (knob == knbVoice)
                {
                  UpdateVoiceKnob(knob, newValue);
                }
                else
                {
                  UpdateKnob(knob, newValue);
                }
              }
              
              // Runs for every control refreshed here, knob or not.
              SetPatchModifiedIfNeeded(_currentPatch);
            }
          );

        }
      }
    }

    /// <summary>
    /// For the three effect type knobs, the cluster is updated first and then the knob's step is
    /// also set from the same value.
    /// </summary>
    private void UpdateKnob(Knob knob, int newValue)
    {
      if (knob == knbModType)
      {
        SetModWithStepValue(newValue);
      }
      if (knob == knbDlyType)
      {
        SetDlyWithStepValue(newValue);
      }
      if (knob == knbRvbType)
      {
        SetRvbWithStepValue(newValue);
      }
      
      if (knob.IsStepped)
      {
        knob.StepValue = newValue;
      }
      else
      {
        // Non-stepped knobs follow the same interpolation setting as patch loading.
        if (App.InterpolateOnPatchChange)
        {
          knob.InterpolationTargetValue = newValue;
        }
        else
        {
          knob.Value = newValue;  
        }
      }
    }

    /// <summary>
    /// The amp reports a bank voice number. For example, 8 switches to the alternative bank and
    /// puts the knob at step 2.
    /// </summary>
    private void UpdateVoiceKnob(Knob knob, int newValue)
    {
      SetCorrectBankForVoice(newValue);
      int voiceKnobValue = ConvertBankVoiceToKnobValue(newValue);
      SetVoiceForStepValue(voiceKnobValue);
    }

    /// <summary>
    /// The flag is changed, and the UI refresh posted, only when the bank actually changes. Setting
    /// the same bank again does nothing.
    /// </summary>
    private void SetCorrectBankForVoice(int newValue)
    {
      if (newValue < BankModifier && _alternativeBank)
      {
        _alternativeBank = false;
        SetCorrectBankUI();
      }

      if (newValue >= BankModifier && !_alternativeBank)
      {
        _alternativeBank = true;
        SetCorrectBankUI();
      }
    }

    /// <summary>
    /// A mouse release anywhere on the panel clears the pressed state of every control, so a knob
    /// drag ends even if the button is released away from the knob.
    /// </summary>
    private void LayoutRoot_MouseLeftButtonUp(object sender,
        MouseButtonEventArgs e)
    {
      foreach (IEldarelControl control in Controls)
      {
        control.MouseDown = false;
      }
    }

    public override void LayoutRoot_MouseMove(object sender,
        MouseEventArgs e)
    {
      base.LayoutRoot_MouseMove(sender, e);
    }

    /// <summary>
    /// The button's On state becomes the new bank. The voice is then resent, so the same knob
    /// position selects the matching voice in the other bank, for example step 2 becoming 8.
    /// </summary>
    private void bankSwitchButton_MouseLeftButtonUp(object sender,
        MouseButtonEventArgs e)
    {
      _alternativeBank = bankSwitchButton.On;
      SetCorrectBankUI();
      SendValueToAmp(knbVoice, ConvertKnobValueToBankVoice(knbVoice.StepValue));
    }

    private void SetupControls()
    {
      // The order of this list sets the order in which UpdateControls reads and posts each
      // parameter.
      Controls = new List<IEldarelControl>();

      Controls.Add(knbVoice);
      Controls.Add(knbGain);
      Controls.Add(knbVolume);
      Controls.Add(knbBass);
      Controls.Add(knbMiddle);
      Controls.Add(knbTreble);
      Controls.Add(knbISF);
      Controls.Add(bankSwitchButton);
      Controls.Add(knbModType);
      Controls.Add(knbDlyType);
      Controls.Add(knbRvbType);

      // Six LEDs, one for each voice step in a bank.
      List<LED> voiceLEDList =
        new List<LED>() { ledVoice0, ledVoice1, 
        ledVoice2, ledVoice3, ledVoice4, ledVoice5 };

      _voiceCluster = new KnobCluster(knbVoice, voiceLEDList);

      List<LED> modLEDList =
        new List<LED>() { ledModType0, ledModType1, 
        ledModType2, ledModType3 };

      List<string> regularModeTypes =
        new List<string>() { "PHASER", "FLANGER", 
        "CHORUS", "TREMOLO" };

      // The regular and bass modulation clusters share the knob, LEDs and label. They differ only
      // in the name at index 1.
      _regularModulationCluster =
        new LabelledKnobCluster(knbModType, modLEDList, 
        lblModType, regularModeTypes);

      List<string> bassModeTypes =
        new List<string>() { "PHASER", "ENVELOPE", 
        "CHORUS", "TREMOLO" };

      _bassModulationCluster =
        new LabelledKnobCluster(knbModType, modLEDList, 
        lblModType, bassModeTypes);

      // The regular clusters start active. SwitchEffectsIfNeeded swaps them when a bass voice is
      // selected.
      ModCluster = _regularModulationCluster;

      List<LED> dlyLEDList =
        new List<LED>() { ledDlyType0, ledDlyType1, ledDlyType2, 
        ledDlyType3 };

      List<string> dlyTypes =
        new List<string>() { "LINEAR", "ANALOGUE", "TAPE", "MULTI" };

      DlyCluster =
        new LabelledKnobCluster(knbDlyType, dlyLEDList, 
        lblDlyType, dlyTypes);
      
      List<LED> rvbLEDList =
        new List<LED>() { ledRvbType0, ledRvbType1, ledRvbType2, 
        ledRvbType3 };

      List<string> reverbReverbTypes =
        new List<string>() { "ROOM", "HALL", "SPRING", "PLATE" };

      // The reverb and bass distortion clusters also share the knob, LEDs and label, and only
      // their type names differ.
      _reverbCluster =
        new LabelledKnobCluster(knbRvbType, rvbLEDList, 
        lblRvbType, reverbReverbTypes);

      List<string> bassDistortionTypes =
        new List<string>() { "DRIVE", "DIST", "MODERN", "FUZZ" };

      _distortionCluster =
        new LabelledKnobCluster(knbRvbType, rvbLEDList, 
        lblRvbType, bassDistortionTypes);

      RvbCluster = _reverbCluster;

      ModPatchDisplay = new EffectPatchDisplayManager(lblModVariant);
      DlyPatchDisplay = new EffectPatchDisplayManager(lblDlyVariant);
      RvbPatchDisplay = new EffectPatchDisplayManager(lblRvbVariant);
    }

    /// <summary>
    /// Runs on the dispatcher and reads _alternativeBank when it executes, not when it was posted.
    /// </summary>
    private void SetCorrectBankUI()
    {
      Dispatcher.BeginInvoke(() =>
      {
        bankSwitchButton.On = _alternativeBank;
        imgFrontPanel.Source = _alternativeBank ? _alternativeImage
          : _classicImage;

        // The first bank shows red voice LEDs and the alternative bank green, matching the
        // RED/GREEN banks named in the help text.
        LED.enumLEDColor ledColor = _alternativeBank ? LED.enumLEDColor.GREEN
          : LED.enumLEDColor.RED;

        _voiceCluster.SetLEDColor(ledColor);
        SwitchEffectsIfNeeded(_voiceCluster.StepValue);
        // Refreshed here because the modulation and reverb help texts depend on the bank.
        SetWhatsThisContent();
      });
    }

    /// <summary>
    /// Only the voice knob gets the bank offset. Any other knob's value is returned unchanged.
    /// </summary>
    private int HandleVoiceKnobForBank(Knob knobControl, int newValue)
    {
      if (knobControl == knbVoice)
      {
        return ConvertKnobValueToBankVoice(newValue);
      }

      return newValue;
    }

    /// <summary>
    /// This and ConvertBankVoiceToKnobValue undo each other only while the bank flag stays the
    /// same. In the alternative bank, step 3 becomes 9 and back again.
    /// </summary>
    private int ConvertKnobValueToBankVoice(int knobValue)
    {
      return _alternativeBank ? knobValue + BankModifier : knobValue;
    }

    private int ConvertBankVoiceToKnobValue(int bankVoice)
    {
      return _alternativeBank ? bankVoice - BankModifier : bankVoice;
    }

    /// <summary>
    /// In the alternative bank, steps 4 and 5 (voices 10 and 11) count as bass. The first bank
    /// never has bass voices.
    /// </summary>
    private bool IsBassVoice(int stepValue)
    {
      return _alternativeBank && !(stepValue < 4);
    }

    private void SetWhatsThisContent()
    {
      knbVoice.WhatsThisContent =
           "The Voice control changes the preamp voicing and selects " +
           "the instrument type (in combination with the " +
           "Voice Bank switch).\r\n\r\n" +
           "The Electric Guitar Voices (RED bank) range from ultra clean " +
           "to extremely overdriven:\r\n\r\n" +
           "\t\tCLEAN WARM - Very clean, dynamic\r\n" +
           "\t\tCLEAN BRIGHT - ‘Boutique’, will break up when pushed hard\r\n" +
           "\t\tCRUNCH - Classic medium gain overdrive\r\n" +
           "\t\tSUPER CRUNCH - More gain and punch than Crunch\r\n" +
           "\t\tOD 1 - Hot-rodded Master Volume overdrive with medium power amp damping\r\n" +
           "\t\tOD 2 - Mid boosted hot-rod overdrive\r\n\r\n" +
           "Alternative Voices (GREEN bank):\r\n\r\n" +
           "\t\tACOUSTIC 1 - Flat response, perfect for acoustic guitars with active EQ\r\n" +
           "\t\tACOUSTIC 2 - Shaped acoustic sound, ready to record acoustic tone\r\n" +
           "\t\tACOUSTIC SIM 1 - Makes your single coil guitar sound like and acoustic\r\n" +
           "\t\tACOUSTIC SIM 2 - Makes your humbucker guitar sound like and acoustic\r\n" +
           "\t\tBASS 1 - A classic bass tone\r\n" +
           "\t\tBASS 2 - Perfect for modern bass tones\r\n\r\n" +
           "\t\tTone Tip: start with the neck pickup of your guitar when using " +
           "the Acoustic Sim Voices.";
      knbGain.WhatsThisContent =
        "The Gain control adjusts the amount of overdrive or " +
        "distortion. Depending on the Voice selected, low settings " +
        "(counter clockwise) will deliver a clean sound on the edge " +
        "of break-up. As the Gain control is turned clockwise the " +
        "sound will become more overdriven, moving through " +
        "beautiful crunch tones until, at its maximum position, a " +
        "full distorted tone is achieved.";

      knbVolume.WhatsThisContent =
        "This behaves like a valve amp’s master volume control. " +
        "Turning it clockwise increases the volume. High levels of " +
        "volume will introduce the effect of valve power amp distortion " +
        "and compression, depending on the TVP setting you have selected";

      knbBass.WhatsThisContent =
        "The bass control adjusts the amount of low-end frequencies " +
        "in your tone. This amp has an advanced tone shaping circuit " +
        "which allows the tone to be tight and cutting (counter " +
        "clockwise) to warm and thumping (clockwise).";

      knbMiddle.WhatsThisContent =
        "The middle control adjusts the amount of middle (‘mid’) " +
        "frequencies in your tone. The mid frequencies are " +
        "particularly important in setting the amount of ‘body’ your " +
        "tone has. With the middle control set to its minimum position " +
        "(fully counter clockwise) the sound will be aggressive and " +
        "scooped, a tone ideal for aggressive rhythm playing. As the " +
        "middle control is increased (clockwise) the amount of ‘body’ " +
        "is increased, which is more suitable for sustained lead " +
        "guitar tones.";

      knbTreble.WhatsThisContent =
        "The treble control allows exact adjustment of the treble " +
        "frequencies within the sound. At low settings (counter " +
        "clockwise) the sound will be warm and dark in character. As " +
        "the treble control is increased (clockwise) the sound will " +
        "become brighter. At the maximum settings the sound will be " +
        "aggressive and cutting.";

      knbISF.WhatsThisContent =
        "The patented ISF control works in conjunction with the Bass, " +
        "Middle and Treble controls. It allows you to choose the exact " +
        "tonal signature you prefer. Fully counter clockwise has a " +
        "more American characteristic with a tight bottom-end and more " +
        "aggressive middle, and fully clockwise has a British " +
        "characteristic which is more ‘woody’ and less aggressive. " +
        "Unlike conventional ‘contour’ controls and parametric " +
        "equalisation systems, the Bass, Middle and Treble controls " +
        "remain interactive with each other just like in a traditional " +
        "guitar amplifier tone stack. This leads to a very familiar, " +
        "musical response.";

      // The modulation text lists envelope for the alternative bank and flanger otherwise,
      // matching the active cluster's names.
      knbModType.WhatsThisContent = _alternativeBank ?
        "Choose between 4 different studio quality modulation effects: " +
        "each based on an iconic example of its type. Fully " +
        "counter-clockwise the modulation effects will be switched off. " +
        "By rotating the control clockwise you can select between " +
        "phaser, envelope, chorus and tremolo (select a modulation " +
        "effect, then right click on the pedal below for more " +
        "information)." :
        "Choose between 4 different studio quality modulation effects: " +
        "each based on an iconic example of its type. Fully " +
        "counter-clockwise the modulation effects will be switched off. " +
        "By rotating the control clockwise you can select between " +
        "phaser, flanger, chorus and tremolo (select a modulation " +
        "effect, then right click on the pedal below for more " +
        "information).";

      knbDlyType.WhatsThisContent =
        "Choose between 4 different studio quality delay effects: " +
        "each based on a classic example of its type. Fully " +
        "counter-clockwise the delay effects will be switched off. By " +
        "rotating the control clockwise you can select between " +
        "linear, analogue, tape and multi delays (select a delay " +
        "effect, then right click on the pedal below for more " +
        "information).";

      // The alternative bank describes the bass distortion types that _distortionCluster uses on
      // this knob.
      knbRvbType.WhatsThisContent = _alternativeBank ?
        "Choose between 4 different studio quality bass distortion " +
        "effects: each based on a classic example of its type. Fully " +
        "counter-clockwise the distortion effects will be switched off. " +
        "By rotating the control clockwise you can select between " +
        "drive, dist, modern and fuzz distortions (select a distortion " +
        "effect, then right click on the pedal below for more " +
        "information)." :
        "Choose between 4 different studio quality reverb effects: " +
        "each based on a classic example of its type. Fully " +
        "counter-clockwise the reverb effects will be switched off. By " +
        "rotating the control clockwise you can select between " +
        "room, hall, spring and plate reverbs (select a reverb effect, " +
        "then right click on the pedal below for more information).";
    }

    protected override void SetUSBToolTip(string tooltip)
    {
      usbTooltip.Content = tooltip;
    }

    protected override void SetUSBImage(ImageSource image)
    {
      imgUsbPort.Source = image;
    }

    /// <summary>
    /// Writes the effect patch's parameters into _currentPatch, so CurrentPatch must have been set
    /// first.
    /// </summary>
    protected override void ApplyEffectPatch(IEffectPatch effectPatch)
    {
      _currentPatch.ApplyEffectPatchParameters(effectPatch);

    }
  }
}
