using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using IxvaBex.Interfaces;

namespace IxvaBex.FrontPanel
{
    /// <summary>
    /// A cluster consists of a knob with a set of LEDs associated with the knob.
    /// When a knob is hooked into a cluster the caller loses the ability to interact
    /// with the knob or the LED's directly (IE only this class can talk with the Knob
    /// or the LED's.)
    /// </summary>
    public class KnobCluster
    {
        /// <summary>
        /// The values associated with the knob.  See the constructor param list for more
        /// info.
        /// </summary>
        protected Knob ManagedKnob { get; set; }
        protected List<LED> ManagedLEDs { get; set; }

        /// <summary>
        /// Creates a new KnobCluster.
        /// </summary>
        /// <param name="knob">The Knob object (must be a stepped knob).</param>
        /// <param name="LEDs">The set of LEDs for the cluster.  A Cluster doesn't have to have
        /// the same # LED's as # of positions associated with the knob, but a ST knob doesn't 
        /// have any more positions than the # of LEDs configured in the XML file.</param>
        public KnobCluster(Knob knob, List<LED> LEDs)
        {
            if (knob.ControlType != ControlTypeEnum.STEPPED_KNOB && knob.ControlType != ControlTypeEnum.FX_TYPE_STEPPED_KNOB)
                throw new InvalidOperationException("KnobCluster only works with stepped knobs.");

            this.ManagedKnob = knob;
            // The list is kept by reference, not copied, so later changes to the caller's list
            // change which LEDs are driven.
            this.ManagedLEDs = LEDs;
        }

        /// <summary>
        /// Grab the value of the knob.
        /// </summary>
        public int Value { get { return this.ManagedKnob.Value; } } 

        /// <summary>
        /// Grabs the step (position) of the knob.
        /// </summary>
        public int StepValue { get { return this.ManagedKnob.StepValue; } } 

        /// <summary>
        /// Sets the knob value (and its associated LED position.)  This will 
        /// cause the knob to rotate to the correct 'step'.
        /// </summary>
        /// <param name="newValue">Value - from API.</param>
        public void SetKnobValue(double newValue)
        {
            // Floors before the cast: 2.9 gives 2 and -0.5 gives -1.
            SetKnobValue((int)Math.Floor(newValue));
        }

        public virtual void SetKnobValue(int newValue)
        {
            this.ManagedKnob.Value = newValue;
            // The LED follows the step the knob reports after its value is set, not the value
            // passed in.
            this.SetLEDForKnobValue(this.ManagedKnob.StepValue);
        }

        /// <summary>
        /// Sets the knob value based on the known step value.
        /// This will cause the knob to be set to the correct position as well.
        /// </summary>
        /// <param name="stepValue">the new step value.</param>
        public virtual void SetKnobStepValue(int stepValue)
        {
            this.ManagedKnob.StepValue = stepValue;
            // Here the LED uses the requested step directly rather than reading it back from the
            // knob.
            this.SetLEDForKnobValue(stepValue);
        }

        public virtual void SetLEDColor(LED.enumLEDColor newColor)
        {
            // Applies to every LED in the cluster, lit or not.
            foreach (LED led in ManagedLEDs)
            {
                led.LEDColor = newColor;
            }
        }

        /// <summary>
        /// Lights only the LED at index and turns every other one off. With 4 LEDs, step 2 lights
        /// the third; a step of 4 or more, or below 0, leaves all of them off.
        /// </summary>
        private void SetLEDForKnobValue(int index)
        {
            for (int i = 0; i < ManagedLEDs.Count; ++i)
            {
                this.ManagedLEDs[i].On = (i == index);
            }
        }
    }
}
