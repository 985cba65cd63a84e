/*
 * Holds descriptive text for the amplifier's controls, switches, effects and settings as public
 * constant strings, plus six lookup methods that turn a numeric effect-type index into the
 * matching effect description. Each lookup switches on an index from 0 to 3 and returns one of the
 * constants declared here; any other value, including a negative one, gets the text for index 0.
 * The class is static and has no mutable state, so the constants and lookups can be used from
 * anywhere in any order. Longer texts break into paragraphs with \r\n pairs and indent their list
 * entries with two tabs.
 */
using System;
using System.Linq;

namespace IxvaBex
{
    /// <summary>
    /// Static container for the help texts and the index-to-text lookups. Every member is either a
    /// compile-time constant or a pure function of its argument. Because these are const fields,
    /// their values are copied into any other assembly that references them at compile time, so a
    /// changed text only reaches such code after it is recompiled.
    /// </summary>
    public static class EducationalInfo
    {
        /// <summary>
        /// Lists six voicings in knob order, each as a name line followed by a description line,
        /// with a blank line between entries. AlternateVoiceInfo repeats the same six entries in a
        /// one-line form, so a wording change to a voice description belongs in both strings.
        /// </summary>
        public const string VoiceInfo =
"The Voice control changes the preamp voicing, ranging from ultra clean to extremely overdriven.\r\n" +
"\r\n" +
"\t\tCLEAN WARM\r\n" +
"\t\tVery clean, dynamic\r\n" +
"\r\n" +
"\t\tCLEAN BRIGHT\r\n" +
"\t\t‘Boutique’, will break up when pushed hard\r\n" +
"\r\n" +
"\t\tCRUNCH\r\n" +
"\t\tClassic medium gain overdrive\r\n" +
"\r\n" +
"\t\tSUPER CRUNCH\r\n" +
"\t\tMore gain and punch than Crunch\r\n" +
"\r\n" +
"\t\tOD 1\r\n" +
"\t\tHot-rodded Master Volume overdrive with medium power amp damping\r\n" +
"\r\n" +
"\t\tOD 2\r\n" +
"\t\tMid boosted hot-rod overdrive";

        /// <summary>
        /// Covers both voice banks: the six electric guitar voices from VoiceInfo, each written as
        /// "NAME - description" on a single line, followed by six alternative voices (two acoustic,
        /// two acoustic sim, two bass), twelve entries in all. The bank-switch behaviour it refers
        /// to is described separately in VoiceBankSwitchInfo.
        /// </summary>
        public const string AlternateVoiceInfo =
"The Voice control changes the preamp voicing and selects the instrument type (in combination with the Voice Bank switch).\r\n" +
"\r\n" +
"The Electric Guitar Voices (RED bank) range from ultra clean to extremely overdriven:\r\n" +
"\r\n" +
"\t\tCLEAN WARM - Very clean, dynamic\r\n" +
"\t\tCLEAN BRIGHT - ‘Boutique’, will break up when pushed hard\r\n" +
"\t\tCRUNCH - Classic medium gain overdrive\r\n" +
"\t\tSUPER CRUNCH - More gain and punch than Crunch\r\n" +
"\t\tOD 1 - Hot-rodded Master Volume overdrive with medium power amp damping\r\n" +
"\t\tOD 2 - Mid boosted hot-rod overdrive\r\n" +
"\r\n" +
"Alternative Voices (GREEN bank):\r\n" +
"\r\n" +
"\t\tACOUSTIC 1 - Flat response, perfect for acoustic guitars with active EQ\r\n" +
"\t\tACOUSTIC 2 - Shaped acoustic sound, ready to record acoustic tone\r\n" +
"\t\tACOUSTIC SIM 1 - Makes your single coil guitar sound like and acoustic\r\n" +
"\t\tACOUSTIC SIM 2 - Makes your humbucker guitar sound like and acoustic\r\n" +
"\t\tBASS 1 - A classic bass tone\r\n" +
"\t\tBASS 2 - Perfect for modern bass tones\r\n" +
"\r\n" +
"\t\tTone Tip: start with the neck pickup of your guitar when using the Acoustic Sim Voices.";

        /// <summary>
        /// Guitar gain text. It mentions that the clean end depends on the selected voice;
        /// BassGainInfo is the shorter variant without that voice-dependent part.
        /// </summary>
        public const string GainInfo =
"The Gain control adjusts the amount of overdrive or distortion. Depending on the Voice selected, low settings (counter clockwise) will deliver a clean sound on the edge of break-up. As the Gain control is turned clockwise the sound will become more overdriven, moving through beautiful crunch tones until, at its maximum position, a full distorted tone is achieved.";

