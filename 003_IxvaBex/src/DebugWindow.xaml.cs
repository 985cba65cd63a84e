/*
 * User control that shows debug messages in its text element, with the newest first.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace IxvaBex
{
    public partial class DebugWindow : UserControl
    {
        public DebugWindow()
        {
            InitializeComponent();
        }

        public void AddDebugString(string szData = "")
        {
            string szExisting = debugData.Text;
            // Prepends, so an empty argument adds a blank line above older entries.
            debugData.Text = szData + "\r\n" + szExisting;
        }
    }
}
