/*
 * Shows and edits a shared GlobalSettingsData object for the application and the connected
 * amplifier, and each control change is written straight back into that object. The constructor
 * fills the general controls and then calls RefreshAmpSettingsControls. That call runs
 * RefreshAmpSettingsCore, which loads the amp values, greys the controls when amp settings are
 * disabled, and reveals at most one range-specific panel through SetupIDSeriesOnlyControls,
 * SetupIDCoreOnlyControls or SetupKennetOnlyControls. Audio mode and effects loop changes both go
 * through ApplyAudioRoutingControlsLogic, which enables or greys the four routing check boxes. The
 * settings object is shared by reference with any footcontroller window opened from here, and
 * refreshes are forwarded to the newest such window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using static FenvaVo.Patch;
using FenvaVo.Amp;
using IxvaBex.USB;
using IxvaBex.Logging;
using FenvaVo.Utilities;

namespace IxvaBex
{
    public partial class GlobalSettingsWindow : ChildWindow
    {
        /// <summary>
        /// Settings shared with the caller by reference. Every handler below writes into this
        /// object as soon as its control changes, so this class has no separate apply or cancel
        /// step.
        /// </summary>
        private GlobalSettingsData m_settings = null;
        private Boolean m_bInitialised = false;
        /// <summary>
        /// Set by the effects loop handler at the end of any change made while the loop combo is
        /// visible. Once it is true, any later switch of the loop to off shows the feedback info
        /// label.
        /// </summary>
        private Boolean m_bFxLoopWasOn = false;

        /// <summary>
        /// Newest footcontroller window opened from this window, or null until its button is first
        /// clicked. RefreshAmpSettingsControls passes each refresh on to it.
        /// </summary>
        private KennetFootcontrollerWindow m_wndKennetFootcontroller = null;

        public GlobalSettingsWindow(GlobalSettingsData settings)
        {
            // Events raised while the XAML loads can reach the handlers before the named fields
            // and m_settings are assigned, and the handlers' null checks guard against that.
            InitializeComponent();

            try
            {
                m_settings = settings;

                string strVer = "VERSION " + App.GuiVersionPhase.ToString() + "." + App.GuiVersionMajor.ToString() + "." + App.GuiVersionMinor.ToString();

                if( App.GodMode == true )
                    strVer += "." + App.GuiVersionRevision.ToString();

                lblVersion.Content = strVer;

                // Descriptions run from Record1 through Reamp in enum order.
                // RefreshAmpSettingsCore and the audio mode handler treat the combo index as the
                // enum value, so index 0 is Record1 and the list order must follow the enum.
                List<String> itemSource = Enumeration.GetDescriptionList<GlobalSettingsData.enAudioModes>(GlobalSettingsData.enAudioModes.Record1, GlobalSettingsData.enAudioModes.Reamp);
                cmbAudioMode.ItemsSource = itemSource;

                chkSaveLayout.IsChecked = settings.SaveLayout;
                chkShowWarnings.IsChecked = settings.ShowWarnings;
                chkArangeAudio.IsChecked = settings.AutoArrangeAudio;

                // Model selection is hidden in mass production builds, but RefreshAmpSettingsCore
                // still sets its SelectedIndex on every refresh.
                if (App.IsMassProductionBuild == true)
                {
                    lblModelSelect.Visibility = System.Windows.Visibility.Collapsed;
                    cmbModelSelect.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
            catch ( Exception exception )
            {
                // Any failure while filling the general controls turns amp settings off in the
                // shared object, so the refresh below greys the amp controls instead of loading
                // live values.
                InsiderLogger.Log(exception);
                settings.EnableAmpSettings = false;
            }

            // Runs even after a failure, using whatever EnableAmpSettings now holds.
            RefreshAmpSettingsControls(settings.EnableAmpSettings);

            m_bInitialised = true;

            // The window shows itself, so constructing it is all a caller has to do.
            Show();
        }

        /// <summary>
        /// Reloads the amp controls, and can also be called after construction. A true bEnable
        /// loads live values, and false greys the controls and shows NOT CONNECTED. An exception
        /// from the core refresh or from the footcontroller window is logged, the model label shows
        /// a read failure, and amp settings are switched off in the shared object, with no second
        /// refresh.
        /// </summary>
        public void RefreshAmpSettingsControls(bool bEnable)
        {

            try
            {
                RefreshAmpSettingsCore(bEnable);

                // Only a footcontroller window opened from this window receives the refresh, and
                // only the newest one.
                if (m_wndKennetFootcontroller != null)
                {
                    m_wndKennetFootcontroller.RefreshSettingsControls(bEnable);
                }
            }
            catch( Exception exception )
            {
                InsiderLogger.Log(exception);
                lblAmpModelData.Content = "AMP SETTINGS READ FAILURE";
                m_settings.EnableAmpSettings = false;
            }
        }

        private void RefreshAmpSettingsCore(bool bEnable)
        {
            // One brush object is assigned to every label below and handed to the range helpers.
            // Turning it gray in the disabled branch therefore greys all of those labels together,
            // and it stays white whenever the helpers run.
            SolidColorBrush brush = new SolidColorBrush(Colors.White);

            // Stored values load first, even when amp settings are disabled, so the controls show
            // the stored state before the disabled branch overrides audio mode and the labels.
            cmbNoiseGate.SelectedIndex = m_settings.NoiseGate;
            cmbAudioMode.SelectedIndex = (int)m_settings.AudioMode;
            lblAmpFirmwareData.Content = m_settings.AmpFirmwareVersion;

            if (AmpConnection.Instance.IsFirmwareUpgradeAvailable)
            {
                btnUpdateFirmware.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                btnUpdateFirmware.Visibility = System.Windows.Visibility.Collapsed;
            }
            // model select check
            byte oldModelId = m_settings.ModelSelect;
            // A missing or invalid amp range falls back to range 0 and is combined with the stored
            // model id. The RangeID of the model found here then decides which panel is shown
            // further down.
            int rangeId = 0;
            if( AmpConnection.Instance.CurrentAmpRange != null && AmpConnection.Instance.CurrentAmpRange != Amps.InvalidAmpRange)
                rangeId = AmpConnection.Instance.CurrentAmpRange.RangeID;
            AmpModel newAmp = Amps.LookupAmpModel(rangeId, oldModelId);

            // The index is -1 when the model is not one of the combo's items, which leaves nothing
            // selected. A changed index can raise cmbModelSelect_SelectionChanged, which writes
            // the matching model id back into the settings.
            cmbModelSelect.SelectedIndex = SelectComboBoxIndexByAmpName(newAmp);
            lblAmpModelData.Content = newAmp.ModelName;
            // Off maps to index 0, and every other mode shows as index 1.
            cmbSuperWidestero.SelectedIndex = (m_settings.SuperWidestereo == GlobalSettingsData.enSuperWidestereoMode.Off) ? 0 : 1;


            // Disabled amp settings force audio mode back to Record1 in both the combo and the
            // shared settings, so the stored value matches what the combo shows.
            if (bEnable == false)
            {
                brush.Color = Colors.Gray;
                cmbAudioMode.SelectedIndex = 0;
                m_settings.AudioMode = GlobalSettingsData.enAudioModes.Record1;
                lblAmpModelData.Content = "NOT CONNECTED";
                lblAmpFirmwareData.Content = "NOT CONNECTED";
            }
            lblNoiseGate.Foreground = brush;
            cmbNoiseGate.IsEnabled = bEnable;
            lblAudioMode.Foreground = brush;
            cmbAudioMode.IsEnabled = bEnable;
            lblAmpFirmwareLabel.Foreground = brush;
            lblAmpFirmwareData.Foreground = brush;
            lblFeedbackLoopInfo.Foreground = brush;
            lblSuperWideStereo.Foreground = brush;
            cmbSuperWidestero.IsEnabled = bEnable;


            // Routing check boxes get their mode-dependent state here only while an amp is
            // connected. Any non-zero effects loop byte counts as the loop being on.
            if (AmpConnection.Instance.AmpConnected)
            {
                ApplyAudioRoutingControlsLogic(Convert.ToBoolean(m_settings.EffectsLoop), m_settings.AudioMode == GlobalSettingsData.enAudioModes.Reamp);
            }

            // Save layout is greyed when isolated storage is missing, and its click handler then
            // undoes any toggle.
            if (App.CheckIfIsolatedStorageAvailable() == false)
            {
                chkSaveLayout.Foreground = new SolidColorBrush(Colors.Gray);
            }


            // hide Id amp controls... these only get shown if bEnable and id amp is connected.
            IdSeriesSettingsPanel.Visibility    = System.Windows.Visibility.Collapsed;
            IdCoreSettingsPanel.Visibility      = System.Windows.Visibility.Collapsed;
            KennetSettingsPanel.Visibility      = System.Windows.Visibility.Collapsed;


            // The panel is chosen by the looked-up model's range. ID Series has one panel, ID Core
            // and GLEM share another, and Kennet has its own. Any other range, or disabled
            // settings, leaves all three collapsed.
            if (bEnable == true)
            {
                if( newAmp.RangeID == Amps.IDSeries.RangeID)
                {
                    SetupIDSeriesOnlyControls(bEnable, brush, newAmp);
                }
                else if( newAmp.RangeID == Amps.IDCore.RangeID || newAmp.RangeID == Amps.GLEMRange.RangeID)
                {
                    SetupIDCoreOnlyControls(bEnable, brush, newAmp);
                }
                else if( newAmp.RangeID == Amps.Kennet.RangeID )
                {
                    SetupKennetOnlyControls(bEnable, brush, newAmp);
                }
            }
        }

        /// <summary>
        /// Shows and fills the ID Series panel: MIDI channel, effects loop and the four routing
        /// check boxes. Each routing setting is a byte in which any non-zero value means checked.
        /// Demo mode locks the effects loop combo and shows its warning, and ID15 and ID30 models
        /// hide both the effects loop and MIDI rows.
        /// </summary>
        private void SetupIDSeriesOnlyControls(bool bEnable, SolidColorBrush brush, AmpModel amp)
        {
            IdSeriesSettingsPanel.Visibility    = System.Windows.Visibility.Visible;

            // midi channel
            cmbMidiChannel.SelectedIndex = m_settings.MidiChannel;
            // A changed index raises the effects loop handler. That handler also re-applies
            // routing and may set m_bFxLoopWasOn, all before the check marks below are restored.
            cmbEffectsLoop.SelectedIndex = (int)m_settings.EffectsLoop;

            chkLineInToEmulated.IsChecked = Convert.ToBoolean(m_settings.LineInToEmulated);
            chkLineInToPowerAmp.IsChecked = Convert.ToBoolean(m_settings.LineInToPowerAmp);
            chkUsbInToEmulated.IsChecked = Convert.ToBoolean(m_settings.UsbInToEmulated);
            chkUsbInToPowerAmp.IsChecked = Convert.ToBoolean(m_settings.UsbInToPowerAmp);

            lblMidiChannel.Foreground = brush;
            cmbMidiChannel.IsEnabled = bEnable;

            chkLineInToEmulated.IsEnabled = bEnable;
            chkLineInToPowerAmp.Foreground = brush;
            chkLineInToPowerAmp.IsEnabled = bEnable;

            chkLineInToEmulated.Foreground = brush;

            chkUsbInToEmulated.IsEnabled = bEnable;
            chkUsbInToPowerAmp.Foreground = brush;
            chkUsbInToPowerAmp.IsEnabled = bEnable;

            chkUsbInToEmulated.Foreground = brush;

            lblModelSelect.Foreground = brush;
            cmbModelSelect.IsEnabled = bEnable;
            lblAmpModelLabel.Foreground = brush;
            lblAmpModelData.Foreground = brush;

            if ( m_settings.DemoMode == true)
            {
                cmbEffectsLoop.IsEnabled = false;
                lblEffectsLoop.Foreground = new SolidColorBrush(Colors.Gray);
                lblEffectsLoopWarning.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                cmbEffectsLoop.IsEnabled = bEnable;
                lblEffectsLoop.Foreground = brush;

                lblEffectsLoopWarning.Visibility = System.Windows.Visibility.Collapsed;
            }


           // 15W / 30W combo amps don't support effects loop setting , midi channel settings
            if (amp.ModelID == Amps.ID15.ModelID || amp.ModelID == Amps.ID30.ModelID)
            {
                lblEffectsLoop.Visibility             = System.Windows.Visibility.Collapsed;
                cmbEffectsLoop.Visibility             = System.Windows.Visibility.Collapsed;
                lblEffectsLoopWarning.Visibility    = System.Windows.Visibility.Collapsed;
                lblMidiChannel.Visibility           = System.Windows.Visibility.Collapsed;
                cmbMidiChannel.Visibility           = System.Windows.Visibility.Collapsed;
            }
            else
            {
                // The effects loop warning is left as the demo mode branch above set it, so demo
                // mode still shows it on larger models.
                lblEffectsLoop.Visibility           = System.Windows.Visibility.Visible;
                cmbEffectsLoop.Visibility           = System.Windows.Visibility.Visible;
                lblMidiChannel.Visibility           = System.Windows.Visibility.Visible;
                cmbMidiChannel.Visibility           = System.Windows.Visibility.Visible;
            }

        }

        /// <summary>
        /// Shows the ID Core panel, which is also used for the GLEM range, and loads the speaker
        /// mute state. IDCore10 stops after hiding the foot controller panel. Other models rebuild
        /// both patch lists to the model's slot count and restore the stored patches and footswitch
        /// mode.
        /// </summary>
        private void SetupIDCoreOnlyControls(bool bEnable, SolidColorBrush brush, AmpModel amp)
        {
            IdCoreSettingsPanel.Visibility = System.Windows.Visibility.Visible;
            chkSpeakerMute.IsChecked = m_settings.SpeakerMute;
            

            //  hide pedals panel on amps that don't support the feature!
            if( amp == Amps.IDCore10)
            {
                FootControllerPanel.Visibility = System.Windows.Visibility.Collapsed;
                return;
            }

            // get current footswitch Patch A and B and footswitch modes

            byte byStoredPatchA = m_settings.FootswitchPatchA;
            byte byStoredPatchB = m_settings.FootswitchPatchB;

            // The stored patches were copied above first, because clearing a combo's items can
            // raise SelectionChanged. That handler would then write SelectedIndex -1 plus 1, which
            // is 0, into the settings.
            SetupFootControllerPatchList(amp, cmbFootswitchPatchA.Items);
            SetupFootControllerPatchList(amp, cmbFootswitchPatchB.Items);

            FootControllerPanel.Visibility = System.Windows.Visibility.Visible;
            // The footswitch mode enum value is used directly as the combo index.
            cmbFootswitchMode.SelectedIndex = (Int32)m_settings.FootswitchMode;
            SetCorrectFootswitchItem(cmbFootswitchPatchA, byStoredPatchA);
            SetCorrectFootswitchItem(cmbFootswitchPatchB, byStoredPatchB);
        }

        /// <summary>
        /// Only makes the Kennet panel visible. Its detailed settings are edited in the
        /// footcontroller window that the panel's button opens.
        /// </summary>
        private void SetupKennetOnlyControls(bool bEnable, SolidColorBrush brush, AmpModel amp)
        {
            this.KennetSettingsPanel.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Adds one entry per storage slot, labelled with the description of Voices value 0, 1, 2
        /// and so on. A model with 0 slots leaves the list empty.
        /// </summary>
        private void SetupFootControllerPatchList(AmpModel amp, ItemCollection items)
        {
            items.Clear();

            for (Int32 i = 0; i < amp.PatchStorageSlots; i++)
            {
                items.Add(FenvaVo.Utilities.Enumeration.GetDescription((Voices)i));
            }
        }

        /// <summary>
        /// Converts a 1-based stored patch number into a 0-based combo index and falls back to the
        /// first item when the result is out of range. Example: stored 3 selects index 2, while
        /// stored 0 gives -1 and selects index 0, as does any number above the item count.
        /// </summary>
        private void SetCorrectFootswitchItem(ComboBox combo, Int32 storedIndex)
        {
            Int32 actualIndex = storedIndex - 1;

            if (actualIndex < 0 || actualIndex >= combo.Items.Count())
            {
                actualIndex = 0;
            }

            combo.SelectedIndex = actualIndex;
        }

        // content handling
        #region Event Handlers


        private void ApplyAudioRoutingControlsLogic( bool bFxLoopOn, bool bReampingMode )
        {
            // Only the enabled state and text colour change here, never the check marks. Reamp
            // mode overrides the loop and greys all four boxes. With the loop on, only USB in to
            // power amp stays usable, and otherwise all four are enabled in white.
            if (bReampingMode)
            {
                chkLineInToEmulated.IsEnabled = false;
                chkLineInToEmulated.Foreground = new SolidColorBrush(Colors.Gray);
                chkLineInToPowerAmp.IsEnabled = false;
                chkLineInToPowerAmp.Foreground = new SolidColorBrush(Colors.Gray);
                chkUsbInToEmulated.IsEnabled = false;
                chkUsbInToEmulated.Foreground = new SolidColorBrush(Colors.Gray);
                chkUsbInToPowerAmp.IsEnabled = false;
                chkUsbInToPowerAmp.Foreground = new SolidColorBrush(Colors.Gray);
            }
            else
            {
                if (bFxLoopOn)
                {
                    chkLineInToEmulated.IsEnabled = false;
                    chkLineInToEmulated.Foreground = new SolidColorBrush(Colors.Gray);
                    chkLineInToPowerAmp.IsEnabled = false;
                    chkLineInToPowerAmp.Foreground = new SolidColorBrush(Colors.Gray);
                    chkUsbInToEmulated.IsEnabled = false;
                    chkUsbInToEmulated.Foreground = new SolidColorBrush(Colors.Gray);
                    chkUsbInToPowerAmp.IsEnabled = true;
                    chkUsbInToPowerAmp.Foreground = new SolidColorBrush(Colors.White);
                }
                else
                {
                    chkLineInToEmulated.IsEnabled = true;
                    chkLineInToEmulated.Foreground = new SolidColorBrush(Colors.White);
                    chkLineInToPowerAmp.IsEnabled = true;
                    chkLineInToPowerAmp.Foreground = new SolidColorBrush(Colors.White);
                    chkUsbInToEmulated.IsEnabled = true;
                    chkUsbInToEmulated.Foreground = new SolidColorBrush(Colors.White);
                    chkUsbInToPowerAmp.IsEnabled = true;
                    chkUsbInToPowerAmp.Foreground = new SolidColorBrush(Colors.White);
                }
            }
        }
        #region UIHandlers

        /// <summary>
        /// Marks right clicks inside the window as handled, so the event does not route further up
        /// the element tree.
        /// </summary>
        private void LayoutRoot_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// When storage is unavailable, the click is undone by flipping IsChecked back, and a
        /// message window explains how to enable storage. Its wording depends on whether the
        /// platform reports macOS.
        /// </summary>
        private void chkSaveLayout_Click(object sender, RoutedEventArgs e)
        {
            if (chkSaveLayout != null)
            {
                if (App.IsolatedStorageAvailable)
                {
                    m_settings.SaveLayout = chkSaveLayout.IsChecked.Value;
                }
                else
                {
                    chkSaveLayout.IsChecked = !chkSaveLayout.IsChecked;

                    if (Environment.OSVersion.Platform == PlatformID.MacOSX)
                    {
                        MessageWindow msg = new MessageWindow("This feature is currently disabled as your installation of Microsoft® Silverlight® has Application Storage disabled.\r\n\r\nApplication Storage allows Eldarel INSIDER to save your screen layout and settings on closing, and restore them the next time Eldarel INSIDER is launched.\r\n\r\nTo enable Application Storage and use this feature, open 'Microsoft Silverlight' from your Applications folder, click on the 'Application Storage' tab then click to select the 'Enable Application Storage' check box.", "Silverlight® Application Storage Disabled", MessageBoxButton.OK);
                    }
                    else
                    {
                        MessageWindow msg = new MessageWindow("This feature is currently disabled as your installation of Microsoft® Silverlight® has Application Storage disabled.\r\n\r\nApplication Storage allows Eldarel INSIDER to save your screen layout and settings on closing, and restore them the next time Eldarel INSIDER is launched.\r\n\r\nTo enable Application Storage and use this feature, open 'Microsoft Silverlight' from the Start Menu, click on the 'Application Storage' tab then click to select the 'Enable Application Storage' check box.", "Silverlight® Application Storage Disabled", MessageBoxButton.OK);
                    }
                }
            }
        }

        private void chkShowWarnings_Click(object sender, RoutedEventArgs e)
        {
            if (chkShowWarnings != null)
            {
                m_settings.ShowWarnings = chkShowWarnings.IsChecked.Value;
            }
        }

        private void chkArangeAudio_Click(object sender, RoutedEventArgs e)
        {
            if (chkArangeAudio != null)
            {
                m_settings.AutoArrangeAudio = chkArangeAudio.IsChecked.Value;
            }
        }

        private void cmbNoiseGate_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cmbNoiseGate != null)
            {
                // The selected option's index is stored as the noise gate byte, the same value
                // RefreshAmpSettingsCore uses to select it again.
                m_settings.NoiseGate = Convert.ToByte(cmbNoiseGate.SelectedIndex);
            }
        }

        private void cmbMidiChannel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cmbMidiChannel != null)
            {
                // The index is stored unchanged as the MIDI channel, and SetupIDSeriesOnlyControls
                // selects it back the same way.
                m_settings.MidiChannel = cmbMidiChannel.SelectedIndex;
            }
        }

        /// <summary>
        /// Stores the mode as the enum value with the same index. It then re-applies routing using
        /// the effects loop value already stored, so choosing Reamp greys all routing boxes at
        /// once.
        /// </summary>
        private void cmbAudioMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cmbAudioMode != null)
            {
                m_settings.AudioMode = (GlobalSettingsData.enAudioModes)cmbAudioMode.SelectedIndex;
            }

            ApplyAudioRoutingControlsLogic(Convert.ToBoolean(m_settings.EffectsLoop), m_settings.AudioMode == GlobalSettingsData.enAudioModes.Reamp);

        }

        private void btnUpdateFirmware_Click(object sender, RoutedEventArgs e)
        {
            // The manual check flag is set before the handshake restarts, so it is already in
            // place when the handshake begins.
            App.ManualFirmwareCheck = true;
            AmpConnection.Instance.SendStartupHandshakeUntilSuccessful();
            
        }

        private void cmbModelSelect_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cmbModelSelect != null)
            {
                // override the model setting for this amp
                AmpModel newAmp = null;

                // Index to model: 0 is ID60, 1 is ID60H, 2 is ID100 and 3 is ID260. Any other
                // index, including -1 for no selection, leaves the stored model and label
                // unchanged.
                switch (cmbModelSelect.SelectedIndex)
                {
                    case 0:
                        {
                            newAmp = Amps.ID60;
                        }
                        break;

                    case 1:
                        {
                            newAmp = Amps.ID60H;
                        }
                        break;

                    case 2:
                        {
                            newAmp = Amps.ID100;
                        }
                        break;

                    case 3:
                        {
                            newAmp = Amps.ID260;
                        }
                        break;

                }

                if (newAmp != null)
                {
                    m_settings.ModelSelect = newAmp.ModelID;
                    lblAmpModelData.Content = newAmp.ModelName;
                }
            }

        }

        private void cmbEffectsLoop_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cmbEffectsLoop != null)
            {
                // Index 1 means the loop is on. The raw index is also what gets stored as the
                // effects loop byte.
                Boolean bLoopOn = cmbEffectsLoop.SelectedIndex == 1;

                // show fx loop info label on opening settings window if fx loop was previously on.
                if (!bLoopOn && cmbEffectsLoop.Visibility == System.Windows.Visibility.Visible)
                {
                    // The flag is still false on the first handled change while the combo is
                    // visible, so that change never shows the label. Any later switch to off does
                    // show it.
                    if (m_bFxLoopWasOn)
                    {
                        lblFeedbackLoopInfo.Visibility = System.Windows.Visibility.Visible;
                    }

                    // Turning the loop off also clears the line in to emulated check mark on
                    // screen.
                    if( chkLineInToEmulated.IsChecked == true)
                        chkLineInToEmulated.IsChecked = false;
                }
                else
                {
                    lblFeedbackLoopInfo.Visibility = System.Windows.Visibility.Collapsed;
                }


                // Uses the new selection rather than the stored byte, because the byte is only
                // updated on the next line.
                ApplyAudioRoutingControlsLogic(bLoopOn, m_settings.AudioMode == GlobalSettingsData.enAudioModes.Reamp);

                m_settings.EffectsLoop = Convert.ToByte(cmbEffectsLoop.SelectedIndex);

                if (cmbEffectsLoop.Visibility == System.Windows.Visibility.Visible)
                {
                    m_bFxLoopWasOn = true;
                }
            }
        }

        private void chkLineInToEmulated_Click(object sender, RoutedEventArgs e)
        {
            // Checking this box hides the feedback info label that switching the loop off can
            // show. Unchecking it leaves the label as it is.
            if( chkLineInToEmulated != null )
            {
                // Convert.ToByte maps true to 1, and false or a null state to 0.
                m_settings.LineInToEmulated = Convert.ToByte(chkLineInToEmulated.IsChecked);

                if(m_settings.LineInToEmulated == 1)
                {
                    lblFeedbackLoopInfo.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
        }

        private void chkLineInToPowerAmp_Click(object sender, RoutedEventArgs e)
        {
            if( chkLineInToPowerAmp != null )
            {
                m_settings.LineInToPowerAmp = Convert.ToByte(chkLineInToPowerAmp.IsChecked);
            }
        }

        private void chkUsbInToEmulated_Click(object sender, RoutedEventArgs e)
        {
            if( chkUsbInToEmulated != null )
            {
                m_settings.UsbInToEmulated = Convert.ToByte(chkUsbInToEmulated.IsChecked);
            }
        }

        private void chkUsbInToPowerAmp_Click(object sender, RoutedEventArgs e)
        {
            if( chkUsbInToPowerAmp != null )
            {
                m_settings.UsbInToPowerAmp = Convert.ToByte(chkUsbInToPowerAmp.IsChecked);
            }
        }

 

        /// <summary>
        /// Each help item builds an information window with fixed text and a title and does not
        /// keep the instance. The items below follow the same pattern.
        /// </summary>
        private void menuMidiWhatsThis_Click(object sender, RoutedEventArgs e)
        {
            EducationalInfoWindow window = new EducationalInfoWindow("ID:Series amplifiers are able to recall patches via MIDI Program Change messages and to dynamically modify amplifier values via MIDI Control Change messages.\r\n\r\nTo set-up MIDI control, simply connect your MIDI controller’s MIDI Out socket to the MIDI In socket on the rear of the amplifier. From new, or after a Factory Reset, the amplifier is set to OMNI mode and responds to MIDI messages on all MIDI channels.\r\n\r\nYou may wish to set the amplifier to respond to MIDI messages on just a single MIDI channel - use this control to specify which of the 16 MIDI channels to use, or to return the amplifier to OMNI mode.", "MIDI CHANNEL", MessageBoxButton.OK);
        }

        private void menuTuningModeWhatsThis_Click(object sender, RoutedEventArgs e)
        {
            EducationalInfoWindow window = new EducationalInfoWindow("TUNING MODE", "TUNING MODE", MessageBoxButton.OK);
        }

        private void menuFrontPanelTuningWhatsThis_Click(object sender, RoutedEventArgs e)
        {
            EducationalInfoWindow window = new EducationalInfoWindow("FRONT PANEL TUNING", "FRONT PANEL TUNING", MessageBoxButton.OK);
        }

        private void menuAudioModeWhatsThis_Click(object sender, RoutedEventArgs e)
        {
            EducationalInfoWindow window = new EducationalInfoWindow("Controls the behaviour of the USB audio. By default, ID:Series amplifiers stream stereo emulated audio over USB to a PC or Mac, but are also capable of REAMPING previously recorded guitar sounds.\r\n\r\nSetting the AUDIO MODE to MONO EMULATED / CLEAN RECORDING will change the USB audio to output the emulated amplifier sound on one channel and a clean guitar sound on the other channel. This clean guitar sound can be recorded using your favourite audio software on PC or Mac and used later for REAMPING.\r\n\r\nSetting the AUDIO MODE to REAMPING will reconfigure the USB audio to allow you to send a clean guitar signal via USB out from your PC or Mac and receive an emulated amplifier sound back in to your computer. The returned audio will have been emulated by the amplifier.", "AUDIO MODE", MessageBoxButton.OK);
        }

        private void menuEffectsLoopWhatsThis_Click(object sender, RoutedEventArgs e)
        {
            EducationalInfoWindow window = new EducationalInfoWindow("Many guitarists prefer to run their favourite time- and modulation-based effects in an effects loop (where the effects are placed after the preamp tone-shaping and distortion).  We’ve given you exactly that option and set up the ID:60TVP/-H, ID:260TVP and ID:100TVP so that the EMULATED OUTPUT and MP3/LINE INPUT sockets can be transformed into PREAMP OUTPUT (for sending a signal to your effects processor) and POWER AMP INPUT (for returning the effected signal to your amp).\r\n\r\nSwitching on the Effects Loop via INSIDER means that in addition to using the studio quality effects within your amp, you can place your own external effects and stomp boxes ‘in the loop’ for a different sonic result. When the Effects Loop is activated, you may still use the USB audio interface as a line in/out.\r\n\r\nNOTE: Ensure that either of the Effects Loop jack cables are disconnected from the rear of your amplifier before switching this setting OFF to ensure that feedback is not produced.", "EFFECTS LOOP", MessageBoxButton.OK);
        }

        private void menuModelSelectWhatsThis_Click(object sender, RoutedEventArgs e)
        {
            EducationalInfoWindow window = new EducationalInfoWindow("The products that you have received have not been set up to behave as a specific model. This means that each unit does not know if it is a 100W head or a 60W combo etc. It is important to set each amplifier that you are using to the correct model, so that you get the best possible sound from the amplifier.", "DISTRIBUTOR ONLY:: MODEL SELECT", MessageBoxButton.OK);
        }

        private void menuNoiseGateWhatsThis_Click(object sender, RoutedEventArgs e)
        {
            EducationalInfoWindow window = new EducationalInfoWindow("A selectable noise gate that operates on Voices OD1 and OD2.  When engaged, the noise gate attenuates your amp’s output when your guitar signal falls below a pre-defined level.  This allows you to achieve high gain distorted tones whilst eliminating  the ‘background noise’ that can occur between notes.\r\n\r\nThe noise gate’s state is a universal setting, selected via INSIDER. When engaged it will affect all patches that use the OD1 or OD2 Voice.", "NOISE GATE", MessageBoxButton.OK);
        }

        private void menuLineInToEmulatedWhatsThis_Click(object sender, RoutedEventArgs e)
        {
            EducationalInfoWindow window = new EducationalInfoWindow("Controls whether an audio signal into the MP3/Line In socket is mixed to the emulated audio output. This is useful for controlling your audio mix whilst recording.", "MP3/LINE IN ROUTING", MessageBoxButton.OK);
        }

        private void menuLineInToPowerAmpWhatsThis_Click(object sender, RoutedEventArgs e)
        {
            EducationalInfoWindow window = new EducationalInfoWindow("Controls whether an audio signal into the MP3/Line In socket is mixed to the output of a connected speaker/cabinet. This is useful for controlling your audio mix whilst recording.", "MP3/LINE IN ROUTING", MessageBoxButton.OK);
        }

        private void menuUsbInToEmulatedWhatsThis_Click(object sender, RoutedEventArgs e)
        {
            EducationalInfoWindow window = new EducationalInfoWindow("Controls whether an audio signal from the USB input is mixed to the emulated audio output. This is useful for controlling your audio mix whilst recording.", "USB AUDIO IN ROUTING", MessageBoxButton.OK);
        }

        private void menuUsbInToPowerAmpWhatsThis_Click(object sender, RoutedEventArgs e)
        {
            EducationalInfoWindow window = new EducationalInfoWindow("Controls whether an audio signal from the USB input is mixed to the output of a connected speaker/cabinet. This is useful for controlling your audio mix whilst recording.", "USB AUDIO IN ROUTING", MessageBoxButton.OK);
        }

        private void menuUpdateFirmwareButton_Click(object sender, RoutedEventArgs e)
        {
            EducationalInfoWindow window = new EducationalInfoWindow("A newer version of firmware has been detected for your amplifier. Click this button to update your amplifier. Alternatively, you can launch INSIDER with your amplifier powered on and connected to your computer via USB to check for firmware updates.", "UPDATE FIRMWARE", MessageBoxButton.OK);
        }

        private void menuSpeakerMuteWhatsThis_Click(object sender, RoutedEventArgs e)
        {
            EducationalInfoWindow window = new EducationalInfoWindow("Mutes all sound coming from the amp speaker. This is useful when recording from the USB connection.", "SPEAKER MUTE", MessageBoxButton.OK);
        }
        
        #endregion


        // Silverlight wk-around for setting value of selected index to particular (matching) value.
        private Int32 SelectComboBoxIndexByAmpName(AmpModel amp)
        {
            // Items are compared with == as objects, so a match needs the very same model
            // instance. With no match the result is null, and IndexOf then returns -1.
            var selectedItem = cmbModelSelect.Items.FirstOrDefault(item => item == amp);

            return cmbModelSelect.Items.IndexOf(selectedItem);
        }

        private void ChildWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // On macOS, the window swaps to the Mac style taken from application resources once it
            // has loaded.
            if (Environment.OSVersion.Platform == PlatformID.MacOSX)
            {
                this.Style = (System.Windows.Style)Application.Current.Resources["ChildWindowStyleMac"];
            }
        }

        private void cmbSuperWidestero_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (m_settings != null)
            {
                // Index 0 is Off, and any other index, including -1, is On.
                m_settings.SuperWidestereo = (cmbSuperWidestero.SelectedIndex == 0) ? GlobalSettingsData.enSuperWidestereoMode.Off : GlobalSettingsData.enSuperWidestereoMode.On;
            }
        }

        private void cmbFootswitchMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (m_settings != null)
            {
                // The index is cast straight to the mode enum, matching how
                // SetupIDCoreOnlyControls selects it.
                m_settings.FootswitchMode = (GlobalSettingsData.enFootswitchMode)this.cmbFootswitchMode.SelectedIndex;
            }
        }

        private void cmbFootswitchPatchA_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (m_settings != null)
            {
                // Stored patch numbers are 1-based: index 0 saves 1, and an empty selection (-1)
                // saves 0.
                m_settings.FootswitchPatchA = (Byte)(this.cmbFootswitchPatchA.SelectedIndex + 1);
            }
        }

        private void cmbFootswitchPatchB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (m_settings != null)
            {
                // Same 1-based mapping as patch A, and it is read back through
                // SetCorrectFootswitchItem.
                m_settings.FootswitchPatchB = (Byte)(this.cmbFootswitchPatchB.SelectedIndex + 1);
            }
        }

        private void chkSpeakerMute_Click(object sender, RoutedEventArgs e)
        {
            if (m_settings != null)
            {
                // An indeterminate or null state counts as unmuted.
                m_settings.SpeakerMute = (this.chkSpeakerMute.IsChecked.HasValue) ? this.chkSpeakerMute.IsChecked.Value : false;
            }
        }



        #endregion

        private void btnKennetFootcontrollers_Click(object sender, RoutedEventArgs e)
        {
            // Each click opens a new window over the same settings object and replaces this
            // reference, so later refreshes reach only the newest window.
            this.m_wndKennetFootcontroller = new KennetFootcontrollerWindow(this.m_settings);
        }

        private void menuKennetFootcontrollersButton_Click(object sender, RoutedEventArgs e)
        {
            EducationalInfoWindow window = new EducationalInfoWindow("Click this button to customise the functions of your optional FS-12 5-button footcontroller, and its extended switching options when used together with your included FS-13 2-button footcontroller.", "FOOTCONTROLLER SETTINGS", MessageBoxButton.OK);
        }
    }
}