        /// <summary>
        /// Refers to the TVP setting, whose valve responses are listed in TvpInfo and whose on/off
        /// switch is described in TvpOn.
        /// </summary>
        public const string VolumeInfo =
"This behaves like a valve amp’s master volume control. Turning it clockwise increases the volume. High levels of volume will introduce the effect of valve power amp distortion and compression, depending on the TVP setting you have selected";

        /// <summary>
        /// First of the three tone-stack texts (bass, middle, treble). ISFInfo describes how all
        /// three interact, so changes to the tone-stack wording may need to stay consistent with
        /// it.
        /// </summary>
        public const string BassInfo =
"The bass control adjusts the amount of low-end frequencies in your tone. This amp has an advanced tone shaping circuit which allows the tone to be tight and cutting (counter clockwise) to warm and thumping (clockwise).";

        public const string MiddleInfo =
"The middle control adjusts the amount of middle (‘mid’) frequencies in your tone. The mid frequencies are particularly important in setting the amount of ‘body’ your tone has. With the middle control set to its minimum position (fully counter clockwise) the sound will be aggressive and scooped, a tone ideal for aggressive rhythm playing. As the middle control is increased (clockwise) the amount of ‘body’ is increased, which is more suitable for sustained lead guitar tones.";

        public const string TrebleInfo =
"The treble control allows exact adjustment of the treble frequencies within the sound. At low settings (counter clockwise) the sound will be warm and dark in character. As the treble control is increased (clockwise) the sound will become brighter. At the maximum settings the sound will be aggressive and cutting.";

        /// <summary>
        /// Describes the control that works together with BassInfo, MiddleInfo and TrebleInfo. Its
        /// counter-clockwise and clockwise ends are given as two opposite tonal characters rather
        /// than as a level.
        /// </summary>
        public const string ISFInfo =
"The patented ISF control works in conjunction with the Bass, Middle and Treble controls. It allows you to choose the exact tonal signature you prefer. Fully counter clockwise has a more American characteristic with a tight bottom-end and more aggressive middle, and fully clockwise has a British characteristic which is more ‘woody’ and less aggressive. Unlike conventional ‘contour’ controls and parametric equalisation systems, the Bass, Middle and Treble controls remain interactive with each other just like in a traditional guitar amplifier tone stack. This leads to a very familiar, musical response.";

        /// <summary>
        /// Lists six valve responses as name and description pairs, with double blank lines before
        /// and after the list. The closing paragraph orders them from the last listed to the first
        /// by rising compression, so reordering the list would contradict that sentence.
        /// </summary>
        public const string TvpInfo =
"Eldarel’s patent-applied-for True Valve Power offers six distinctly different power valve responses – EL84, 6V6, EL34, KT66, 6L6 and KT88. When engaged it delivers the response, dynamics, sag and break-up characteristics of a valve amp and uniquely delivers the same acoustic power output as an equivalent valve power amp. This means that these amps deliver live without compromise – True Valve Power means LOUD as Valve™.\r\n" +
"\r\n" +
"TVP changes the characteristics of the sound from compressed and spongy to dynamic and tight.\r\n" +
"\r\n" +
"\r\n" +
"\t\tEL84\r\n" +
"\t\tBell-like full bodied Class A with lots of compression\r\n" +
"\r\n" +
"\t\t6V6\r\n" +
"\t\tCrisp Class A with high compression and tight mids\r\n" +
"\r\n" +
"\t\tEL34\r\n" +
"\t\tClassic British Class A/B crunch with full bodied soft break-up\r\n" +
"\r\n" +
"\t\tKT66\r\n" +
"\t\tRich and warm vintage British hot biased Class A/B\r\n" +
"\r\n" +
"\t\t6L6\r\n" +
"\t\tTight dynamic Class A/B with extended high and lows\r\n" +
"\r\n" +
"\t\tKT88\r\n" +
"\t\tTight, bold and dynamic Class A/B with strong low end\r\n" +
"\r\n" +
"\r\n" +
"As you move from KT88 to EL84 the amount of compression and overdrive available from each valve response is increased. Additionally, when either of the two clean voices is selected the output compression and overdrive are affected by the gain control.";

