/*
 * Reads the screen size by briefly switching the hosting content to full screen, reading its
 * actual width and height, then leaving full screen again. The synchronous method returns doubles
 * and restores the previous mode in a finally block. The asynchronous one does the work on the UI
 * dispatcher and reports rounded integers through a callback.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;

namespace IxvaBex.Utilities
{
    public class ScreenHelper
    {
        public Tuple<double, double> GetMonitorResolution()
        {
            Content content = Application.Current.Host.Content;
            bool bWasFullScreen = content.IsFullScreen;
            try
            {
                if (!bWasFullScreen)
                {
                    content.IsFullScreen = true;
                }
                // Setting full screen can be refused, leaving the flag false; (0, 0) then means no
                // size was read.
                if (!content.IsFullScreen)
                {
                    return new Tuple<double, double>(0, 0);
                }
                return new Tuple<double, double>(content.ActualWidth, content.ActualHeight);
            }
            finally
            {
                // Restores only when the mode was actually changed, so content that was already
                // full screen stays there.
                if (content.IsFullScreen != bWasFullScreen)
                {
                    content.IsFullScreen = bWasFullScreen;
                }
            }
        }

        public void GetMonitorResolutionAsync(Action<int, int> callback)
        {
            // Fails up front without elevated permissions, before any work is queued.
            if (!Application.Current.HasElevatedPermissions)
            {
                throw new NotSupportedException("This method requires elevated permissions.");
            }
            Content content = Application.Current.Host.Content;
            Dispatcher uiDispatcher = Application.Current.MainWindow.Dispatcher;
            if (!content.IsFullScreen)
            {
                uiDispatcher.BeginInvoke(() =>
                {
                    content.IsFullScreen = true;
                    if (!content.IsFullScreen)
                    {
                        callback(0, 0);
                        return;
                    }

                    // Math.Round rounds halves to even, so 1365.5 becomes 1366 and 1366.5 also
                    // becomes 1366.
                    int width = (int)Math.Round(content.ActualWidth);
                    int height = (int)Math.Round(content.ActualHeight);
                    content.IsFullScreen = false;
                    callback(width, height);
                });
            }
            else
            {
                // Already in full screen, so the size is read without toggling the mode.
                uiDispatcher.BeginInvoke(() =>
                {
                    int width = (int)Math.Round(content.ActualWidth);
                    int height = (int)Math.Round(content.ActualHeight);
                    callback(width, height);
                });
            }
        }
    }
}
