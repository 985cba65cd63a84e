using System.Windows;

namespace IxvaBex.Utilities
{
    /// <summary>
    /// Silverlight's out-of-browser Window has no Show or Hide; its Visibility does the same.
    /// </summary>
    public static class WindowExtensions
    {
        public static void Show(this Window wnd)
        {
            wnd.Visibility = Visibility.Visible;
        }

        public static void Hide(this Window wnd)
        {
            wnd.Visibility = Visibility.Collapsed;
        }
    }
}
