/*
 * Builds a single-effect preset from a full Patch by copying one of its four effect sections
 * (modulation, delay, reverb or distortion) together with the patch's descriptive metadata. The
 * constructor picks the section, and the matching Create method fills the fields. Two pairs of
 * values are kept in step by their setters. The knob rate and the delay tempo convert into each
 * other when EffectType is Delay. The search tags are held both as a list and as a
 * semicolon-joined string, and setting either one rebuilds the other.
 */
using System;
using System.Collections.Generic;
using FenvaVo;
using IxvaBex.Utilities;

namespace IxvaBex
{
    public class EffectPatch : IEffectPatch
    {
        /// <summary>
        /// The tag list and m_szSearchTags are two forms of the same tags, and each is rebuilt
        /// whenever the other is assigned through its property.
        /// </summary>
        private List<string> m_lstSearchTags = new List<string>();
        private string m_szSearchTags = string.Empty;

        public Patch.EffectTypes m_enEffectType;
        public Patch.EffectVariants m_enEffectVariant;
        /// <summary>
        /// Writing m_nEffectRate or m_nEffectRate_DelayTempo directly, rather than through
        /// EffectRate or EffectRate_DelayTempo, leaves the other value unchanged.
        /// </summary>
        public int m_nEffectRate;
        public ushort m_nEffectRate_DelayTempo;
        
        public string FileLocation { get; set; }
        public string FirmwareVersion { get; set; }
        public bool CanEdit { get; set; }
        public bool CanShare { get; set; }
        public DateTime DateModified { get; set; }
        
        public bool EffectOn { get; set; }

        public int EffectAdjust1 { get; set; }
        public int EffectAdjust2 { get; set; }
        public int EffectLevel { get; set; }

        public string EffectName { get; set; }
        public string Creator { get; set; }
        public Patch.Genres Genre { get; set; }
        public Patch.Genres SubGenre { get; set; }
        public string About { get; set; }

        /// <summary>
        /// Knob position for the effect rate. When EffectType is already Delay, setting it also
        /// recomputes the delay tempo with a linear knob-to-milliseconds mapping between
        /// Patch.MIN_DLY_TEMPO and Patch.MAX_DLY_TEMPO. For any other type, the stored tempo is
        /// left as it was.
        /// </summary>
        public int EffectRate
        { 
            get
            {
                return m_nEffectRate;
            }
            set
            {
                m_nEffectRate = value;

                if (EffectType == Patch.EffectTypes.Delay)
                {
                    m_nEffectRate_DelayTempo = TaldatecConverters.KnobToMilliseconds_Linear(Patch.MIN_DLY_TEMPO, Patch.MAX_DLY_TEMPO, m_nEffectRate);
                }
            }
        }

        /// <summary>
        /// Inverse of EffectRate: a tempo in milliseconds that, for a Delay effect only, also
        /// updates the knob rate through the matching linear mapping. EffectType must therefore be
        /// set before this property for the conversion to happen.
        /// </summary>
        public ushort EffectRate_DelayTempo
        {
            get
            {
                return m_nEffectRate_DelayTempo;
            }
            set
            {
                m_nEffectRate_DelayTempo = value;

                if (EffectType == Patch.EffectTypes.Delay)
                {
                    m_nEffectRate = TaldatecConverters.MillisecondsToKnob_Linear(Patch.MIN_DLY_TEMPO, Patch.MAX_DLY_TEMPO, m_nEffectRate_DelayTempo);
                }
            }
        }

        public Patch.EffectTypes EffectType 
        { 
            get
            {
                return m_enEffectType;
            }
            set
            {
                m_enEffectType = value;
            }
        }

        public Patch.EffectVariants EffectVariant
        {
            get
            {
                return m_enEffectVariant;
            }
            set
            {
                m_enEffectVariant = value;
            }
        }

        public string SearchTagsString
        {
            get
            {
                return m_szSearchTags;
            }
            set
            {
                m_szSearchTags = value;
                // Splitting on ';' keeps empty pieces, so "" gives a list with one empty tag and
                // "A;B;" gives "A", "B" and "". Assigning null makes Split throw a
                // NullReferenceException.
                m_lstSearchTags = new List<string>(m_szSearchTags.Split(new char[] { ';' }));
            }
        }

