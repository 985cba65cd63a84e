/*
 * Holds the application-wide amp settings in a lazily created singleton and forwards most changes
 * to the connected amp through AmpConnection, as setting or audio-control messages. Most setters
 * store the value and send it only while SendMessagesToAmp is true, so callers can clear that flag
 * to load values without echoing them back. The constructor subscribes to the connection's
 * connected-changed event and mirrors it into EnableAmpSettings. Turning that off sends the
 * routing back to the first recording mode. For Kennet amps, two packed bytes, one per footswitch,
 * are kept in step with four per-button modes, one mode per nibble.
 */
using System;
using System.Windows.Media.Animation;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

using IxvaBex.Interfaces;
using IxvaBex.USB;
using FenvaVo;
using DescriptionAttribute = FenvaVo.Utilities.DescriptionAttribute;

namespace IxvaBex
{
    #region Global Settings

    public class GlobalSettingsData
    {
        #region Enumerations

        public enum enAmpTunings
        {
            [Description("E STANDARD (E-A-D-G-B-E)")]E_Standard,

            [Description("END")] END_AMP_TUNINGS
        }

        /// <summary>
        /// AudioMode sends the member's ordinal as the routing value: Record1 is 0, Record2 is 1
        /// and Reamp is 2.
        /// </summary>
        public enum enAudioModes
        {
            [Description("STEREO EMULATED RECORDING")]Record1,

            [Description("MONO EMULATED / CLEAN RECORDING")]Record2,

            [Description("REAMPING")]Reamp,

            [Description("END")]END_AUDIO_MODES
        }

        public enum enCabinetSizes
        {
            Cab_4x12,
            Cab_1x12
        }

        public enum enFootswitchMode
        {
            Default,
            Optional
        }

        /// <summary>
        /// The button setters pack a member's ordinal into one nibble of a footswitch byte, for
        /// example ModOnOff 0, DlyOnOff 1 and Looper 9.
        /// </summary>
        public enum enKennetFootcontrollerData : byte
        {
            [Description("MODULATION ON/OFF")]ModOnOff,

            [Description("DELAY ON/OFF")]DlyOnOff,

            [Description("REVERB ON/OFF")]RevOnOff,

            [Description("ALL EFFECTS ON/OFF")]AllFxOnOff,

            [Description("MODULATION TAP TEMPO")]ModTap,

            [Description("DELAY TAP TEMPO")]DlyTap,

            [Description("SUPER WIDE STEREO ON/OFF")]SWSOnOff,

            [Description("OD NOISE GATE ON/OFF")]NoiseGateOnOff,

            [Description("EFFECTS LOOP IN/OUT")]EffectsLoopOnOff,

            [Description("LOOPER MODE")] Looper,

            END_KENNET_FOOTCONTROLLER_DATA
        }

        /// <summary>
        /// MicAngle, MicPosition, MicType, CabinetSize and SpeakerType send the ordinals of these
        /// enums, so reordering members changes what the amp receives.
        /// </summary>
        public enum enMicAngles
        {
            Perpendicular_90_Degrees,
            Diagonal_45_Degrees,
            Parallel_0_Degrees
        }

        public enum enMicPositions
        {
            Cone_Centre,
            Cone_Middle,
            Cone_Edge
        }

        public enum enMicTypes
        {
            Dynamic,
            Condenser
        }

        public enum enSpeakerTypes
        {
            Aggressive,
            Mellow
        }

        /// <summary>
        /// The amp's speaker mute setting: Mute is the 1 that SpeakerMute sends when muted.
        /// </summary>
        public enum enSpeakerMode
        {
            Mute = 1
        }

        /// <summary>
        /// SuperWidestereo sends the member's number, 25 or 100, unchanged to three effect
        /// settings.
        /// </summary>
        public enum enSuperWidestereoMode
        {
            Off = 25,
            On = 100
        }

        public enum enTuningModes
        {
            Silent
        }

        #endregion

        #region Private Data

