/*
 * Contract for deciding whether a patch may be saved at an amp location.
 */
namespace FenvaVo.Amp {
    public interface IPatchSaveValidator
    {
        bool CanStorePatchInAmp(Patch patch, int targetLocation);
        string CanStorePatchInAmpReason(Patch patch, int targetLocation);
    }
}