        /// <summary>
        /// Text for the switch that enables the responses described in TvpInfo. It states that the
        /// TVP selector is inactive while the switch is off.
        /// </summary>
        public const string TvpOn =
"Pressing this switch turns TVP on and off. The internal button LED will light to show TVP is on. When the LED is off, TVP is not active and the TVP Selector will be deactivated. With TVP off the power amplifier has a linear response and you will not be able to achieve the valve-like sag, compression and power that TVP delivers.";

        /// <summary>
        /// Bass variant of the modulation knob text. It differs from ModTypeKnob only in the second
        /// effect (envelope instead of flanger), and its listed order matches indices 0 to 3 of
        /// BassModEffectType.
        /// </summary>
        public const string BassModTypeKnob =
"Choose between 4 different studio quality modulation effects: each based on an iconic example of its type. Fully counter-clockwise the modulation effects will be switched off. By rotating the control clockwise you can select between phaser, envelope, chorus and tremolo (select a modulation effect, then right click on the pedal below for more information).";

        /// <summary>
        /// Guitar modulation knob text. Its order (phaser, flanger, chorus, tremolo) matches
        /// indices 0 to 3 of ModEffectType.
        /// </summary>
        public const string ModTypeKnob =
"Choose between 4 different studio quality modulation effects: each based on an iconic example of its type. Fully counter-clockwise the modulation effects will be switched off. By rotating the control clockwise you can select between phaser, flanger, chorus and tremolo (select a modulation effect, then right click on the pedal below for more information).";

        /// <summary>
        /// Its order (linear, analogue, tape, multi) matches indices 0 to 3 of DlyEffectType.
        /// </summary>
        public const string DlyTypeKnob =
"Choose between 4 different studio quality delay effects: each based on a classic example of its type. Fully counter-clockwise the delay effects will be switched off. By rotating the control clockwise you can select between linear, analogue, tape and multi delays (select a delay effect, then right click on the pedal below for more information).";

        /// <summary>
        /// Its order (room, hall, spring, plate) matches indices 0 to 3 of RvbEffectType.
        /// </summary>
        public const string RvbTypeKnob =
"Choose between 4 different studio quality reverb effects: each based on a classic example of its type. Fully counter-clockwise the reverb effects will be switched off. By rotating the control clockwise you can select between room, hall, spring and plate reverbs (select a reverb effect, then right click on the pedal below for more information).";

        /// <summary>
        /// Its order (drive, dist, modern, fuzz) matches indices 0 to 3 of DistEffectType.
        /// </summary>
        public const string DistTypeKnob =
"Choose between 4 different studio quality bass distortion effects: each based on a classic example of its type. Fully counter-clockwise the distortion effects will be switched off. By rotating the control clockwise you can select between drive, dist, modern and fuzz distortions (select a distortion effect, then right click on the pedal below for more information).";

        public const string UsbInfo =
            "When your amplifier is connected via USB the USB cable icon will be present.";

        /// <summary>
        /// Describes switching between the two voice banks whose voices are listed in
        /// AlternateVoiceInfo.
        /// </summary>
        public const string VoiceBankSwitchInfo =
"Pressing this switch toggles between the Electric Guitar and Alternative Instrument Voice banks of your ID:Core BEAM.\r\n" +
"\r\n" +
"The Alternative Instument Voice bank contains Acoustic Guitar, Acoustic Simulator and Bass Guitar Voices.";

        /// <summary>
        /// Shared by three lookups: ModEffectType, KennetModEffectType and BassModEffectType all
        /// return it for index 0 and for any out-of-range index. Editing it therefore changes the
        /// result of all three.
        /// </summary>
        public const string PhaserInfo =
"Phaser pedals split the guitar signal into two ‘paths’. One path is treated to with filters to create a series of peaks and troughs, creating a characteristic sweeping effect.\r\n" +
"\r\n" +
"Phasing in Action:\r\n" +
"\r\n" +
"\t\t1978’s ‘Ain’t Talkin Bout Love’\r\n" +
"\t\t1975’s ‘Have a Cigar’\r\n" +
"\t\t1979’s ‘Lost in the Supermarket’";

        /// <summary>
        /// Returned only by ModEffectType, for index 1.
        /// </summary>
        public const string FlangerInfo =
"Flangers operate on a similar principle to phasers, splitting the guitar signal into two paths and using filters to create peaks and troughs in the sound. Adding a small amount of delay gives flangers their distinctive ‘throb’.\r\n" +
"\r\n" +
"Flanging in Action:\r\n" +
"\r\n" +
"\t\t1973’s ‘Keep Yourself Alive’\r\n" +
"\t\t1993’s ‘Are You Gonna Go My Way?’ (bridge)\r\n" +
"\t\t2010’s ‘Crazy Horse’";

