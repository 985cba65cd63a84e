/*
 * Holds one patch's settings: voice, tone knobs, TVP choice, three effect families (modulation,
 * delay, and a reverb slot that bass voices use for distortion), delay tempo, metronome, file
 * metadata and search tags. An IEffectPatch enters through ApplyEffectPatchParameters, which
 * routes by EffectType to a per-family method. That method finds the variant's group by range
 * tests over EffectVariants, stores the variant and group, copies the knob values and, when the
 * effect is on, moves FocusedEffect to it. The Current*Display properties turn the stored groups
 * back into Description strings through Enumeration.GetDescription, choosing the name table by
 * voice and FirmwareVersion, and reverb and distortion share one backing field read as one or the
 * other by voice. CanLoad applies the same voice and firmware rules to an incoming effect,
 * HasSameValuesAs compares the sound values of two patches, and the indexer reaches properties
 * through reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FenvaVo.Utilities;

namespace FenvaVo
{
    /// <summary>
    /// Defaults come from the constructor; most values are plain auto-properties, but the three
    /// adjust knobs, DlyTempo, TvpOn and the search-tag pair have setters that clamp input or keep
    /// derived state in step.
    /// </summary>
    public class Patch
    {
        #region Enumerations
        /// <summary>
        /// Member order matters: IsClassicVoice counts members before Acoustic1 (CleanWarm through
        /// OD2) as classic and IsBassVoice counts Bass1 and everything after it as bass, so a new
        /// voice has to be placed with both cut-offs in mind.
        /// </summary>
        public enum Voices
        {
            [Description("CLEAN WARM")]
            CleanWarm,
            [Description("CLEAN BRIGHT")]
            CleanBright,
            [Description("CRUNCH")]
            Crunch,
            [Description("SUPER CRUNCH")]
            SuperCrunch,
            [Description("OD 1")]
            OD1,
            [Description("OD 2")]
            OD2,
            [Description("ACOUSTIC 1")]
            Acoustic1,
            [Description("ACOUSTIC 2")]
            Acoustic2,
            [Description("AC SIM 1")]
            ACSim1,
            [Description("AC SIM 2")]
            ACSim2,
            [Description("BASS 1")]
            Bass1,
            [Description("BASS 2")]
            Bass2,
            [Description("END")]
            END_VOICES
        };

        /// <summary>
        /// The TvpOn setter copies the Description of the selected member into TvpDisplay, so these
        /// strings are what TvpDisplay holds while the TVP is on.
        /// </summary>
        public enum TVPs
        {
            [Description("EL84")]
            TVP_EL84,
            [Description("6V6")]
            TVP_6V6,
            [Description("EL34")]
            TVP_EL34,
            [Description("KT66")]
            TVP_KT66,
            [Description("6L6")]
            TVP_6L6,
            [Description("KT88")]
            TVP_KT88
        };

        public enum EmulatedOutputs
        {
            [Description("4 x 12")]
            EMOUT_4x12,
            [Description("1 x 12")]
            EMOUT_1x12,
            [Description("END")]
            END_EMULATED_OUTS
        };
           
        /// <summary>
        /// Nine slots, three in each of three groups; the constructor places modulation, delay and
        /// reverb in the three front-end slots.
        /// </summary>
        public enum EffectLocations
        {
            [Description("FRONT END SLOT 1")]
            FrontEnd1,
            [Description("FRONT END SLOT 2")]
            FrontEnd2,
            [Description("FRONT END SLOT 3")]
            FrontEnd3,
            [Description("EFFECT LOOP SLOT 1")]
            EffectsLoop1,
            [Description("EFFECT LOOP SLOT 2")]
            EffectsLoop2,
            [Description("EFFECT LOOP SLOT 3")]
            EffectsLoop3,
            [Description("STUDIO SLOT 1")]
            Studio1,
            [Description("STUDIO Slot 2")]
            Studio2,
            [Description("STUDIO Slot 3")]
            Studio3
        };

        /// <summary>
        /// The apply methods classify a variant by comparing it with each group's First* member,
        /// testing from the highest group down, so groups must keep this order and every variant
        /// must lie between its group's First and Last member. Example: Hall3 (35) fails the tests
        /// against FirstPlate (41) and FirstSpring (37) but passes FirstHall (33), so it is stored
        /// as HallType. Drive through Fuzz must also stay contiguous, because ApplyReverbParameters
        /// subtracts Drive to get a DistTypes value.
        /// </summary>
        public enum EffectVariants
        {
            [Description("PHASER")]
            FirstPhaser,
            [Description("PHASER 2")]
            Phaser2,
            [Description("PHASER 3")]
            Phaser3,
            [Description("PHASER 4")]
            LastPhaser,
            [Description("FLANGER")]
            FirstFlanger,
            [Description("FLANGER 2")]
            Flanger2,
            [Description("FLANGER 3")]
            Flanger3,
            [Description("FLANGER 4")]
            LastFlanger,
            [Description("CHORUS")]
            FirstChorus,
            [Description("CHORUS 2")]
            Chorus2,
            [Description("CHORUS 3")]
            Chorus3,
            [Description("CHORUS 4")]
            LastChorus,
            [Description("TREMOLO")]
            FirstTremolo,
            [Description("TREMOLO 2")]
            LastTremolo,
            [Description("ROTARY 1")]
            FirstRotary,
            [Description("ROTARY 2")]
            LastRotary,
            [Description("LINEAR")]
            FirstLinear,
            [Description("ANALOGUE")]
            FirstAnalogue,
            [Description("ANALOGUE 2")]
            Analogue2,
            [Description("ANALOGUE 3")]
            Analogue3,
            [Description("ANALOGUE 4")]
            LastAnalogue,
            [Description("TAPE")]
            FirstTape,
            [Description("TAPE 2")]
            Tape2,
            [Description("TAPE 3")]
            Tape3,
            [Description("TAPE 4")]
            LastTape,
            [Description("MULTI")]
            FirstMulti,
            [Description("MULTI 2")]
            Multi2,
            [Description("MULTI 3")]
            Multi3,
            [Description("MULTI 4")]
            LastMulti,
            [Description("ROOM")]
            FirstRoom,
            [Description("ROOM 2")]
            Room2,
            [Description("ROOM 3")]
            Room3,
            [Description("ROOM 4")]
            LastRoom,
            [Description("HALL")]
            FirstHall,
            [Description("HALL 2")]
            Hall2,
            [Description("HALL 3")]
            Hall3,
            [Description("HALL 4")]
            LastHall,
            [Description("SPRING")]
            FirstSpring,
            [Description("SPRING 2")]
            Spring2,
            [Description("SPRING 3")]
            Spring3,
            [Description("SPRING 4")]
            LastSpring,
            [Description("PLATE")]
            FirstPlate,
            [Description("PLATE 2")]
            Plate2,
            [Description("PLATE 3")]
            Plate3,
            [Description("PLATE 4")]
            LastPlate,
            [Description("ENVELOPE")]
            Envelope,
            [Description("DRIVE")]
            Drive,
            [Description("DIST")]
            Dist,
            [Description("MODERN")]
            Modern,
            [Description("FUZZ")]
            Fuzz,
            [Description("CHORUS-FLANGER")]
            ChorusFlanger,
            [Description("OCTAVER")]
            Octaver,
            [Description("END")]
            END_EFFECT_VARIANTS     // CAUTION: Do not move position of this enumeration - MUST be last one 
        };

        /// <summary>
        /// Positions 0 to 3 are shared with KennetModTypes and BassModTypes; CurrentModDisplay
        /// casts between the three by value, so Flanger (1) can read as CHORUS-FLANGER or ENVELOPE
        /// and Chorus (2) as OCTAVER.
        /// </summary>
        public enum ModTypes    // Modulation Effect Types with Pedal floor display Strings
        {
            [Description("PHASER")]
            Phaser,
            [Description("FLANGER")]
            Flanger,
            [Description("CHORUS")]
            Chorus,
            [Description("TREMOLO")]
            Tremolo
        };

        /// <summary>
        /// Must keep the same positions as ModTypes: on firmware "2" CurrentModDisplay casts
        /// m_enCurrentMod to this type, and ApplyModulationParameters stores ChorusFlanger as
        /// Flanger and Octaver as Chorus so those positions match.
        /// </summary>
        public enum KennetModTypes    // Modulation Effect Types with 2JFLM pedal floor display Strings
        {
            [Description("PHASER")]
            Phaser,
            [Description("CHORUS-FLANGER")]
            ChorusFlanger,
            [Description("OCTAVER")]
            Octaver,
            [Description("TREMOLO")]
            Tremolo
        };

        /// <summary>
        /// Same positions as ModTypes; CurrentModDisplay uses this table for every bass voice,
        /// whatever the firmware, so the Flanger position reads as ENVELOPE.
        /// </summary>
        public enum BassModTypes    // Modulation Effect Types with Pedal floor display Strings
        {
            [Description("PHASER")]
            Phaser,
            [Description("ENVELOPE")]
            Envelope,
            [Description("CHORUS")]
            Chorus,
            [Description("TREMOLO")]
            Tremolo
        };

        /// <summary>
        /// Stored in CurrentDly by ApplyDelayParameters; CurrentDlyDisplay shows the Description
        /// only while DlyOn is true.
        /// </summary>
        public enum DlyTypes    // Delay Effect Types with Pedal floor display Strings
        {
            [Description("LINEAR")]
            Linear,
            [Description("ANALOGUE")]
            Analogue,
            [Description("TAPE")]
            Tape,
            [Description("MULTI")]
            Multi
        };

        /// <summary>
        /// Its backing field also holds the distortion choice: Room, Hall, Spring and Plate share
        /// values 0 to 3 with Drive, Dist, Modern and Fuzz.
        /// </summary>
        public enum RvbTypes    // Reverb Effect Types with Pedal floor display Strings
        {
            [Description("ROOM")]
            Room,
            [Description("HALL")]
            Hall,
            [Description("SPRING")]
            Spring,
            [Description("PLATE")]
            Plate
        };

        /// <summary>
        /// Order must match Drive through Fuzz in EffectVariants, because ApplyReverbParameters
        /// converts by subtracting EffectVariants.Drive.
        /// </summary>
        public enum DistTypes    // Distortion Effect Types with Pedal floor display Strings
        {
            [Description("DRIVE")]
            Drive,
            [Description("DIST")]
            Dist,
            [Description("MODERN")]
            Modern,
            [Description("FUZZ")]
            Fuzz
        };

        /// <summary>
        /// The apply methods set only the three *Selected members, and only when the incoming
        /// effect is on; the three Deselected members carry no Description.
        /// </summary>
        public enum FocusedEffects  // Effect selected for editing
        {
            [Description("NONE")]
            None,
            [Description("MODULATION")]
            ModSelected,
            [Description("DELAY")]
            DlySelected,
            [Description("REVERB")]
            RvbSelected,
            ModDeselected,
            DlyDeselected,
            RvbDeselected
        };

        /// <summary>
        /// ApplyEffectPatchParameters sends Reverb and Distortion down the same path, and CanLoad
        /// refuses Reverb on bass voices and Distortion on the others.
        /// </summary>
        public enum EffectTypes // Modulation, Delay, Reverb & Distortion
        {
            [Description("MODULATION")]
            Modulation,
            [Description("DELAY")]
            Delay,
            [Description("REVERB")]
            Reverb,
            [Description("DISTORTION")]
            Distortion
        };

        public enum MetronomeTypes
        {
            [Description("CLICK")]
            FirstMetronome,
            [Description("BLOCK")]
            Metronome2,
            [Description("HI-HAT")]
            Metronome3,
            [Description("SNARE")]
            Metronome4,
            [Description("COWBELL")]
            Metronome5,
            [Description("KICK")]
            LastMetronome,
            [Description("END")]
            END_METRONOME_TYPES
        };

        /// <summary>
        /// NotSet is -1, so the real genres number from 0 (Americana); the constructor gives both
        /// Genre and SubGenre NotSet.
        /// </summary>
        public enum Genres
        {
            [Description("NOT SET")]
            NotSet = -1,
            [Description("AMERICANA")]
            Americana,
            [Description("BLACK METAL")]
            BlackMetal,
            [Description("BLUEGRASS")]
            Bluegrass,
            [Description("BLUES")]
            Blues,
            [Description("CELTIC")]
            Celtic,
            [Description("CLASSIC ROCK")]
            ClassicRock,
            [Description("CLASSICAL")]
            Classical,
            [Description("COUNTRY")]
            Country,
            [Description("DEATH METAL")]
            DeathMetal,
            [Description("DISCO")]
            Disco,
            [Description("DJENT")]
            Djent,
            [Description("DOOM")]
            Doom,
            [Description("ELECTRONIC")]
            Electronic,
            [Description("FOLK")]
            Folk,
            [Description("FUNK")]
            Funk,
            [Description("FUSION")]
            Fusion,
            [Description("GOSPEL")]
            Gospel,
            [Description("GRUNGE")]
            Grunge,
            [Description("HARDCORE")]
            Hardcore,
            [Description("HEAVY ROCK")]
            HeavyRock,
            [Description("HIP-HOP")]
            HipHop,
            [Description("HOUSE")]
            House,
            [Description("INDIE")]
            Indie,
            [Description("INDUSTRIAL")]
            Industrial,
            [Description("JAZZ")]
            Jazz,
            [Description("JUNGLE")]
            Jungle,
            [Description("MATHCORE")]
            Mathcore,
            [Description("METAL")]
            Metal,
            [Description("NEOCLASSICAL")]
            Neoclassical,
            [Description("OPERA")]
            Opera,
            [Description("POP")]
            Pop,
            [Description("POP ROCK")]
            PopRock,
            [Description("PROG")]
            Prog,
            [Description("PUNK")]
            Punk,
            [Description("RAP")]
            Rap,
            [Description("REGGAE")]
            Reggae,
            [Description("R&B")]
            RnB,
            [Description("ROCK")]
            Rock,
            [Description("ROCKABILLY")]
            Rockabilly,
            [Description("SAMBA")]
            Samba,
            [Description("SKA")]
            Ska,
            [Description("SOUL")]
            Soul,
            [Description("SURF")]
            Surf,
            [Description("TECHNO")]
            Techno,
            [Description("THRASH")]
            Thrash,
            [Description("END")]
            END_GENRES
        };
        #endregion


        #region Public Consts
        public const string DEFAULT_PATCH_NAME = @"NEW PATCH";
        public const string DEFAULT_EFFECT_NAME = @"OFF";
        /// <summary>
        /// DlyTempo pins every assignment into MIN_DLY_TEMPO..MAX_DLY_TEMPO, and the default tempo
        /// equals the maximum.
        /// </summary>
        public const ushort MAX_DLY_TEMPO = 2000;
        public const ushort MIN_DLY_TEMPO = 100;
        private const ushort DEFAULT_DLY_TEMPO = 2000;
        /// <summary>
        /// Upper bound for ModAdjust, DlyAdjust and RvbAdjust; it is a double, so the setters
        /// compare an int against it and cast it back to int when clamping.
        /// </summary>
        private const double MAXIMUM_PERMITTED_KNOB = (double)127;
        #endregion


        #region Public Properties
        public int AmpLocation { get; set; }
        public Boolean IsNewPatch { get; set; }
        public Voices Voice { get; set; }
        public int Gain { get; set; }
        public int Volume { get; set; }
        public int Bass { get; set; }
        public int Middle { get; set; }
        public int Treble { get; set; }
        public int ISF { get; set; }
        public TVPs TVP { get; set; }
        /// <summary>
        /// Written only by the TvpOn setter, so it holds the TVP name from the moment TvpOn was
        /// last assigned; changing TVP afterwards does not refresh it.
        /// </summary>
        public string TvpDisplay { get; private set; }

        public Boolean ModOn { get; set; }
        public EffectLocations ModLocation { get; set; }
        public EffectVariants PhaserType { get; set; }
        public EffectVariants FlangerType { get; set; }
        public EffectVariants ChorusType { get; set; }
        public EffectVariants TremoloType { get; set; }
        /// <summary>
        /// Clamps into 0..127: 200 is stored as 127 and -5 as 0. ModAdjust2, ModLevel and ModRate
        /// store whatever they are given.
        /// </summary>
        public int ModAdjust 
        { 
            get { return m_nModAdjust1; } 
            set
            {
                if (value < 0)
                    m_nModAdjust1 = 0;
                else if (value > MAXIMUM_PERMITTED_KNOB)
                    m_nModAdjust1 = (int)MAXIMUM_PERMITTED_KNOB;
                else
                    m_nModAdjust1 = value;
            }
        }
        public int ModAdjust2 { get; set; }
        public int ModLevel { get; set; }
        public int ModRate { get; set; }

        public Boolean DlyOn { get; set; }
        public EffectLocations DlyLocation { get; set; }
        public EffectVariants LinearType { get; set; }
        public EffectVariants AnalogueType { get; set; }
        public EffectVariants TapeType { get; set; }
        public EffectVariants MultiType { get; set; }
        /// <summary>
        /// Same 0..127 clamp as ModAdjust; DlyAdjust2 and DlyLevel are stored unchanged.
        /// </summary>
        public int DlyAdjust { 
            get { return m_nDlyAdjust1; }
            set
            {
                if (value < 0)
                    m_nDlyAdjust1 = 0;
                else if (value > MAXIMUM_PERMITTED_KNOB)
                    m_nDlyAdjust1 = (int)MAXIMUM_PERMITTED_KNOB;
                else
                    m_nDlyAdjust1 = value;
            }
        }
        public int DlyAdjust2 { get; set; }
        public int DlyLevel { get; set; }
     
        public Boolean RvbOn { get; set; }
        public EffectLocations RvbLocation { get; set; }
        public EffectVariants RoomType { get; set; }
        public EffectVariants HallType { get; set; }
        public EffectVariants SpringType { get; set; }
        public EffectVariants PlateType { get; set; }
        /// <summary>
        /// Same 0..127 clamp as ModAdjust; RvbAdjust2 and RvbLevel are stored unchanged.
        /// </summary>
        public int RvbAdjust { 
            get { return m_nRvbAdjust1; }
            set
            {
                if (value < 0)
                    m_nRvbAdjust1 = 0;
                else if (value > MAXIMUM_PERMITTED_KNOB)
                    m_nRvbAdjust1 = (int)MAXIMUM_PERMITTED_KNOB;
                else
                    m_nRvbAdjust1 = value;
            }
        }
        public int RvbAdjust2 { get; set; }
        public int RvbLevel { get; set; }

        /// <summary>
        /// The apply methods move this to the family just loaded, but only when that effect is on;
        /// an off effect leaves it as it was.
        /// </summary>
        public FocusedEffects FocusedEffect { get; set; }

        /// <summary>
        /// TVP must be set before TvpOn, because the setter reads TVP to build TvpDisplay; when
        /// TvpOn is false the display reads OFF.
        /// </summary>
        public Boolean TvpOn
        {
            get { return m_bTvpOn; }
            set
            {
                m_bTvpOn = value;
                TvpDisplay = m_bTvpOn ? Enumeration.GetDescription(TVP) : DEFAULT_EFFECT_NAME;
            }
        }

        /// <summary>
        /// Starts at DEFAULT_DLY_TEMPO, so a new patch holds a tempo inside the permitted range
        /// without any assignment; the constructor never sets DlyTempo.
        /// </summary>
        private ushort m_shDlyTempo = DEFAULT_DLY_TEMPO;
        /// <summary>
        /// Out-of-range values are pinned to the nearest limit: 50 becomes 100 and 3000 becomes
        /// 2000.
        /// </summary>
        public ushort DlyTempo 
        { 
            get { return m_shDlyTempo; }
            set 
            { 
                if (value > MAX_DLY_TEMPO)
                    m_shDlyTempo = MAX_DLY_TEMPO;
                else if (value < MIN_DLY_TEMPO)
                    m_shDlyTempo = MIN_DLY_TEMPO;
                else
                    m_shDlyTempo = value;
            }
        }

        /// <summary>
        /// Splits DlyTempo into high and low bytes; for the default 2000 (0x07D0) the high byte is
        /// 7 and the low byte is 208. The mask keeps each part within 0..255, so Convert.ToByte
        /// cannot overflow.
        /// </summary>
        public byte DlyTempoHiByte { get { return Convert.ToByte((DlyTempo >> 8) & 0xFF); } }
        public byte DlyTempoLoByte { get { return Convert.ToByte(DlyTempo & 0xFF); } }

        public int MetronomeBPM { get; set; }
        public MetronomeTypes MetronomeType { get; set; }

        public String TrackName { get; set; }
        public Boolean TrackRepeat { get; set; }

        public int Tuner { get; set; }
        
        #endregion

        #region Public Properties (relating to the File Manager)
        public String Bench { get; set; }
        public Boolean Bright { get; set; }
        public Boolean Fat { get; set; }
        public Boolean HotBias { get; set; }
        public Boolean SolidStateRectifier { get; set; }
        public int NoiseGateSensitivity { get; set; }
        public String FileLocation { get; set; }
        /// <summary>
        /// Compared against the strings "1" and "2" by CanLoad and CurrentModDisplay; any other
        /// string disables every firmware-specific rule in both.
        /// </summary>
        public String FirmwareVersion { get; set; }
        public Boolean CanEdit { get; set; }
        public Boolean CanShare { get; set; }
        public DateTime DateModified { get; set; }
        public String PatchName { get; set; }
        public String Creator { get; set; }
        public Genres Genre { get; set; }
        public Genres SubGenre { get; set; }
        public String About { get; set; }

        #endregion

        #region Public Properties (Global GET & SET functions)
        /// <summary>
        /// CurrentMod, CurrentDly and CurrentRvb hold which group of each family is active, while
        /// the matching *Type property holds the variant chosen within that group.
        /// </summary>
        public ModTypes CurrentMod { get { return m_enCurrentMod; } set { m_enCurrentMod = value; } }
        public DlyTypes CurrentDly { get { return m_enCurrentDly; } set { m_enCurrentDly = value; } }
        public RvbTypes CurrentRvb { get { return m_enCurrentRvb; } set { m_enCurrentRvb = value; } }
        /// <summary>
        /// Distortion shares the reverb field (see ApplyEffectPatchParameters and CurrentRvbDisplay), so
        /// it is saved, sent and compared as CurrentRvb.
        /// </summary>
        public DistTypes CurrentDist { get { return (DistTypes)m_enCurrentRvb; } set { m_enCurrentRvb = (RvbTypes)value; } }

        /// <summary>
        /// Picks the name in priority order: OFF while modulation is off, then the bass table for
        /// any bass voice, then the firmware "2" table, and otherwise ModTypes. Example: a bass
        /// voice with CurrentMod Flanger shows ENVELOPE even on firmware "2".
        /// </summary>
        public String CurrentModDisplay
        {
            get
            {
                if (!ModOn)
                    return DEFAULT_EFFECT_NAME;

                if (IsBassVoice())
                    return Enumeration.GetDescription((BassModTypes)m_enCurrentMod);

                if (FirmwareVersion == "2")
                    return Enumeration.GetDescription((KennetModTypes)m_enCurrentMod);

                return Enumeration.GetDescription(m_enCurrentMod);
            }
        }

        /// <summary>
        /// Shows OFF while delay is off, even though CurrentDly keeps its last group.
        /// </summary>
        public String CurrentDlyDisplay { get { return DlyOn ? Enumeration.GetDescription(CurrentDly) : DEFAULT_EFFECT_NAME; } }

        /// <summary>
        /// Reads the shared field as a distortion for bass voices and as a reverb otherwise, so a
        /// stored value of 2 shows MODERN on Bass1 and SPRING on CleanWarm.
        /// </summary>
        public String CurrentRvbDisplay
        {
            get
            {
                if (!RvbOn)
                    return DEFAULT_EFFECT_NAME;

                return IsBassVoice() ? Enumeration.GetDescription((DistTypes)m_enCurrentRvb) : Enumeration.GetDescription(m_enCurrentRvb);
            }
        }
        #endregion


        #region Private Members
        private bool m_bTvpOn;
        private ModTypes m_enCurrentMod;
        private int m_nModAdjust1;
        private DlyTypes m_enCurrentDly;
        private int m_nDlyAdjust1;
        /// <summary>
        /// Backs both CurrentRvb and CurrentDist and holds whichever was written last; the voice
        /// decides which of the two it is read as for display.
        /// </summary>
        private RvbTypes m_enCurrentRvb;
        private int m_nRvbAdjust1;
        #endregion


        #region Search Tag ('META') Methods and Properties
        /// <summary>
        /// Setting the string rebuilds the list by splitting on ';', so the two stay in step. An
        /// empty string yields a list with one empty entry, and a null value throws from Split.
        /// </summary>
        public string SearchTagsString
        {
            get { return m_szSearchTags; }
            set
            {
                m_szSearchTags = value;
                m_lstSearchTags = new List<string>(m_szSearchTags.Split(';'));
            }
        }

        /// <summary>
        /// Setting the list rebuilds the string joined with ';'. The list is kept by reference, so
        /// later edits made through this getter do not reach SearchTagsString until one of the
        /// setters runs again.
        /// </summary>
        public List<string> SearchTags
        {
            get { return m_lstSearchTags; }
            set
            {
                m_lstSearchTags = value;
                m_szSearchTags = string.Join(";", m_lstSearchTags.ToArray());
            }
        }

        /// <summary>
        /// Both start empty without passing through either setter, so a new patch has zero tags
        /// rather than the single empty entry an empty SearchTagsString would produce.
        /// </summary>
        private List<string> m_lstSearchTags = new List<string>();
        private string m_szSearchTags = string.Empty;
        #endregion


        #region Constructor
        /// <summary>
        /// TVP is assigned before TvpOn so TvpDisplay is built from EL84. The Current* fields keep
        /// their zero values (Phaser, Linear, Room) and ModOn, DlyOn and RvbOn stay false, so all
        /// three effects start off. FirmwareVersion "1" means CanLoad refuses ChorusFlanger and
        /// Octaver until it changes.
        /// </summary>
        public Patch()
        {
            IsNewPatch = true;

            AmpLocation = -1;
            Voice = Voices.CleanWarm;
            Gain = 64;
            Volume = 64;
            Bass = 64;
            Middle = 64;
            Treble = 64;
            ISF = 64;
            TVP = TVPs.TVP_EL84;
            TvpOn = true;

            ModLocation = EffectLocations.FrontEnd1;
            PhaserType = EffectVariants.FirstPhaser;
            FlangerType = EffectVariants.FirstFlanger;
            ChorusType = EffectVariants.FirstChorus;
            TremoloType = EffectVariants.FirstTremolo;

            DlyLocation = EffectLocations.FrontEnd2;
            LinearType = EffectVariants.FirstLinear;
            AnalogueType = EffectVariants.FirstAnalogue;
            TapeType = EffectVariants.FirstTape;
            MultiType = EffectVariants.FirstMulti;

            RvbLocation = EffectLocations.FrontEnd3;
            RoomType = EffectVariants.FirstRoom;
            HallType = EffectVariants.FirstHall;
            SpringType = EffectVariants.FirstSpring;
            PlateType = EffectVariants.FirstPlate;

            FocusedEffect = FocusedEffects.None;

            MetronomeBPM = 120;
            MetronomeType = MetronomeTypes.FirstMetronome;
            TrackName = @"NO TRACK";

            CanEdit = true;
            CanShare = true;
            DateModified = DateTime.UtcNow;
            PatchName = Patch.DEFAULT_PATCH_NAME;
            Creator = @"NAME NOT SET";
            Genre = Genres.NotSet;
            SubGenre = Genres.NotSet;
            About = @"NO DESCRIPTION";

            FirmwareVersion = @"1";

            Bench = "0";
        }


        #endregion


        #region Interface Members
        /// <summary>
        /// Routes by EffectType; Reverb and Distortion share one handler because both live in the
        /// reverb slot. Any other EffectType leaves the patch untouched, and CanLoad is not
        /// consulted here.
        /// </summary>
        public void ApplyEffectPatchParameters(IEffectPatch effectPatch)
        {
            switch (effectPatch.EffectType)
            {
                case EffectTypes.Modulation:
                    ApplyModulationParameters(effectPatch);
                    break;

                case EffectTypes.Delay:
                    ApplyDelayParameters(effectPatch);
                    break;

                case EffectTypes.Reverb:
                case EffectTypes.Distortion:
                    ApplyReverbParameters(effectPatch);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Compares sound values only: locations, FocusedEffect, metronome, track, tuner,
        /// file-manager data and search tags are left out, so two patches with different names can
        /// match. Every comparison runs with no early exit, distortion is compared through
        /// CurrentRvb, and a null argument gives false.
        /// </summary>
        public bool HasSameValuesAs(Patch that)
        {
            if (that == null)
                return false;

            var result = true;

            result &= this.AnalogueType == that.AnalogueType;
            result &= this.Bass == that.Bass;
            result &= this.ChorusType == that.ChorusType;
            result &= this.CurrentDly == that.CurrentDly;
            result &= this.CurrentMod == that.CurrentMod;
            result &= this.CurrentRvb == that.CurrentRvb;
            result &= this.DlyAdjust == that.DlyAdjust;
            result &= this.DlyAdjust2 == that.DlyAdjust2;
            result &= this.DlyLevel == that.DlyLevel;
            result &= this.DlyOn == that.DlyOn;
            result &= this.DlyTempo == that.DlyTempo;
            // Both bytes are derived from DlyTempo, so they agree whenever DlyTempo does.
            result &= this.DlyTempoHiByte == that.DlyTempoHiByte;
            result &= this.DlyTempoLoByte == that.DlyTempoLoByte;
            result &= this.FlangerType == that.FlangerType;
            result &= this.Gain == that.Gain;
            result &= this.HallType == that.HallType;
            result &= this.ISF == that.ISF;
            result &= this.LinearType == that.LinearType;
            result &= this.Middle == that.Middle;
            result &= this.ModAdjust == that.ModAdjust;
            result &= this.ModAdjust2 == that.ModAdjust2;
            result &= this.ModLevel == that.ModLevel;
            result &= this.ModOn == that.ModOn;
            result &= this.ModRate == that.ModRate;
            result &= this.MultiType == that.MultiType;
            result &= this.PhaserType == that.PhaserType;
            result &= this.PlateType == that.PlateType;
            result &= this.RoomType == that.RoomType;
            result &= this.RvbAdjust == that.RvbAdjust;
            result &= this.RvbAdjust2 == that.RvbAdjust2;
            result &= this.RvbLevel == that.RvbLevel;
            result &= this.RvbOn == that.RvbOn;
            result &= this.SpringType == that.SpringType;
            result &= this.TapeType == that.TapeType;
            result &= this.Treble == that.Treble;
            result &= this.TremoloType == that.TremoloType;
            result &= this.TVP == that.TVP;
            result &= this.TvpOn == that.TvpOn;
            result &= this.Voice == that.Voice;
            result &= this.Volume == that.Volume;

            return result;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Handles the special cases first, then tests groups from the highest First* value down;
        /// since FirstPhaser is 0, every variant matches some branch. Example: Chorus3 (10) fails
        /// the FirstTremolo (12) test and passes FirstChorus (8), so it becomes ChorusType with
        /// CurrentMod Chorus.
        /// </summary>
        private void ApplyModulationParameters(IEffectPatch effectPatch)
        {
            // ChorusFlanger (and the bass Envelope) takes the flanger slot and Octaver the chorus
            // slot. On firmware "2" the display shows these positions as CHORUS-FLANGER and OCTAVER.
            if (effectPatch.EffectVariant == Patch.EffectVariants.ChorusFlanger || effectPatch.EffectVariant == Patch.EffectVariants.Envelope)
            {
                FlangerType = effectPatch.EffectVariant;
                CurrentMod = Patch.ModTypes.Flanger;
            }
            else if (effectPatch.EffectVariant == Patch.EffectVariants.Octaver)
            {
                ChorusType = effectPatch.EffectVariant;
                CurrentMod = Patch.ModTypes.Chorus;
            }
            else if (effectPatch.EffectVariant >= Patch.EffectVariants.FirstTremolo)
            {
                TremoloType = effectPatch.EffectVariant;
                CurrentMod = Patch.ModTypes.Tremolo;
            }
            else if (effectPatch.EffectVariant >= Patch.EffectVariants.FirstChorus)
            {
                ChorusType = effectPatch.EffectVariant;
                CurrentMod = Patch.ModTypes.Chorus;
            }
            else if (effectPatch.EffectVariant >= Patch.EffectVariants.FirstFlanger)
            {
                FlangerType = effectPatch.EffectVariant;
                CurrentMod = Patch.ModTypes.Flanger;
            }
            else if (effectPatch.EffectVariant >= Patch.EffectVariants.FirstPhaser)
            {
                PhaserType = effectPatch.EffectVariant;
                CurrentMod = Patch.ModTypes.Phaser;
            }

            // The knob values are copied whichever branch ran; ModAdjust goes through its 0..127
            // clamp. ModOn is assigned before the focus test below reads it.
            ModAdjust = effectPatch.EffectAdjust1;
            ModAdjust2 = effectPatch.EffectAdjust2;
            ModLevel = effectPatch.EffectLevel;
            ModOn = effectPatch.EffectOn;
            ModRate = effectPatch.EffectRate;

            if (ModOn)
                FocusedEffect = Patch.FocusedEffects.ModSelected;
        }

        /// <summary>
        /// Uses the same highest-first test over the four delay groups. A variant below FirstLinear
        /// matches no branch and leaves the delay types and CurrentDly unchanged, while anything at
        /// or above FirstMulti, reverbs included, is treated as multi. The knob values are copied
        /// in every case.
        /// </summary>
        private void ApplyDelayParameters(IEffectPatch effectPatch)
        {
            if (effectPatch.EffectVariant >= Patch.EffectVariants.FirstMulti)
            {
                MultiType = effectPatch.EffectVariant;
                CurrentDly = Patch.DlyTypes.Multi;
            }
            else if (effectPatch.EffectVariant >= Patch.EffectVariants.FirstTape)
            {
                TapeType = effectPatch.EffectVariant;
                CurrentDly = Patch.DlyTypes.Tape;
            }
            else if (effectPatch.EffectVariant >= Patch.EffectVariants.FirstAnalogue)
            {
                AnalogueType = effectPatch.EffectVariant;
                CurrentDly = Patch.DlyTypes.Analogue;
            }
            else if (effectPatch.EffectVariant >= Patch.EffectVariants.FirstLinear)
            {
                LinearType = effectPatch.EffectVariant;
                CurrentDly = Patch.DlyTypes.Linear;
            }

            DlyAdjust = effectPatch.EffectAdjust1;
            DlyAdjust2 = effectPatch.EffectAdjust2;
            DlyLevel = effectPatch.EffectLevel;
            DlyOn = effectPatch.EffectOn;
            // EffectRate_DelayTempo passes through the DlyTempo clamp, so a value of 50 is stored
            // as 100; EffectRate is not read for delay.
            DlyTempo = effectPatch.EffectRate_DelayTempo;

            if (DlyOn)
                FocusedEffect = Patch.FocusedEffects.DlySelected;
        }

        /// <summary>
        /// Distortion is tested first because Drive through Fuzz sit above FirstPlate and would
        /// otherwise fall into the plate branch. That branch writes only CurrentDist and leaves
        /// RoomType through PlateType as they were.
        /// </summary>
        private void ApplyReverbParameters(IEffectPatch effectPatch)
        {
            // Distortions follow the reverbs in the enum and keep their own order, Drive to Fuzz.
            // The same highest-first range test is then used for the reverb groups, from Room to
            // Plate.
            if (effectPatch.EffectVariant >= Patch.EffectVariants.Drive && effectPatch.EffectVariant <= Patch.EffectVariants.Fuzz)
            {
                // Example: Modern (48) minus Drive (46) is 2, which is DistTypes.Modern, stored in
                // the shared field where CurrentRvb would read it as Spring.
                CurrentDist = (DistTypes)(effectPatch.EffectVariant - Patch.EffectVariants.Drive);
            }
            else if (effectPatch.EffectVariant >= Patch.EffectVariants.FirstPlate)
            {
                PlateType = effectPatch.EffectVariant;
                CurrentRvb = Patch.RvbTypes.Plate;
            }
            else if (effectPatch.EffectVariant >= Patch.EffectVariants.FirstSpring)
            {
                SpringType = effectPatch.EffectVariant;
                CurrentRvb = Patch.RvbTypes.Spring;
            }
            else if (effectPatch.EffectVariant >= Patch.EffectVariants.FirstHall)
            {
                HallType = effectPatch.EffectVariant;
                CurrentRvb = Patch.RvbTypes.Hall;
            }
            else if (effectPatch.EffectVariant >= Patch.EffectVariants.FirstRoom)
            {
                RoomType = effectPatch.EffectVariant;
                CurrentRvb = Patch.RvbTypes.Room;
            }

            // Reverb has no rate or tempo, so neither EffectRate nor EffectRate_DelayTempo is
            // read.
            RvbAdjust = effectPatch.EffectAdjust1;
            RvbAdjust2 = effectPatch.EffectAdjust2;
            RvbLevel = effectPatch.EffectLevel;
            RvbOn = effectPatch.EffectOn;

            if (RvbOn)
                FocusedEffect = Patch.FocusedEffects.RvbSelected;
        }
        #endregion

        #region Public   Methods
        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, each line pairs a variant or type with a voice
        /// or firmware condition, and any match refuses the load. Firmware "2" refuses only the
        /// base FirstFlanger and FirstChorus (Flanger2 still passes), and firmware "1" refuses
        /// ChorusFlanger and Octaver. Example: Envelope is refused on CleanWarm and allowed on
        /// Bass1.
        /// </summary>
        public Boolean CanLoad(IEffectPatch effectPatch)
        {
            var result = true;

            if (effectPatch.EffectVariant == EffectVariants.FirstFlanger && IsBassVoice() ||
                effectPatch.EffectVariant == EffectVariants.Envelope && !IsBassVoice() ||
                effectPatch.EffectType == EffectTypes.Reverb && IsBassVoice() ||
                effectPatch.EffectType == EffectTypes.Distortion && !IsBassVoice() ||
                effectPatch.EffectVariant == EffectVariants.ChorusFlanger && FirmwareVersion == "1" ||
                effectPatch.EffectVariant == EffectVariants.FirstFlanger && FirmwareVersion == "2" ||
                effectPatch.EffectVariant == EffectVariants.Octaver && FirmwareVersion == "1" ||
				effectPatch.EffectVariant == EffectVariants.FirstChorus && FirmwareVersion == "2")
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Reads the current Voice, so changing Voice changes the answers of CanLoad and of both
        /// display properties that depend on it.
        /// </summary>
        public bool IsBassVoice()
        {
            return IsBassVoice((int)Voice);
        }

        public bool IsClassicVoice()
        {
            return IsClassicVoice((int)Voice);
        }

        /// <summary>
        /// Any value from Bass1 (10) upward counts as bass, END_VOICES (12) and larger out-of-range
        /// integers included.
        /// </summary>
        public static bool IsBassVoice(int voice)
        {
            return voice >= (int)Voices.Bass1;
        }

        /// <summary>
        /// Values below Acoustic1 (6), that is CleanWarm through OD2, count as classic; negative
        /// integers do too.
        /// </summary>
        public static bool IsClassicVoice(int voice)
        {
            return voice < (int)Voices.Acoustic1;
        }

        /// <summary>
        /// Finds the public property whose name equals the enParameterMessageID member name and
        /// reads or writes it by reflection, so each ID used must match a property name exactly. An
        /// unmatched name makes GetProperty return null and the access throws
        /// NullReferenceException, an undefined ID gives a null name that GetProperty rejects, and
        /// on set a value of the wrong type makes SetValue throw. Values set this way still run the
        /// property setters, so clamps and the TvpDisplay update apply.
        /// </summary>
        public object this[enParameterMessageID index]
        {
            get
            {
                string info = Enum.GetName(index.GetType(), index);
                return GetType().GetProperty(info).GetValue(this, null);
            }

            set
            {
                string info = Enum.GetName(index.GetType(), index);
                GetType().GetProperty(info).SetValue(this, value, null);
            }
        }
        #endregion
    }
}