        public List<string> SearchTags
        {
            get
            {
                return m_lstSearchTags;
            }
            set
            {
                // The list reference is stored as given, and the joined string is computed only
                // here. Items added to that list later do not appear in SearchTagsString until
                // SearchTags is assigned again.
                m_lstSearchTags = value;
                m_szSearchTags = string.Join(";", m_lstSearchTags.ToArray());
            }
        }

        // default constructor
        public EffectPatch()
        {

        }

        /// <summary>
        /// Any effectKind other than Delay, Reverb or Distortion falls through the default label
        /// and builds a modulation effect. The patch is only read.
        /// </summary>
        public EffectPatch(ref Patch patch, Patch.EffectTypes effectKind)
        {
            switch (effectKind)
            {
                case Patch.EffectTypes.Modulation:
                default:
                    CreateModulationEffectPatch(patch);
                    break;

                case Patch.EffectTypes.Delay:
                    CreateDelayEffectPatch(patch);
                    break;

                case Patch.EffectTypes.Reverb:
                    CreateReverbEffectPatch(patch);
                    break;

                case Patch.EffectTypes.Distortion:
                    CreateDistortionEffectPatch(patch);
                    break;
            }
        }

        /// <summary>
        /// The variant comes from the active modulation type. For Flanger and Chorus it also
        /// depends on the firmware string: only the exact value "1" uses the patch's own flanger or
        /// chorus type (Envelope for a bass voice), and every other value forces ChorusFlanger or
        /// Octaver. If CurrentMod matches no case, EffectVariant keeps its previous value.
        /// </summary>
        private void CreateModulationEffectPatch(Patch patch)
        {
            switch (patch.CurrentMod)
            {
                case Patch.ModTypes.Phaser:
                    EffectVariant = patch.PhaserType;
                    break;

                case Patch.ModTypes.Flanger: 
                    if (patch.FirmwareVersion == "1")
                    {
                        EffectVariant = patch.IsBassVoice() ? Patch.EffectVariants.Envelope : patch.FlangerType;
                    }
                    else
                    { 
                        EffectVariant = Patch.EffectVariants.ChorusFlanger; 
                    }
                    break;

                case Patch.ModTypes.Chorus:
                    if (patch.FirmwareVersion == "1")
                    {
                        EffectVariant = patch.ChorusType;
                    }
                    else
                    {

                        EffectVariant = Patch.EffectVariants.Octaver;
                    }
                    break;

                case Patch.ModTypes.Tremolo:
                    EffectVariant = patch.TremoloType;
                    break;
            }

            // The path is the plain concatenation of the saved-effects folder, the patch name and
            // the extension, so the name is used exactly as stored.
            FileLocation = App.SavedEffectsPath + patch.PatchName + App.EffectFileExtenstion;
            FirmwareVersion = patch.FirmwareVersion;
            CanEdit = patch.CanEdit;
            CanShare = patch.CanShare;
            DateModified = DateTime.Now;
            // EffectType is assigned before EffectRate so that the rate setter sees Modulation and
            // does not touch the delay tempo.
            EffectType = Patch.EffectTypes.Modulation;
            EffectOn = patch.ModOn;
            EffectAdjust1 = patch.ModAdjust;
            EffectAdjust2 = patch.ModAdjust2;
            EffectLevel = patch.ModLevel;
            EffectRate = patch.ModRate;
            EffectName = patch.PatchName;
            Creator = patch.Creator;
            Genre = patch.Genre;
            SubGenre = patch.SubGenre;
            // Going through the SearchTags setter also rebuilds SearchTagsString from the patch's
            // tags.
            SearchTags = patch.SearchTags;
            About = patch.About;
        }

        /// <summary>
        /// The variant is chosen from the active delay type. An unmatched CurrentDly leaves
        /// EffectVariant unchanged.
        /// </summary>
        private void CreateDelayEffectPatch(Patch patch)
        {
            switch (patch.CurrentDly)
            {
                case Patch.DlyTypes.Linear:
                    EffectVariant = patch.LinearType;
                    break;

                case Patch.DlyTypes.Analogue:
                    EffectVariant = patch.AnalogueType;
                    break;

                case Patch.DlyTypes.Tape:
                    EffectVariant = patch.TapeType;
                    break;

                case Patch.DlyTypes.Multi:
                    EffectVariant = patch.MultiType;
                    break;
            }

            FileLocation = App.SavedEffectsPath + patch.PatchName + App.EffectFileExtenstion;
            FirmwareVersion = patch.FirmwareVersion;
            CanEdit = patch.CanEdit;
            CanShare = patch.CanShare;
            DateModified = DateTime.Now;
            // This must come before the EffectRate_DelayTempo assignment below. With EffectType
            // already Delay, setting the tempo also derives the knob rate; in the reverse order
            // the rate would keep its old value.
            EffectType = Patch.EffectTypes.Delay;
            EffectOn = patch.DlyOn;
            EffectAdjust1 = patch.DlyAdjust;
            EffectAdjust2 = patch.DlyAdjust2;
            EffectLevel = patch.DlyLevel;
            EffectRate_DelayTempo = patch.DlyTempo;
            EffectName = patch.PatchName;
            Creator = patch.Creator;
            Genre = patch.Genre;
            SubGenre = patch.SubGenre;
            SearchTags = patch.SearchTags;
            About = patch.About;
        }