        /// <summary>
        /// Returned only by BassModEffectType, for index 1. It names the Sensitivity and Depth
        /// controls, whose own texts are SenseInfo and DepthInfo.
        /// </summary>
        public const string EnvelopeInfo =
"An Envelope filter is a dynamic, touch sensitive modulation effect which is controlled by the input signal level from your bass guitar. The harder you pluck the strings the more filtered sound you will hear. Use the Sensitivity and Depth controls to tune the activation level and maximum filter gain respectively. Often used for funk and slap styles.";

        /// <summary>
        /// Returned by ModEffectType and BassModEffectType for index 2.
        /// </summary>
        public const string ChorusInfo =
"Chorus pedals take your guitar signal and mix it with one or more copies of itself. Each copy is slightly delayed and pitch-shifted. The effect is designed to mimic the sound of several instruments playing together at once and creates a characteristic ‘shimmer’.\r\n" +
"\r\n" +
"Chorusing in Action:\r\n" +
"\r\n" +
"\t\t1992’s ‘Come As You Are’\r\n" +
"\t\t1984’s ‘Purple Rain’\r\n" +
"\t\t1987’s ‘Holy Mother’";

        /// <summary>
        /// Returned by ModEffectType, KennetModEffectType and BassModEffectType for index 3.
        /// </summary>
        public const string TremoloInfo =
"The tremolo effect found in classic pedals and amplifiers uses circuitry to modulate the volume of your guitar sound (the ‘tremolo bridge’ found on many electric guitars is actually a vibrato unit, as it alters pitch, not volume). From gentle pulsation to rapid juddering, tremolo can be used to create a wide range of sound effects.\r\n" +
"\r\n" +
"Tremolo in Action:\r\n" +
"\r\n" +
"\t\t1985’s ‘How Soon is Now?’\r\n" +
"\t\t2004’s ‘Boulevard of Broken Dreams’\r\n" +
"\t\t1995’s ‘There is No God’";

        public const string ModOnSwitchInfo = "Press this switch to turn the current modulation effect on or off.";

        /// <summary>
        /// One of three parallel tap texts. This one sets a modulation rate, DlyTapSwitchInfo sets
        /// a delay time and MetronomeTap sets a tempo, each derived from the interval between
        /// presses.
        /// </summary>
        public const string ModTapSwitchInfo =
            "The Tap button is used to set the rate of the current modulation effect. The time between each press of the Tap button defines the rate set. Once set, the Tap LED will flash in time with the set modulation rate.";

        /// <summary>
        /// Returned only by KennetModEffectType, for index 1, taking the place that FlangerInfo has
        /// in ModEffectType.
        /// </summary>
        public const string ChorusFlangerInfo = "A combined effect of a classic Chorus morphing to a full flanger, with unique 'in-between' settings.";

        /// <summary>
        /// Returned only by KennetModEffectType, for index 2. OctavePitchInfo describes the control
        /// that blends its two pitch-shifted copies.
        /// </summary>
        public const string OctaverInfo = "Octave effects create a 'copy' of the original guitar sound and mix in/substitute with a pitch-shifted version.";

        /// <summary>
        /// The four delay descriptions from here through MultiInfo are returned by DlyEffectType
        /// for indices 0 to 3, and LinearInfo is also its fallback.
        /// </summary>
        public const string LinearInfo =
            "This is a full bandwidth, ‘digital’ or ‘hi-fi’ delay. The delayed notes you hear will be exact duplicates of the notes you played.";

        public const string AnalogueInfo =
            "Based on the natural sound produced by vintage analogue or ‘Bucket Brigade’ delay pedals. The top treble of the repeats is subtly filtered for a very musical feel.";

        public const string TapeInfo =
            "Based on vintage tape delay. Tape delay features characteristic ‘wow and flutter’ due to small variations in the tape speed, resulting in complex modulation sounds in the repeats similar to a chorus effect.";

        public const string MultiInfo =
"Some tape delay machines use multiple moveable playback heads to create complex rhythmic delays with a warm, organic character. Instrumental tracks like 1960’s ‘Apache’ often feature the creative use of multi-tap delays.";

        public const string DlyOnSwitchInfo = "Press this switch to turn the current delay effect on or off";

        public const string DlyTapSwitchInfo =
            "The Tap button is used to set the time of the current delay effect. The time between each press of the Tap button defines the time set. Once set, the Tap LED will flash in time with the set delay rate.";

