/*
 * Keeps a text label in step with a knob cluster, showing the string at the knob's current step
 * index after each value or step change.
 */
using System.Collections.Generic;
using System.Windows.Controls;

namespace IxvaBex.FrontPanel
{
    public class LabelledKnobCluster : KnobCluster
    {
        private TextBlock _label;
        private List<string> _strings;

        public LabelledKnobCluster(Knob knob, List<LED> LEDs, TextBlock label, List<string> strings)
            : base(knob, LEDs)
        {
            _label = label;
            _strings = strings;
        }

        public override void SetKnobValue(int newValue)
        {
            base.SetKnobValue(newValue);
            // The base call runs first so the label reads the knob's updated step.
            SetLabelForKnobValue(ManagedKnob.StepValue);
        }

        public override void SetKnobStepValue(int stepValue)
        {
            base.SetKnobStepValue(stepValue);
            SetLabelForKnobValue(stepValue);
        }

        private void SetLabelForKnobValue(int index)
        {
            // The step must be a valid index into the string list.
            _label.Text = _strings[index];
        }
    }
}
