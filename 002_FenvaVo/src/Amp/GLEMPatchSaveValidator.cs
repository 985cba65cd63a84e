namespace FenvaVo.Amp
{
    /// <summary>
    /// GLEM has twelve slots, one for each voice of Patch.Voices: slot 1 CleanWarm up to slot 12
    /// Bass2.
    /// </summary>
    public class GLEMPatchSaveValidator : IdCorePatchSaveValidator
    {
        public GLEMPatchSaveValidator()
            : base(12)
        {
        }
    }
}
