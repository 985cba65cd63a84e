using System;
using System.Windows;
using System.IO.IsolatedStorage;
using System.Windows.Input;
using System.Diagnostics;
using System.Reflection;
using System.ComponentModel;


using IxvaBex.SplashScreens;
using IxvaBex.USB;
using IxvaBex.Logging;
using IxvaBex.Utilities;
// WPF also has a System.Windows.SplashScreen; the start-up splash is the client's own.
using SplashScreen = IxvaBex.SplashScreens.SplashScreen;

namespace IxvaBex
{
    public partial class App : Application
    {
        #region Public Properties

        /// <summary>
        /// A flag passed from the main window to let us know that we're closing
        /// down.  
        /// </summary>
        public static bool Closing
        {
            get;
            set;
        }

        public static double CurrentMonitorWidth
        {
            get;
            private set;
        }

        public static double CurrentMonitorHeight
        {
            get;
            private set;
        }

        /// <summary>
        /// Starts up the app minimized to the tuner, if possible.  
        /// </summary>
        public static bool StartupInTunerMode
        {
            get;
            set;
        }
        
        /// <summary>
        /// Controls special developer functionality.  Enabled by holding Shift 
        /// while the application starts.
        /// </summary>
        public static bool GodMode
        {
            get;
            private set;
        }

        /// <summary>
        /// If set, is logging active?
        /// </summary>
        public static bool IsLoggingActive
        {
            get;
            private set;
        }

        /// <summary>
        /// A global reference to the main user interface object.
        /// </summary>
        public static UserInterface UI
        {
            get;
            set;
        }

        /// <summary>
        /// What directory should we use to save patches?
        /// </summary>
        public static string SavedPatchPath
        {
            get;
            private set;
        }

        /// <summary>
        /// What file extension should we use for saved patches?
        /// </summary>
        public static string PatchFileExtenstion
        {
            get;
            private set;
        }

        /// <summary>
        /// Should we encrypt saved patches or not?
        /// </summary>
        public static bool EncryptPatchFiles
        {
            get;
            private set;
        }

        /// <summary>
        /// What directory should we use to save effects?
        /// </summary>
        public static string SavedEffectsPath
        {
            get;
            private set;
        }

        /// <summary>
        /// What file extension should we use for saved effects?
        /// </summary>
        public static string EffectFileExtenstion
        {
            get;
            private set;
        }

        /// <summary>
        /// Should we encrypt saved effects or not?
        /// </summary>
        public static bool EncryptEffectFiles
        {
            get;
            private set;
        }

        /// <summary>
        /// What directory are the audio files stored in?
        /// </summary>
        public static string AudioTracksPath
        {
            get;
            private set;
        }

        public static System.Uri CommunityStartAddress
        {
            get;
            private set;
        }

        public static int GuiVersionPhase
        {
            get;
            private set;
        }

        public static int GuiVersionMajor
        {
            get;
            private set;
        }

        public static int GuiVersionMinor
        {
            get;
            private set;
        }

        public static int GuiVersionRevision
        {
            get;
            private set;
        }

        // An externally available property used to update the splash screen so 
        // we know what's going on.  
        public static string SplashScreenStartupText
        {
            get;
            set;
        }

        // The name of the microcontroller updater file.  Has to reside in the XAP.
        public static string MicroFirmwareFilename
        {
            get;
            private set;
        }

        // CRC for the micro app
        public static UInt16 MicroAppCRC
        {
            get;
            private set;
        }

        // Micro checksum OK value
        public static UInt16 MicroCrcOkValue
        {
            get;
            private set;
        }

        /// <summary>
        /// Contains the high order byte of the microcontroller app's CRC value.  
        /// </summary>
        public static byte MicroAppCrcHiByte
        {
            get
            {
                // >> binds tighter than &, so this is (MicroAppCRC >> 8) & 0xff, always within
                // 0..255.
                return Convert.ToByte(MicroAppCRC >> 8 & 0xff);
            }
        }

        /// <summary>
        /// Contains the low order byte of the microcontroller app's CRC value.  
        /// </summary>
        public static byte MicroAppCrcLoByte
        {
            get
            {
                return Convert.ToByte(MicroAppCRC & 0xff);
            }
        }

