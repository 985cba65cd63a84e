using FenvaVo;
using System.Collections.ObjectModel;

namespace IxvaBex.ParameterData
{
    /// <summary>
    /// Default parameter set with one entry per message ID, all starting at 0. Being observable,
    /// bound views see each Add. Duplicate names are not rejected.
    /// </summary>
    public class Parameters : ObservableCollection<Parameter>
    {
        public Parameters()
        {
            // Names are the enum member names, so renaming an enParameterMessageID member changes
            // the key that lookups by name must match.
            Add(new Parameter { ParamName = enParameterMessageID.GUI_INTERNAL.ToString(), ParamValue = 0 });

            // Front panel amp controls. Insertion order is the order consumers enumerate.
            Add(new Parameter { ParamName = enParameterMessageID.PARAMETER_AMP_FULL_CHANNEL_VALUE.ToString(), ParamValue = 0 });
            Add(new Parameter { ParamName = enParameterMessageID.PARAMETER_AMP_FULL_GAIN_VALUE.ToString(), ParamValue = 0 });
            Add(new Parameter { ParamName = enParameterMessageID.PARAMETER_AMP_FULL_VOLUME_VALUE.ToString(), ParamValue = 0 });
            Add(new Parameter { ParamName = enParameterMessageID.PARAMETER_AMP_FULL_BASS_VALUE.ToString(), ParamValue = 0 });
            Add(new Parameter { ParamName = enParameterMessageID.PARAMETER_AMP_FULL_MIDDLE_VALUE.ToString(), ParamValue = 0 });
            Add(new Parameter { ParamName = enParameterMessageID.PARAMETER_AMP_FULL_TREBLE_VALUE.ToString(), ParamValue = 0 });
            Add(new Parameter { ParamName = enParameterMessageID.PARAMETER_AMP_FULL_ISF_VALUE.ToString(), ParamValue = 0 });
            Add(new Parameter { ParamName = enParameterMessageID.PARAMETER_AMP_FULL_TVP_VALUE.ToString(), ParamValue = 0 });

            // Effect level and control values.
            Add(new Parameter { ParamName = enParameterMessageID.PARAMETER_AMP_EFFECT_LEVEL_VALUE.ToString(), ParamValue = 0 });
            Add(new Parameter { ParamName = enParameterMessageID.PARAMETER_AMP_EFFECT_CONTROL_VALUE.ToString(), ParamValue = 0 });

            // Master section values.
            Add(new Parameter { ParamName = enParameterMessageID.PARAMETER_AMP_FULL_EFFECT_MASTER_RESONANCE_VALUE.ToString(), ParamValue = 0 });
            Add(new Parameter { ParamName = enParameterMessageID.PARAMETER_AMP_FULL_EFFECT_MASTER_PRESENCE_VALUE.ToString(), ParamValue = 0 });
            Add(new Parameter { ParamName = enParameterMessageID.PARAMETER_AMP_FULL_EFFECT_MASTER_VOLUME_VALUE.ToString(), ParamValue = 0 });

            // The four level switches, in TVP, MOD, DLY, RVB order, the same order as the slot
            // groups below.
            Add(new Parameter { ParamName = enParameterMessageID.PARAMETER_AMP_FULL_TVP_LEVEL_SWITCH.ToString(), ParamValue = 0 });
            Add(new Parameter { ParamName = enParameterMessageID.PARAMETER_AMP_FULL_MOD_LEVEL_SWITCH.ToString(), ParamValue = 0 });
            Add(new Parameter { ParamName = enParameterMessageID.PARAMETER_AMP_FULL_DLY_LEVEL_SWITCH.ToString(), ParamValue = 0 });
            Add(new Parameter { ParamName = enParameterMessageID.PARAMETER_AMP_FULL_RVB_LEVEL_SWITCH.ToString(), ParamValue = 0 });

            // Modulation slot: type, two adjusts, level and rate.
            Add(new Parameter { ParamName = enParameterMessageID.PARAMETER_AMP_FULL_MOD_SLOT_TYPE.ToString(), ParamValue = 0 });
            Add(new Parameter { ParamName = enParameterMessageID.PARAMETER_AMP_FULL_MOD_SLOT_ADJUST_1.ToString(), ParamValue = 0 });
            Add(new Parameter { ParamName = enParameterMessageID.PARAMETER_AMP_FULL_MOD_SLOT_ADJUST_2.ToString(), ParamValue = 0 });
            Add(new Parameter { ParamName = enParameterMessageID.PARAMETER_AMP_FULL_MOD_SLOT_LEVEL.ToString(), ParamValue = 0 });
            Add(new Parameter { ParamName = enParameterMessageID.PARAMETER_AMP_FULL_MOD_SLOT_RATE.ToString(), ParamValue = 0 });

            // Delay slot. Unlike the other slots it has a low and a high tap value instead of a
            // rate.
            Add(new Parameter { ParamName = enParameterMessageID.PARAMETER_AMP_FULL_DLY_SLOT_TYPE.ToString(), ParamValue = 0 });
            Add(new Parameter { ParamName = enParameterMessageID.PARAMETER_AMP_FULL_DLY_SLOT_ADJUST_1.ToString(), ParamValue = 0 });
            Add(new Parameter { ParamName = enParameterMessageID.PARAMETER_AMP_FULL_DLY_SLOT_ADJUST_2.ToString(), ParamValue = 0 });
            Add(new Parameter { ParamName = enParameterMessageID.PARAMETER_AMP_FULL_DLY_SLOT_LEVEL.ToString(), ParamValue = 0 });
            Add(new Parameter { ParamName = enParameterMessageID.PARAMETER_AMP_FULL_DLY_SLOT_TAP_LO.ToString(), ParamValue = 0 });
            Add(new Parameter { ParamName = enParameterMessageID.PARAMETER_AMP_FULL_DLY_SLOT_TAP_HI.ToString(), ParamValue = 0 });

            // Reverb slot, which has no rate or tap entries.
            Add(new Parameter { ParamName = enParameterMessageID.PARAMETER_AMP_FULL_RVB_SLOT_TYPE.ToString(), ParamValue = 0 });
            Add(new Parameter { ParamName = enParameterMessageID.PARAMETER_AMP_FULL_RVB_SLOT_ADJUST_1.ToString(), ParamValue = 0 });
            Add(new Parameter { ParamName = enParameterMessageID.PARAMETER_AMP_FULL_RVB_SLOT_ADJUST_2.ToString(), ParamValue = 0 });
            Add(new Parameter { ParamName = enParameterMessageID.PARAMETER_AMP_FULL_RVB_SLOT_LEVEL.ToString(), ParamValue = 0 });

            // Effect ordering, output and focus, followed by the paired slot contents for each
            // effect.
            Add(new Parameter { ParamName = enParameterMessageID.PARAMETER_AMP_FULL_EFFECTS_ORDER_1.ToString(), ParamValue = 0 });
            Add(new Parameter { ParamName = enParameterMessageID.PARAMETER_AMP_FULL_EFFECTS_ORDER_2.ToString(), ParamValue = 0 });
            Add(new Parameter { ParamName = enParameterMessageID.PARAMETER_AMP_FULL_EMULATED_OUT.ToString(), ParamValue = 0 });
            Add(new Parameter { ParamName = enParameterMessageID.PARAMETER_AMP_FULL_FOCUSED_EFFECT.ToString(), ParamValue = 0 });
            Add(new Parameter { ParamName = enParameterMessageID.PARAMETER_AMP_FULL_MOD_SLOT_2_1_CONTENTS.ToString(), ParamValue = 0 });
            Add(new Parameter { ParamName = enParameterMessageID.PARAMETER_AMP_FULL_MOD_SLOT_4_3_CONTENTS.ToString(), ParamValue = 0 });
            Add(new Parameter { ParamName = enParameterMessageID.PARAMETER_AMP_FULL_DLY_SLOT_2_1_CONTENTS.ToString(), ParamValue = 0 });
            Add(new Parameter { ParamName = enParameterMessageID.PARAMETER_AMP_FULL_DLY_SLOT_4_3_CONTENTS.ToString(), ParamValue = 0 });
            Add(new Parameter { ParamName = enParameterMessageID.PARAMETER_AMP_FULL_RVB_SLOT_2_1_CONTENTS.ToString(), ParamValue = 0 });
            Add(new Parameter { ParamName = enParameterMessageID.PARAMETER_AMP_FULL_RVB_SLOT_4_3_CONTENTS.ToString(), ParamValue = 0 });

        }
    }
}