        /// <summary>
        /// Runs once, inside the Instance lock. Each default below equals the value its field
        /// already starts with, so the change guards skip them and none of these assignments sends
        /// a message. Only ShowWarnings and AutoArrangeAudio actually change, and neither of them
        /// sends anything.
        /// </summary>
        private GlobalSettingsData()
        {
            // SET DEFAULT VALUES

            m_ampConnection = AmpConnection.Instance;
            // From now on every connect or disconnect reported by the connection updates
            // EnableAmpSettings.
            m_ampConnection.AmpConnectedChanged += new EventHandler(m_ampConnection_AmpConnectedChanged);

            SendMessagesToAmp = true;
            
            MicAngle = enMicAngles.Perpendicular_90_Degrees;
            MicPosition = enMicPositions.Cone_Centre;
            MicType = enMicTypes.Dynamic;
            CabinetSize = enCabinetSizes.Cab_4x12;
            SpeakerType = enSpeakerTypes.Aggressive;
            DelayTailsSpillover = 2;
            MidiChannel = 16;
            AudioMode = enAudioModes.Record1;
            LineInToEmulated = 0;
            LineInToPowerAmp = 0;
            UsbInToEmulated = 0;
            UsbInToPowerAmp = 0;
            AmpTuning = enAmpTunings.E_Standard;
            TuningMode = enTuningModes.Silent;

            EnableAmpSettings = false;

            SaveLayout = false;
            ShowWarnings = true;
            AutoArrangeAudio = true;
            // Reads the current connection state once at construction. If the amp is already
            // connected, EnableAmpSettings becomes true. Otherwise it stays false, nothing changes
            // and no routing message goes out.
            m_ampConnection_AmpConnectedChanged(this, null);
        }

        void m_ampConnection_AmpConnectedChanged(object sender, EventArgs e)
        {
            EnableAmpSettings = m_ampConnection.AmpConnected;
        }

        #region Amp version info

        /// <summary>
        /// Display text until something assigns AmpFirmwareVersion.
        /// </summary>
        private string m_szAmpFirmwareVersion = "NOT CONNECTED";

        #endregion

        private AmpConnection m_ampConnection;

        /// <summary>
        /// These two start equal to the constructor's defaults, 2 and 16, which is why those
        /// assignments find no change.
        /// </summary>
        private byte m_byDelayTailsSpillover = 2;
        private int m_nMidiChannel = 16;
        private enAudioModes m_enAudioMode;
        private byte m_byNoiseGate;
        private bool m_bEnableAmpSettings;
        private enSuperWidestereoMode m_SuperWidestereo;
        private bool m_bIsInDemoMode;
        private enMicAngles m_enMicAngle;
        private enMicPositions m_enMicPosition;
        private enMicTypes m_enMicType;
        private enCabinetSizes m_enCabinetSize;
        private enSpeakerTypes m_enSpeakerType;
        private enAmpTunings m_enAmpTuning;
        private enTuningModes m_enTuningMode;
        private byte m_byEffectsLoop;
        private byte m_byLineInToEmulated;
        private byte m_byLineInToPowerAmp;
        private byte m_byUsbInToEmulated;
        private byte m_byUsbInToPowerAmp;
        private enFootswitchMode m_FootswitchMode;
        private byte m_FootswitchPatchA;
        private byte m_FootswitchPatchB;
        private bool m_SpeakerMute;

        // Kennet Pedal Data
        private enKennetFootcontrollerData m_enFS12ButtonD = enKennetFootcontrollerData.Looper;
        private enKennetFootcontrollerData m_enFS12ButtonE = enKennetFootcontrollerData.Looper;
        private enKennetFootcontrollerData m_enFS13ButtonA;
        private enKennetFootcontrollerData m_enFS13ButtonB = enKennetFootcontrollerData.DlyOnOff;
        /// <summary>
        /// Packed FS12 and FS13 bytes that the button setters change one nibble at a time and send.
        /// Their starting values are set here, apart from the mode fields above, and only the
        /// setters keep the bytes and modes in step.
        /// </summary>
        private byte m_byFS12ButtonData = 0x88;
        private byte m_byFS13ButtonData = 0x01;

