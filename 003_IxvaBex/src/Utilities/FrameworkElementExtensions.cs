using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace IxvaBex.Utilities
{
  /// <summary>
  /// Class of FrameworkElement extensions.
  /// </summary>
  public static class FrameworkElementExtensions
  {
    #region Public Methods

    /// <summary>
    /// Gets a child element.
    /// </summary>
    /// <typeparam name="TType">
    /// Type of the child element.
    /// </typeparam>
    /// <param name="parent">
    /// Reference to the parent framework element or control.
    /// </param>
    /// <returns>
    /// Reference to the child element.
    /// </returns>
    public static TType GetChildElement<TType>(this DependencyObject parent) where TType : DependencyObject
    {
      TType child = null;

      if (parent != null)
      {
        // The parent itself counts as a match, so calling this on an element that already is TType
        // returns that element, not a descendant.
        child = parent as TType;

        if (child == null)
        {
          for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
          {
            // Children that are not a FrameworkElement become null here; the recursive call
            // returns null for them, so their subtrees are never searched.
            var frameworkElement = VisualTreeHelper.GetChild(parent, i) as FrameworkElement;

            child = GetChildElement<TType>(frameworkElement);

            if (child != null)
            {
              return child;
            }
          }
        }
      }

      return child;
    }

    #endregion Public Methods
  }
}
