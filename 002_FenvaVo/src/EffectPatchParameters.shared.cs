/*
 * Plain mutable holder for one effect's settings, implementing IEffectPatch with auto-properties
 * and no range checks. The encoding of EffectRate_DelayTempo is documented on the interface.
 */
namespace FenvaVo
{
    public class EffectPatchParameters : IEffectPatch
    {
        public Patch.EffectTypes EffectType { get; set; }
        public Patch.EffectVariants EffectVariant { get; set; }
        public int EffectAdjust1 { get; set; }
        public int EffectAdjust2 { get; set; }
        public int EffectLevel { get; set; }
        public bool EffectOn { get; set; }
        public int EffectRate { get; set; }
        public ushort EffectRate_DelayTempo { get; set; }
    }
}
