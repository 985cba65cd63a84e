/*
 * Holds where a splash screen's web content, image and external link come from, and always reports
 * that an action is required.
 */
using System;
using IxvaBex.Utilities;

namespace IxvaBex.SplashScreens
{
    public class SplashScreenSource : ISplashScreenSource, IActionChecker
    {
        public string WebSource { get; set; }
        public string ImageSource { get; set; }
        public Uri ExternalLink { get; set; }

        public bool IsActionRequired()
        {
            return true;
        }

        public event EventHandler ExternalLinkChanged;
    }
}
