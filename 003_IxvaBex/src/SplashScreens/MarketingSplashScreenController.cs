/*
 * Shows a queue of splash dialogs one after another on a background task. The marketing screen
 * comes first, then the insider-upgrade screen, then one screen for each descriptor the XML
 * checker returns. Each dialog is shown only if its checker asks for it. Each dialog is posted to
 * the UI dispatcher, and the background thread blocks on a ManualResetEvent until the dialog
 * closes, so only one is open at a time and later checks wait for earlier dialogs.
 */
#region

using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using IxvaBex.Amp;
using IxvaBex.Utilities;

#endregion

namespace IxvaBex.SplashScreens
{
    /// <summary>
    /// Provides all the logic to show any of the global splash screens.
    /// </summary>
    public class MarketingSplashScreenController
    {
        private readonly Uri _defaultMarketingUri = new Uri(DEFAULT_MARKETING_URI);

        private const string DEFAULT_MARKETING_URI = "http://www.amp-maker.example";
        private const string DEFAULT_IMAGE_SOURCE = @"/IxvaBex;component/Images/SplashScreen.png";

        /// <summary>
        /// Shows any splash screens that have been registered as being required to display
        /// </summary>
        public void ShowOtherSplashScreensInSequence()
        {
            // Returns at once; the dialogs are shown from a thread-pool task, so the blocking
            // waits below never hold the UI thread.
            System.Threading.Tasks.Task.Factory.StartNew(ShowOtherSplashScreensInSequenceCore);
        }

        private void ShowOtherSplashScreensInSequenceCore()
        {
            var xmlSplashChecker = new XmlSplashChecker();
            // The XML screens are collected before any dialog opens, but they are shown only after
            // the marketing and insider screens have closed.
            var xmlSplashScreens = GetXmlSplashScreens(xmlSplashChecker);

            var tracker = new ConnectionTracker();
            var insiderVersionChecker = new InsiderVersionChecker();

            ShowDialogIfRequired(tracker, new MarketingSplashSource());
            ShowDialogIfRequired( insiderVersionChecker, new InsiderUpgradeSplashSource());

            foreach (var xmlSplash in xmlSplashScreens)
            {
                // Each XML source is passed as both checker and screen, so SplashScreenSource
                // implements both IActionChecker and ISplashScreenSource and decides for itself
                // whether it is shown.
                ShowDialogIfRequired(xmlSplash, xmlSplash);
            }
        }

        private List<SplashScreenSource> GetXmlSplashScreens(XmlSplashChecker xmlSplashChecker)
        {
            List<SplashScreenSource> sources = new List<SplashScreenSource>();

            // When the checker reports nothing to do, this returns an empty list and no XML
            // screens are shown.
            if (xmlSplashChecker.IsActionRequired())
            {
                var descriptors = xmlSplashChecker.GetNewSplashScreens();
                foreach (var descriptor in descriptors)
                {
                    // Each descriptor becomes a screen that shows its Display value as web
                    // content, uses the shared default image and links to its DirectTo target.
                    var source = new SplashScreenSource
                                     {
                                         WebSource = descriptor.Display.ToString(),
                                         ImageSource = DEFAULT_IMAGE_SOURCE,
                                         ExternalLink = descriptor.DirectTo
                                     };
                    sources.Add(source);
                }
            }

            return sources;
        }

        private void ShowDialogIfRequired(IActionChecker checker, ISplashScreenSource source)
        {
            if (checker.IsActionRequired())
            {
                ShowDynamicSplashDialog(source);
            }
        }

        private void ShowDynamicSplashDialog(ISplashScreenSource source)
        {
            // This must not run on the UI thread: WaitOne would block the dispatcher, and the
            // queued lambda that opens the dialog could then never run.
            var mre = new ManualResetEvent(false);
            Deployment.Current.Dispatcher.BeginInvoke(() =>
                                {
                                    var splash = new DynamicSplash(source);
                                    splash.Closed += (sender, e) => mre.Set();
                                    splash.Show();
                                });

            // Blocks until the Closed handler sets the event; if the dialog is never closed, this
            // thread waits forever and no later screen is shown.
            mre.WaitOne();
        }
    }
}