        /// <summary>
        /// The variant is chosen from the active reverb type. Reverb has no rate control here, so
        /// EffectRate is set to 0.
        /// </summary>
        private void CreateReverbEffectPatch(Patch patch)
        {
            switch (patch.CurrentRvb)
            {
                case Patch.RvbTypes.Room:
                    EffectVariant = patch.RoomType;
                    break;

                case Patch.RvbTypes.Hall:
                    EffectVariant = patch.HallType;
                    break;

                case Patch.RvbTypes.Spring:
                    EffectVariant = patch.SpringType;
                    break;

                case Patch.RvbTypes.Plate:
                    EffectVariant = patch.PlateType;
                    break;
            }

            FileLocation = App.SavedEffectsPath + patch.PatchName + App.EffectFileExtenstion;
            FirmwareVersion = patch.FirmwareVersion;
            CanEdit = patch.CanEdit;
            CanShare = patch.CanShare;
            DateModified = DateTime.Now;
            EffectType = Patch.EffectTypes.Reverb;
            EffectOn = patch.RvbOn;
            EffectAdjust1 = patch.RvbAdjust;
            EffectAdjust2 = patch.RvbAdjust2;
            EffectLevel = patch.RvbLevel;
            EffectRate = 0;
            EffectName = patch.PatchName;
            Creator = patch.Creator;
            Genre = patch.Genre;
            SubGenre = patch.SubGenre;
            SearchTags = patch.SearchTags;
            About = patch.About;
        }

        /// <summary>
        /// Each distortion type maps to the EffectVariants member of the same name. The rate is
        /// zeroed as for reverb.
        /// </summary>
        private void CreateDistortionEffectPatch(Patch patch)
        {
            switch (patch.CurrentDist)
            {
                case Patch.DistTypes.Drive:
                    EffectVariant = Patch.EffectVariants.Drive;
                    break;

                case Patch.DistTypes.Dist:
                    EffectVariant = Patch.EffectVariants.Dist;
                    break;

                case Patch.DistTypes.Modern:
                    EffectVariant = Patch.EffectVariants.Modern;
                    break;

                case Patch.DistTypes.Fuzz:
                    EffectVariant = Patch.EffectVariants.Fuzz;
                    break;
            }

            FileLocation = App.SavedEffectsPath + patch.PatchName + App.EffectFileExtenstion;
            FirmwareVersion = patch.FirmwareVersion;
            CanEdit = patch.CanEdit;
            CanShare = patch.CanShare;
            DateModified = DateTime.Now;
            EffectType = Patch.EffectTypes.Distortion;
            EffectOn = patch.RvbOn;
            EffectAdjust1 = patch.RvbAdjust;
            EffectAdjust2 = patch.RvbAdjust2;
            EffectLevel = patch.RvbLevel;
            EffectRate = 0;
            EffectName = patch.PatchName;
            Creator = patch.Creator;
            Genre = patch.Genre;
            SubGenre = patch.SubGenre;
            SearchTags = patch.SearchTags;
            About = patch.About;
        }

        /// <summary>
        /// Copies only the naming and catalogue metadata from another effect, leaving type,
        /// variant, sound settings, file location and dates untouched. Because the setter stores
        /// the list reference, both effects then hold the same tag list object.
        /// </summary>
        public void ApplyEffectPatchInfo(EffectPatch effect)
        {
            EffectName = effect.EffectName;
            Creator = effect.Creator;
            Genre = effect.Genre;
            SubGenre = effect.SubGenre;
            SearchTags = effect.SearchTags;
            About = effect.About;
        }
    }
}
