using System.Windows;
using System.Windows.Media;

namespace IxvaBex.Utilities
{
  /// <summary>
  /// Utility class for Framework related operations.
  /// </summary>
  public static class FrameworkUtilities
  {
    #region Public Static Methods

    /// <summary>
    /// Gets the template child by its name in a dependency object tree.
    /// </summary>
    /// <param name="parent">
    /// Parent DependencyObject within which to search for the child.
    /// </param>
    /// <param name="name">
    /// Name of the child.
    /// </param>
    /// <returns>
    /// Reference to the child object. null if it's not found.
    /// </returns>
    public static FrameworkElement GetTemplateChildByName(DependencyObject parent, string name)
    {
      int count = VisualTreeHelper.GetChildrenCount(parent);

      for (int i = 0; i < count; i++)
      {
        DependencyObject child = VisualTreeHelper.GetChild(parent, i);

        // The parent itself is never tested, only its descendants. The search goes depth first, so
        // a match deep in an earlier branch wins over a shallower match in a later one.
        if ((child is FrameworkElement) && ((FrameworkElement) child).Name == name)
        {
          return child as FrameworkElement;
        }

        FrameworkElement childOfchild = GetTemplateChildByName(child, name);

        if (childOfchild != null)
        {
          return childOfchild;
        }
      }

      return null;
    }

    #endregion Public Static Methods
  }
}
