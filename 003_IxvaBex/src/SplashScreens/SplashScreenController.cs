using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using FenvaVo;
using IxvaBex.USB;
using IxvaBex;

namespace IxvaBex.SplashScreens
{
	/// <summary>
	/// Static class to supervise all splashscreen behaviour.
	/// </summary>
	public static class SplashScreenController
	{
		/// <summary>
		/// Gets and sets layout root object.
		/// </summary>
		private static Grid LayoutRoot { get; set; }

		/// <summary>
		/// Gets or sets the local splashcontrol.
		/// </summary>
		private static UserControl SplashControl { get; set; }

		/// <summary>
		/// Gets or sets the inner core page.
		/// </summary>
		private static Control CoreView { get; set; }

		/// <summary>
		/// Gets or sets the timestamp when the splashscreen appeared.
		/// </summary>
		private static DateTime StartTime { get; set; }

		/// <summary>
		/// Gets or sets the minimum displaytime of the splashscreen.
		/// </summary>
		private static double MinSplashTime { get; set; }

		/// <summary>
		/// Gets or sets the type of core view to display.
		/// </summary>
		private static Type CoreScreenType { get; set; }

		/// <summary>
		/// Initial construction.
		/// </summary>
		/// <param name="splashcontrol">The splashcontrol instance in use.</param>
		/// <param name="minSplashTime">Minimum display time for a splashscreen.</param>
		public static void Initialize<T>(UserControl splashcontrol, double minSplashTime)
		{
			// Only intialize once
			if (Application.Current.RootVisual == null)
			{
				// Application.RootVisual can be set only once in Silverlight. A second Initialize
				// call therefore changes nothing, including the core view type.
				SplashScreenController.SplashControl = splashcontrol;
				SplashScreenController.StartTime = DateTime.Now;
				SplashScreenController.MinSplashTime = minSplashTime;
				SplashScreenController.CoreScreenType = typeof(T);

				// Create a new layout root with splashscreen
				SplashScreenController.LayoutRoot = new Grid();
				SplashScreenController.LayoutRoot.VerticalAlignment = VerticalAlignment.Center;
				SplashScreenController.LayoutRoot.HorizontalAlignment = HorizontalAlignment.Center;
				SplashScreenController.LayoutRoot.Children.Add(splashcontrol);

				// Change root visual to new layout root
				Application.Current.RootVisual = SplashScreenController.LayoutRoot;

				SplashScreenController.CreateCoreView();

				AmpConnection.Instance.UpgradingFirmwareChanged += new EventHandler<FlagChangedEventArgs>(AmpConnection_UpgradingFirmwareChanged);
			}
		}

		/// <summary>
		/// Handle upgrading firmware flag changed event.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private static void AmpConnection_UpgradingFirmwareChanged(object sender, FlagChangedEventArgs e)
		{
			// Queued onto the UI thread because the handler touches the splash and opens windows,
			// whatever thread raised the event.
			Deployment.Current.Dispatcher.BeginInvoke(() =>
			{
				ConnectingSplash.Instance.ShowSplash(e.Value);
				// show a confirmation message if firmware was updated
				if (e.Value == false && App.FirmwareWasUpdated)
				{
					// Cleared first so that a later false flag does not show the completion
					// message again.
					App.FirmwareWasUpdated = false;

					if (App.IsMassProductionBuild)
					{
						if (App.UpgradeRequiresUsbAudioRefresh)
						{
							new FirmwareUpgradeWindow("The firmware has been successfully updated to " + GlobalSettingsData.Instance.AmpFirmwareVersion +
								"\r\n\r\nThe USB audio interface properties of this ID:Series amplifier have changed and must be refreshed for your operating system. Please follow the link below for instructions on how to do this.", "UPDATE COMPLETE");
							App.UpgradeRequiresUsbAudioRefresh = false;
						}
						else
							new MessageWindow(AmpConnection.Instance.FirmwareSuccessMessage, "UPDATE COMPLETE", MessageBoxButton.OK);
					}
					else
					{
						// Builds that are not mass-production show model selection instead of a
						// completion message.
						new ForceModelSelect();
					}
				}
			});
			
		}

		/// <summary>
		/// Create the core view within the provided period.
		/// </summary>
		private static void CreateCoreView()
		{
            // The core view is built on a later dispatcher tick, after the splash is already the
            // root visual. The tick stops the timer, so it runs only once.
            DispatcherTimer timer = new DispatcherTimer();
			timer.Interval = TimeSpan.FromMilliseconds(200);
			timer.Tick += (sender, e) =>
			{
				// Stop timer
				((DispatcherTimer)sender).Stop();

				ConnectingSplash.Instance.ShowSplash(AmpConnection.Instance.CurrentlySyncingPatches);
				// Create core view
				CoreView = (Control)Activator.CreateInstance(CoreScreenType);

				// Hide core view
				CoreView.Opacity = 0;
				// The core view must be in the tree for Loaded to fire. It is added hidden and
				// ignores input until CloseSplash reveals it.
				CoreView.IsHitTestVisible = false;
				CoreView.Loaded += CoreView_Loaded;

				// Add core view to layout root
				LayoutRoot.Children.Add(CoreView);
			};

			// Start timer
			timer.Start();
		}

		/// <summary>
		/// Handle the loaded event of the core view.
		/// </summary>
		/// <param name="sender">Event raiser.</param>
		/// <param name="e">Event arguments.</param>
		private static void CoreView_Loaded(object sender, RoutedEventArgs e)
		{
			// T must be UserInterface or derive from it, and it needs a public parameterless
			// constructor for Activator.CreateInstance.
			App.UI = (UserInterface)CoreView;

			// Finish initialization
			CloseSplash();
		}

