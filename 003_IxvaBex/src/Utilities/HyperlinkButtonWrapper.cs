using System.Windows.Controls;

namespace IxvaBex.Utilities
{
    /// <summary>
    /// A HyperlinkButton whose link code can open, as a click by the user would.
    /// </summary>
    public class HyperlinkButtonWrapper : HyperlinkButton
    {
        public void DoClick()
        {
            base.OnClick();
        }
    }
}
