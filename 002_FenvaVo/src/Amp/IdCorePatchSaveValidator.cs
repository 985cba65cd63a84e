using System.Linq;

namespace FenvaVo.Amp
{
    /// <summary>
    /// ID:Core slots are numbered from 1 and each holds one voice, in the order of Patch.Voices:
    /// slot 1 CleanWarm up to slot 6 OD2.
    /// </summary>
    public class IdCorePatchSaveValidator : GenericPatchSaveValidator
    {
        public IdCorePatchSaveValidator()
            : this(6)
        {
        }

        protected IdCorePatchSaveValidator(int slots)
            : base(Enumerable.Range(1, slots).ToDictionary(slot => slot, slot => (Patch.Voices)(slot - 1)))
        {
        }
    }
}
