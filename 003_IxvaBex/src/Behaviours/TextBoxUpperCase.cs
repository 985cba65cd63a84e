/*
 * Trigger action that upper-cases the attached text box's text, then puts the saved caret position
 * and selection length back, since assigning Text moves the caret.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace IxvaBex.Behaviours
{

    public class TextBoxUpperCase : TriggerAction<TextBox>
    {

        protected override void Invoke(object parameter)
        {
            var selectionStart = AssociatedObject.SelectionStart;
            var selectionLength = AssociatedObject.SelectionLength;

            AssociatedObject.Text = AssociatedObject.Text.ToUpper();

            AssociatedObject.SelectionStart = selectionStart;
            AssociatedObject.SelectionLength = selectionLength;
        }

    }
}