        // Distributor mode
        private byte m_byModelSelect;
        #endregion

        #region Global Settings Data Singleton

        private static GlobalSettingsData m_settingsInstance = null;
        private static readonly object m_padlock = new object();

        /// <summary>
        /// Every read takes the lock. The first caller creates the instance and later callers get
        /// the same object, even if several threads ask at once.
        /// </summary>
        public static GlobalSettingsData Instance
        {
            get
            {
                lock (m_padlock)
                {
                    if (m_settingsInstance == null)
                    {
                        m_settingsInstance = new GlobalSettingsData();
                    }
                    return m_settingsInstance;
                }
            }
        }

        #endregion

        /// <summary>
        /// Gate checked by every setter that talks to the amp except EnableAmpSettings, which sends
        /// its routing reset regardless.
        /// </summary>
        public bool SendMessagesToAmp { get; set; }

        #region Demo Mode

        public bool DemoMode
        {
            get { return m_bIsInDemoMode; }
            set
            {
                // Sends before storing and picks the byte from the old state. Leaving demo mode
                // (old value true) sends 240 and entering it (old value false) sends 181.
                // Re-assigning the current value sends nothing and raises no event.
                if (value != m_bIsInDemoMode)
                {
                    if (SendMessagesToAmp)
                    {
                        if (m_bIsInDemoMode)
                            m_ampConnection.SendSetting(enSettingsMessageID.Demo_Mode, 240);
                        else
                            m_ampConnection.SendSetting(enSettingsMessageID.Demo_Mode, 181);
                    }

                    m_bIsInDemoMode = value;
                    // Raised on every real change, even while SendMessagesToAmp is false.
                    OnDemoModeChanged();
                }
            }
        }

        public event EventHandler<FlagChangedEventArgs> DemoModeChanged;

        protected virtual void OnDemoModeChanged()
        {
            if (DemoModeChanged != null)
            {
                // Carries the new value, read back through DemoMode after the field was updated.
                DemoModeChanged(this, new FlagChangedEventArgs { Value = DemoMode });
            }
        }

        #endregion

        /// <summary>
        /// Display string only: stored without any message to the amp or change event.
        /// </summary>
        public string AmpFirmwareVersion
        {
            get { return m_szAmpFirmwareVersion; }
            set
            {
                if (value != m_szAmpFirmwareVersion)
                {
                    m_szAmpFirmwareVersion = value; 
                }
            }
        }

        // MESSAGES TO AMP SECTION

        #region Amp Settings

        public enMicAngles MicAngle
        {
            get { return m_enMicAngle; }
            set
            {
                // Same pattern as the other amp settings. Because of the guard, re-assigning the
                // current value sends nothing, so a value must differ from the stored one to be
                // sent again.
                if (value != m_enMicAngle)
                {
                    m_enMicAngle = value;

                    if (SendMessagesToAmp)
                        m_ampConnection.SendSetting(enSettingsMessageID.Emulated_Mic_Angle, (int)m_enMicAngle);
                }
            }
        }

        public enMicPositions MicPosition
        {
            get { return m_enMicPosition; }
            set
            {
                if (value != m_enMicPosition)
                {
                    m_enMicPosition = value;

                    if (SendMessagesToAmp)
                        m_ampConnection.SendSetting(enSettingsMessageID.Emulated_Mic_Position, (int)m_enMicPosition);
                }
            }
        }

        public enMicTypes MicType
        {
            get { return m_enMicType; }
            set
            {
                if (value != m_enMicType)
                {
                    m_enMicType = value;

                    if (SendMessagesToAmp)
                        m_ampConnection.SendSetting(enSettingsMessageID.Emulated_Mic_Type, (int)m_enMicType);
                }
            }
        }

        public enCabinetSizes CabinetSize
        {
            get { return m_enCabinetSize; }
            set
            {
                if (value != m_enCabinetSize)
                {
                    m_enCabinetSize = value;

                    if (SendMessagesToAmp)
                        m_ampConnection.SendSetting(enSettingsMessageID.Emulated_Cab_Size, (int)m_enCabinetSize);
                }
            }
        }

