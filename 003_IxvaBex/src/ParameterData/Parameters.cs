/*
 * Builds an observable list of 43 named parameters, each starting at zero. Each name is the
 * ToString of an enParameterMessageID member, so matching an entry to its enum member by name only
 * works while that member keeps its name. Entries keep the order they are added in, grouped by amp
 * section, and that order fixes each entry's index.
 */
using FenvaVo;
using System.Collections.ObjectModel;

namespace IxvaBex.ParameterData
{
    /// <summary>
    /// The base class reports entries being added or removed; changes made inside an existing entry
    /// are not collection changes.
    /// </summary>
    public class Parameters : ObservableCollection<Parameter>
    {
        public Parameters()
        {
            // GUI_Internal is added first, so it is the entry at index 0.
            Add(new Parameter { ParamName = enParameterMessageID.GUI_Internal.ToString(), ParamValue = 0 });

            // Voice, gain, volume, bass, middle, treble, ISF and TVP fill indexes 1 to 8.
            Add(new Parameter { ParamName = enParameterMessageID.Voice.ToString(), ParamValue = 0 });
            Add(new Parameter { ParamName = enParameterMessageID.Gain.ToString(), ParamValue = 0 });
            Add(new Parameter { ParamName = enParameterMessageID.Volume.ToString(), ParamValue = 0 });
            Add(new Parameter { ParamName = enParameterMessageID.Bass.ToString(), ParamValue = 0 });
            Add(new Parameter { ParamName = enParameterMessageID.Middle.ToString(), ParamValue = 0 });
            Add(new Parameter { ParamName = enParameterMessageID.Treble.ToString(), ParamValue = 0 });
            Add(new Parameter { ParamName = enParameterMessageID.ISF.ToString(), ParamValue = 0 });
            Add(new Parameter { ParamName = enParameterMessageID.TVP.ToString(), ParamValue = 0 });

            // Effect level and control are at indexes 9 and 10.
            Add(new Parameter { ParamName = enParameterMessageID.EffectLevel.ToString(), ParamValue = 0 });
            Add(new Parameter { ParamName = enParameterMessageID.EffectControl.ToString(), ParamValue = 0 });

            // The three master entries are at indexes 11 to 13.
            Add(new Parameter { ParamName = enParameterMessageID.MasterRes.ToString(), ParamValue = 0 });
            Add(new Parameter { ParamName = enParameterMessageID.MasterPres.ToString(), ParamValue = 0 });
            Add(new Parameter { ParamName = enParameterMessageID.MasterVol.ToString(), ParamValue = 0 });

            // The on flags for TVP, modulation, delay and reverb are at indexes 14 to 17.
            Add(new Parameter { ParamName = enParameterMessageID.TVPOn.ToString(), ParamValue = 0 });
            Add(new Parameter { ParamName = enParameterMessageID.ModOn.ToString(), ParamValue = 0 });
            Add(new Parameter { ParamName = enParameterMessageID.DlyOn.ToString(), ParamValue = 0 });
            Add(new Parameter { ParamName = enParameterMessageID.RvbOn.ToString(), ParamValue = 0 });

            // The modulation entries are at indexes 18 to 22.
            Add(new Parameter { ParamName = enParameterMessageID.ModType.ToString(), ParamValue = 0 });
            Add(new Parameter { ParamName = enParameterMessageID.ModAdjust.ToString(), ParamValue = 0 });
            Add(new Parameter { ParamName = enParameterMessageID.ModAdjust2.ToString(), ParamValue = 0 });
            Add(new Parameter { ParamName = enParameterMessageID.ModLevel.ToString(), ParamValue = 0 });
            Add(new Parameter { ParamName = enParameterMessageID.ModRate.ToString(), ParamValue = 0 });

            // The delay entries are at indexes 23 to 28.
            Add(new Parameter { ParamName = enParameterMessageID.DlyType.ToString(), ParamValue = 0 });
            Add(new Parameter { ParamName = enParameterMessageID.DlyAdjust.ToString(), ParamValue = 0 });
            Add(new Parameter { ParamName = enParameterMessageID.DlyAdjust2.ToString(), ParamValue = 0 });
            Add(new Parameter { ParamName = enParameterMessageID.DlyLevel.ToString(), ParamValue = 0 });
            Add(new Parameter { ParamName = enParameterMessageID.DlyTapLo.ToString(), ParamValue = 0 });
            Add(new Parameter { ParamName = enParameterMessageID.DlyTapHi.ToString(), ParamValue = 0 });

            // The reverb entries are at indexes 29 to 32.
            Add(new Parameter { ParamName = enParameterMessageID.RvbType.ToString(), ParamValue = 0 });
            Add(new Parameter { ParamName = enParameterMessageID.RvbAdjust.ToString(), ParamValue = 0 });
            Add(new Parameter { ParamName = enParameterMessageID.RvbAdjust2.ToString(), ParamValue = 0 });
            Add(new Parameter { ParamName = enParameterMessageID.RvbLevel.ToString(), ParamValue = 0 });

            // The remaining entries fill indexes 33 to 42: effects order, emulated output, the
            // focused effect, and two slot-content entries for each effect.
            Add(new Parameter { ParamName = enParameterMessageID.EffectsOrder1.ToString(), ParamValue = 0 });
            Add(new Parameter { ParamName = enParameterMessageID.EffectsOrder2.ToString(), ParamValue = 0 });
            Add(new Parameter { ParamName = enParameterMessageID.EmulatedOut.ToString(), ParamValue = 0 });
            Add(new Parameter { ParamName = enParameterMessageID.CurrentlyFocusedEffect.ToString(), ParamValue = 0 });
            Add(new Parameter { ParamName = enParameterMessageID.ModSlot2_1Contents.ToString(), ParamValue = 0 });
            Add(new Parameter { ParamName = enParameterMessageID.ModSlot4_3Contents.ToString(), ParamValue = 0 });
            Add(new Parameter { ParamName = enParameterMessageID.DlySlot2_1Contents.ToString(), ParamValue = 0 });
            Add(new Parameter { ParamName = enParameterMessageID.DlySlot4_3Contents.ToString(), ParamValue = 0 });
            Add(new Parameter { ParamName = enParameterMessageID.RvbSlot2_1Contents.ToString(), ParamValue = 0 });
            Add(new Parameter { ParamName = enParameterMessageID.RvbSlot4_3Contents.ToString(), ParamValue = 0 });

        }
    }
}