        /// <summary>
        /// RoomInfo and HallInfo share the same first two sentences and differ only in the last one
        /// (short against medium delay times). An edit to the shared sentences should be made in
        /// both strings.
        /// </summary>
        public const string RoomInfo=
"Reverb (reverberation) is an effect that occurs naturally when a sound ‘bounces’ off the surfaces in a space. Digital reverb lets you give your guitar sound additional depth and can stop it sounding ‘sterile’, especially when recorded. Room reverb uses short delay times to simulate the effect of playing in a small room or practice studio.";

        public const string HallInfo=
"Reverb (reverberation) is an effect that occurs naturally when a sound ‘bounces’ off the surfaces in a space. Digital reverb lets you give your guitar sound additional depth and can stop it sounding ‘sterile’, especially when recorded. Hall reverb uses medium delay times to simulate the effect of playing in a mid-sized hall or large studio.";

        /// <summary>
        /// Returned by RvbEffectType for index 2. PlateInfo, which follows, is returned for index
        /// 3.
        /// </summary>
        public const string SpringInfo=
"The most common way to generate reverb as an on-board amplifier effect is to split the guitar signal into two ‘paths’ and send one path along a metal spring, mixing the spring’s vibrations back into the signal before sending it to the output. The classic “surf sound” uses spring reverb to notable effect.";

        public const string PlateInfo=
"Plate reverb works by transferring the guitar signal to suspended metal plates, which vibrate in sympathy. Microphones then capture these vibrations. Plate reverb is great for giving some ‘depth’ to your sound without it getting lost in the mix.";

        public const string RvbOnSwitchInfo = "Press this switch to turn the current reverb effect on or off";

        /// <summary>
        /// The four distortion descriptions from here through FuzzInfo are returned by
        /// DistEffectType for indices 0 to 3, rising from low to medium to high gain and then fuzz.
        /// DriveInfo is also the fallback.
        /// </summary>
        public const string DriveInfo = "A classic, low gain overdrive effect.";

        public const string DistInfo =
            "A medium gain distortion effect.";

        public const string ModernInfo = "A high gain distortion effect, ideally voiced to more modern styles of music.";

        public const string FuzzInfo = "A full-bore fuzz effect.";

        public const string DistOnSwitchInfo = "Press this switch to turn the current distortion effect on or off";

        /// <summary>
        /// Bass counterpart of GainInfo, without the sentence about clean tones depending on the
        /// selected voice.
        /// </summary>
        public const string BassGainInfo =
            "The Gain control adjusts the amount of overdrive or distortion. As the Gain control is turned clockwise the sound will become more overdriven until, at its maximum position, a full distorted tone is achieved.";

        /// <summary>
        /// Dry/wet text for the bass distortion effect, where the dry side is the clean bass.
        /// MixInfo is the modulation equivalent, and DelayMixInfo and ReverbLevelInfo cover the
        /// same idea for delay and reverb.
        /// </summary>
        public const string BlendInfo =
"Controls the ratio of ‘dry to wet’ signal. Counter-clockwise you’ll hear more of your clean, un-distorted bass signal. Turn the control clockwise to add more distortion.\r\n" +
"\r\n" +
"The ability to create a blend of clean and distorted bass tones is particularly useful for recording, helping the bass 'cut through' the mix.";

        /// <summary>
        /// Sets the trigger threshold for the effect described in EnvelopeInfo. Lower sensitivity
        /// (counter-clockwise) means the strings must be hit harder before the filter opens.
        /// </summary>
        public const string SenseInfo =
"The Sensitivity control allows you to set the 'threshold' of when the Envelope filter effect kicks in. Counter-clockwise sets a low sensitivity, meaning that you will have to hit the strings much harder before the dynamic Enveloper filter effect is triggered. Turning the control clockwise increases the sensitivity, making the Envelope effect trigger much earlier with a softer touch.\r\n" +
"\r\n" +
"Use this control to find your sweet spot, matching the effect to your playing style and pickup output.";

        /// <summary>
        /// Modulation dry/wet text. It shares its first sentence with BlendInfo but describes the
        /// wet side as modulation rather than distortion.
        /// </summary>
        public const string MixInfo =
            "Controls the ratio of ‘dry to wet’ signal. Counter-clockwise you’ll hear more of your un-modulated ‘original’ guitar signal. Turn the control clockwise to add more modulation.";

