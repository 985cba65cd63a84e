namespace FenvaVo
{
	/// <summary>
	/// Shared shape of one effect slot's settings within a patch.
	/// </summary>
	public interface IEffectPatch
	{
		Patch.EffectTypes EffectType { get; set; }

	    Patch.EffectVariants EffectVariant { get; set; }

		int EffectAdjust1 { get; set; }

		int EffectAdjust2 { get; set; }

		int EffectLevel { get; set; }

		bool EffectOn { get; set; }

		int EffectRate { get; set; }
		/// <summary>
		/// This byte is built the same was as other shared parameters, used only for delay effect.
		/// In all cases (when effect type is delay) it is to show the "Tempo"(00-F8) or delay time division LO part.
		/// High part (first nibble)
		/// 0:1/16
		/// 1:1/16T
		/// 2:1/8
		/// 3:1/8T
		/// 4:1/4
		/// 5:1/4T
		/// 6:1/2
		/// 7:1/2T
		/// 8:1/4	// Repeated effect values must be supported since the internal represenation was created according to the spreadsheet
		/// 9:2/4
		/// A:3/4
		/// B:4/4
		/// C:6/4
		/// D:8/4
		/// </summary>
		ushort EffectRate_DelayTempo { get; set; }
	}
}
