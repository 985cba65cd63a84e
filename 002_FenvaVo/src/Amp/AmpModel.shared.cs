/*
 * A model entry that adds a model ID, display name and patch slot count to its range's fields.
 */
namespace FenvaVo.Amp
{
    public class AmpModel : AmpRange
    {
        public byte ModelID
        {
            get;
            set;
        }

        public string ModelName
        {
            get;
            set;
        }

        public int PatchStorageSlots
        {
            get;
            set;
        }

    }
}