        public enSpeakerTypes SpeakerType
        {
            get { return m_enSpeakerType; }
            set
            {
                if (value != m_enSpeakerType)
                {
                    m_enSpeakerType = value;

                    if (SendMessagesToAmp)
                        m_ampConnection.SendSetting(enSettingsMessageID.Emulated_Speaker_Type, (int)m_enSpeakerType);
                }
            }
        }

        public byte DelayTailsSpillover
        {
            get { return m_byDelayTailsSpillover; }
            set
            {
                if (value != m_byDelayTailsSpillover)
                {
                    m_byDelayTailsSpillover = value;

                    if (SendMessagesToAmp)
                    {
                        // The byte goes out as a number from 0 to 255, with no range check here.
                        m_ampConnection.SendSetting(enSettingsMessageID.Delay_Spillover, Convert.ToInt32(m_byDelayTailsSpillover));
                    }
                }
            }
        }

        public int MidiChannel
        {
            get { return m_nMidiChannel; }
            set
            {
                // Values outside 0 to 16 are dropped silently. For example, 17 leaves the channel
                // as it was and sends nothing.
                if (value != m_nMidiChannel)
                {
                    // 0-15 = channel, 16 = ALL
                    if (value >= 0 && value <= 16)
                    {
                        m_nMidiChannel = value;

                        if (SendMessagesToAmp)
                            m_ampConnection.SendSetting(enSettingsMessageID.MIDI_Channel, m_nMidiChannel);
                    }
                }
            }
        }

