/*
 * Declares the front panel state: the current patch, the amp connection and an edited flag for
 * each effect. It also declares methods to clear effects or to load an effect patch passed by
 * reference.
 */
using IxvaBex.USB;

namespace IxvaBex.FrontPanel
{
    interface IFrontPanel
    {
        FenvaVo.Patch CurrentPatch { get; set; }

        AmpConnection Amp { get; set; }
        void InitializeComponent();

        bool DlyEffectPatchEdited { get; set; }

        bool ModEffectPatchEdited { get; set; }

        bool RvbEffectPatchEdited { get; set; }

        void ClearEffects();
        void ClearEffectPatch(FenvaVo.Patch.EffectTypes effectType);
        void SetLoadedEffectPatch(ref EffectPatch effectPatch);
    }
}
