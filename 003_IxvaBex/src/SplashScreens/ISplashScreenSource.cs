/*
 * Supplies web and image sources and an external link, with an event raised when the link changes.
 */
using System;

namespace IxvaBex.SplashScreens
{
    public interface ISplashScreenSource
    {
        string WebSource { get; }
        string ImageSource { get; }
        Uri ExternalLink { get; }

        event EventHandler ExternalLinkChanged;
    }
}
