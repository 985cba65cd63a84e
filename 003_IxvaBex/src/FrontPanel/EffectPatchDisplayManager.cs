/*
 * Shows an effect patch name in a given text block and adds an asterisk while the patch is marked
 * edited. Set stores the name and shows it. Assigning IsEdited redraws the stored name with or
 * without the marker. Clear forgets the name and collapses the label before resetting IsEdited.
 */
using System.Windows;
using System.Windows.Controls;

namespace IxvaBex.FrontPanel
{
    public class EffectPatchDisplayManager
    {

        public EffectPatchDisplayManager(TextBlock label)
        {
            _label = label;
        }

        public bool IsEdited
        {
            get { return _isEdited; }
            set
            {
                _isEdited = value;
                SetCorrectEffectPatchName();
            }
        }
        public virtual void Clear()
        {
            _name = null;
            _label.Visibility = Visibility.Collapsed;
            IsEdited = false;
        }

        /// <summary>
        /// Shows the bare name even when IsEdited is already true; the asterisk appears only when
        /// IsEdited is next assigned.
        /// </summary>
        public virtual void Set(EffectPatch effectPatch)
        {
            _name = effectPatch.EffectName;

            SetCore(_name);
        }

        private void SetCore(string name)
        {
            _label.Text = name;
            _label.Visibility = Visibility.Visible;
        }

        private void SetCorrectEffectPatchName()
        {
            // Example: name "Chorus" while edited shows "Chorus*". A null or empty name is shown
            // as it is, with no marker.
            var effectPatchNameToShow = (_isEdited && string.IsNullOrEmpty(_name) == false) ? _name + "*" : _name;
            SetCore(effectPatchNameToShow);
        }

        private string _name;
        private readonly TextBlock _label;
        private bool _isEdited;
    }
}
