/*
 * Pairs a changed Knob with the integer value it moved to.
 */
using System;

namespace IxvaBex.FrontPanel
{
    public class KnobChange
    {
        public Knob ChangedKnob { get; set; }
        public Int32 NewValue { get; set; }
    }
}
