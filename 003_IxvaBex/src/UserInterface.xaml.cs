/*
 * Acts as the central control of the amp editor. It connects the amp connection, the local, amp
 * and effect patch libraries, the editing panels and the community browser. Patches come from
 * library double clicks, amp events and the amp's stored parameters; SetPatchToControls pushes
 * each one to the connection and every panel, and SendParameters sends it to the amp. Shared
 * fields track the patch being edited, the right-clicked patch and row, and the A/B compare state,
 * which A_B_Toggle and A_B_Return switch between. Four sections can move into borderless windows
 * and back, and tuning covers parts of them. Amp and library event handlers queue their work on
 * the dispatcher before they touch controls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;
using System.Windows.Threading;
using Microsoft.Windows;
using FenvaVo;
using IxvaBex.Utilities;
using IxvaBex.Logging;
using IxvaBex.PatchData;
using IxvaBex.SplashScreens;
using IxvaBex.USB;

namespace IxvaBex
{
    public partial class UserInterface : UserControl
    {
        #region Public Members
        /// <summary>
        /// Pop-out windows. The constructor creates them only out of browser, with elevated
        /// permissions, on a platform other than macOS. ShowEffectsPopoutWindow creates its window
        /// itself when the field is null. The audio, library and community Show methods use their
        /// window directly, so they rely on the constructor having made it.
        /// </summary>
        public Window m_wndEffects;
        public Window m_wndAudio;
        public Window m_wndLibrary;
        public Window m_wndCommunity;
        public Window m_wndDebug;
        #endregion

        #region Private Members
        //members
        AmpConnection m_ampConnection;
        List<Patch> m_lstAmpPatches = new List<Patch>();
        AmpPatchLibrary m_ampPatchLibrary;
        /// <summary>
        /// The patch that A_B_Return restores and that A_B_Toggle compares against.
        /// SetPatchToControls replaces it on every call except when bIsAB is true.
        /// </summary>
        Patch m_currentPatch = new Patch();          //to track the patch to be saved
        PcPatchLibrary m_pcPatchLibrary;
        /// <summary>
        /// Holds the row item last right-clicked in either the local or the amp library, not a copy
        /// of it. Compare, sync, import, upload and delete all act on this object.
        /// </summary>
        Patch m_RightClickedPatch = new Patch();
        EffectPatchLibrary m_effectPatchLibrary;
        /// <summary>
        /// Effect row last right-clicked; TryDeleteLocalEffect removes this exact object from the
        /// effect library list.
        /// </summary>
        EffectPatch m_RightClickedEffectPatch = new EffectPatch();
        EffectsManager m_effectsManager;
        /// <summary>
        /// During a compare, true means the controls and amp hold m_currentPatch and false means
        /// they hold the right-clicked compare patch.
        /// </summary>
        bool m_bAB_Toggled;

        //DataGridRow colour trackers
        DataGridRow m_rowAB;
        /// <summary>
        /// The row being compared with, drawn red. It is captured at right-click time only while no
        /// compare is running.
        /// </summary>
        SolidColorBrush m_brAbRowColor = new SolidColorBrush(Colors.Red);
        /// <summary>
        /// The local row of the loaded patch, drawn green. menuCompare_Click checks rows against
        /// this brush instance by reference, so only rows holding this exact brush keep their
        /// colour.
        /// </summary>
        DataGridRow m_rowCurrentPatch;
        SolidColorBrush m_brCurrentPatchRowColor = new SolidColorBrush(Colors.Green);
        /// <summary>
        /// The effect library row last loaded, drawn with the same green brush; the
        /// ClearLoadedEffect methods set it back to black.
        /// </summary>
        DataGridRow m_rowCurrentEffect;

        //Header colour trackers
        SolidColorBrush m_brCollapsedHeader = new SolidColorBrush(Colors.DarkGray);
        /// <summary>
        /// Expander headers use white when expanded and dark grey when collapsed, set by the expand
        /// and collapse handlers and by SetAllHeaderColorStates.
        /// </summary>
        SolidColorBrush m_brExpandedHeader = new SolidColorBrush(Colors.White);
        /// <summary>
        /// Colour every library row returns to when highlighting is reset.
        /// </summary>
        SolidColorBrush m_brDefaultTextColour = new SolidColorBrush(Colors.Black);

        //pop out window members
        bool m_bCommunityPoppedOut = false;

        //for popping out windows
        Grid m_gridEffectsDisabled = new Grid();
        /// <summary>
        /// Semi-transparent black overlays laid over the popped-out effects chain and library. They
        /// enter a window's content only when that section is popped out. EnablePopoutWindows shows
        /// them while tuning and hides them otherwise.
        /// </summary>
        Grid m_gridLibraryDisabled = new Grid();
        #endregion
        
        #region Accessors
        /// <summary>
        /// Set by SetUpContextMenu so the shared Delete item knows whether to delete an effect file
        /// or a patch file.
        /// </summary>
        private bool LastRightClickedEffectsLibrary { get; set; }
        #endregion

        #region Amp Member Accessors
        /// <summary>
        /// Guard for StartTuning, StopTuning and ShowTuner: each acts only when the flag differs
        /// from the requested state, so repeated calls send nothing more.
        /// </summary>
        public bool CurrentlyTuning { get; private set; }
        /// <summary>
        /// True while a compare is active. The library right-click handlers stop replacing m_rowAB
        /// while it is set, so the red row stays the one under comparison.
        /// </summary>
        public bool ABing { get; set; }
        /// <summary>
        /// Read only when the local patch menu is built, to decide whether the Sync item shows.
        /// </summary>
        public bool ShowSyncOption { get; set; }
        /// <summary>
        /// One-shot request: the next dataAmpPatches_LayoutUpdated clears it and recolours the amp
        /// library rows.
        /// </summary>
        public bool UpdateAmpLibraryFonts { get; set; }
        #endregion

        #region Local Patch Member Accessors
        /// <summary>
        /// Copy of the last local patch sent to the amp. m_ampConnection_AmpConnectedChanged
        /// applies it again when LocalPatchActive is false.
        /// </summary>
        public Patch LastActiveLocalPatch { get; private set; }
        public bool LocalPatchActive { get; set; }
        #endregion

        /// <summary>
        /// Slot passed to both sync windows as their starting location; the constructor sets it to
        /// 1.
        /// </summary>
        public int LastSyncLocation { get; set; }

        //browser control members
        BrowserToolbar browserToolbar = new BrowserToolbar();
        /// <summary>
        /// Height available to the community area. It stays NaN until the first SizeChanged and is
        /// reused when the community window is docked again.
        /// </summary>
        double m_dViewableHeight = Double.NaN;


        public UserInterface()
        {
            // Set before InitializeComponent so the language, taken from the thread's current
            // culture, is in place when the XAML controls are built.
            this.Language = System.Windows.Markup.XmlLanguage.GetLanguage(Thread.CurrentThread.CurrentCulture.Name); //sets the culture to be used the wheels and combo box.

            InitializeComponent();

            EldarelLogger.Log("CLIENT STARTED");

            //set up new windows
            if (((Environment.OSVersion.Platform != PlatformID.MacOSX)) && (Application.Current.IsRunningOutOfBrowser && Application.Current.HasElevatedPermissions))
            {
                //spawn new windows for out-of-browser only
                m_wndEffects = new Window();
                // Each window is placed relative to the main window. With the main window at Left
                // 100, Top 100, the effects window opens at 150, 330 and the library window at
                // 150, 180.
                m_wndEffects.Left = Application.Current.MainWindow.Left + 50;
                m_wndEffects.Top = Application.Current.MainWindow.Top + 230;

                m_wndAudio = new Window();
                m_wndAudio.Left = Application.Current.MainWindow.Left + 50;
                m_wndAudio.Top = Application.Current.MainWindow.Top + 280;

                m_wndLibrary = new Window();
                m_wndLibrary.Left = Application.Current.MainWindow.Left + 50;
                m_wndLibrary.Top = Application.Current.MainWindow.Top + 80;

                m_wndCommunity = new Window();
                m_wndCommunity.Left = Application.Current.MainWindow.Left + 50;
                m_wndCommunity.Top = Application.Current.MainWindow.Top + 90;
                // Only the community window gets a size here. ShowCommunityPopoutWindow keeps
                // whatever size and position the window already has, so it first shows at 1000 by
                // 650.
                m_wndCommunity.Width = 1000;
                m_wndCommunity.Height = 650;
            }

            // The New button lives in the toolbar control but is handled here, because resetting
            // needs the libraries and A/B state held by this class.
            toolbar.btnNew.Click += new RoutedEventHandler(btnNew_Click);

            //SET UP LIBRARIES
            m_ampPatchLibrary = AmpPatchLibrary.Instance();     // instance sets patch library in amp patches data grid.
            // The amp library raises these as a sync clears, refills and finishes its list; each
            // handler queues its work on the dispatcher.
            m_ampPatchLibrary.PatchSyncComplete += new EventHandler<EventArgs>(m_ampPatchLibrary_PatchSyncComplete);
            m_ampPatchLibrary.Updated += new EventHandler<EventArgs>(m_ampPatchLibrary_Updated);
            m_ampPatchLibrary.Cleared += new EventHandler<EventArgs>(m_ampPatchLibrary_Cleared);

            // The local and effect libraries are given their data grids as they are created; the
            // amp library is bound later through ItemsSource in m_ampPatchLibrary_Updated.
            m_pcPatchLibrary = PcPatchLibrary.Instance(ref dataLibrary);
            m_effectPatchLibrary = EffectPatchLibrary.Instance(ref dataEffectsLibrary);
            m_effectsManager = EffectsManager.Instance;

            //SET UP COMMUNITY
            webFamily.LoadCompleted += new LoadCompletedEventHandler(webFamily_LoadCompleted);
            // Community browser starts at the application's start address; each finished load
            // feeds the shared browser history.
            webFamily.Source = App.CommunityStartAddress;

            //update header text colours
            this.SetAllHeaderColorStates();

            //SET UP MISC
            LastActiveLocalPatch = new Patch();
            // Sync windows open on slot 1 until something changes LastSyncLocation.
            LastSyncLocation = 1;

            LastRightClickedEffectsLibrary = false;

            // A right click on the cassette library closes the audio pop-out menu and is marked
            // handled so it goes no further up the tree.
            audioPlayer.scrlCassetteLibrary.MouseRightButtonDown += (s, ea) =>
            {
                this.ctxtPopOutAudio.IsOpen = false;
                ea.Handled = true;
            };

            //ATTACH CONNECTING EVENT
            m_ampConnection = AmpConnection.Instance;
            // Amp events drive the connection state, the tuner and the active patch. Their
            // handlers use BeginInvoke because the controls must be changed on the UI dispatcher.
            m_ampConnection.AmpConnectedChanged += new EventHandler(m_ampConnection_AmpConnectedChanged);
            m_ampConnection.TunerModeChanged += new EventHandler<FlagChangedEventArgs>(m_ampConnection_TunerModeChanged);
            m_ampConnection.CurrentPatchChanged += new EventHandler<GenericEventArgs<int>>(m_ampConnection_CurrentPatchChanged);

            //give the front panel a reference to the amp
            frontPanel.Amp = m_ampConnection;
            // The front panel and effects chain read and write amp parameters through this shared
            // connection.
            effectsChain.Amp = m_ampConnection;
        }

        /// <summary>
        /// Click handler for New button
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event arguments</param>
        void btnNew_Click(object sender, RoutedEventArgs e)
        {
            // SetPatchToControls makes the blank patch m_currentPatch. The A_B_Return(true) below
            // therefore resends that blank patch to the amp rather than any earlier patch.
            this.SetPatchToControls(new Patch());

            m_bAB_Toggled = false;
            // Only local library rows are reset here; amp library rows keep their colour until
            // ResetLibraryFontColour runs.
            foreach (DataGridRow r in DataGridUtilities.GetRows(dataLibrary))
            {
                r.Foreground = m_brDefaultTextColour;
            }
            this.A_B_Return(true);
            // No row is current after New, so a later row double-click starts from a clean
            // highlight.
            m_rowCurrentPatch = null;

            // Effect patches loaded on the previous patch do not carry over to the new one.
            this.ClearLoadedEffectPatches();
        }

        /// <summary>
        /// Catch any navigations to the web browser. This is used to maintain a history of visited pages to navigate backwards/forwards
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event arguments</param>
        void webFamily_LoadCompleted(object sender, NavigationEventArgs e)
        {
            //update browser history
            WebBrowserData.Instance.UpdateBrowserHistory(e.Uri);

            //check if forward/backward buttons should be active
            toolbar.UpdateNavButtons();
            browserToolbar.UpdateNavButtons();      //update buttons for the popout window
        }

        /// <summary>
        /// The null check covers the handler running before the expander field has been set.
        /// </summary>
        void expFamily_Expanded(object sender, RoutedEventArgs e)
        {
            if (expFamily != null)
            {
                expFamily.Foreground = m_brExpandedHeader;

                //pop out toolbar buttons
                toolbar.WebBrowser(true);

                // Checked on every expand, so reconnecting after a failure shows the browser the
                // next time the section opens.
                if (!NetworkInterface.GetIsNetworkAvailable())
                {
                    webFamily.Visibility = Visibility.Collapsed;
                    imgOfflineFamily.Visibility = Visibility.Visible;
                }
                else
                {
                    webFamily.Visibility = Visibility.Visible;
                    imgOfflineFamily.Visibility = Visibility.Collapsed;
                }
                // The warning panel shows unless the connection reports the component as
                // installed.
                AdobeFlashWarningPanel.Visibility = (m_ampConnection.IsAdobeFlashInstalled) ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        void expFamily_Collapsed(object sender, RoutedEventArgs e)
        {
            if (expFamily != null)
            {
                expFamily.Foreground = m_brCollapsedHeader;
                toolbar.WebBrowser(false);
            }
        }

        void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // At load the controls show the amp's current parameters when an amp is connected, or
            // a blank patch when none is.
            if (!m_ampConnection.AmpConnected)
            {
                //no amp connected, set to a new patch
                this.SetPatchToControls(new Patch());
            }
            else
            {
                //create a patch
                this.SetPatchToControls(CreatePatchFromAmpData());
            }

            //Popout Window Titles
            if ((Environment.OSVersion.Platform != PlatformID.MacOSX) && Application.Current.IsRunningOutOfBrowser && Application.Current.HasElevatedPermissions)
            {
                // Same test as the constructor, which makes the windows. The Show…PopoutWindow methods
                // use these titles for their chrome text.
                m_wndEffects.Title = "EFFECTS CHAIN";
                // Titles are set here rather than in the constructor; the Show…PopoutWindow
                // methods upper-case them for their chrome.
                m_wndAudio.Title = "AUDIO";
                m_wndLibrary.Title = "LIBRARY";
                m_wndCommunity.Title = "ONLINE COMMUNITY";
            }

            // Forces a layout pass so the control's first layout reflects the patch just applied.
            LayoutRoot.InvalidateArrange();
            LayoutRoot.UpdateLayout();

            // Matches the tuner expander to the amp's tuner mode at load; ShowTuner does nothing
            // if the state already matches.
            this.ShowTuner(m_ampConnection.TunerMode);
        }

        public Patch CreatePatchFromAmpData()
        {
            // Both tempo bytes are read first because they must be combined. Convert.ToByte throws
            // an OverflowException for stored values outside 0 to 255.
            byte b1 = Convert.ToByte(m_ampConnection.GetParameter(enParameterMessageID.DlyTapLo));
            byte b2 = Convert.ToByte(m_ampConnection.GetParameter(enParameterMessageID.DlyTapHi));

            // The patch is rebuilt from the connection's stored parameter values, with enum fields
            // cast from the raw numbers. Tempo example: DlyTapHi 2 and DlyTapLo 88 give (2 << 8) +
            // 88 = 600. FirmwareVersion is "2" only for the Kennet range, and the compatibility
            // checks compare it with CurrentAmpRange.Generation.
            Patch patch = new Patch
            {
                Voice = (Patch.Voices)m_ampConnection.GetParameter(enParameterMessageID.Voice),
                Gain = m_ampConnection.GetParameter(enParameterMessageID.Gain),
                Volume = m_ampConnection.GetParameter(enParameterMessageID.Volume),
                Bass = m_ampConnection.GetParameter(enParameterMessageID.Bass),
                Middle = m_ampConnection.GetParameter(enParameterMessageID.Middle),
                Treble = m_ampConnection.GetParameter(enParameterMessageID.Treble),
                ISF = m_ampConnection.GetParameter(enParameterMessageID.ISF),
                TVP = (Patch.TVPs)m_ampConnection.GetParameter(enParameterMessageID.TVP),

                TvpOn = Convert.ToBoolean(m_ampConnection.GetParameter(enParameterMessageID.TVPOn)),
                ModOn = Convert.ToBoolean(m_ampConnection.GetParameter(enParameterMessageID.ModOn)),
                DlyOn = Convert.ToBoolean(m_ampConnection.GetParameter(enParameterMessageID.DlyOn)),
                RvbOn = Convert.ToBoolean(m_ampConnection.GetParameter(enParameterMessageID.RvbOn)),

                CurrentMod = (Patch.ModTypes)m_ampConnection.GetParameter(enParameterMessageID.ModType),
                ModAdjust = m_ampConnection.GetParameter(enParameterMessageID.ModAdjust),
                ModAdjust2 = m_ampConnection.GetParameter(enParameterMessageID.ModAdjust2),
                ModLevel = m_ampConnection.GetParameter(enParameterMessageID.ModLevel),
                ModRate = m_ampConnection.GetParameter(enParameterMessageID.ModRate),

                CurrentDly = (Patch.DlyTypes)m_ampConnection.GetParameter(enParameterMessageID.DlyType),
                DlyAdjust = m_ampConnection.GetParameter(enParameterMessageID.DlyAdjust),
                DlyAdjust2 = m_ampConnection.GetParameter(enParameterMessageID.DlyAdjust2),
                DlyLevel = m_ampConnection.GetParameter(enParameterMessageID.DlyLevel),
                DlyTempo = (ushort)((b2 << 8) + b1), //teensy uses little endian so the Most Significant Byte is b2 (index of 1) and the Least Significant Byte is b1 (index of 0)

                CurrentRvb = (Patch.RvbTypes)m_ampConnection.GetParameter(enParameterMessageID.RvbType),
                RvbAdjust = m_ampConnection.GetParameter(enParameterMessageID.RvbAdjust),
                RvbAdjust2 = m_ampConnection.GetParameter(enParameterMessageID.RvbAdjust2),
                RvbLevel = m_ampConnection.GetParameter(enParameterMessageID.RvbLevel),

                FocusedEffect = (Patch.FocusedEffects)m_ampConnection.GetParameter(enParameterMessageID.CurrentlyFocusedEffect),

                FirmwareVersion = (m_ampConnection.CurrentAmpRange == FenvaVo.Amp.Amps.Kennet) ? "2" : "1"
            };

            // The new patch has no name or file location set here; callers that need a name copy
            // it in afterwards.
            return patch;
        }

        /// <summary>
        /// Sync current amp settings onto the user interface with loaded patch (i.e. Front Panel/EQ values)
        /// </summary>
        public void MergeActivePatchWithCurrentParameters()
        {
            // Builds from the amp's current values through App.UI and compares with
            // m_currentPatch, so nothing happens when the amp already matches the loaded patch.
            Patch newPatch = App.UI.CreatePatchFromAmpData();

            if (!newPatch.HasSameValuesAs(m_currentPatch))
            {
                // Keeps the front panel's patch name so the merged patch still shows as the loaded
                // patch, only with the amp's knob values.
                newPatch.PatchName = frontPanel.CurrentPatch.PatchName;
                // SetPatchToControls clears PatchEdited again when not starting up, which is why
                // the flag is driven below after this call.
                App.UI.SetPatchToControls(newPatch);

                //call the patchEdited method to detect changes
                this.toolbar.PatchEdited = false;

                // The false value is set now and true is queued to run after the current work. The
                // toolbar therefore sees a change to edited after every panel has taken the merged
                // patch.
                base.Dispatcher.BeginInvoke(() =>
                {
                    this.toolbar.PatchEdited = true;
                });
            }
        }

        /// <summary>
        /// Click handler for DataGrid double clicks
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event arguments</param>
        void dataLibrary_RowDoubleClicked(object sender, DataGridRowClickedArgs e)
        {
            // Both library grids load a patch through the same path; patchDoubleClicked tells them
            // apart only by the patch's AmpLocation.
            this.patchDoubleClicked(e);
        }

        void dataAmpPatches_RowDoubleClicked(object sender, DataGridRowClickedArgs e)
        {
            this.patchDoubleClicked(e);
        }

        /// <summary>
        /// Copies data to the user interface controls and sends this data to the amp if connected
        /// </summary>
        /// <param name="e">Event arguments</param>
        private void patchDoubleClicked(DataGridRowClickedArgs e)
        {
            // The deep copy is what gets volume-corrected and sent to the amp, so the library's
            // own item is left unchanged.
            Patch patchSelected = (Patch)e.DataGridRowItem;
            Patch patchCopy = patchSelected.DeepCopy<Patch>();

            this.CorrectPatchVolumeIfIDCore(patchCopy);

            if (m_ampConnection.AmpConnected)
            {
                // CanLoad is checked against the original row item before anything is applied; an
                // incompatible patch changes nothing.
                if (m_ampConnection.CurrentAmpRange.CanLoad(patchSelected))
                {
                    // A patch stored in an amp slot, for example AmpLocation 3 on a range with
                    // four standard slots, is recalled by number instead of sending every
                    // parameter. This branch does not set the controls itself.
                    if (patchSelected.AmpLocation >= 1 && patchSelected.AmpLocation <= m_ampConnection.CurrentAmpRange.StandardPatchStorageSlots)
                    {
                        //the patch selected is on one of the standard amp patch locations, send the recall command to amp
                        m_ampConnection.SendRecallPatchCommand(patchSelected.AmpLocation);
                        this.LocalPatchActive = false;
                    }
                    else
                    {
                        // A patch from another generation needs confirmation. Loading then happens
                        // in the window's Closed handler, and the return below stops it loading
                        // straight away.
                        if (AmpConnection.Instance.CurrentAmpRange.Generation != patchCopy.FirmwareVersion)
                        {
                            MessageWindow wnd = new MessageWindow("This patch was created using a different amplifier range and may not sound the same as intended when applied to your amplifier. The Effects selection may be different.\r\n\r\nDo you wish to load this patch?", "Patch Created For Different Amplifier Range", MessageBoxButton.OKCancel);
                            wnd.Closed += (s, ea) =>
                            {
                                bool? result = wnd.DialogResult;
                                // True only when the dialog closed with an OK result; cancelling
                                // or closing without a result loads nothing.
                                if (result.GetValueOrDefault() && (result.HasValue))
                                {
                                    this.SetDataGridPatchToUserInterface(e);
                                    m_ampConnection.SendParameters(patchCopy);

                                    this.LastActiveLocalPatch = patchCopy;
                                    this.LocalPatchActive = true;
                                }
                            };
                            return;
                        }

                        // Controls are set before the parameters are sent. LastActiveLocalPatch
                        // keeps the copy that was sent, separate from the copy
                        // SetDataGridPatchToUserInterface puts on the controls.
                        this.SetDataGridPatchToUserInterface(e);
                        m_ampConnection.SendParameters(patchCopy);      //send data to amp

                        this.LastActiveLocalPatch = patchCopy;
                        this.LocalPatchActive = true;
                    }
                }
                else
                {
                    // The patch is refused for the connected amp; no controls or parameters
                    // change.
                    MessageWindow wnd = new MessageWindow("This patch was created using a different amplifier range and is not compatible with the connected amplifier.", "Patch Not Compatible", MessageBoxButton.OK);
                }
            }
            else
            {
                // With no amp connected the patch only goes to the controls, and LocalPatchActive
                // and LastActiveLocalPatch are left as they were.
                this.SetDataGridPatchToUserInterface(e);
            }
        }

        /// <summary>
        /// Method for setting the user interface controls to the DataGrid selection without sending to amp. May be called by amplifier.
        /// </summary>
        /// <param name="e">The Patch structure loaded in the DataGrid</param>
        private void SetDataGridPatchToUserInterface(DataGridRowClickedArgs e)
        {
            Patch patchSelected = (Patch)e.DataGridRowItem;
            // A second deep copy for the controls, independent of the one sent to the amp, so
            // later edits on the panels do not change LastActiveLocalPatch.
            Patch patchCopy = patchSelected.DeepCopy<Patch>();

            toolbar.ManualMode = false;

            m_bAB_Toggled = false;
            // A compare is ended without reapplying m_currentPatch, because the new patch is
            // applied right after and reapplying would resend the old one.
            this.A_B_Return(false);
            this.ClearLoadedEffectPatches();

            // All highlighting is cleared before the clicked row turns green, so only one row of
            // either library is green.
            this.ResetLibraryFontColour();
            m_rowCurrentPatch = e.DataGridRow;
            m_rowCurrentPatch.Foreground = m_brCurrentPatchRowColor;

            this.SetPatchToControls(patchCopy);
        }

        /// <summary>
        /// Sets the stored amp patch to the user interface controls
        /// </summary>
        /// <param name="nPatchNum">Amp patch location</param>
        public void ActivateAmpPatch(int nPatchNum)
        {
            // Loads the patch stored for the amp slot from the amp library; SetPatchToControls
            // makes it m_currentPatch.
            this.SetPatchToControls(AmpPatchLibrary.Instance().GetPatch(nPatchNum));

            toolbar.ManualMode = false;
            this.UpdateAmpLibraryFonts = true;          //next call to dataAmpPatches_LayoutUpdated will update the library fonts 
        }

        /// <summary>
        /// Resets the text colour of the local and amp patch libraries to their default colour (black)
        /// </summary>
        public void ResetLibraryFontColour()
        {
            // During start-up the grids are not recoloured; the same App.StartingUp check guards
            // the flag resets in SetPatchToControls.
            if (!App.StartingUp)
            {
                foreach (DataGridRow r in DataGridUtilities.GetRows(dataLibrary))
                {
                    r.Foreground = m_brDefaultTextColour;
                }

                //reset the amppatches too
                foreach (DataGridRow r in DataGridUtilities.GetRows(dataAmpPatches))
                {
                    r.Foreground = m_brDefaultTextColour;
                }
            }
        }

        /// <summary>
        /// Only the effect library is reset here; patch library rows keep their colour.
        /// </summary>
        public void ResetEffectLibraryFontColour()
        {
            if (!App.StartingUp)
            {
                foreach (DataGridRow r in DataGridUtilities.GetRows(dataEffectsLibrary))
                {
                    r.Foreground = m_brDefaultTextColour;
                }
            }
        }

        /// <summary>
        /// With bIsAB true the patch is shown and applied but m_currentPatch is kept, so A/B can
        /// switch back to the patch being edited.
        /// </summary>
        public void SetPatchToControls(Patch patch, bool bIsAB = false)
        {
            if (!bIsAB)
            {
                m_currentPatch = patch;
            }

            // Changes the passed patch in place: for some ranges its volume is replaced with the
            // amp's value, and the tuner header is recomputed from its name.
            this.CorrectPatchVolumeIfIDCore(patch);

            // The amp connection's stored parameters are updated before any panel receives the
            // patch, so this can already change the front panel values.
            m_ampConnection.SetParameter(patch);    //this can update the front panel values
            // Every panel receives the same patch object, so a later edit made through one panel
            // changes the patch the others hold.
            toolbar.CurrentPatch = patch;
            frontPanel.CurrentPatch = patch;
            effectsChain.CurrentPatch = patch; //this can update the effects chain values
            audioPlayer.CurrentPatch = patch;
            metronome.CurrentPatch = patch;

            // A freshly applied patch counts as unedited, so the toolbar and the three effect edit
            // flags are cleared.
            if (!App.StartingUp)
            {
                App.UI.toolbar.PatchEdited = false;
                App.UI.frontPanel.ModEffectPatchEdited = false;
                App.UI.frontPanel.DlyEffectPatchEdited = false;
                App.UI.frontPanel.RvbEffectPatchEdited = false;
            }
        }

        public void StartTuning()
        {
            // Runs when the tuner expander opens. Unlike ShowTuner it leaves IsExpanded alone and
            // tells the amp to enter tuner mode when global settings allow messages to the amp.
            if (!this.CurrentlyTuning)
            {
                this.CurrentlyTuning = true;

                //send the tuner mode parameter so the amp also switches into tuning mode
                if (GlobalSettingsData.Instance.SendMessagesToAmp)
                {
                    m_ampConnection.SendSetting(enSettingsMessageID.Tuner_Enable, 1);
                }

                expTuner.Foreground = m_brExpandedHeader;

                // A docked browser is hidden while tuning; a popped-out one is left visible.
                if (!m_bCommunityPoppedOut)
                {
                    webFamily.Visibility = Visibility.Collapsed;
                }

                // Disables the settings window and covers the popped-out effects chain and library
                // with their overlays.
                this.EnablePopoutWindows(false);
            }
        }

        public void ShowTuner(bool bShow)
        {
            // Follows the amp's tuner mode. CurrentlyTuning is set before IsExpanded changes, so
            // if the expander's handlers run in response they find the state already matching and
            // send no tuner message back.
            if (bShow)
            {
                if (!this.CurrentlyTuning)
                {
                    this.CurrentlyTuning = true;

                    expTuner.IsExpanded = true;
                    expTuner.Foreground = m_brExpandedHeader;
                    // This path hides the browser even when it is popped out, unlike StartTuning.
                    webFamily.Visibility = Visibility.Collapsed;

                    this.EnablePopoutWindows(false);
                }
            }
            else
            {
                if (this.CurrentlyTuning)
                {
                    this.CurrentlyTuning = false;

                    expTuner.IsExpanded = false;
                    expTuner.Foreground = m_brCollapsedHeader;
                    webFamily.Visibility = Visibility.Visible;

                    this.EnablePopoutWindows(true);
                }
            }
        }

        public void StopTuning()
        {
            // The mirror of StartTuning: clears the flag, asks the amp to leave tuner mode when
            // settings allow, and shows the browser and pop-out content again.
            if (this.CurrentlyTuning)
            {
                this.CurrentlyTuning = false;

                //send the tuner mode parameter so the amp also switches out of tuning mode
                if (GlobalSettingsData.Instance.SendMessagesToAmp)
                {
                    m_ampConnection.SendSetting(enSettingsMessageID.Tuner_Enable, 0);
                }

                expTuner.Foreground = m_brCollapsedHeader;
                webFamily.Visibility = Visibility.Visible;

                this.EnablePopoutWindows(true);
            }
        }

        /// <summary>
        /// Enable or Disable popouts whilst tuner is in use
        /// </summary>
        /// <param name="bEnable">Enable or disable</param>
        public void EnablePopoutWindows(bool bEnable)
        {
            // Changes the overlays' visibility even while they are in no window; the Show methods
            // then also collapse an overlay when not tuning at the moment of pop-out.
            if (bEnable)
            {
                //enable toolbar settings window
                this.toolbar.EnableSettingsWindow(true);

                //enable library and effects popout windows
                m_gridEffectsDisabled.Visibility = Visibility.Collapsed;
                m_gridLibraryDisabled.Visibility = Visibility.Collapsed;
            }
            else
            {
                //disable toolbar settings window
                this.toolbar.EnableSettingsWindow(false);

                //disable library and effects popout windows
                m_gridEffectsDisabled.Visibility = Visibility.Visible;
                m_gridLibraryDisabled.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Selects which items the shared library context menu shows.
        /// </summary>
        private enum LocalLibraries
        {
            LocalPatches = 0,
            AmpPatches = 1,
            EffectPatches = 2
        }
        
        /// <summary>
        /// Displays a specific menu depending on the library context menu is being displayed from
        /// </summary>
        /// <param name="enLibrary">The local library - LocalPatches, AmpPatches, EffectPatches</param>
        private void SetUpContextMenu(LocalLibraries enLibrary)
        {
            // One menu serves all three libraries, so every case sets each item's visibility
            // rather than relying on what the previous right-click left.
            switch (enLibrary)
            {
                case LocalLibraries.LocalPatches:
                    {

                        //show based on some global setting
                        if (this.ShowSyncOption)
                        {
                            menuSync.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            menuSync.Visibility = Visibility.Collapsed;
                        }

                        menuCompare.Visibility = Visibility.Visible;

                        // The Delete header text is set here and in the effect case only; the amp
                        // case hides Delete, so its text does not matter there.
                        menuDelete.Header = "DELETE PATCH";
                        menuDelete.Visibility =Visibility.Visible;

                        menuImport.Visibility = Visibility.Collapsed;

                        menuUpload.Visibility = Visibility.Visible;

                        this.LastRightClickedEffectsLibrary = false;

                        break;
                    }
                // Amp patches can be compared and imported but not deleted, synced or uploaded.
                case LocalLibraries.AmpPatches:
                    {
                        menuSync.Visibility = Visibility.Collapsed;
                        menuCompare.Visibility = Visibility.Visible;
                        menuDelete.Visibility = Visibility.Collapsed;

                        menuImport.Visibility = Visibility.Visible;

                        menuUpload.Visibility = Visibility.Collapsed;

                        this.LastRightClickedEffectsLibrary = false;

                        break;
                    }
                // Effects can only be deleted; the flag below sends Delete to
                // TryDeleteLocalEffect.
                case LocalLibraries.EffectPatches:
                    {
                        menuSync.Visibility = Visibility.Collapsed;
                        menuCompare.Visibility = Visibility.Collapsed;
                        menuDelete.Header = "DELETE EFFECT";
                        menuDelete.Visibility = Visibility.Visible;

                        menuImport.Visibility = Visibility.Collapsed;

                        menuUpload.Visibility =Visibility.Collapsed;

                        this.LastRightClickedEffectsLibrary = true;

                        break;
                    }
            }
        }

        private void expTuner_Expanded(object sender, RoutedEventArgs e)
        {
            // The null check covers the handler running before expTuner is set; tuning starts only
            // after that.
            if (expTuner != null)
            {
                this.StartTuning();
            }
        }

        private void expTuner_Collapsed(object sender, RoutedEventArgs e)
        {
            if (expTuner != null)
            {
                this.StopTuning();
            }
        }

        /// <summary>
        /// Sets up the header text colors based on each panel's current expanded state
        /// </summary>
        private void SetAllHeaderColorStates()
        {
            // Each header's colour is set from its expander's current state, so headers that start
            // expanded in XAML begin white.
            if (expEffects != null)
            {
                if (expEffects.IsExpanded)
                {
                    expEffects.Foreground = m_brExpandedHeader;
                }
                else
                {
                    expEffects.Foreground = m_brCollapsedHeader;
                }
            }

            if (expAudio != null)
            {
                if (expAudio.IsExpanded)
                {
                    expAudio.Foreground = m_brExpandedHeader;
                }
                else
                {
                    expAudio.Foreground = m_brCollapsedHeader;
                }
            }

            if (expLibrary != null)
            {
                if (expLibrary.IsExpanded)
                {
                    expLibrary.Foreground = m_brExpandedHeader;
                }
                else
                {
                    expLibrary.Foreground = m_brCollapsedHeader;
                }
            }

            if (expTuner != null)
            {
                if (expTuner.IsExpanded)
                {
                    expTuner.Foreground = m_brExpandedHeader;
                }
                else
                {
                    expTuner.Foreground = m_brCollapsedHeader;
                }
            }

            if (expFamily != null)
            {
                if (expFamily.IsExpanded)
                {
                    expFamily.Foreground = m_brExpandedHeader;
                }
                else
                {
                    expFamily.Foreground = m_brCollapsedHeader;
                }
            }
        }

        private void LayoutRoot_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Every right click that reaches the layout root is marked handled, so it goes no
            // further up the tree.
            e.Handled = true;
        }
        #region LIBRARY CONTEXT MENU
        /// <summary>
        /// Local patches library, sync menu item was clicked
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event arguments</param>
        private void menuSync_Click(object sender, RoutedEventArgs e)
        {
            //sync multiple check
            if (dataLibrary.SelectedItems.Count > 1 && dataLibrary.SelectedItems.Count <= m_ampConnection.CurrentAmpRange.StandardPatchStorageSlots)
            {
                //loop through selected items and check if any are not current active Generation
                IEnumerable<Patch> selectedPatches = dataLibrary.SelectedItems.Cast<Patch>();
                // Several patches are synced together only when more than one and no more than the
                // standard slot count are selected. For example, with four slots three selected
                // patches use the multiple window, while six fall back to the single-patch window
                // for m_RightClickedPatch. The sync window is created before any warning appears.
                PatchSyncMultipleWindow syncWnd = new PatchSyncMultipleWindow(selectedPatches, this.LastSyncLocation);

                bool bShowWarning = false;
                // One patch from another generation is enough to warn; the loop stops at the first
                // one.
                foreach (Patch p in selectedPatches)
                {
                    if (AmpConnection.Instance.CurrentAmpRange.Generation != p.FirmwareVersion)
                    {
                        bShowWarning = true;
                        break;
                    }
                }

                if (bShowWarning)
                {
                    MessageWindow wnd = new MessageWindow("One or more of the selected patches were created using a different amplifier range and may not sound the same as intended when applied to your amplifier. The Effects selection may be different.\r\n\r\nDo you wish to continue synching these patches?", "Patch(es) Created For Different Amplifier Range", MessageBoxButton.OKCancel);
                    wnd.Closed += (s, ea) =>
                    {
                        bool? res = wnd.DialogResult;
                        // Only an explicit false result (Cancel) closes the sync window that is
                        // already open; OK leaves it to continue.
                        if (!res.GetValueOrDefault() && (res.HasValue))
                        {
                            syncWnd.Close();
                        }
                    };
                }
            }
            else
            {
                // The single-patch window receives the right-clicked patch by reference, and the
                // warning below can close it in the same way as the multiple path.
                PatchSyncWindow syncWnd = new PatchSyncWindow(ref m_RightClickedPatch, this.LastSyncLocation);

                if (AmpConnection.Instance.CurrentAmpRange.Generation != m_RightClickedPatch.FirmwareVersion)
                {
                    MessageWindow wnd = new MessageWindow("This patch was created using a different amplifier range and may not sound the same as intended when applied to your amplifier. The Effects selection may be different.\r\n\r\nDo you wish to continue synching this patch?", "Patch Created For Different Amplifier Range", MessageBoxButton.OKCancel);
                    wnd.Closed += (s, ea) =>
                    {
                        bool? res = wnd.DialogResult;
                        if (!res.GetValueOrDefault() && (res.HasValue))
                        {
                            syncWnd.Close();
                        }
                    };
                }
            }
        }

        private void menuCompare_Click(object sender, RoutedEventArgs e)
        {
            // Local rows lose every colour except the current patch's green, which is matched by
            // brush reference; amp library rows are not touched.
            foreach (DataGridRow r in DataGridUtilities.GetRows(dataLibrary))
            {
                if (r.Foreground != m_brCurrentPatchRowColor)
                {
                    r.Foreground = m_brDefaultTextColour;
                }
            }

            //Color red for a-b row, send to amp
            m_rowAB.Foreground = m_brAbRowColor;
            // Applied with bIsAB so m_currentPatch remains the patch to return to, then sent to
            // the amp directly.
            this.SetPatchToControls(m_RightClickedPatch, true);
            m_ampConnection.SendParameters(m_RightClickedPatch);

            //Show A/B controls
            toolbar.btnAbReturn.Visibility = Visibility.Visible;
            toolbar.btnAbToggle.Visibility = Visibility.Visible;

            //disable compare menu item - can only have 1 compare at once
            this.ABing = true;
            menuCompare.IsEnabled = false;
            VisualStateManager.GoToState(menuCompare, "Disabled", true);
        }

        private void menuDelete_Click(object sender, RoutedEventArgs e)
        {
            // The same Delete item serves both libraries; the flag set by SetUpContextMenu picks
            // which file is deleted.
            if (this.LastRightClickedEffectsLibrary)
            {
                this.TryDeleteLocalEffect();
                return;
            }

            this.TryDeleteLocalPatch();
        }

        /// <summary>
        /// Deletes the currently right clicked local patch (m_RightClickedPatch)
        /// </summary>
        private void TryDeleteLocalPatch()
        {
            //try to delete the file from the directory
            string path = m_RightClickedPatch.FileLocation;
            // Nothing happens when the patch has no file at its stored location. With ShowWarnings
            // off the file is deleted without asking.
            if (File.Exists(path))
            {
                if (GlobalSettingsData.Instance.ShowWarnings && MessageBox.Show("Are you sure you wish to delete \"" + m_RightClickedPatch.PatchName + "\" from your Eldarel library?", "Confirm Delete", MessageBoxButton.OKCancel) != MessageBoxResult.OK)
                {
                    return;
                }

                File.Delete(path);
                // The list removal and refresh are queued on the dispatcher after the file is
                // gone, and the library refreshes from its list without reading files again.
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    m_pcPatchLibrary.PatchesList.Remove(m_RightClickedPatch);
                    m_pcPatchLibrary.RefreshLibrary();      //refresh the library without reparsing files
                });
            }
        }

        private void TryDeleteLocalEffect()
        {
            //try to delete the file from the directory
            string path = m_RightClickedEffectPatch.FileLocation;
            // Same flow as TryDeleteLocalPatch, but for the right-clicked effect and the effect
            // library list.
            if (File.Exists(path))
            {
                if (GlobalSettingsData.Instance.ShowWarnings && MessageBox.Show("Are you sure you wish to delete \"" + m_RightClickedEffectPatch.EffectName + "\" from your Eldarel library?", "Confirm Delete", MessageBoxButton.OKCancel) != MessageBoxResult.OK)
                {
                    return;
                }

                File.Delete(path);
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    m_effectPatchLibrary.PatchesList.Remove(m_RightClickedEffectPatch);
                    m_effectPatchLibrary.RefreshLibrary();      //refresh the library without reparsing files
                });
            }
        }

        /// <summary>
        /// Amp library menu import event handler
        /// </summary>
        /// <param name="sender">Event object</param>
        /// <param name="e">Event arguments</param>
        private void menuImport_Click(object sender, RoutedEventArgs e)
        {
            IEnumerable<Patch> selectedPatches = dataAmpPatches.SelectedItems.Cast<Patch>();

            // With more than one amp patch selected, an info window opens for a deep copy of each.
            // Otherwise only the right-clicked patch is copied, whether or not it is the selected
            // one.
            if (selectedPatches.Count() > 1)
            {
                foreach (Patch p in selectedPatches)
                {
                    Patch patchCopy = p.DeepCopy<Patch>();
                    PatchInfoWindow infoWnd = new PatchInfoWindow(ref patchCopy, true);
                }
            }
            else
            {
                Patch patchCopy = m_RightClickedPatch.DeepCopy<Patch>();

                PatchInfoWindow infoWnd = new PatchInfoWindow(ref patchCopy, true);
            }
        }

        /// <summary>
        /// Local patch library row right clicked
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event arguments</param>
        private void dataLibrary_RowRightClicked(object sender, DataGridRowClickedArgs e)
        {
            // The row item itself is kept, not a copy, so compare and sync act on the library's
            // own object.
            m_RightClickedPatch = (Patch)e.DataGridRowItem;

            // During a compare the red row must stay the one being compared, so a new right-click
            // only updates the patch.
            if (!this.ABing)
            {
                m_rowAB = e.DataGridRow;
            }

            this.SetUpContextMenu(LocalLibraries.LocalPatches);
            ctxtLibrary.IsOpen = true;
        }

        /// <summary>
        /// Amp library patch right clicked
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event arguments</param>
        private void dataAmpPatches_RowRightClicked(object sender, DataGridRowClickedArgs e)
        {
            // Same rules as the local library handler, with the menu set for amp patches.
            m_RightClickedPatch = (Patch)e.DataGridRowItem;

            if (!this.ABing)
            {
                m_rowAB = e.DataGridRow;
            }

            this.SetUpContextMenu(LocalLibraries.AmpPatches);
            ctxtLibrary.IsOpen = true;
        }

        public void A_B_Return(bool bReapplyLastPatch = true)
        {
            // Clears both compare flags and the red row before anything is reapplied.
            ABing = false;
            m_bAB_Toggled = false;

            if (m_rowAB != null)
            {
                //remove the row red, send correct patch to amp
                m_rowAB.Foreground = m_brDefaultTextColour;
            }
            m_rowAB = null;

            // Callers pass false when they apply another patch right after, to avoid sending
            // m_currentPatch to the amp first.
            if (bReapplyLastPatch)
            {
                this.SetPatchToControls(m_currentPatch);
                m_ampConnection.SendParameters(m_currentPatch);
            }

            //Hide A/B controls
            toolbar.btnAbReturn.Visibility = Visibility.Collapsed;
            toolbar.btnAbToggle.Visibility = Visibility.Collapsed;

            //enable compare menu item - can only have 1 compare at once
            menuCompare.IsEnabled = true;
            VisualStateManager.GoToState(menuCompare, "Normal", true);
        }

        public void A_B_Toggle()
        {
            this.ABing = true;
            // The first toggle after a compare turns the flag from false to true and shows
            // m_currentPatch; the next toggle shows the compare patch again. Both go out with
            // bIsAB, so m_currentPatch is never replaced.
            m_bAB_Toggled = !m_bAB_Toggled;

            if (m_bAB_Toggled)
            {
                this.SetPatchToControls(m_currentPatch, true);
                m_ampConnection.SendParameters(m_currentPatch);
            }
            else
            {
                this.SetPatchToControls(m_RightClickedPatch, true);
                m_ampConnection.SendParameters(m_RightClickedPatch);
            }
        }

        #endregion

        private void dragDropAmpPatches_Drop(object sender, Microsoft.Windows.DragEventArgs e)
        {
            IEnumerable<Patch> draggedPatches = e.GetData<Patch>();

            foreach (Patch p in draggedPatches)
            {
                if (p.AmpLocation < 1 || p.AmpLocation > m_ampConnection.CurrentAmpRange.StandardPatchStorageSlots)
                {
                    break;
                }
                break;
            }
        }

        private void dragDropLocalPatches_Drop(object sender, Microsoft.Windows.DragEventArgs e)
        {
            IEnumerable<Patch> draggedPatches = e.GetData<Patch>();

            // Only the first dragged patch is examined: both branches end the loop. A patch
            // outside the amp slots does nothing, and one inside opens a single info window for an
            // import copy.
            foreach (Patch p in draggedPatches)
            {
                if (p.AmpLocation < 1 || p.AmpLocation > m_ampConnection.CurrentAmpRange.StandardPatchStorageSlots)
                {
                    break;
                }

                //amp was dragged below a local patch, pop up patchInfoWindow
                Patch patchCopy = p.DeepCopy<Patch>();

                //set the AmpLocation to -1 in the copy, or might end up sending to the amp when importing!
                patchCopy.AmpLocation = -1;

                PatchInfoWindow wnd = new PatchInfoWindow(ref patchCopy, true);
                break;
            }
        }

        /// <summary>
        /// Fires once when the mouse first moves within the audio player - use this to set the initial scroll point to the bottom of the window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void audioPlayer_MouseMove(object sender, MouseEventArgs e)
        {
            // The cassette library is scrolled to the bottom on the first mouse move, and then
            // only while its HasJumpedToBottomOnStartup flag remains false.
            if (!audioPlayer.scrlCassetteLibrary.HasJumpedToBottomOnStartup)
            {
                audioPlayer.scrlCassetteLibrary.JumpToBottom();
            }
        }

        private void dataAmpPatches_LayoutUpdated(object sender, EventArgs e)
        {
            if (this.UpdateAmpLibraryFonts)
            {
                // The flag is cleared before recolouring, so any layout pass caused by the
                // recolouring finds it false and does not recolour again.
                this.UpdateAmpLibraryFonts = false;
                this.ResetLibraryFontColour();

                int nActive = frontPanel.CurrentPatch.AmpLocation;
                // A slot is highlighted only outside manual mode, and only for a front panel patch
                // located in a standard slot; AmpLocation 0 or -1 leaves every row black.
                if (!toolbar.ManualMode && (nActive > 0) && (nActive <= m_ampConnection.CurrentAmpRange.StandardPatchStorageSlots))
                {
                    List<DataGridRow> patches = DataGridUtilities.GetRows(dataAmpPatches);
                    if (nActive <= patches.Count && (patches.Count <= m_ampConnection.CurrentAmpRange.StandardPatchStorageSlots))
                    {
                        // Rows are in slot order, with index 0 being slot 1. For example, active
                        // slot 3 colours patches[2]. While fewer rows than that are found, none is
                        // coloured.
                        patches[nActive - 1].Foreground = m_brCurrentPatchRowColor;
                    }
                }
            }
        }

        #region WINDOWS POP OUT
        public void ShowEffectsPopoutWindow()
        {
            // Context menus on the effects chain are off while it lives in the pop-out and come
            // back when the window closes.
            effectsChain.EnableContextMenus(false);

            // wndEffects_Closing sets the field to null after each close, so a new window is
            // created here each time the effects chain pops out again.
            if (m_wndEffects == null)
            {
                //spawn new windows for out-of-browser only
                m_wndEffects = new Window();
                m_wndEffects.Left = Application.Current.MainWindow.Left + 50;
                m_wndEffects.Top = Application.Current.MainWindow.Top + 230;
                m_wndEffects.Title = "EFFECTS CHAIN";
            }

            m_wndEffects.WindowStyle = WindowStyle.None;

            Grid gridWindowContent = new Grid();

            WindowChrome chrome = new WindowChrome(m_wndEffects.Title.ToUpper());
            chrome.ParentWindow = m_wndEffects;
            gridWindowContent.Children.Add(chrome);

            ImageBrush imgBrushBg = new ImageBrush();
            imgBrushBg.ImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri("/IxvaBex;component/Images/WoodBlack.png", UriKind.Relative));

            gridWindowContent.Background = imgBrushBg;

            // The effects chain is moved, not copied: it leaves gridEffects and is inset into the
            // new grid by the chrome's borders and title bar.
            gridEffects.Children.Remove(effectsChain);
            effectsChain.Margin = new Thickness(chrome.ChromeWidth, chrome.TitleBarHeight, chrome.ChromeWidth, chrome.ChromeWidth);
            gridWindowContent.Children.Add(effectsChain);

            //also disabled grid for the effects chain
            m_gridEffectsDisabled.Background = new SolidColorBrush(Color.FromArgb(128, 0, 0, 0));
            m_gridEffectsDisabled.Margin = new Thickness(chrome.ChromeWidth, chrome.TitleBarHeight, chrome.ChromeWidth, chrome.ChromeWidth);
            // A new overlay stays visible only if tuning is active at the moment of pop-out;
            // otherwise it starts collapsed.
            if (!this.CurrentlyTuning)
            {
                m_gridEffectsDisabled.Visibility = Visibility.Collapsed;
            }
            gridWindowContent.Children.Add(m_gridEffectsDisabled);

            m_wndEffects.Content = gridWindowContent;
            // Window size is the chain's size plus room for chrome: a 600 by 300 chain gives a 610
            // by 335 window.
            m_wndEffects.Width = effectsChain.Width + 10;
            m_wndEffects.Height = effectsChain.Height + 35;

            // Removing before adding keeps exactly one Closing handler attached, however many
            // times the window is shown.
            m_wndEffects.Closing -= new EventHandler<System.ComponentModel.ClosingEventArgs>(wndEffects_Closing);
            m_wndEffects.Closing += new EventHandler<System.ComponentModel.ClosingEventArgs>(wndEffects_Closing);

            expEffects.Visibility = Visibility.Collapsed;
            m_wndEffects.Show();
        }

        private void menuPopOutEffects_Click(object sender, RoutedEventArgs e)
        {
            this.ShowEffectsPopoutWindow();
        }

        private void wndEffects_Closing(object sender, System.ComponentModel.ClosingEventArgs e)
        {
            // When the application itself is closing, nothing is moved back. Otherwise the chain
            // returns to its grid with zero margin and the window is allowed to close and is
            // forgotten.
            if (!App.Closing)
            {
                Grid containerGrid = (m_wndEffects.Content as Grid);

                containerGrid.Children.Remove(effectsChain);
                containerGrid.Children.Remove(m_gridEffectsDisabled);

                effectsChain.Margin = new Thickness(0);
                gridEffects.Children.Add(effectsChain);

                expEffects.Visibility = Visibility.Visible;
                m_wndEffects = null;
                effectsChain.EnableContextMenus(true);
            }
        }

        public void ShowAudioPopoutWindow()
        {
            // Unlike the effects window, this window is assumed to exist already; closing hides it
            // for reuse.
            m_wndAudio.WindowStyle = WindowStyle.None;

            Grid gridWindowContent = new Grid();

            WindowChrome chrome = new WindowChrome(m_wndAudio.Title.ToUpper());
            chrome.ParentWindow = m_wndAudio;
            gridWindowContent.Children.Add(chrome);

            // The cassette is ejected before the audio grid leaves its container; closing ejects
            // again before moving it back.
            audioPlayer.Eject();
            gridAudioContainer.Children.Remove(gridAudio);
            gridAudio.Margin = new Thickness(chrome.ChromeWidth, chrome.TitleBarHeight, chrome.ChromeWidth, chrome.ChromeWidth);
            gridWindowContent.Children.Add(gridAudio);

            m_wndAudio.Content = gridWindowContent;
            m_wndAudio.Width = gridAudio.Width + 10;
            // Height follows the cassette deck image plus 35 for chrome, not the whole audio grid.
            m_wndAudio.Height = this.audioPlayer.imgCassetteDeck.Height + 35;

            m_wndAudio.Closing -= new EventHandler<System.ComponentModel.ClosingEventArgs>(wndAudio_Closing);
            m_wndAudio.Closing += new EventHandler<System.ComponentModel.ClosingEventArgs>(wndAudio_Closing);

            expAudio.Visibility = Visibility.Collapsed;
            m_wndAudio.Show();
        }

        private void menuPopOutAudio_Click(object sender, RoutedEventArgs e)
        {
            this.ShowAudioPopoutWindow();
        }

        private void wndAudio_Closing(object sender, System.ComponentModel.ClosingEventArgs e)
        {
            // Closing is cancelled and the window hidden, so the same window object is shown again
            // next time.
            if (!App.Closing)
            {
                //Place cassette player back in UserInterface.xaml
                Grid containerGrid = (m_wndAudio.Content as Grid);
                audioPlayer.Eject();
                containerGrid.Children.Remove(gridAudio);

                gridAudio.Margin = new Thickness(0);
                gridAudioContainer.Children.Add(gridAudio);

                expAudio.Visibility = Visibility.Visible;
                m_wndAudio.Hide();
                e.Cancel = true;
            }
        }

        public void ShowLibraryPopoutWindow()
        {
            // Library window uses a fixed 1000 by 700 size and its own background image.
            m_wndLibrary.WindowStyle = WindowStyle.None;

            Grid gridWindowContent = new Grid();

            WindowChrome chrome = new WindowChrome(m_wndLibrary.Title.ToUpper(), true);
            chrome.ParentWindow = m_wndLibrary;
            gridWindowContent.Children.Add(chrome);

            ImageBrush imgBrushBg = new ImageBrush();
            imgBrushBg.ImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri("/IxvaBex;component/Images/Background.jpg", UriKind.Relative));

            gridWindowContent.Background = imgBrushBg;

            // The patches grid is moved into the window with chrome margins, and its disabled
            // overlay is added on top of it.
            gridLibraryContainer.Children.Remove(gridPatches);
            gridPatches.Margin = new Thickness(chrome.ChromeWidth, chrome.TitleBarHeight, chrome.ChromeWidth, chrome.ChromeWidth);
            gridWindowContent.Children.Add(gridPatches);

            //also disabled grid for the library
            m_gridLibraryDisabled.Background = new SolidColorBrush(Color.FromArgb(128, 0, 0, 0));
            m_gridLibraryDisabled.Margin = new Thickness(chrome.ChromeWidth, chrome.TitleBarHeight, chrome.ChromeWidth, chrome.ChromeWidth);
            if (!this.CurrentlyTuning)
            {
                m_gridLibraryDisabled.Visibility = Visibility.Collapsed;
            }
            gridWindowContent.Children.Add(m_gridLibraryDisabled);

            m_wndLibrary.Content = gridWindowContent;
            m_wndLibrary.Width = 1000;
            m_wndLibrary.Height = 700;

            m_wndLibrary.Closing -= new EventHandler<System.ComponentModel.ClosingEventArgs>(wndLibrary_Closing);
            m_wndLibrary.Closing += new EventHandler<System.ComponentModel.ClosingEventArgs>(wndLibrary_Closing);

            expLibrary.Visibility = Visibility.Collapsed;
            m_wndLibrary.Show();
        }

        private void menuPopOutLibrary_Click(object sender, RoutedEventArgs e)
        {
            this.ShowLibraryPopoutWindow();
        }

        private void wndLibrary_Closing(object sender, System.ComponentModel.ClosingEventArgs e)
        {
            if (!App.Closing)
            {
                Grid containerGrid = (m_wndLibrary.Content as Grid);
                // Clearing the children removes the chrome, the patches grid and the overlay
                // together, so the patches grid can be added back to its container.
                containerGrid.Children.Clear();

                gridPatches.Margin = new Thickness(0);
                gridLibraryContainer.Children.Add(gridPatches);

                expLibrary.Visibility = Visibility.Visible;
                m_wndLibrary.Hide();
                e.Cancel = true;
            }
        }

        public void ShowCommunityPopoutWindow()
        {
            // The community window keeps its earlier size and position; only its content is
            // rebuilt on each show.
            m_wndCommunity.WindowStyle = WindowStyle.None;

            Grid gridWindowContent = new Grid();

            WindowChrome chrome = new WindowChrome(m_wndCommunity.Title.ToUpper(), true);
            chrome.ParentWindow = m_wndCommunity;
            gridWindowContent.Children.Add(chrome);

            // A new toolbar replaces the field, so webFamily_LoadCompleted updates the buttons of
            // the toolbar now in the window.
            browserToolbar = new BrowserToolbar();
            browserToolbar.Margin = new Thickness(chrome.ChromeWidth, chrome.TitleBarHeight, chrome.ChromeWidth, chrome.ChromeWidth);
            browserToolbar.UpdateNavButtons();
            gridWindowContent.Children.Add(browserToolbar);

            gridFamily.Children.Remove(this.webFamily);
            // The browser and the offline image sit below the title bar and the browser toolbar,
            // so their top margin adds both heights.
            webFamily.Margin = new Thickness(chrome.ChromeWidth, chrome.TitleBarHeight + browserToolbar.ToolbarHeight, chrome.ChromeWidth, chrome.ChromeWidth);
            webFamily.Height = Double.NaN;
            gridWindowContent.Children.Add(webFamily);

            gridFamily.Children.Remove(this.imgOfflineFamily);
            imgOfflineFamily.Margin = new Thickness(chrome.ChromeWidth, chrome.TitleBarHeight + browserToolbar.ToolbarHeight, chrome.ChromeWidth, chrome.ChromeWidth);
            imgOfflineFamily.Height = Double.NaN;
            gridWindowContent.Children.Add(imgOfflineFamily);

            // Geometry is read before Content is replaced and written back after, so replacing the
            // content leaves the window's size and position as they were.
            double dWidth = m_wndCommunity.Width;
            double dHeight = m_wndCommunity.Height;
            double dLeft = m_wndCommunity.Left;
            double dTop = m_wndCommunity.Top;

            m_wndCommunity.Content = gridWindowContent;
            m_wndCommunity.Width = dWidth;
            m_wndCommunity.Height = dHeight;
            m_wndCommunity.Left = dLeft;
            m_wndCommunity.Top = dTop;

            m_wndCommunity.Closing -= new EventHandler<System.ComponentModel.ClosingEventArgs>(wndCommunity_Closing);
            m_wndCommunity.Closing += new EventHandler<System.ComponentModel.ClosingEventArgs>(wndCommunity_Closing);

            expFamily.Visibility = Visibility.Collapsed;
            // SizeChanged and StartTuning both check this flag to leave the popped-out browser's
            // height and visibility alone.
            m_bCommunityPoppedOut = true;

            m_wndCommunity.Show();

            //Pop out toolbar buttons
            if (this.expFamily.IsExpanded)
            {
                // The main toolbar's browser buttons were switched on by expanding the section,
                // and the pop-out has its own toolbar, so they are switched off.
                toolbar.WebBrowser(false);
            }
        }

        private void menuPopOutCommunity_Click(object sender, RoutedEventArgs e)
        {
            this.ShowCommunityPopoutWindow();
        }

        private void wndCommunity_Closing(object sender, System.ComponentModel.ClosingEventArgs e)
        {
            if (!App.Closing)
            {
                // Clearing the content frees the browser and offline image so they can return to
                // gridFamily.
                Grid containerGrid = (m_wndCommunity.Content as Grid);
                containerGrid.Children.Clear();

                // The height is restored from the last SizeChanged before the controls go back; it
                // is NaN if no size change has happened yet.
                SetCommunityHeightToFillArea(this.m_dViewableHeight);
                gridFamily.Children.Add(this.webFamily);
                gridFamily.Children.Add(this.imgOfflineFamily);

                // The section returns collapsed, and the close is cancelled so the hidden window
                // can be reused.
                this.expFamily.IsExpanded = false;
                expFamily.Visibility = Visibility.Visible;
                m_bCommunityPoppedOut = false;
                m_wndCommunity.Hide();

                e.Cancel = true;
            }
        }
        #endregion
        #region Library/Browser - Patch Uploads

        /// <summary>
        /// Local patch library, upload patch to browser menu item click handler
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event arguments</param>
        private void menuUpload_Click(object sender, RoutedEventArgs e)
        {
            if (m_RightClickedPatch == null)
            {
                return;
            }

            // Without a network interface no request is made and the user is told a connection is
            // needed.
            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                MessageWindow offlineMessage = new MessageWindow("An active Internet connection cannot be found and is required to access the Eldarel Online Community.\r\n\r\nPlease check your internet connection and try again.", "Internet Connection Required", MessageBoxButton.OK);
                return;
            }

            try
            {
                //check if patch uploads are switched on...
                WebClient webClientPatchOn = new WebClient();
                webClientPatchOn.DownloadStringCompleted += new DownloadStringCompletedEventHandler(webClient_DownloadStringCompleted);

                // Upload starts with a check request; webClient_DownloadStringCompleted reads the
                // reply and either uploads or asks the user to log in.
                webClientPatchOn.DownloadStringAsync(new Uri("http://patch-community.example/site/uploadcheck.php?source=silverlightbstar&key=UPLOAD_KEY_PLACEHOLDER", UriKind.Absolute));
            }
            catch (Exception ex)
            {
                InsiderLogger.Log(ex);
                MessageWindow wnd = new MessageWindow("An error has occurred whilst communicating with the Eldarel Online Community.\r\n\r\nPlease check your internet connection and try again.", "Error Uploading Patch", MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Result of the upload check on the server: negative if the user is not logged in, otherwise the id to upload the patch with
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void webClient_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            // The reply is read as an integer. A negative value opens the community section for
            // login and starts one delayed re-check. Zero or more is used as the id in the upload
            // request.
            if (e.Error == null)
            {
                String strRes = e.Result;
                if (Convert.ToInt32(strRes) < 0)
                {
                    expFamily.IsExpanded = true;

                    //start background thread to check again whether the user has logged in...
                    BackgroundWorker thUserLoginCheck = new BackgroundWorker();
                    thUserLoginCheck.DoWork += new DoWorkEventHandler(thUserLoginCheck_DoWork);
                    thUserLoginCheck.RunWorkerAsync();
                }
                else
                {
                    try
                    {
                        WebClient webClientPatchUploadOn = new WebClient();
                        webClientPatchUploadOn.OpenWriteCompleted += new OpenWriteCompletedEventHandler(webClient_OpenWriteCompleted);

                        //read the file in from the directory
                        string path = App.SavedPatchPath + m_RightClickedPatch.PatchName + App.PatchFileExtenstion;

                        if (!File.Exists(path))
                        {
                            MessageWindow errorWnd = new MessageWindow("The Patch file cannot be found.", "Patch Not Found", MessageBoxButton.OK);
                            return;
                        }

                        FileInfo info = new FileInfo(path);

                        // The file stream is passed as the user state, so
                        // webClient_OpenWriteCompleted receives it alongside the upload stream.
                        // The query carries the id, the escaped file name and the file length in
                        // bytes.
                        webClientPatchUploadOn.OpenWriteAsync(new Uri("http://patch-community.example/site/upload.php?name=soundUpload&id=" + strRes + "&filename=" + Uri.EscapeDataString(m_RightClickedPatch.PatchName + App.PatchFileExtenstion) + "&size=" + info.Length.ToString(), UriKind.Absolute), "POST", new FileStream(path, FileMode.Open));
                    }
                    catch (Exception ex)
                    {
                        InsiderLogger.Log(ex);
                        MessageWindow wnd = new MessageWindow("An error has occurred whilst communicating with the Eldarel Online Community.\r\n\r\nPlease check your internet connection and try again.", "Error Uploading Patch", MessageBoxButton.OK);
                    }
                }
            }
            else
            {
                MessageWindow wnd = new MessageWindow("An error has occurred whilst communicating with the Eldarel Online Community.\r\n\r\nPlease check your internet connection and try again.", "Error Uploading Patch", MessageBoxButton.OK);
            }
        }

        private void thUserLoginCheck_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on a worker thread: it waits two seconds, then sends the same check once; no
            // further checks follow a negative reply.
            Thread.Sleep(2000);

            WebClient webClientPatchOn = new WebClient();
            webClientPatchOn.DownloadStringCompleted += new DownloadStringCompletedEventHandler(loginWebClient_DownloadStringCompleted);

            webClientPatchOn.DownloadStringAsync(new Uri("http://patch-community.example/site/uploadcheck.php?source=silverlightbstar&key=UPLOAD_KEY_PLACEHOLDER", UriKind.Absolute));
        }

        private void loginWebClient_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                // A non-negative reply means a login is now present. The question is shown through
                // the dispatcher, and OK restarts the upload through menuUpload_Click, which
                // ignores its arguments.
                if (Convert.ToInt32(e.Result) >= 0)
                {
                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        if (MessageBox.Show("The current Eldarel Online Community account was restored from a previous session.\r\n\r\nDo you wish to upload the patch to this account?", "Confirm Online Community Account", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                        {
                            this.menuUpload_Click(null, null);
                        }
                    });
                }
            }
            else
            {
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    MessageWindow wnd = new MessageWindow("An error has occurred whilst communicating with the Eldarel Online Community.\r\n\r\nPlease check your internet connection and try again.", "Error Uploading Patch", MessageBoxButton.OK);
                });
            }
        }

        /// <summary>
        /// Upload process callback with file load bytes
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void webClient_OpenWriteCompleted(object sender, OpenWriteCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                try
                {
                    //get the patch stream from e.UserState, and our upload stream from e.Result...copy the patch to the upload stream
                    Stream patchStream = e.UserState as Stream;
                    Stream sendStream = e.Result;

                    //copy data to upload stream
                    byte[] b = new byte[patchStream.Length];
                    int nRead = 0;
                    while ((nRead = patchStream.Read(b, 0, b.Length)) > 0)
                    {
                        sendStream.Write(b, 0, nRead);
                    }

                    //close upload
                    sendStream.Close();
                    patchStream.Close();
                }
                catch (Exception ex)
                {
                    InsiderLogger.Log(ex);
                    MessageWindow wnd = new MessageWindow("An error has occurred whilst communicating with the Eldarel Online Community.\r\n\r\nPlease check your internet connection and try again.", "Error Uploading Patch", MessageBoxButton.OK);
                    return;
                }

                // The community section collapses after a successful upload; the success message
                // appears only when warnings are enabled.
                this.expFamily.IsExpanded = false;

                if (GlobalSettingsData.Instance.ShowWarnings)
                {
                    MessageWindow wnd = new MessageWindow("The Patch has been uploaded to your Eldarel Online Community account.", "Patch Uploaded Successfully", MessageBoxButton.OK);
                }
            }
            else
            {
                MessageWindow wnd = new MessageWindow("An error has occurred whilst communicating with the Eldarel Online Community.\r\n\r\nPlease check your internet connection and try again.", "Error Uploading Patch", MessageBoxButton.OK);
            }
        }

        private void dataLibrary_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A right click on a library grid closes the library pop-out menu and stops there, so
            // the row's own context menu is not mixed with it.
            this.ctxtPopOutLibrary.IsOpen = false;
            e.Handled = true;
        }

        private void dataAmpPatches_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.ctxtPopOutLibrary.IsOpen = false;
            e.Handled = true;
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double dToolbarHeight = toolbar.ToolbarHeight;
            double TOP_GAP = 15.0;
            double BOTTOM_GAP = 50.0;
            // Space left for the community area. With a new height of 800 and a 60-pixel toolbar
            // it is 800 - (60 + 15 + 50) = 675; a height of 100 would go negative and is clamped
            // to 0.
            m_dViewableHeight = e.NewSize.Height - (dToolbarHeight + TOP_GAP + BOTTOM_GAP);

            if (m_dViewableHeight < 0)
            {
                m_dViewableHeight = 0;
            }
           
            // A popped-out browser is sized by its window, so only the docked area follows the
            // control's size.
            if (!m_bCommunityPoppedOut)
            {
                SetCommunityHeightToFillArea(m_dViewableHeight);
            }
        }

        private void SetCommunityHeightToFillArea(double dHeightToFill)
        {
            // The grid takes the given height and a negative top margin of the same amount; 675
            // gives Height 675 and a top margin of -675.
            gridFamily.Height = dHeightToFill;
            gridFamily.Margin = new Thickness(0, -dHeightToFill, 0, 0);
        }
        #endregion

        private void dataEffectsLibrary_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.ctxtPopOutLibrary.IsOpen = false;
            e.Handled = true;
        }

        void dataEffectsLibrary_RowDoubleClicked(object sender, DataGridRowClickedArgs e)
        {
            // The current amp state is the base patch, so loading an effect keeps the amp's other
            // knob values rather than those of m_currentPatch.
            Patch patchForEffectCheck = this.CreatePatchFromAmpData();
            EffectPatch patchSelected = (EffectPatch)e.DataGridRowItem;

            // Compatibility is judged by the amp-built patch, so the currently selected voice and
            // range decide whether the effect can load.
            if (patchForEffectCheck.CanLoad(patchSelected))
            {
                this.ResetEffectLibraryFontColour();

                // A compare is ended without reapplying m_currentPatch, because the effect patch
                // is sent right after.
                this.A_B_Return(false);

                //update selected and destroy edit so we can load instantly
                m_rowCurrentEffect = e.DataGridRow;
                m_rowCurrentEffect.Foreground = m_brCurrentPatchRowColor;

                // ManualMode is captured here and written back after sending, so loading an effect
                // leaves it as it was.
                bool bOriginalManualMode = false;
                if (toolbar.ManualMode == true)
                {
                    bOriginalManualMode = true;
                }

                // Unless the current patch is named NEW PATCH, the amp-built patch takes its name,
                // so the loaded patch still shows under that name.
                if (m_currentPatch.PatchName != "NEW PATCH")
                {
                    patchForEffectCheck.PatchName = m_currentPatch.PatchName;
                }

                //create new parameter struct to apply to ui and amp
                EffectPatchParameters effectParameters = new EffectPatchParameters()
                {
                    EffectType = patchSelected.EffectType,
                    EffectVariant = patchSelected.EffectVariant,
                    EffectAdjust1 = patchSelected.EffectAdjust1,
                    EffectAdjust2 = patchSelected.EffectAdjust2,
                    EffectLevel = patchSelected.EffectLevel,
                    EffectOn = patchSelected.EffectOn,
                    EffectRate = patchSelected.EffectRate,
                    EffectRate_DelayTempo = patchSelected.EffectRate_DelayTempo
                };

                // The same parameters are applied to the amp-built patch, which goes to the
                // effects chain and the amp, and to the front panel's patch, which is changed in
                // place.
                patchForEffectCheck.ApplyEffectPatchParameters(effectParameters);


                // add to current patch
                frontPanel.CurrentPatch.ApplyEffectPatchParameters(effectParameters);

                effectsChain.CurrentPatch = patchForEffectCheck;
                this.SetLoadedEffectPatch(ref patchSelected);

                m_ampConnection.SendParameters(patchForEffectCheck);

                toolbar.ManualMode = bOriginalManualMode;
                // Loading an effect counts as an edit of the current patch.
                toolbar.PatchEdited = true;
            }
            else
            {
                MessageWindow wnd = new MessageWindow("This Effect is not compatible with the currently selected Voice/connected amplifier.", "", MessageBoxButton.OK);
            }
        }

        void dataEffectsLibrary_RowRightClicked(object sender, DataGridRowClickedArgs e)
        {
            m_RightClickedEffectPatch = (EffectPatch)e.DataGridRowItem;

            this.SetUpContextMenu(LocalLibraries.EffectPatches);
            ctxtLibrary.IsOpen = true;
        }

        public void ClearLoadedEffectPatches()
        {
            // Forgets all three loaded effect patches on the front panel and effects chain, and
            // turns the highlighted effect row black.
            frontPanel.ClearEffects();
            this.effectsChain.CurrentModEffectPatch = null;
            this.effectsChain.CurrentDlyEffectPatch = null;
            this.effectsChain.CurrentRvbEffectPatch = null;

            if (m_rowCurrentEffect != null)
            {
                m_rowCurrentEffect.Foreground = m_brDefaultTextColour;
                m_rowCurrentEffect = null;
            }
        }
        public void ClearLoadedEffectPatch(Patch.EffectTypes enType)
        {
            // Only the named effect type is forgotten, but the effect row highlight is cleared
            // whatever the type.
            this.frontPanel.ClearEffectPatch(enType);
            switch (enType)
            {
                case Patch.EffectTypes.Modulation:
                    {
                        this.effectsChain.CurrentModEffectPatch = null;
                        break;
                    }
                case Patch.EffectTypes.Delay:
                    {
                        this.effectsChain.CurrentDlyEffectPatch = null;
                        break;
                    }
                case Patch.EffectTypes.Reverb:
                    {
                        this.effectsChain.CurrentRvbEffectPatch = null;
                        break;
                    }
            }

            if (m_rowCurrentEffect != null)
            {
                m_rowCurrentEffect.Foreground = m_brDefaultTextColour;
                m_rowCurrentEffect = null;
            }
        }

        public void SetLoadedEffectPatch(ref EffectPatch effectPatch)
        {
            // The front panel receives every effect patch; the effects chain keeps it only for
            // modulation, delay and reverb types.
            frontPanel.SetLoadedEffectPatch(ref effectPatch);
            switch (effectPatch.EffectType)
            {
                case Patch.EffectTypes.Modulation:
                    {
                        this.effectsChain.CurrentModEffectPatch = effectPatch;
                        break;
                    }
                case Patch.EffectTypes.Delay:
                    {
                        this.effectsChain.CurrentDlyEffectPatch = effectPatch;
                        break;
                    }
                case Patch.EffectTypes.Reverb:
                    {
                        this.effectsChain.CurrentRvbEffectPatch = effectPatch;
                        break;
                    }
            }
        }

        /// <summary>
        /// The PatchLibraryParser has cleared it's patch list. Clear the datagrid of all patches. PatchLibraryParser will Update after the sync is complete.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void m_ampPatchLibrary_Cleared(object sender, EventArgs e)
        {
            // Queued on the dispatcher because the event comes from the amp library. The amp grid
            // is unbound and hidden and the local library widens to both columns while a sync
            // runs.
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                dataAmpPatches.ItemsSource = null;
                
                //resize amp sound library window for growl interface
                App.UI.gridAmpSounds.Visibility = Visibility.Collapsed;
                App.UI.grsplSplitter.Visibility = Visibility.Collapsed;
                Grid.SetColumn(App.UI.gridLibrarySounds, 0);
                Grid.SetColumnSpan(App.UI.gridLibrarySounds, 2);
                Thickness marginDataLibrary = App.UI.dataLibrary.Margin;
                // Margin left edge 3 while the amp grid is hidden;
                // m_ampPatchLibrary_PatchSyncComplete sets it back to 8.
                App.UI.tabPanel.Margin = new Thickness(3, marginDataLibrary.Top, marginDataLibrary.Right, marginDataLibrary.Bottom);

                // The connecting splash progress restarts at 0 for the new sync.
                ConnectingSplash.Instance.ProgressBarValue = 0;
            });
        }

        /// <summary>
        /// The PatchLibraryParser has updated it's patch list. Update the datagrid.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void m_ampPatchLibrary_Updated(object sender, EventArgs e)
        {
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                if (dataAmpPatches != null)
                {
                    // The empty list goes in first, so the second assignment changes ItemsSource
                    // even when PatchesList is the same list object as before, and the grid
                    // rebuilds its rows.
                    dataAmpPatches.ItemsSource = new List<Patch>();
                    dataAmpPatches.ItemsSource = m_ampPatchLibrary.PatchesList;
                }
            });
        }

        /// <summary>
        /// The PatchLibraryParser has finished syncing - reset the amp patch library
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void m_ampPatchLibrary_PatchSyncComplete(object sender, EventArgs e)
        {
            // The reverse of m_ampPatchLibrary_Cleared: the amp grid and splitter return and the
            // local library goes back to column 1 alone.
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                //resize amp sound library window for growl interface
                App.UI.gridAmpSounds.Visibility = Visibility.Visible;
                App.UI.grsplSplitter.Visibility = Visibility.Visible;
                Grid.SetColumn(App.UI.gridLibrarySounds, 1);
                Grid.SetColumnSpan(App.UI.gridLibrarySounds, 1);
                Thickness marginDataLibrary = App.UI.dataLibrary.Margin;
                App.UI.tabPanel.Margin = new Thickness(8, marginDataLibrary.Top, marginDataLibrary.Right, marginDataLibrary.Bottom);

                // The connection's syncing state is ended before the splash is removed.
                AmpConnection.Instance.StopSyncingPatches();
                AmpConnection.Instance.CurrentlySyncingPatches = false;

				//database read complete, remove the progress splash screen - can now set teh data set to the datagrid without any ui block
                ConnectingSplash.Instance.ShowSplash(false);
            });
        }

        private void expEffects_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // On macOS, right-clicks on the section headers close the pop-out menus and stop
            // there; the constructor creates no pop-out windows on that platform.
            if (Environment.OSVersion.Platform == PlatformID.MacOSX)
            {
                ctxtPopOutEffects.IsOpen = false;
                e.Handled = true;
            }
        }

        private void expAudio_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Environment.OSVersion.Platform == PlatformID.MacOSX)
            {
                ctxtPopOutAudio.IsOpen = false;
                e.Handled = true;
            }
        }

        private void expLibrary_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Environment.OSVersion.Platform == PlatformID.MacOSX)
            {
                ctxtPopOutLibrary.IsOpen = false;
                e.Handled = true;
            }
        }

        private void expFamily_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Environment.OSVersion.Platform == PlatformID.MacOSX)
            {
                ctxtPopOutCommunity.IsOpen = false;
                e.Handled = true;
            }
        }

        void m_ampConnection_AmpConnectedChanged(object sender, EventArgs e)
        {
            // When the connection state changes and no local patch is marked active,
            // LastActiveLocalPatch is applied to the controls (a blank patch if none was ever
            // sent).
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                if (!this.LocalPatchActive)
                {
                    this.SetPatchToControls(this.LastActiveLocalPatch);
                }
            });
        }

        void m_ampConnection_TunerModeChanged(object sender, FlagChangedEventArgs e)
        {
            // ShowTuner runs on the UI dispatcher with the amp's new tuner flag.
            base.Dispatcher.BeginInvoke(() =>
            {
                this.ShowTuner(e.Value);
            });
        }

        void m_ampConnection_CurrentPatchChanged(object sender, GenericEventArgs<int> e)
        {
            int nPatch = e.Value;

            //manual mode
            if (nPatch == 0)
            {
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    Patch currentPatch = new Patch();
                    if (frontPanel.CurrentPatch != null)
                    {
                        currentPatch = this.CreatePatchFromAmpData();
                    }

                    this.SetPatchToControls(currentPatch);
                    toolbar.ManualMode = true;
                    this.UpdateAmpLibraryFonts = true;
                });
            }

            //amp patch
            if (nPatch > 0 && nPatch <= m_ampConnection.CurrentAmpRange.StandardPatchStorageSlots)
            {
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    this.ActivateAmpPatch(nPatch);
                });
            }
        }

        /// <summary>
        /// The patch storage of the IDCore and GLEM ranges does not report the volume correctly, so the volume is re-read from the amp for those ranges.
        /// </summary>
        /// <param name="patchCopy">Patch to check</param>
        private void CorrectPatchVolumeIfIDCore(Patch patchCopy)
        {
            //this check added due to error with patch storage
            if (m_ampConnection.CurrentAmpRange == FenvaVo.Amp.Amps.IDCore || m_ampConnection.CurrentAmpRange == FenvaVo.Amp.Amps.GLEMRange)
            {
                //its broken because the amp doesn't send the volume back for IDCore properly for this event...
                patchCopy.Volume = m_ampConnection.GetParameter(enParameterMessageID.Volume);
            }

            //[EASTER EGGS]
            this.HappyEaster(patchCopy);
        }

        /// <summary>
        /// Shows an alternative tuner header for certain patch names.
        /// </summary>
        /// <param name="patchCopy">Patch to check.</param>
        private void HappyEaster(Patch patchCopy)
        {
            // The header is reset on every call, so it reverts as soon as a patch without one of
            // the two matching names is applied. Names are compared after ToUpper, so case does
            // not matter.
            expTuner.Header = "TUNER";

            if (patchCopy.PatchName.ToUpper() == "BIGGER THAN SALMON")
            {
                expTuner.Header = "TUNA";
            }
            else if (patchCopy.PatchName.ToUpper() == "DIE HARD")
            {
                expTuner.Header = "YIPPEE KI YAY";
            }
        }
    }
}
