/*
 * A WPF TextBox that filters keystrokes in its KeyDown handler. It lets through only unshifted
 * letters, top-row and numpad digits, space and backspace, and marks every other key as handled so
 * the TextBox ignores it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace IxvaBex
{
    public partial class AlphanumericTextBox : TextBox
    {
        public AlphanumericTextBox()
        {
            InitializeComponent();


            this.KeyDown += new KeyEventHandler(AlphanumericTextBox_KeyDown);
        }

        void AlphanumericTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // no shifted keys
            if (Keyboard.Modifiers == ModifierKeys.Shift)
            {
                e.Handled = true;
            }

            // Only the exact Shift modifier is blocked above. When it was blocked, this test skips
            // the whitelist so the key stays handled.
            if (e.Handled == false)
            {
                // allow space, alphabet, number, backspace
                if ((e.Key >= Key.D0 && e.Key <= Key.D9) || // 0-9 keys
                    (e.Key >= Key.A && e.Key <= Key.Z) || // alphabetic character keys
                    (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9) || // numberpad character keys
                    e.Key == Key.Space ||
                    e.Key == Key.Back) // backspace key
                {
                    e.Handled = false;
                }
                else
                {
                    e.Handled = true;
                }
            }
        }
    }
}