        public const string DepthInfo =
            "Controls the depth of the modulation effect. Counter-clockwise you’ll get subtle modulation. Turning the control clockwise increases the intensity of the effect.";

        public const string SpeedInfo = "No surprises here! Turn the control clockwise to increase the speed of the effect, moving from a gentle shimmer to a fast pulsation.";

        public const string FeedbackInfo =
            "Turning the feedback control clockwise increases the amount of modulated signal ‘fed back’ into the effect. More feedback = more effect.";

        /// <summary>
        /// Describes an extra pitch modulation added on top of the volume modulation described in
        /// TremoloInfo.
        /// </summary>
        public const string PitchInfo =
            "Tremolo itself is a modulation of volume. For an extra degree of sound-shaping, you can use the pitch control to introduce a gentle pitch modulation as well, similar to a classic vibrato pedal.";

        /// <summary>
        /// Describes the flange control that increases the delay of the modulated signal, tied to
        /// the effect described in FlangerInfo.
        /// </summary>
        public const string ManualInfo =
            "Controls the amount of phase shift and the centre frequency of the delayed flange effect. Turn the control clockwise to increase the amount of delay in the modulated signal, making the effect more pronounced.";

        public const string OctavePitchInfo = "Sets the blend between the octave down (lower pitch) and octave up (higher pitch) of the effect. Counter-clockwise will be all/more octave down and clockwise will be all/more octave up.";

        public const string DelayFeedbackInfo =
            "Controls the number of repeats you’ll hear. As you turn the control clockwise, the number of repeats increases.";

        public const string DelayMixInfo =
"Controls the volume of the repeated notes, relative to your guitar’s volume. As you turn the control clockwise, your delayed notes will become more pronounced.";

        /// <summary>
        /// The 2-second maximum appears only in this text; nothing in this class enforces or checks
        /// it.
        /// </summary>
        public const string DelayTimeInfo =
"Controls the time between repeated notes. Turning the control clockwise increases the time, up to the maximum of 2 seconds. For more accurate control over the delay time, or to match the tempo to a song, you can use the Tap Tempo button.";

        public const string ReverbSizeInfo =
            "Controls the ‘decay’ time of the reverb effect. Turning the control clockwise increases the time it takes for the effect to fade, giving the impression of playing in a larger space.";

        public const string ReverbLevelInfo =
            "Controls the amount of reverb effect mixed with your ‘dry’ guitar signal. Counter-clockwise gives a subtle ambience effect, turning the control clockwise increases the amount of reverb, creating the impression of playing in a larger space.";

        public const string MetronomeStart = "Starts and stops the metronome.";

        public const string MetronomeTap =
            "The Tap button is used to set the tempo of the metronome. The time between each press of the Tap button defines the tempo set. Once set, the Tap LED will flash in time with the tempo.";

        /// <summary>
        /// Muting the sound leaves the tap LED from MetronomeTap flashing, so time can still be
        /// kept visually.
        /// </summary>
        public const string MetronomeMute =
            "Mutes the metronome sound whilst the Tap LED remains active. This allows you to keep time using only the flashing LED.";

        /// <summary>
        /// Applies only to the two overdrive voices listed last in VoiceInfo. The text describes
        /// the gate as a global setting rather than one stored per patch.
        /// </summary>
        public const string NoiseGateInfo =
"A selectable noise gate that operates on Voices OD1 and OD2.  When engaged, the noise gate attenuates your amp’s output when your guitar signal falls below a pre-defined level.  This allows you to achieve high gain distorted tones whilst eliminating  the ‘background noise’ that can occur between notes.\r\n" +
"\r\n" +
"The noise gate’s state is a universal setting, selected via INSIDER. When engaged it will affect all patches that use the OD1 or OD2 Voice.";

        /// <summary>
        /// Describes two addressing modes: OMNI, where all channels are accepted (the default and
        /// the state after a reset), or one of 16 fixed channels.
        /// </summary>
        public const string MidiChannelInfo =
"ID:Series amplifiers are able to recall patches via MIDI Program Change messages and to dynamically modify amplifier values via MIDI Control Change messages.\r\n" +
"\r\n" +
"To set-up MIDI control, simply connect your MIDI controller’s MIDI Out socket to the MIDI In socket on the rear of the amplifier. From new, or after a Factory Reset, the amplifier is set to OMNI mode and responds to MIDI messages on all MIDI channels.\r\n" +
"\r\n" +
"You may wish to set the amplifier to respond to MIDI messages on just a single MIDI channel - use this control to specify which of the 16 MIDI channels to use, or to return the amplifier to OMNI mode.";

