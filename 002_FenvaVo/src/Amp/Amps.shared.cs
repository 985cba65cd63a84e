/*
 * Static registry of every known amp range and model. Each static readonly field calls
 * BuildAmpRange or BuildAmpModel, which both build the entry and append it to a lazily created
 * list. The lists therefore fill as a side effect of static initialization, in declaration order.
 * The lookups search these lists with FirstOrDefault, so the first registered match wins. On a
 * miss they return the Invalid entries instead of null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FenvaVo.Amp
{
    public static class Amps
    {
        private static List<AmpRange> _ampRanges;
        private static List<AmpModel> _ampModels;

        /// <summary>
        /// Created on first access so the Build methods can append to it while the static field
        /// initializers are still running.
        /// </summary>
        public static List<AmpModel> AmpModels
        {
            get
            {
                if (_ampModels == null)
                {
                    _ampModels = new List<AmpModel>();
                }
                return _ampModels;
            }
        }

        public static List<AmpRange> AmpRanges
        {
            get
            {
                if (_ampRanges == null)
                {
                    _ampRanges = new List<AmpRange>();
                }
                return _ampRanges;
            }
        }

        /// <summary>
        /// Never returns null; an unknown ID yields InvalidAmpRange. InvalidAmpRange is not in
        /// AmpRanges, so a lookup of ID 0x00 only reaches it through this fallback.
        /// </summary>
        public static AmpRange LookupRangebyRangeID(int rangeID)
        {
            var range = AmpRanges.FirstOrDefault(x => x.RangeID == rangeID);

            if(range != null)
            {
                return range;
            }

            return InvalidAmpRange;
        }

        /// <summary>
        /// Both IDs must match because model IDs repeat across ranges: (0x01, 0x64) gives ID100 and
        /// (0x02, 0x64) gives DevID100. An unknown pair yields InvalidAmpModel, never null.
        /// </summary>
        public static AmpModel LookupAmpModel(int rangeID, byte modelID)
        {
            var ampModel = AmpModels.FirstOrDefault(x => x.ModelID == modelID && x.RangeID == rangeID);

            if(ampModel != null)
            {
                return ampModel;
            }

            return InvalidAmpModel;
        }

        /// <summary>
        /// Appends the new range to AmpRanges, so every range created through here becomes visible
        /// to LookupRangebyRangeID.
        /// </summary>
        private static AmpRange BuildAmpRange(short rangeID, string rangeName, int standardPatchStorageSlots, bool isTVPAvailable, IPatchSaveValidator patchSaveValidator, IAmpMessageParser ampMessageParser,Predicate<Patch> canLoad, string generation)
        {
            var range = new AmpRange
            {
                RangeID = rangeID,
                Range = rangeName,
                StandardPatchStorageSlots = standardPatchStorageSlots,
                IsTVPAvailable = isTVPAvailable,
                PatchSaveValidator = patchSaveValidator,
                AmpMessageParser = ampMessageParser,
                CanLoad = canLoad,
                Generation = generation
            };
            AmpRanges.Add(range);
            return range;
        }

        /// <summary>
        /// Uses the range's standard slot count, for example 128 for IDSeries models and 6 for
        /// IDCore models.
        /// </summary>
        private static AmpModel BuildAmpModel(AmpRange range, byte id, string name)
        {
            return BuildAmpModel(range, id, name, range.StandardPatchStorageSlots);
        }

        private static AmpModel BuildAmpModel(AmpRange range, byte id, string name, int patchStorageSlots)
        {
            // Only RangeID and Range are copied from the range. The parser, validator, CanLoad,
            // TVP flag and generation are not set on the model, so read them from the range
            // returned by LookupRangebyRangeID.
            var ampWithValues = new AmpModel
            {
                RangeID = range.RangeID,
                Range = range.Range,
                ModelID = id,
                ModelName = name,
                PatchStorageSlots = patchStorageSlots,
            };
            AmpModels.Add(ampWithValues);
            return ampWithValues;
        }

        public static readonly AmpRange IDSeries = BuildAmpRange(0x01, "ID", 128, true, new DefaultPatchSaveValidator(), new IDSeriesAmpMessageParser(),x=>x.IsClassicVoice(), "1");
        public static readonly AmpModel ID15 = BuildAmpModel(IDSeries, 0x0F, "ID:15TVP");

        public static readonly AmpModel ID30 = BuildAmpModel(IDSeries, 0x1E, "ID:30TVP");

        public static readonly AmpModel ID60 = BuildAmpModel(IDSeries, 0x3C, "ID:60TVP");

        public static readonly AmpModel ID60H = BuildAmpModel(IDSeries, 0x3D, "ID:60TVP-H");

        public static readonly AmpModel ID100 = BuildAmpModel(IDSeries, 0x64, "ID:100TVP");

        public static readonly AmpModel ID260 = BuildAmpModel(IDSeries, 0x78, "ID:260TVP");

        public static readonly AmpRange DevIDSeries = BuildAmpRange(0x02, "DEV ID", 128, true, new DefaultPatchSaveValidator(), new IDSeriesAmpMessageParser(), x => x.IsClassicVoice(), "1");
        public static readonly AmpModel DevID100 = BuildAmpModel(DevIDSeries, 0x64, "DEV ID:100TVP");

        public static readonly AmpRange IDCore = BuildAmpRange(0x10, "ID:Core", 6, false, new IdCorePatchSaveValidator(), new IDCoreAmpMessageParser(), x => x.IsClassicVoice(), "1");
        public static readonly AmpModel IDCore10 = BuildAmpModel(IDCore, 0x0A, "ID:Core Stereo 10");

        public static readonly AmpModel IDCore20 = BuildAmpModel(IDCore, 0x14, "ID:Core Stereo 20");

        public static readonly AmpModel IDCore40 = BuildAmpModel(IDCore, 0x28, "ID:Core Stereo 40");

        public static readonly AmpModel IDCore40H = BuildAmpModel(IDCore, 0x29, "ID:Core Stereo 40 Head");

        /// <summary>
        /// CanLoad accepts every patch here, while the other ranges built in this class require
        /// IsClassicVoice.
        /// </summary>
        public static readonly AmpRange GLEMRange = BuildAmpRange(0x20, "GLEM", 12, false, new GLEMPatchSaveValidator(), new IDCoreAmpMessageParser(), x => true, "1");

        public static readonly AmpModel GLEM = BuildAmpModel(GLEMRange, 10, "ID:Core BEAM");

		/// <summary>
		/// Generation "2"; every other range built in this class uses "1".
		/// </summary>
		public static readonly AmpRange Kennet = BuildAmpRange(0x30, "Kennet", 36, false, new DefaultPatchSaveValidator(), new KennetAmpMessageParser(), x => x.IsClassicVoice(), "2");

		public static readonly AmpModel IDCore100 = BuildAmpModel(Kennet, 0x50, "ID:Core Stereo 100");
		public static readonly AmpModel IDCore150 = BuildAmpModel(Kennet, 0xA0, "ID:Core Stereo 150");

		/// <summary>
		/// Each value equals the RangeID passed to the matching BuildAmpRange call above.
		/// </summary>
		public enum AmpRangeEnum : short
        {
            IDSeries = 0x01,
            DevIDSeries = 0x02,
            IDCore = 0x10,
            Glem = 0x20,
			Kennet = 0x30,
		}

		/// <summary>
		/// Built directly rather than through BuildAmpRange, so it never appears in AmpRanges. It
		/// is declared before InvalidAmpModel, whose initializer reads its RangeID and Range.
		/// </summary>
		public static readonly AmpRange InvalidAmpRange = new AmpRange { RangeID = 0x00, Range = "Invalid Amp Range", IsTVPAvailable = true};
        public static readonly AmpModel InvalidAmpModel = BuildAmpModel(InvalidAmpRange, 0x00, "Invalid Amp Model");
    }
}
