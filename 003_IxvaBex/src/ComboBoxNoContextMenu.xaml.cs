/*
 * A combo box that stops right mouse presses inside its open drop-down from going any further.
 * When the list opens, a handler is attached to the popup found in the control and to that popup's
 * child; when the list closes, the same handler is removed. The handler only marks the event
 * handled. Because every handler here is static, each open and close pair adds and removes the
 * same delegate.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;
using IxvaBex.Utilities;

namespace IxvaBex
{
    public class ComboBoxNoContextMenu : ComboBox
    {
        public ComboBoxNoContextMenu()
        {
            this.DropDownOpened += new EventHandler(_dropDownOpened);
            this.DropDownClosed += new EventHandler(_dropDownClosed);
        }

        private static void _dropDownClosed(object sender, EventArgs e)
        {
            HandlePopupRightClick(sender, false);
        }

        private static void _dropDownOpened(object sender, EventArgs e)
        {
            HandlePopupRightClick(sender, true);
        }

        private static void HandlePopupRightClick(object sender, bool hook)
        {
            ComboBox comboBox = ((ComboBox)sender);
            // A null result means nothing is hooked or unhooked for this opening.
            Popup popup = comboBox.GetChildElement<Popup>();
            if (popup != null)
            {
                HookPopupEvent(hook, popup);
            }
        }

        private static void HookPopupEvent(bool hook, Popup popup)
        {
            if (hook)
            {
                popup.MouseRightButtonDown += new MouseButtonEventHandler(popup_MouseRightButtonDown);
                // Both the popup and its content are hooked, so presses are caught whichever of
                // them receives them.
                popup.Child.MouseRightButtonDown += new MouseButtonEventHandler(popup_MouseRightButtonDown);
            }
            else
            {
                // A new delegate for the same static method compares equal to the one added, so
                // this removes the earlier subscription.
                popup.MouseRightButtonDown -= new MouseButtonEventHandler(popup_MouseRightButtonDown);
                popup.Child.MouseRightButtonDown -= new MouseButtonEventHandler(popup_MouseRightButtonDown);
            }

        }
        static void popup_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }
    }

    
}