        /// <summary>
        /// Contains the high byte of the ok value.  
        /// </summary>
        public static byte MicroCrcOkHiByte
        {
            get
            {
                return Convert.ToByte(MicroCrcOkValue >> 8 & 0xff);
            }
        }

        /// <summary>
        /// Contains the low byte of the ok value.  
        /// </summary>
        public static byte MicroCrcOkLoByte
        {
            get
            {
                return Convert.ToByte(MicroCrcOkValue & 0xff);
            }
        }

        /// <summary>
        /// Contains the high byte of the DSP's ok reply: the first byte of a programming response.
        /// </summary>
        public static byte DspCrcOkHiByte
        {
            get
            {
                return (byte)FenvaVo.enFirmwareMessageID.RESPONSE_DSP_PROGRAMMING_HI;
            }
        }

        /// <summary>
        /// Contains the low byte of the DSP's ok reply: programming OK.
        /// </summary>
        public static byte DspCrcOkLoByte
        {
            get
            {
                return (byte)FenvaVo.enFirmwareMessageID.RESPONSE_DSP_PROGRAMMING_OK_LO;
            }
        }

        // The name of the DSP updater file.  Has to reside in the XAP.
        public static string DspFirmwareFilename
        {
            get;
            private set;
        }

        // CRC for the DSP code
        public static UInt16 DspCRC
        {
            get;
            private set;
        }

        // The length of the app sent to the DSP
        public static UInt32 DspLength
        {
            get;
            private set;
        }

        // The programming job identifier sent to the DSP.
        public static UInt32 DspProgrammingJob
        {
            get;
            private set;
        }

        /// <summary>
        /// Contains the high order byte of the DSP CRC value.
        /// </summary>
        public static byte DspCrcHiByte
        {
            get
            {
                // 0x966E gives 0x96 here and 0x6E as the low byte.
                return Convert.ToByte(DspCRC >> 8 & 0xff);
            }
        }

        /// <summary>
        /// Contains the low order byte of the DSP CRC value.  
        /// </summary>
        public static byte DspCrcLoByte
        {
            get
            {
                return Convert.ToByte(DspCRC & 0xff);
            }
        }

        /// <summary>
        /// Contains the first byte of the 32-bit length value.  
        /// </summary>
        public static byte DspLengthByte0
        {
            get
            {
                // Byte0 is the most significant. 0x0001838C splits into 0x00, 0x01, 0x83 and 0x8C
                // for bytes 0 to 3.
                return Convert.ToByte(DspLength >> 24 & 0xff);
            }
        }

        /// <summary>
        /// Contains the second byte of the 32-bit length value.  
        /// </summary>
        public static byte DspLengthByte1
        {
            get
            {
                return Convert.ToByte(DspLength >> 16 & 0xff);
            }
        }

        /// <summary>
        /// Contains the third byte of the 32-bit length value.  
        /// </summary>
        public static byte DspLengthByte2
        {
            get
            {
                return Convert.ToByte(DspLength >> 8 & 0xff);
            }
        }

        /// <summary>
        /// Contains the final (lowest order) byte of the 32-bit length value.  
        /// </summary>
        public static byte DspLengthByte3
        {
            get
            {
                return Convert.ToByte(DspLength & 0xff);
            }
        }

        /// <summary>
        /// Contains the first byte of the 32-bit programming job value.  
        /// </summary>
        public static byte DspProgrammingJobByte0
        {
            get
            {
                // Same high-to-low order as the length bytes: 0x000090B1 gives 0x00, 0x00, 0x90,
                // 0xB1.
                return Convert.ToByte(DspProgrammingJob >> 24 & 0xff);
            }
        }

        /// <summary>
        /// Contains the second byte of the 32-bit programming job value.  
        /// </summary>
        public static byte DspProgrammingJobByte1
        {
            get
            {
                return Convert.ToByte(DspProgrammingJob >> 16 & 0xff);
            }
        }

        /// <summary>
        /// Contains the third byte of the 32-bit programming job value.  
        /// </summary>
        public static byte DspProgrammingJobByte2
        {
            get
            {
                return Convert.ToByte(DspProgrammingJob >> 8 & 0xff);
            }
        }