        public enAudioModes AudioMode
        {
            get { return m_enAudioMode; }
            set
            {
                if (value != m_enAudioMode)
                {
                    m_enAudioMode = value;

                    if (SendMessagesToAmp)
                    {
                        // Each named case sends its own ordinal. The default arm catches
                        // END_AUDIO_MODES or any other cast value and sends Record1 (0), while the
                        // field keeps the value that was assigned.
                        switch (m_enAudioMode)
                        {
                            case enAudioModes.Record1:
                            default:
                                {

                                    m_ampConnection.SendAudioControl(enAudioControlMessageID.AudioRouting, (int)enAudioModes.Record1);
                                }
                                break;

                            case enAudioModes.Record2:
                                {
                                    m_ampConnection.SendAudioControl(enAudioControlMessageID.AudioRouting, (int)enAudioModes.Record2);
                                }
                                break;

                            case enAudioModes.Reamp:
                                {
                                    m_ampConnection.SendAudioControl(enAudioControlMessageID.AudioRouting, (int)enAudioModes.Reamp);
                                }
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stored only: unlike its neighbours it sends nothing to the amp.
        /// </summary>
        public enAmpTunings AmpTuning
        {
            get { return m_enAmpTuning; }
            set
            {
                if (value != m_enAmpTuning)
                {
                    m_enAmpTuning = value;
                }
            }
        }

        public enTuningModes TuningMode
        {
            get { return m_enTuningMode; }
            set
            {
                if (value != m_enTuningMode)
                {
                    m_enTuningMode = value;

                    if (SendMessagesToAmp)
                        m_ampConnection.SendSetting(enSettingsMessageID.Tuning_Mode, (int)m_enTuningMode);
                }
            }
        }

        public byte NoiseGate
        {
            get { return m_byNoiseGate; }
            set
            {
                if (value != m_byNoiseGate)
                {
                    m_byNoiseGate = value;

                    // Sent as the raw byte, 0 to 255.
                    if (SendMessagesToAmp)
                        m_ampConnection.SendSetting(enSettingsMessageID.NoiseGate, (int)m_byNoiseGate);
                    }
            }
        }

        public byte EffectsLoop
        {
            get { return m_byEffectsLoop; }
            set
            {
                if (value != m_byEffectsLoop)
                {
                    m_byEffectsLoop = value;

                    if (SendMessagesToAmp)
                        m_ampConnection.SendSetting(enSettingsMessageID.EffectsLoop, (int)m_byEffectsLoop);
                }
            }
        }

        /// <summary>
        /// This property and the three after it share one pattern, each with its own message ID and
        /// no range check on the byte.
        /// </summary>
        public byte LineInToEmulated
        {
            get { return m_byLineInToEmulated; }
            set
            {
                if (value != m_byLineInToEmulated)
                {
                    m_byLineInToEmulated = value;

                    if (SendMessagesToAmp)
                        m_ampConnection.SendSetting(enSettingsMessageID.LineInToEmulated, (int)m_byLineInToEmulated);
                }
            }
        }

        public byte LineInToPowerAmp
        {
            get { return m_byLineInToPowerAmp; }
            set
            {
                if (value != m_byLineInToPowerAmp)
                {
                    m_byLineInToPowerAmp = value;

                    if (SendMessagesToAmp)
                        m_ampConnection.SendSetting(enSettingsMessageID.LineInToPowerAmp, (int)m_byLineInToPowerAmp);
                }
            }
        }

        public byte UsbInToEmulated
        {
            get { return m_byUsbInToEmulated; }
            set
            {
                if (value != m_byUsbInToEmulated)
                {
                    m_byUsbInToEmulated = value;

                    if (SendMessagesToAmp)
                        m_ampConnection.SendSetting(enSettingsMessageID.UsbInToEmulated, (int)m_byUsbInToEmulated);
                }
            }
        }

        public byte UsbInToPowerAmp
        {
            get { return m_byUsbInToPowerAmp; }
            set
            {
                if (value != m_byUsbInToPowerAmp)
                {
                    m_byUsbInToPowerAmp = value;

                    if (SendMessagesToAmp)
                        m_ampConnection.SendSetting(enSettingsMessageID.UsbInToPowerAmp, (int)m_byUsbInToPowerAmp);
                }
            }
        }

        #endregion

        public bool EnableAmpSettings
        {
            get { return m_bEnableAmpSettings; }
            set
            {
                if (value != m_bEnableAmpSettings)
                {
                    m_bEnableAmpSettings = value;
                    // Turning it off, as on disconnect, forces routing back to Record1 (0) without
                    // checking SendMessagesToAmp. AudioMode itself is left unchanged. Turning it
                    // on sends nothing.
                    if (!m_bEnableAmpSettings)
                    {
                        m_ampConnection.SendAudioControl(enAudioControlMessageID.AudioRouting, (int)enAudioModes.Record1);
                    }
                }
            }
        }

        #region Save settings

        /// <summary>
        /// These private auto-properties are the backing stores. Their public wrappers add only a
        /// change guard and never contact the amp.
        /// </summary>
        private bool m_bSaveLayout { get; set; }

        public bool SaveLayout
        {
            get { return m_bSaveLayout; }
            set
            {
                if (value != m_bSaveLayout)
                {
                    m_bSaveLayout = value;
                }
            }
        }

        #endregion

        #region Always show warning

        private bool m_bShowWarnings { get; set; }

        public bool ShowWarnings
        {
            get { return m_bShowWarnings; }
            set
            {
                if (value != m_bShowWarnings)
                {
                    m_bShowWarnings = value;
                }
            }
        }

        #endregion

        #region Auto-Arrange Audio

        private bool m_bAutoArrangeAudio { get; set; }

        public bool AutoArrangeAudio
        {
            get { return m_bAutoArrangeAudio; }
            set
            {
                if (value != m_bAutoArrangeAudio)
                {
                    m_bAutoArrangeAudio = value;
                }
            }
        }

        #endregion

        #region Distributor Model Select

        public byte ModelSelect
        {
            get { return m_byModelSelect; }
            set
            {
                if (value != m_byModelSelect)
                {
                    m_byModelSelect = value;

                    // DemoMode is set through Instance, which is this same object, so the
                    // demo-mode message goes out only if demo mode was on.
                    if (SendMessagesToAmp)
                    {
                        // When we send model select, set demo mode to false
                        // because model select firmware has a bug (won't stop demo mode)
                        Instance.DemoMode = false;
                        // Part of the fix for the Distributor retrieving crash
                        Deployment.Current.Dispatcher.BeginInvoke(() =>
                        {
                            // Runs later on the UI dispatcher, so App.UI is checked there rather
                            // than when the work is queued.
                            if (App.UI != null)
                            {
                                App.UI.footer.lblDemoMode.Visibility = Visibility.Collapsed;
                            }
                        });
                        // Blocks the calling thread for 500 ms between the demo-mode message and
                        // the model-select message. If the setter runs on the UI thread, the label
                        // update queued above waits until the setter returns.
                        Thread.Sleep(500);
                        m_ampConnection.SendDistributorModelSelectMessage(m_byModelSelect);
                    }
                }
            }
        }

        #endregion

        #region Pedal Data

        /// <summary>
        /// No change guard: every assignment sends three messages, for delay, modulation and
        /// reverb, all carrying 25 or 100.
        /// </summary>
        public enSuperWidestereoMode SuperWidestereo
        {
            get { return m_SuperWidestereo; }
            set
            {
                m_SuperWidestereo = value;
                if(SendMessagesToAmp)
                {
                    m_ampConnection.SendSetting(enSettingsMessageID.Delay_SuperWide, (int)(byte)m_SuperWidestereo);
                    m_ampConnection.SendSetting(enSettingsMessageID.Modulation_SuperWide, (int)(byte)m_SuperWidestereo);
                    m_ampConnection.SendSetting(enSettingsMessageID.Reverb_SuperWide, (int)(byte)m_SuperWidestereo);
                }
            }
        }

        /// <summary>
        /// No change guard: every assignment sends the ordinal, 0 for Default or 1 for Optional.
        /// </summary>
        public enFootswitchMode FootswitchMode
        {
            get { return m_FootswitchMode; }
            set
            {
                m_FootswitchMode = value;
                if(SendMessagesToAmp)
                {
                    m_ampConnection.SendSetting(enSettingsMessageID.FootswitchMode, (int)(byte)m_FootswitchMode);
                }
            }
        }
        /// <summary>
        /// There is no change guard. On a Kennet amp the byte also sets the FS12 button D mode from
        /// the high nibble and button E from the low nibble, and becomes the packed byte that the
        /// button setters change and send. It is sent as FootSwitch_Assign, the same message the
        /// FS12 button setters use.
        /// </summary>
        public byte FootswitchPatchA
        {
            get { return m_FootswitchPatchA; }
            set
            {
                m_FootswitchPatchA = value;
                if (m_ampConnection.CurrentAmpRange == FenvaVo.Amp.Amps.Kennet)
                {
                    m_enFS12ButtonD = (enKennetFootcontrollerData)Utilities.BitwiseHelper.GetHiNibble(m_FootswitchPatchA, true);
                    m_enFS12ButtonE = (enKennetFootcontrollerData)Utilities.BitwiseHelper.GetLoNibble(m_FootswitchPatchA);
                    m_byFS12ButtonData = m_FootswitchPatchA;
                }

                if (SendMessagesToAmp)
                {
                    m_ampConnection.SendSetting(enSettingsMessageID.FootswitchPatchA, (int)m_FootswitchPatchA);
                }
            }
        }
        /// <summary>
        /// Mirror of FootswitchPatchA for FS13. On a Kennet amp the high nibble sets button A, the
        /// low nibble sets button B, and the byte replaces the FS13 packed byte. The looper pairing
        /// of the button setters is not applied here. On other amps the FS13 modes and packed byte
        /// keep their old values.
        /// </summary>
        public byte FootswitchPatchB
        {
            get { return m_FootswitchPatchB; }
            set
            {
                m_FootswitchPatchB = value;
                if (m_ampConnection.CurrentAmpRange == FenvaVo.Amp.Amps.Kennet)
                {
                    m_enFS13ButtonA = (enKennetFootcontrollerData)Utilities.BitwiseHelper.GetHiNibble(m_FootswitchPatchB, true);
                    m_enFS13ButtonB = (enKennetFootcontrollerData)Utilities.BitwiseHelper.GetLoNibble(m_FootswitchPatchB);
                    m_byFS13ButtonData = m_FootswitchPatchB;
                }
                if(SendMessagesToAmp)
                {
                    m_ampConnection.SendSetting(enSettingsMessageID.FootswitchPatchB, (int)m_FootswitchPatchB);
                }
            }
        }

        // Kennet Pedal Data
        #region Kennet footcontroller data

        public bool SpeakerMute
        {
            get { return m_SpeakerMute; }
            set
            {
                // No change guard, so every assignment sends, with 0 when unmuted.
                m_SpeakerMute = value;
                if (SendMessagesToAmp)
                {
                    m_ampConnection.SendSetting(enSettingsMessageID.SpeakerMute, m_SpeakerMute ? 1 : 0);
                }
            }
        }
        /// <summary>
        /// Button D owns the high nibble of the FS12 byte and button E the low nibble, and together
        /// they form a looper pair. Example: with both on Looper, setting D to DlyOnOff writes
        /// DlyOnOff into the high nibble. Because D was Looper, E becomes ModOnOff and its nibble
        /// is rewritten to match. The whole byte is then sent once.
        /// </summary>
        public enKennetFootcontrollerData FS12ButtonDMode
        {
            get { return m_enFS12ButtonD; }
            set
            {
                if (value != m_enFS12ButtonD)
                {
                    // Captured before the field is overwritten, since the old mode decides whether
                    // the partner button must be released.
                    bool bWasLooper = false;

                    if (m_enFS12ButtonD == enKennetFootcontrollerData.Looper)
                    {
                        bWasLooper = true;
                    }
                    m_enFS12ButtonD = value;
                    m_byFS12ButtonData = Utilities.BitwiseHelper.SetHiNibble(m_byFS12ButtonData, (byte)(m_enFS12ButtonD), true);

                    // if looper selected, set both bits for this switch to looper
                    if (m_enFS12ButtonD == enKennetFootcontrollerData.Looper)
                    {
                        m_enFS12ButtonE = enKennetFootcontrollerData.Looper;
                        m_byFS12ButtonData = Utilities.BitwiseHelper.SetLoNibble(m_byFS12ButtonData, (byte)(m_enFS12ButtonE));
                    }
                    // if switched off looper, release both bits
                    else if (bWasLooper)
                    {
                        m_enFS12ButtonE = enKennetFootcontrollerData.ModOnOff;
                        m_byFS12ButtonData = Utilities.BitwiseHelper.SetLoNibble(m_byFS12ButtonData, (byte)(m_enFS12ButtonE));
                    }
                    if (SendMessagesToAmp)
                    {
                        // Sent under the FootswitchPatchA ID but not through the FootswitchPatchA
                        // property, so m_FootswitchPatchA keeps whatever value it last had.
                        m_ampConnection.SendSetting(enSettingsMessageID.FootswitchPatchA, (int)m_byFS12ButtonData);
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of FS12ButtonDMode with the nibbles swapped: E writes the low nibble and carries
        /// D with it when entering or leaving Looper.
        /// </summary>
        public enKennetFootcontrollerData FS12ButtonEMode
        {
            get { return m_enFS12ButtonE; }
            set
            {
                if (value != m_enFS12ButtonE)
                {
                    bool bWasLooper = false;

                    if (m_enFS12ButtonE == enKennetFootcontrollerData.Looper)
                    {
                        bWasLooper = true;
                    }
                    m_enFS12ButtonE = value;
                    m_byFS12ButtonData = Utilities.BitwiseHelper.SetLoNibble(m_byFS12ButtonData, (byte)(m_enFS12ButtonE));

                    // if looper selected, set both bits for this switch to looper
                    if (m_enFS12ButtonE == enKennetFootcontrollerData.Looper)
                    {
                        m_enFS12ButtonD = enKennetFootcontrollerData.Looper;
                        m_byFS12ButtonData = Utilities.BitwiseHelper.SetHiNibble(m_byFS12ButtonData, (byte)(m_enFS12ButtonD), true);
                    }
                    // if switched off looper, release both bits
                    else if (bWasLooper)
                    {
                        m_enFS12ButtonD = enKennetFootcontrollerData.ModOnOff;
                        m_byFS12ButtonData = Utilities.BitwiseHelper.SetHiNibble(m_byFS12ButtonData, (byte)(m_enFS12ButtonD), true);
                    }
                     if (SendMessagesToAmp)
                    {
                        m_ampConnection.SendSetting(enSettingsMessageID.FootswitchPatchA, (int)m_byFS12ButtonData);
                    }
                }
            }
        }

        /// <summary>
        /// Same looper pairing for FS13: A owns the high nibble, B the low, and the byte goes out
        /// under the FootswitchPatchB ID without updating m_FootswitchPatchB.
        /// </summary>
        public enKennetFootcontrollerData FS13ButtonAMode
        {
            get { return m_enFS13ButtonA; }
            set
            {
                if (value != m_enFS13ButtonA)
                {
                    bool bWasLooper = false;

                    if (m_enFS13ButtonA == enKennetFootcontrollerData.Looper)
                    {
                        bWasLooper = true;
                    }
                    m_enFS13ButtonA = value;
                    m_byFS13ButtonData = Utilities.BitwiseHelper.SetHiNibble(m_byFS13ButtonData, (byte)(m_enFS13ButtonA), true);

                    // if looper selected, set both bits for this switch to looper
                    if (m_enFS13ButtonA == enKennetFootcontrollerData.Looper)
                    {
                        m_enFS13ButtonB = enKennetFootcontrollerData.Looper;
                        m_byFS13ButtonData = Utilities.BitwiseHelper.SetLoNibble(m_byFS13ButtonData, (byte)(m_enFS13ButtonB));
                    }
                    // if switched off looper, release both bits
                    else if (bWasLooper)
                    {
                        m_enFS13ButtonB = enKennetFootcontrollerData.ModOnOff;
                        m_byFS13ButtonData = Utilities.BitwiseHelper.SetLoNibble(m_byFS13ButtonData, (byte)(m_enFS13ButtonB));
                    }
                    if (SendMessagesToAmp)
                    {
                        m_ampConnection.SendSetting(enSettingsMessageID.FootswitchPatchB, (int)m_byFS13ButtonData);
                    }
                }
            }
        }

        /// <summary>
        /// B writes the low nibble. Entering or leaving Looper rewrites A's high nibble the same
        /// way the other three button setters treat their partners.
        /// </summary>
        public enKennetFootcontrollerData FS13ButtonBMode
        {
            get { return m_enFS13ButtonB; }
            set
            {
                if (value != m_enFS13ButtonB)
                {
                    bool bWasLooper = false;

                    if (m_enFS13ButtonB == enKennetFootcontrollerData.Looper)
                    {
                        bWasLooper = true;
                    }
                    m_enFS13ButtonB = value;
                    m_byFS13ButtonData = Utilities.BitwiseHelper.SetLoNibble(m_byFS13ButtonData, (byte)(m_enFS13ButtonB));

                    // if looper selected, set both bits for this switch to looper
                    if (m_enFS13ButtonB == enKennetFootcontrollerData.Looper)
                    {
                        m_enFS13ButtonA = enKennetFootcontrollerData.Looper;
                        m_byFS13ButtonData = Utilities.BitwiseHelper.SetHiNibble(m_byFS13ButtonData, (byte)(m_enFS13ButtonA), true);
                    }
                    // if switched off looper, release both bits
                    else if (bWasLooper)
                    {
                        m_enFS13ButtonA = enKennetFootcontrollerData.ModOnOff;
                        m_byFS13ButtonData = Utilities.BitwiseHelper.SetHiNibble(m_byFS13ButtonData, (byte)(m_enFS13ButtonA), true);
                    }
                    if (SendMessagesToAmp)
                    {
                        m_ampConnection.SendSetting(enSettingsMessageID.FootswitchPatchB, (int)m_byFS13ButtonData);
                    }
                }
            }
        }

        #endregion

        #endregion
    }

    #endregion
}