        /// <summary>
        /// Describes three USB audio modes: stereo emulated (the default), mono emulated with a
        /// clean channel for later reamping, and reamping, where clean audio sent from the computer
        /// comes back emulated.
        /// </summary>
        public const string AudioModeInfo =
"Controls the behaviour of the USB audio. By default, ID:Series amplifiers stream stereo emulated audio over USB to a PC or Mac, but are also capable of REAMPING previously recorded guitar sounds.\r\n" +
"\r\n" +
"Setting the AUDIO MODE to MONO EMULATED / CLEAN RECORDING will change the USB audio to output the emulated amplifier sound on one channel and a clean guitar sound on the other channel. This clean guitar sound can be recorded using your favourite audio software on PC or Mac and used later for REAMPING.\r\n" +
"\r\n" +
"Setting the AUDIO MODE to REAMPING will reconfigure the USB audio to allow you to send a clean guitar signal via USB out from your PC or Mac and receive an emulated amplifier sound back in to your computer. The returned audio will have been emulated by the amplifier.";

        /// <summary>
        /// Describes how two existing sockets change roles to become the preamp output and power
        /// amp input when the loop is on. It warns that the cables must be unplugged before the
        /// setting is turned off.
        /// </summary>
        public const string EffectsLoopInfo =
"Many guitarists prefer to run their favourite time- and modulation-based effects in an effects loop (where the effects are placed after the preamp tone-shaping and distortion).  We’ve given you exactly that option and set up the ID:60TVP/-H, ID:260TVP and ID:100TVP so that the EMULATED OUTPUT and MP3/LINE INPUT sockets can be transformed into PREAMP OUTPUT (for sending a signal to your effects processor) and POWER AMP INPUT (for returning the effected signal to your amp).\r\n" +
"\r\n" +
"Switching on the Effects Loop via INSIDER means that in addition to using the studio quality effects within your amp, you can place your own external effects and stomp boxes ‘in the loop’ for a different sonic result. When the Effects Loop is activated, you may still use the USB audio interface as a line in/out.\r\n" +
"\r\n" +
"NOTE: Ensure that either of the Effects Loop jack cables are disconnected from the rear of your amplifier before switching this setting OFF to ensure that feedback is not produced.";

        /// <summary>
        /// First of four routing texts covering two sources (MP3/Line In and USB input) times two
        /// destinations (emulated output and speaker/power amp). All four end with the same
        /// recording sentence.
        /// </summary>
        public const string LineInToEmulated =
            "Controls whether an audio signal into the MP3/Line In socket is mixed to the emulated audio output. This is useful for controlling your audio mix whilst recording.";

        public const string LineInToPowerAmp =
            "Controls whether an audio signal into the MP3/Line In socket is mixed to the output of a connected speaker/cabinet. This is useful for controlling your audio mix whilst recording.";

        public const string UsbInToEmulated =
            "Controls whether an audio signal from the USB input is mixed to the emulated audio output. This is useful for controlling your audio mix whilst recording.";

        public const string UsbInToPowerAmp =
            "Controls whether an audio signal from the USB input is mixed to the output of a connected speaker/cabinet. This is useful for controlling your audio mix whilst recording.";

        public const string SpeakerMuteInfo = "Mutes all sound coming from the amp speaker. This is useful when recording from the USB connection.";

        public const string TuningModeInfo = "TUNING MODE";

        public const string FrontPanelTuningInfo = "FRONT PANEL TUNING";

        /// <summary>
        /// Offers two routes to a firmware update: the button next to this text, or launching the
        /// companion application with the amplifier connected over USB.
        /// </summary>
        public const string UpdateFirmware = "A newer version of firmware has been detected for your amplifier. Click this button to update your amplifier. Alternatively, you can launch INSIDER with your amplifier powered on and connected to your computer via USB to check for firmware updates.";

        public const string OpenKennetFootcontrollerSettings = "Click this button to customise the functions of your optional FS-12 5-button footcontroller, and its extended switching options when used together with your included FS-13 2-button footcontroller.";

        /// <summary>
        /// The rule that looper mode is chosen in pairs is stated only in this text; nothing in
        /// this class applies it.
        /// </summary>
        public const string KennetFootcontrollerSettings =
            "Selects the behaviour of the customisable footswitches of the optional FS-12 5-button footcontroller and FS-13 2-button footcontroller when used as an extension.\r\n" +
"\r\n" +
"Looper Mode must be selected in pairs.";