        /// <summary>
        /// Contains the final (lowest order) byte of the 32-bit programming job value.  
        /// </summary>
        public static byte DspProgrammingJobByte3
        {
            get
            {
                return Convert.ToByte(DspProgrammingJob & 0xff);
            }
        }

        /// <summary>
        /// Tells the world if we updated firmware.  
        /// </summary>
        public static bool FirmwareWasUpdated
        {
            get;
            set;
        }

        /// <summary>
        /// Specifies how many times we'll try to update firmware before 
        /// giving up.
        /// </summary>
        public static int FirmwareUpgradeTotalTries
        {
            get;
            private set;
        }

        /// <summary>
        /// Specifies how long to wait between attempts.  
        /// </summary>
        public static int FirmwareUpgradeRetryTimeout
        {
            get;
            private set;
        }

        /// <summary>
        /// How long we delay between messages in a firmware upgrade?
        /// </summary>
        public static byte FirmwareUpgradeMessageDelayMs
        {
            get;
            private set;
        }

        /// <summary>
        /// The initial value of the firmware upgrade progress bar.
        /// </summary>
        public static int FirmwareUpgradeProgressStartVal
        {
            get;
            set;
        }

        /// <summary>
        /// The maximum number of characters a patch name can be.
        /// </summary>
        public static int PatchNameMaxNumBytes
        {
            get;
            private set;
        }

        /// <summary>
        /// The maximum number of patches an amp could return in a request for all patches.
        /// </summary>
        public static int MaxNumAmpPatches
        {
            get;
            private set;
        }

        /// <summary>
        /// The timeout used in syncronizing patch data reads to writes.  After
        /// a write, patch reads are blocked for this number of milliseconds.  
        /// Once this timer has passed, the block is lifted.  We reset the timer
        /// each time we write to USB.
        /// </summary>
        public static int PatchSyncRetryTimeout
        {
            get;
            private set;
        }

        /// <summary>
        /// Controls whether the effects change gradually or snap.  
        /// </summary>
        public static bool InterpolateOnPatchChange
        {
            get;
            private set;
        }

        /// <summary>
        /// Is isolated storage available?
        /// </summary>
        public static bool IsolatedStorageAvailable
        {
            get;
            private set;
        }

        /// <summary>
        /// Is the amp allowed to initiate a firmware update or is it user initiated?
        /// </summary>
        public static bool ManualFirmwareCheck
        {
            get;
            set;
        }

        /// <summary>
        /// After firmware is updated, we restart communications, giving a chance for the audio
        /// driver to be reloaded.  However, in version 1.30, the driver doesn't reloaded until
        /// the amp is powered down then up.  
        /// </summary>
        public static bool UpgradeRequiresUsbAudioRefresh
        {
            get;
            set;
        }

        /// <summary>
        /// If mass production, we update firmware.  Set to false to disable firmware updates.
        /// WARNING:  Issuing a build with this variable set to false is an irrecoverable and
        /// potentially embarassing production defect.  Firmware must update from time to time
        /// and this value must always be set to true.  
        /// </summary>
        public static bool IsMassProductionBuild
        {
            get;
            private set;
        }

        /// <summary>
        /// If set, the application will respond to messages sent from the directory 
        /// service.  
        /// </summary>
        public static bool RespondToDirectoryMessages
        {
            get;
            set;
        }

        /// <summary>
        /// Returns a random number between 0 and nMax.  
        /// </summary>
        /// <param name="nMax"></param>
        /// <returns></returns>
        public static int GetNextRandom(int nMax)
        {
            // Random.Next(nMax) excludes nMax, so the result runs from 0 to nMax - 1. An nMax of 0
            // returns 0 and a negative one throws.
            return m_random.Next(nMax);
        }

        /// <summary>
        /// Returns a random number between nMin and nMax
        /// </summary>
        /// <param name="nMin"></param>
        /// <param name="nMax"></param>
        /// <returns></returns>
        public static int GetNextRandom(int nMin, int nMax)
        {
            // nMin is inclusive and nMax exclusive. Equal bounds return nMin, and nMin greater
            // than nMax throws.
            return m_random.Next(nMin, nMax);
        }