		/// <summary>
		/// Method handle patch load complete event to close the splash screens
		/// </summary>
		public static void CloseSplash()
		{
			// When splashscreen is active and minimum display time is past
			if (LayoutRoot != null && LayoutRoot.Children.Contains(SplashControl))
			{
                // The splash closes only when the minimum time has passed, all four loading flags
                // are set and no firmware upgrade is running. Otherwise a retry is scheduled. For
                // example, with MinSplashTime 3000 and a call 1200 ms after start, the retry tick
                // comes at about 4200 ms and checks again.
                if (StartTime.AddMilliseconds(MinSplashTime) < DateTime.Now && // splash screen minimum display time
                    m_bPatchLoadingComplete && m_bEffectPatchLoadingComplete && m_bEffectCreationComplete && m_bLoadingAudioTracksComplete && // all app loading operations have completed
                    !AmpConnection.Instance.UpgradingFirmware
                    )
				{
                    // Remove splashscreen
                    SplashControl.Opacity = 0;
                    // Once the splash is removed, the Contains check above fails, so every later
                    // CloseSplash call does nothing.
                    LayoutRoot.Children.Remove(SplashControl);

                    CoreView.Opacity = 1.0;
                    CoreView.IsHitTestVisible = true;

                    if(Application.Current.IsRunningOutOfBrowser)
                        Application.Current.MainWindow.WindowState = WindowState.Normal;

                    // Subscribers run before the stored window and layout data are read, and
                    // StartingUp is still true while they run.
                    RaiseViewLoaded();

                    App.ReadUserWindowData();
                    App.ReadUserLayoutData();

                    App.StartingUp = false;

                    // Created once and reused if this branch is reached again.
                    if (m_marketing == null)
                    {
                        m_marketing = new MarketingSplashScreenController();
                    }

                    m_marketing.ShowOtherSplashScreensInSequence();

                    if (!AmpConnection.Instance.IsServerConnected)
                    {
                        ReportServerError();
                    }
				}
				else
				{
					// The lock and the null check keep at most one retry timer pending, however
					// often CloseSplash is called before it fires.
					lock (m_lock)
					{
						if (m_timer == null)
						{
							m_timer = new DispatcherTimer();
							m_timer.Interval = TimeSpan.FromMilliseconds(MinSplashTime);
							m_timer.Tick += (sender, e) =>
							{
								((DispatcherTimer)sender).Stop();
								// Cleared before the retry so that a failed retry can schedule the
								// next timer. Retries repeat every MinSplashTime ms until the
								// conditions hold.
								m_timer = null;
								SplashScreenController.CloseSplash();
							};
							m_timer.Start();
						}
					}
				}
			}
        }

        /// <summary>
        /// Route the event for a view to load.
        /// </summary>
        public static event RoutedEventHandler ViewLoaded;

        /// <summary>
        /// Inform subscribers the the core view is loaded.
        /// </summary>
        private static void RaiseViewLoaded()
        {
            if (ViewLoaded != null)
            {
                // Raised with a null sender.
                ViewLoaded(null, new RoutedEventArgs());
            }
        }

        /// <summary>
        /// Indicates if the patches have loaded.
        /// </summary>
        public static void PatchLoadingCompleted()
        {
            // The loading flags are only ever set, never cleared, and can arrive in any order.
            // Setting one does not close the splash; that waits for the next CloseSplash call or
            // retry tick.
            m_bPatchLoadingComplete = true;
        }

        /// <summary>
        /// Indicates if the effect patches have loaded.
        /// </summary>
        public static void EffectPatchLoadingCompleted()
        {
            m_bEffectPatchLoadingComplete = true;
        }

        /// <summary>
        /// Indicates if the effects creation has finished.
        /// </summary>
        public static void EffectCreationCompleted()
        {
            m_bEffectCreationComplete = true;
        }

        /// <summary>
        /// Indicates if the audio import has finished.
        /// </summary>
        public static void LoadingAudioTracksComplete()
        {
            m_bLoadingAudioTracksComplete = true;
        }

        /// <summary>
        /// Bool state of patches loaded complete.
        /// </summary>
        private static bool m_bPatchLoadingComplete = false;

        /// <summary>
        /// Bool state of effect patches loaded complete.
        /// </summary>
        private static bool m_bEffectPatchLoadingComplete = false;

        /// <summary>
        /// Bool state of effects created complete.
        /// </summary>
        private static bool m_bEffectCreationComplete = false;

        /// <summary>
        /// Bool state of audio tracks loaded complete.
        /// </summary>
        private static bool m_bLoadingAudioTracksComplete = false;


		/// <summary>
		/// Report server communication error.
		/// </summary>
		private static void ReportServerError()
		{
			String szMessage = "Eldarel INSIDER could not connect to internal processes. \n";
			
			// Only macOS gets the Applications-folder advice; every other platform gets the
			// firewall advice.
			if (Environment.OSVersion.Platform == PlatformID.MacOSX)
			{
				szMessage = szMessage + "Make sure you are running INSIDER directly from the Applications folder or Launchpad, not from a Dock shortcut. \n";
			}
			else
			{
				szMessage = szMessage + "Make sure you have allowed INSIDER through your system's firewall or security software. \n";
			}

			szMessage = szMessage + "If the problem persists, contact Eldarel Technical Support.";

			new MessageWindow(szMessage, "Internal Error", MessageBoxButton.OK);
		}

        /// <summary>
        /// Controller of the further splashscreens shown after start-up.
        /// </summary>
        private static MarketingSplashScreenController m_marketing;

        /// <summary>
        /// Timer to retry closing of the splashscreen.
        /// </summary>
		private static DispatcherTimer m_timer = null;

        /// <summary>
        /// Lock object for double checked locking.
        /// </summary>
        private static object m_lock = new object();
	}
}