        /// <summary>
        /// Describes why a unit without an assigned model needs one: it cannot tell which amplifier
        /// variant it is until it is set.
        /// </summary>
        public const string DistributorModelSelectInfo = "The products that you have received have not been set up to behave as a specific model. This means that each unit does not know if it is a 100W head or a 60W combo etc. It is important to set each amplifier that you are using to the correct model, so that you get the best possible sound from the amplifier.";

        /// <summary>
        /// Maps a guitar modulation index to its description in ModTypeKnob order: 0 phaser, 1
        /// flanger, 2 chorus, 3 tremolo. For example, ModEffectType(2) returns ChorusInfo, while
        /// ModEffectType(4) or ModEffectType(-1) falls through to the default and returns
        /// PhaserInfo.
        /// </summary>
        public static string ModEffectType(int nModType)
        {
            switch (nModType)
            {
                case 0:
                    return PhaserInfo;

                case 1:
                    return FlangerInfo;

                case 2:
                    return ChorusInfo;

                case 3:
                    return TremoloInfo;

                // Out-of-range input is not reported. It returns the same text as index 0, so a
                // caller cannot tell a bad index from phaser by the result alone.
                default:
                    return PhaserInfo;
            }
        }

        /// <summary>
        /// Same layout as ModEffectType, except that index 1 gives the combined chorus/flanger text
        /// and index 2 gives the octave text, while 0 and 3 stay phaser and tremolo. For example,
        /// KennetModEffectType(1) returns ChorusFlangerInfo, and 7 returns PhaserInfo.
        /// </summary>
        public static string KennetModEffectType(int nModType)
        {
            switch (nModType)
            {
                case 0:
                    return PhaserInfo;

                case 1:
                    return ChorusFlangerInfo;

                case 2:
                    return OctaverInfo;

                case 3:
                    return TremoloInfo;

                default:
                    return PhaserInfo;
            }
        }

        /// <summary>
        /// Maps a delay index to its description in DlyTypeKnob order: 0 linear, 1 analogue, 2
        /// tape, 3 multi. For example, DlyEffectType(3) returns MultiInfo, and 5 falls back to
        /// LinearInfo, the same as 0.
        /// </summary>
        public static string DlyEffectType(int nDlyType)
        {
            switch (nDlyType)
            {
                case 0:
                    return LinearInfo;

                case 1:
                    return AnalogueInfo;

                case 2:
                    return TapeInfo;

                case 3:
                    return MultiInfo;

                default:
                    return LinearInfo;
            }
        }

        /// <summary>
        /// Maps a reverb index to its description in RvbTypeKnob order: 0 room, 1 hall, 2 spring, 3
        /// plate. For example, RvbEffectType(1) returns HallInfo, and -2 falls back to RoomInfo.
        /// </summary>
        public static string RvbEffectType(int nRvbType)
        {
            switch (nRvbType)
            {
                case 0:
                    return RoomInfo;

                case 1:
                    return HallInfo;

                case 2:
                    return SpringInfo;

                case 3:
                    return PlateInfo;

                default:
                    return RoomInfo;
            }
        }

        /// <summary>
        /// Maps a bass distortion index to its description in DistTypeKnob order: 0 drive, 1 dist,
        /// 2 modern, 3 fuzz. For example, DistEffectType(2) returns ModernInfo, and 9 falls back to
        /// DriveInfo.
        /// </summary>
        public static string DistEffectType(int nDistType)
        {
            switch (nDistType)
            {
                case 0:
                    return DriveInfo;

                case 1:
                    return DistInfo;

                case 2:
                    return ModernInfo;

                case 3:
                    return FuzzInfo;

                default:
                    return DriveInfo;
            }
        }

        /// <summary>
        /// Bass modulation lookup in BassModTypeKnob order. It matches ModEffectType except that
        /// index 1 returns EnvelopeInfo instead of FlangerInfo. For example, BassModEffectType(1)
        /// returns EnvelopeInfo, and 4 returns PhaserInfo.
        /// </summary>
        public static string BassModEffectType(int nModType)
        {
            switch (nModType)
            {
                case 0:
                    return PhaserInfo;

                case 1:
                    return EnvelopeInfo;

                case 2:
                    return ChorusInfo;

                case 3:
                    return TremoloInfo;

                // As in the other lookups, every index other than 0 to 3 gets the index-0 text, so
                // adding a fifth effect needs a new case here as well as a new knob description.
                default:
                    return PhaserInfo;
            }
        }

    }
}