        /// <summary>
        /// Are we starting up?
        /// </summary>
        public static bool StartingUp
        {
            get
            {
                return m_bStartingUp;
            }
            set
            {
                m_bStartingUp = value;
                // Only the change to false acts: with StartupInTunerMode set, the tuner is shown
                // once start-up ends. Each assignment of false queues another call.
                if (!m_bStartingUp && StartupInTunerMode)
                {
                    // we're all done doing the startup thing...is the 
                    // user expecting to start up tuner?  
                    System.Windows.Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        // Queued on the UI dispatcher, so it runs after the current work. UI must
                        // be assigned by the time it runs.
                        UI.ShowTuner(true);
                    });
                } 
            }
        }
        #endregion

        #region Constructor
        public App()
        {
            this.Startup += this.Application_Startup;
            this.UnhandledException += this.Application_UnhandledException;

            this.InitializeComponent();
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// In the browser without an install, only the install page is shown and every setting
        /// below keeps its default of null, zero or false. Otherwise all settings are assigned
        /// before logging and the splash screen start.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Load the main control here
            bool bDisplayInstall = false;

            if (!Current.IsRunningOutOfBrowser && (Current.InstallState == InstallState.NotInstalled))
            {
                RootVisual = new InstallFromBrowser();
                bDisplayInstall = true;
            }

            if (!bDisplayInstall)
            {
                // Tag us as not closing...
                Closing = false;

                // If we're running OOB with elevated privelages, we intercept the 
                // main window's closing event to do some housekeeping before exiting.
                if (Current.IsRunningOutOfBrowser && Current.HasElevatedPermissions)
                {
                    // This is the only place m_wndMainWindow is assigned. WriteUserData and
                    // ReadUserWindowData rely on it, and outside elevated out-of-browser mode it
                    // stays null.
                    m_wndMainWindow = Current.MainWindow;
                    Current.MainWindow.Closing += this.MainWindow_Closing;

                    // Disable auto-zoom when shifting between desktop resolutions, but only if we're
                    // running OOB with elevated privelages.  The Current.HasElevatedPermissions line might seem
                    // a bit redundant, but it throws an exception if we're not running OOB.
                    Current.Host.Settings.EnableAutoZoom = false;
                }

                // Determine if we're in "God Mode".
                ModifierKeys modifierKeys = Keyboard.Modifiers;
                // True when Shift is held at the moment Startup runs. The same flag later switches
                // logging on.
                GodMode = !((modifierKeys & ModifierKeys.Shift) == 0);

                // Get our version of the INSIDER Onlne Client
                Assembly assembly = Assembly.GetExecutingAssembly();
                string fullName = assembly.FullName;
                string versionString = fullName.Split(',')[1];
                string version = versionString.Split('=')[1];

                // An assembly version always has four parts, so indexes 0 to 3 are present.
                GuiVersionPhase = Convert.ToInt32(version.Split('.')[0]);
                GuiVersionMajor = Convert.ToInt32(version.Split('.')[1]);
                GuiVersionMinor = Convert.ToInt32(version.Split('.')[2]);
                GuiVersionRevision = Convert.ToInt32(version.Split('.')[3]);

                // Get some specialized paths for the installed version.
                if (Current.IsRunningOutOfBrowser && Current.HasElevatedPermissions)
                {
                    // Set only for elevated out-of-browser runs, otherwise these paths stay null.
                    // Each ends with a slash so a file name can be appended directly.
                    SavedPatchPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + "/Eldarel/Saved Patches/";
                    AudioTracksPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + "/Eldarel/Audio Tracks/";
                    SavedEffectsPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + "/Eldarel/Saved Effects/";
                }

                // Setup some preliminary variables here.  
                EffectFileExtenstion = ".bsfx";
                // Both extensions carry their leading dot.
                PatchFileExtenstion = ".bstar";
                CommunityStartAddress = new Uri("http://www.ampcommunity.example/site/register.php");
                // Do we encrypt patch and effects files?  
                EncryptPatchFiles = false;
                EncryptEffectFiles = false;

                // Initialize things
                SplashScreenStartupText = "INITIALISING CONTENT";
                PatchNameMaxNumBytes = 21;
                MaxNumAmpPatches = 128;
                // Milliseconds, per the property's own description.
                PatchSyncRetryTimeout = 3000;
                InterpolateOnPatchChange = true;
                // False until a probe of isolated storage succeeds.
                IsolatedStorageAvailable = false;
                FirmwareWasUpdated = false;

                // NOTE: Firmware updates always use data.dug and data.mug, with their
                // CRC and Length codes set below.

                // DSP Settings
                DspFirmwareFilename = "data.dug";      // name of the file we upgrade with
                // As noted here, the CRC and length must match the data.dug file shipped, so they
                // change together with that file.
                DspCRC = 0x966E;                       // should match what the amp generates on overwrite
                DspLength = 0x0001838C;                // also generated by the amp as it's overwritten
                DspProgrammingJob = (UInt32)enDspProgrammingJobs.DSP_Amp;

                // Microcontroller Settings
                MicroFirmwareFilename = "data.mug";    // name of the file we upgrade with
                // Must match the data.mug file shipped, as noted here.
                MicroAppCRC = 0xEC71;                 // match what the amp generates at overwrite
                MicroCrcOkValue = 0xB5B5;

                // General firmware upgrade settings
                FirmwareUpgradeTotalTries = 8;
                FirmwareUpgradeRetryTimeout = 3000;
                // Stored as a byte, so at most 255 ms.
                FirmwareUpgradeMessageDelayMs = 3;
                UpgradeRequiresUsbAudioRefresh = false;
                // Must stay true for firmware updates to run, as the property's description warns.
                IsMassProductionBuild = true;
                ManualFirmwareCheck = false;
                RespondToDirectoryMessages = true;

                // Current startup state
                StartingUp = true;

                // Setup the logging system...
                SetupLogging(GodMode);

                // Now display the splash screen
                SplashScreenController.Initialize<UserInterface>(SplashScreen.Instance, 2500d);
            }
        }

        /// <summary>
        /// The mechanism we use to communicate an error to the end-user.  This routes
        /// the error to a message window.  
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Instance_FirmwareErrorOcurred(object sender, FenvaVo.ErrorEventArgs e)
        {
            // Shows the failure text with an OK button only.
            MessageWindow messageWindow = new MessageWindow(e.ErrorMessage, "Firmware Upgrade Failed", MessageBoxButton.OK);

            messageWindow.Show();
        }

        /// <summary>
        /// If we're running out-of-browser, we check the main window's closing event and
        /// perform some housekeeping duties.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MainWindow_Closing(object sender, ClosingEventArgs e)
        {
            // First and foremost...
            if (AmpConnection.Instance.UpgradingFirmware)
            {
                // Only while firmware is being written does closing ask for confirmation.
                if (MessageBox.Show("The amplifier firmware is currently being updated. "
                                + "Closing Eldarel INSIDER during this update may result in "
                                + "your amplifier failing to produce audio.\r\n\r\n"
                                + "Do you wish to close Eldarel INSIDER?", "Firmware Update in Progress",
                                 MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
                {
                    // Cancel keeps the window open. Returning here also leaves Closing false and
                    // saves nothing.
                    e.Cancel = true;
                    return;
                }
            }

            // Tell the world we're closing.  
            Closing = true;

            // Okay; we're closing.  Store the user's data.  
            WriteUserData();
        }

        /// <summary>
        /// This logs info about the user's session to isolated storage before exiting.
        /// </summary>
        private void WriteUserData()
        {
            // Start by checking if isolated storage is okay...
            try
            {
                // Opening the store only probes it. If that throws, nothing is written and the
                // flag is cleared.
                IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();
            }
            catch
            {
                IsolatedStorageAvailable = false;
                return;
            }
            IsolatedStorageAvailable = true;

            // Write info about this closing...
            try
            {
                // SaveLayout is always stored, so the next session knows whether the layout keys
                // apply. When it is false, older layout keys stay in storage but are not read
                // back.
                UserData.UpdateOrAdd("SaveLayout", GlobalSettingsData.Instance.SaveLayout);
                if (GlobalSettingsData.Instance.SaveLayout)
                {
                    // m_wndMainWindow is non-null here because it is set in the same startup
                    // branch that hooks this handler.
                    UserData.UpdateOrAdd("WindowWidth", m_wndMainWindow.Width);
                    UserData.UpdateOrAdd("WindowHeight", m_wndMainWindow.Height);
                    UserData.UpdateOrAdd("WindowTop", m_wndMainWindow.Top);
                    UserData.UpdateOrAdd("WindowLeft", m_wndMainWindow.Left);

                    UserData.UpdateOrAdd("EffectsOpen", UI.expEffects.IsExpanded);
                    UserData.UpdateOrAdd("AudioOpen", UI.expAudio.IsExpanded);
                    UserData.UpdateOrAdd("LibraryOpen", UI.expLibrary.IsExpanded);
                    UserData.UpdateOrAdd("CommunityOpen", UI.expFamily.IsExpanded);

                    // Pop-out windows are skipped on Mac OS X. ReadUserLayoutData applies the same
                    // test, so keep both in step.
                    if (Environment.OSVersion.Platform != PlatformID.MacOSX)
                    {
                        UserData.UpdateOrAdd("EffectsWndOpen", UI.m_wndEffects.IsVisible);
                        UserData.UpdateOrAdd("EffectsWndTop", UI.m_wndEffects.Top);
                        UserData.UpdateOrAdd("EffectsWndLeft", UI.m_wndEffects.Left);

                        UserData.UpdateOrAdd("AudioWndOpen", UI.m_wndAudio.IsVisible);
                        UserData.UpdateOrAdd("AudioWndTop", UI.m_wndAudio.Top);
                        UserData.UpdateOrAdd("AudioWndLeft", UI.m_wndAudio.Left);

                        UserData.UpdateOrAdd("LibraryWndOpen", UI.m_wndLibrary.IsVisible);
                        UserData.UpdateOrAdd("LibraryWndWidth", UI.m_wndLibrary.Width);
                        UserData.UpdateOrAdd("LibraryWndHeight", UI.m_wndLibrary.Height);
                        UserData.UpdateOrAdd("LibraryWndTop", UI.m_wndLibrary.Top);
                        UserData.UpdateOrAdd("LibraryWndLeft", UI.m_wndLibrary.Left);

                        UserData.UpdateOrAdd("CommunityWndOpen", UI.m_wndCommunity.IsVisible);
                        UserData.UpdateOrAdd("CommunityWndWidth", UI.m_wndCommunity.Width);
                        UserData.UpdateOrAdd("CommunityWndHeight", UI.m_wndCommunity.Height);
                        UserData.UpdateOrAdd("CommunityWndTop", UI.m_wndCommunity.Top);
                        UserData.UpdateOrAdd("CommunityWndLeft", UI.m_wndCommunity.Left);
                    }
                }

                // Store global settings data to isolated storage.  
                UserData.UpdateOrAdd("ShowWarnings", GlobalSettingsData.Instance.ShowWarnings);
                // Key names are what earlier sessions stored. Renaming one leaves values saved
                // under the old name unread.
                UserData.UpdateOrAdd("OrganiseTrackLibrary", GlobalSettingsData.Instance.AutoArrangeAudio);
            }
            catch (Exception)
            {
                // A failure partway keeps the keys already written and marks storage unavailable.
                IsolatedStorageAvailable = false;
            }
        }

        /// <summary>
        /// Probes isolated storage, records the result in IsolatedStorageAvailable and returns that
        /// same value.
        /// </summary>
        public static bool CheckIfIsolatedStorageAvailable()
        {
            // Start by checking if isolated storage is okay...
            try
            {
                IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();
            }
            catch
            {
                IsolatedStorageAvailable = false;
                return false;
            }
            IsolatedStorageAvailable = true;

            return true;
        }

        /// <summary>
        /// This method reads the data stored in a client's isolated storage related to the
        /// user's window data.  
        /// </summary>
        public static void ReadUserWindowData()
        {
            // Restores the main window's size and position and the global settings. Each key is
            // optional, and a missing one leaves the current value. Needs m_wndMainWindow, which
            // is set only in elevated out-of-browser mode.
            IsolatedStorageAvailable = CheckIfIsolatedStorageAvailable();

            if (!IsolatedStorageAvailable)
            {
                return;
            }

            try
            {
                object storedValue = null;

                // SaveLayout is copied into the global settings before it gates the window keys.
                storedValue = UserData.GetData("SaveLayout");
                if (storedValue != null)
                {
                    GlobalSettingsData.Instance.SaveLayout = Convert.ToBoolean(storedValue);
                    if (GlobalSettingsData.Instance.SaveLayout)
                    {
                        storedValue = UserData.GetData("WindowWidth");
                        if (storedValue != null)
                        {
                            m_wndMainWindow.Width = Convert.ToDouble(storedValue);
                        }

                        storedValue = UserData.GetData("WindowHeight");
                        if (storedValue != null)
                        {
                            m_wndMainWindow.Height = Convert.ToDouble(storedValue);
                        }

                        storedValue = UserData.GetData("WindowTop");
                        if (storedValue != null)
                        {
                            m_wndMainWindow.Top = Convert.ToDouble(storedValue);
                        }

                        storedValue = UserData.GetData("WindowLeft");
                        if (storedValue != null)
                        {
                            m_wndMainWindow.Left = Convert.ToDouble(storedValue);
                        }
                    }
                }

                // Read regardless of SaveLayout, matching WriteUserData.
                storedValue = UserData.GetData("ShowWarnings");
                if (storedValue != null)
                {
                    GlobalSettingsData.Instance.ShowWarnings = Convert.ToBoolean(storedValue);
                }

                storedValue = UserData.GetData("OrganiseTrackLibrary");
                if (storedValue != null)
                {
                    GlobalSettingsData.Instance.AutoArrangeAudio = Convert.ToBoolean(storedValue);
                }
            }
            catch (Exception)
            {
                // A stored value that fails to convert stops the remaining reads here.
                IsolatedStorageAvailable = false;
            }
        }

        /// <summary>
        /// Restores expander states and pop-out windows, so UI must be assigned first. Unlike
        /// ReadUserWindowData, SaveLayout only gates the reads here and is not copied into the
        /// settings.
        /// </summary>
        public static void ReadUserLayoutData()
        {
            // Start by checking if isolated storage is okay...
            try
            {
                IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();
            }
            catch
            {
                IsolatedStorageAvailable = false;
                return;
            }
            IsolatedStorageAvailable = true;

            try
            {
                object storedValue = UserData.GetData("SaveLayout");
                if (storedValue != null)
                {
                    if (Convert.ToBoolean(storedValue))
                    {
                        storedValue = UserData.GetData("EffectsOpen");
                        if (storedValue != null)
                        {
                            UI.expEffects.IsExpanded = Convert.ToBoolean(storedValue);
                        }

                        storedValue = UserData.GetData("AudioOpen");
                        if (storedValue != null)
                        {
                            UI.expAudio.IsExpanded = Convert.ToBoolean(storedValue);
                        }

                        storedValue = UserData.GetData("LibraryOpen");
                        if (storedValue != null)
                        {
                            UI.expLibrary.IsExpanded = Convert.ToBoolean(storedValue);
                        }

                        storedValue = UserData.GetData("CommunityOpen");
                        if (storedValue != null)
                        {
                            UI.expFamily.IsExpanded = Convert.ToBoolean(storedValue);
                        }

                        if (Environment.OSVersion.Platform != PlatformID.MacOSX)
                        {
                            storedValue = UserData.GetData("EffectsWndOpen");
                            if (storedValue != null)
                            {
                                if (Convert.ToBoolean(storedValue))
                                {
                                    // The window is shown before its stored position is applied
                                    // below.
                                    UI.ShowEffectsPopoutWindow();
                                }
                            }

                            storedValue = UserData.GetData("EffectsWndTop");
                            if (storedValue != null)
                            {
                                UI.m_wndEffects.Top = Convert.ToDouble(storedValue);
                            }

                            storedValue = UserData.GetData("EffectsWndLeft");
                            if (storedValue != null)
                            {
                                UI.m_wndEffects.Left = Convert.ToDouble(storedValue);
                            }

                            storedValue = UserData.GetData("AudioWndOpen");
                            if (storedValue != null)
                            {
                                if (Convert.ToBoolean(storedValue))
                                {
                                    UI.ShowAudioPopoutWindow();
                                }
                            }

                            storedValue = UserData.GetData("AudioWndTop");
                            if (storedValue != null)
                            {
                                UI.m_wndAudio.Top = Convert.ToDouble(storedValue);
                            }

                            storedValue = UserData.GetData("AudioWndLeft");
                            if (storedValue != null)
                            {
                                UI.m_wndAudio.Left = Convert.ToDouble(storedValue);
                            }

                            storedValue = UserData.GetData("LibraryWndOpen");
                            if (storedValue != null)
                            {
                                if (Convert.ToBoolean(storedValue))
                                {
                                    UI.ShowLibraryPopoutWindow();
                                }
                            }

                            storedValue = UserData.GetData("LibraryWndWidth");
                            if (storedValue != null)
                            {
                                UI.m_wndLibrary.Width = Convert.ToDouble(storedValue);
                            }

                            storedValue = UserData.GetData("LibraryWndHeight");
                            if (storedValue != null)
                            {
                                UI.m_wndLibrary.Height = Convert.ToDouble(storedValue);
                            }

                            storedValue = UserData.GetData("LibraryWndTop");
                            if (storedValue != null)
                            {
                                UI.m_wndLibrary.Top = Convert.ToDouble(storedValue);
                            }

                            storedValue = UserData.GetData("LibraryWndLeft");
                            if (storedValue != null)
                            {
                                UI.m_wndLibrary.Left = Convert.ToDouble(storedValue);
                            }

                            storedValue = UserData.GetData("CommunityWndOpen");
                            if (storedValue != null)
                            {
                                if (Convert.ToBoolean(storedValue))
                                {
                                    UI.ShowCommunityPopoutWindow();
                                }
                            }

                            storedValue = UserData.GetData("CommunityWndWidth");
                            if (storedValue != null)
                            {
                                UI.m_wndCommunity.Width = Convert.ToDouble(storedValue);
                            }

                            storedValue = UserData.GetData("CommunityWndHeight");
                            if (storedValue != null)
                            {
                                UI.m_wndCommunity.Height = Convert.ToDouble(storedValue);
                            }

                            storedValue = UserData.GetData("CommunityWndTop");
                            if (storedValue != null)
                            {
                                UI.m_wndCommunity.Top = Convert.ToDouble(storedValue);
                            }

                            storedValue = UserData.GetData("CommunityWndLeft");
                            if (storedValue != null)
                            {
                                UI.m_wndCommunity.Left = Convert.ToDouble(storedValue);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                IsolatedStorageAvailable = false;
            }
        }

        /// <summary>
        /// Set up logging, set a few defaults.
        /// </summary>
        /// <param name="shouldLog"></param>
        private static void SetupLogging(bool shouldLog)
        {
            // The flag is set before the first message, so that message already follows it.
            IsLoggingActive = shouldLog;
            InsiderLogger.ShouldLog(IsLoggingActive);
            InsiderLogger.Log("Client Logging Started.");

            // As its text says, this message is long enough to pass the 60- and 255-byte
            // thresholds.
            InsiderLogger.Log("This is a really, terribly long message that you'd never actually send, but it does prove that we've had " +
                                "to send a really long message packet, well over the 60 byte limit, wouldn't you say? Although, this " +
                                "doesn't prove that we've crossed the 255 byte threshold, but I reckon if I rattle on a litle more, we " +
                                "should certainly be able to do just that.");
        }

        /// <summary>
        /// For logging unhandled exceptions.  It doesn't do much, but woot.  
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            // Marking it handled keeps the application running after the error is logged.
            e.Handled = true;
            //This might be going too far; seems useful for future crash logging.
            var message = e.ExceptionObject.Message + e.ExceptionObject.StackTrace;
            // Double quotes become single quotes and CRLF pairs become a literal \n, so the entry
            // stays on one line. A lone \n is left as is.
            InsiderLogger.Log(message.Replace('"', '\'').Replace("\r\n", "\\n"));
        }
        #endregion

        #region Private Fields
        /// <summary>
        /// Starts true and is set true again in Startup. The later change to false triggers the
        /// tuner check.
        /// </summary>
        private static bool m_bStartingUp = true;       // are we starting up?
        private static Window m_wndMainWindow = null;  // used to store the main window...

        // A good solid random number generator
        private static System.Random m_random = new System.Random((int)DateTime.Now.Ticks);

        #endregion

        enum enDspProgrammingJobs
        {
            DSP_Amp = 0x90B1,
        }
    }
}
