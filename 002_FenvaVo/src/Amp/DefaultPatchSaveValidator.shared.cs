/*
 * Accepts any patch at any target location and gives a null refusal reason.
 */
namespace FenvaVo.Amp
{
    public class DefaultPatchSaveValidator : IPatchSaveValidator
    {
        public bool CanStorePatchInAmp(Patch patch, int targetLocation)
        {
            return true;
        }

        public string CanStorePatchInAmpReason(Patch patch, int targetLocation)
        {
            return null;
        }
    }
}
