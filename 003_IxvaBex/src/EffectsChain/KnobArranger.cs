/*
 * Lays out an effect's knob row. The effect's control names go into the labels, only the first
 * NumKnobs knobs and labels stay visible, and the visible pairs get horizontal margins from a
 * table keyed by knob count. Arrange runs these steps in that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace IxvaBex.EffectsChain
{
    public static class KnobArranger
    {
        /// <summary>
        /// Left margins per knob position for each supported count. A count without an entry, such
        /// as 1 or 5, makes SetMargins throw KeyNotFoundException.
        /// </summary>
        private static Dictionary<int, int[]> _marginLookup = new Dictionary<int, int[]>
        {
            { 2, new int[] { 48, 155 }},
            { 3, new int[] { 32, 101, 170 }},
            { 4, new int[] { 30, 78, 126, 174 }},
        };

        public static void Arrange(Effect effect, IList<Knob> knobs, IList<Label> labels)
        {

            SetLabelText(effect, labels);
            SetVisibility(effect.NumKnobs, new List<Control>(labels.Cast<Control>()));
            SetVisibility(effect.NumKnobs, new List<Control>(knobs.Cast<Control>()));
            SetMargins(effect.NumKnobs, knobs, labels);
        }

        /// <summary>
        /// Needs at least two labels; names three and four are written only if those labels exist.
        /// </summary>
        private static void SetLabelText(Effect effect, IList<Label> labels)
        {
            labels[0].Content = effect.Control1Name;
            labels[1].Content = effect.Control2Name;
            if (labels.Count > 2)
            {
                labels[2].Content = effect.Control3Name;
            }
            if (labels.Count > 3)
            {
                labels[3].Content = effect.Control4Name;
            }
        }

        private static void SetVisibility(int knobCount, IList<Control> controls)
        {
            for (int i = 0; i < controls.Count; i++)
            {
                // Collapsed rather than Hidden, so unused controls take no layout space; with
                // NumKnobs 3 and four controls, only index 3 is collapsed.
                controls[i].Visibility = (i < knobCount) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private static void SetMargins(int knobCount, IList<Knob> knobs, IList<Label> labels)
        {
            for (int i = 0; i < knobCount; i++)
            {
                labels[i].Margin = GetThicknessForLabel(knobCount, i, labels[i]);
                knobs[i].Margin = GetThicknessForKnob(knobCount, i, knobs[i]);
            }
        }

        private static Thickness GetThicknessForLabel(int knobCount, int index, Label label)
        {
            var thicknesses = _marginLookup[knobCount];
            // The right margin mirrors the left from the other end of the table: for three knobs,
            // label 0 gets 32 and 170, label 1 gets 101 and 101, and label 2 gets 170 and 32.
            return new Thickness(thicknesses[index], label.Margin.Top, thicknesses[thicknesses.Count() - 1 - index], label.Margin.Bottom);
        }

        private static Thickness GetThicknessForKnob(int knobCount, int index, Knob knob)
        {
            var thicknesses = _marginLookup[knobCount];
            return new Thickness(thicknesses[index], knob.Margin.Top, knob.Margin.Right, knob.Margin.Bottom);
        }
    }
}
