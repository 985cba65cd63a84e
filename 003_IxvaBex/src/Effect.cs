/*
 * Describes one amp effect: its type, variant and name, whether it is on, its preferred slot and
 * the names of up to four controls. The number of knobs is worked out from the control names.
 */
using FenvaVo;

namespace IxvaBex
{
    public class Effect
    {
        public bool EffectOn { get; set; }
        public Patch.EffectTypes EffectType { get; set; }
        public Patch.EffectVariants EffectVariant { get; set; }
        public string EffectName { get; set; }
        public int NumKnobs { get; set; }
        public int PreferredSlot { get; set; }
        public string Control1Name { get; set; }
        public string Control2Name { get; set; }
        public string Control3Name { get; set; }
        public string Control4Name
        {
            get { return m_szControl4Name; }
            set
            {
                m_szControl4Name = value;

                // NumKnobs is only recomputed here, so Control3Name must already be set when
                // Control4Name is assigned. If control 3 is "UNUSED" the result is 2, whatever
                // control 4 is. If only control 4 is "UNUSED" the result is 3. Otherwise it is 4.
                if (Control3Name == "UNUSED")
                {
                    NumKnobs = 2;
                    return;
                }

                if (m_szControl4Name == "UNUSED")
                {
                    NumKnobs = 3;
                    return;
                }
                //Else...
                NumKnobs = 4;
            }
        }

        public Effect()
	    {
            //Default to not being on.
            EffectOn = false;
	    }

        //Variables.
        private string m_szControl4Name;
    }
}
