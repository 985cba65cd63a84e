/*
 * Declares the effects-chain state: the current patch, the amp connection, and the selected delay,
 * modulation and reverb effect patches. It also declares methods that set effect types, refresh
 * values from the amp and report the current modulation rate limits.
 */
using IxvaBex.USB;

namespace IxvaBex.EffectsChain
{
    public interface IEffectsChain
    {
        FenvaVo.Patch CurrentPatch { get; set; }

        AmpConnection Amp { get; set; }

        EffectPatch CurrentDlyEffectPatch { get; set; }

        EffectPatch CurrentModEffectPatch { get; set; }

        EffectPatch CurrentRvbEffectPatch { get; set; }

        void EnableContextMenus(bool bEnable);
    
        void RefreshModSpeedFromAmpValue();
    
        void RefreshDlyTimeFromAmpValue();
 
        void SetCurrentDlyType(FenvaVo.Patch.DlyTypes dlyType);

        void SetCurrentModType(FenvaVo.Patch.ModTypes modType);
  
        void SetCurrentRvbType(FenvaVo.Patch.RvbTypes rvbType);
       
        double GetCurrentModMaxRateMS(bool bIsSecondGeneration = false);

        double GetCurrentModMinRateMS(bool bIsSecondGeneration = false);

        void UnsetMismatchIndications();
    }
}
