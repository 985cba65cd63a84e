/*
 * Drives a cassette-deck style audio player: a library of cassette cases built from the audio
 * tracks folder, a transport with play, pause, stop, repeat and eject, a seek slider with optional
 * in and out points, and drag knobs for volume and speed. At construction a background worker
 * reads the folder and queues the library build onto the dispatcher. Double-clicking a cassette
 * loads its file into the media element through a file stream that stays open until the track is
 * unloaded. Transport state lives in boolean properties whose setters do the real work, so Play,
 * Pause and Stop call into one another and keep the Can flags, button images, position timer and
 * reel storyboard in step. A one-second dispatcher timer copies the media position to the slider
 * and enforces the out point, while import, delete and sort change the folder and the track list
 * directly and queue their library updates on the dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using FenvaVo;
using System.IO;
using IxvaBex.Logging;

namespace IxvaBex
{
    public partial class AudioPlayer : UserControl
    {
        #region Member Data
        bool m_bInitialised = false;
        /// <summary>
        /// True from a left press on the seek slider until its release; while set, the position
        /// timer is stopped and mouse moves only preview the time in the position label.
        /// </summary>
        bool m_bAudioScrubbing = false;
        /// <summary>
        /// Polls the media position once a second while playing; Play starts it, and Pause, Stop
        /// and the start of a scrub stop it.
        /// </summary>
        DispatcherTimer tAudioPosition;
        FileStream m_fsCurrentTrack; //With Silverlight MediaElements this needs to exist until whatever point the Track is no longer being used
        /// <summary>
        /// Exposed through CurrentPatch; unloading writes a default track name and repeat flag into
        /// it.
        /// </summary>
        Patch m_currentPatch = new Patch();
        /// <summary>
        /// Track file names, filled on the background worker thread at start-up, appended by import
        /// and shrunk by delete; its count decides m_bCanDelete.
        /// </summary>
        List<string> m_lstAudioTracks = new List<string>();
        /// <summary>
        /// Name of the loaded track, copied from the selected cassette on load and null after
        /// unload; double-click and delete compare cassette names against it.
        /// </summary>
        string m_szCurrentTrack = string.Empty;
        /// <summary>
        /// True only while the track list holds more than one entry; the delete menu does nothing
        /// otherwise.
        /// </summary>
        bool m_bCanDelete = false;
        bool m_bInOutPointsEnabled = false;
        /// <summary>
        /// TimeSpan.MinValue means no in point is set; Stop rewinds to the in point when one
        /// exists, and the seek release will not go before it.
        /// </summary>
        TimeSpan m_tsInPoint = TimeSpan.MinValue; //Allow In Point of 0, as that will be a valid selected value
        /// <summary>
        /// TimeSpan.MaxValue means no out point, so the timer's out-point check and the seek clamp
        /// never trigger until one is set.
        /// </summary>
        TimeSpan m_tsOutPoint = TimeSpan.MaxValue;
        /// <summary>
        /// Rotation for the volume knob image; it must exist before Volume is first set, because
        /// the setter writes its angle.
        /// </summary>
        RotateTransform m_VolumeRotation;
        RotateTransform m_SpeedRotation;

        ImageBrush m_imgbrTape = new ImageBrush();
        ImageBrush m_imgbrNoTape = new ImageBrush();
        ImageBrush m_imgbrImportButtonDown = new ImageBrush();
        ImageBrush m_imgbrImportButtonUp = new ImageBrush();
        ImageBrush m_imgbrPlayButtonDown = new ImageBrush();
        ImageBrush m_imgbrPlayButtonUp = new ImageBrush();
        ImageBrush m_imgbrPauseButtonDown = new ImageBrush();
        ImageBrush m_imgbrPauseButtonUp = new ImageBrush();
        ImageBrush m_imgbrStopButtonDown = new ImageBrush();
        ImageBrush m_imgbrStopButtonUp = new ImageBrush();
        ImageBrush m_imgbrRepeatButtonDown = new ImageBrush();
        ImageBrush m_imgbrRepeatButtonUp = new ImageBrush();
        ImageBrush m_imgbrEjectButtonDown = new ImageBrush();
        ImageBrush m_imgbrEjectButtonUp = new ImageBrush();

        SolidColorBrush m_brLabelDisabled = new SolidColorBrush(Color.FromArgb(255, 150, 150, 150));
        SolidColorBrush m_brLabelEnabled = new SolidColorBrush(Colors.Black);
        SolidColorBrush m_brWhite = new SolidColorBrush(Colors.White);
        SolidColorBrush m_brSilver = new SolidColorBrush(Color.FromArgb(255, 65, 65, 65));
        SolidColorBrush m_brInPointActive = new SolidColorBrush(Color.FromArgb(255, 243, 146, 33));
        SolidColorBrush m_brOutPointActive = new SolidColorBrush(Color.FromArgb(255, 0, 34, 255));

        /// <summary>
        /// Shared library menu, built once by CreateLibraryContextMenu and opened on right-click;
        /// the delete entry and its separator are shown or hidden for each clicked cassette.
        /// </summary>
        ContextMenu m_ctxtTracks;
        MenuItem m_menuJumpTop;
        MenuItem m_menuJumpBottom;
        MenuItem m_menuSortZA;
        MenuItem m_menuSortAZ;
        MenuItem m_menuSortNewest;
        MenuItem m_menuSortOldest;
        MenuItem m_menuSearch;
        Separator m_deleteSeparator;
        MenuItem m_menuDelete;
        /// <summary>
        /// The cassette that is loaded and highlighted; LoadAudioTrack reads its TrackName, so it
        /// must be set before a load.
        /// </summary>
        CassetteCase m_SelectedCassette;
        /// <summary>
        /// The cassette last right-clicked, which the delete menu entry acts on.
        /// </summary>
        CassetteCase m_rightClickedCassette;
        #endregion
        #region - Properties -
        /// <summary>
        /// Last mouse position seen during a volume drag, in root coordinates; each move resets it
        /// to the current point, so a move adds only its own travel.
        /// </summary>
        public Point MouseStartPosVolume { get; set; }
        public Point MouseStartPosSpeed { get; set; } 

        /// <summary>
        /// Setting true starts the media at the current Speed, along with the position timer and
        /// reel storyboard, and allows stop and pause but not play. Setting false only swaps the
        /// play button image back up and leaves the media and timer alone, so callers pause or stop
        /// the media themselves.
        /// </summary>
        public bool Play
        {
            get { return m_bPlaying; }
            set
            {
                m_bPlaying = value;

                if (m_bPlaying)
                {
                    imgPlayAudio.Source = m_imgbrPlayButtonDown.ImageSource;
                    tAudioPosition.Start();
                    // Speed is a percentage, so Speed 150 plays at a rate of 1.5.
                    audioPlayer.PlaybackRate = this.Speed / 100.0;
                    audioPlayer.Play();
                    CanStop = true;
                    CanPause = true;

                    // Pause = false only restores the pause button image here; it does not touch
                    // the media.
                    Pause = false;
                    CanPlay = false;

                    // Keeps the reel animation in step with playback, running it 1.5 times faster
                    // at Speed 150.
                    this.RotateCassetteTeethStoryboard.SpeedRatio = this.Speed / 100.0;
                    this.RotateCassetteTeethStoryboard.Begin();
                }
                else
                {
                    imgPlayAudio.Source = m_imgbrPlayButtonUp.ImageSource;
                }
            }
        }
        bool m_bPlaying = false;

        /// <summary>
        /// Only changes the play button's cursor and label colour and blocks nothing by itself; the
        /// image mouse-up handler checks it before setting Play.
        /// </summary>
        public bool CanPlay
        {
            get { return m_bCanPlay; }
            set
            {
                m_bCanPlay = value;
                if (m_bCanPlay)
                {
                    imgPlayAudio.Cursor = Cursors.Hand;
                    lblPlay.Foreground = m_brLabelEnabled;
                }
                else
                {
                    imgPlayAudio.Cursor = Cursors.Arrow;
                    lblPlay.Foreground = m_brLabelDisabled;
                }
            }
        }
        bool m_bCanPlay = false;

        /// <summary>
        /// Setting true pauses the media at its current position, clears Play, stops the timer and
        /// freezes the reel storyboard, then allows play and stop again. Setting false only
        /// restores the button image.
        /// </summary>
        public bool Pause
        {
            get { return m_bPaused; }
            set
            {
                m_bPaused = value;
                if (m_bPaused)
                {
                    imgPauseAudio.Source = m_imgbrPauseButtonDown.ImageSource;

                    // Runs before the media pause; the false branch of Play just resets the play
                    // button image, so nothing is restarted.
                    Play = false;
                    this.audioPlayer.Pause();
                    CanStop = true;
                    CanPause = false;
                    CanPlay = true;

                    tAudioPosition.Stop();
                    RotateCassetteTeethStoryboard.Pause();
                }
                else
                {
                    imgPauseAudio.Source = m_imgbrPauseButtonUp.ImageSource;
                }
            }
        }
        bool m_bPaused = false;

        public bool CanPause
        {
            get { return m_bCanPause; }
            set
            {
                m_bCanPause = value;
                if (m_bCanPause)
                {
                    imgPauseAudio.Cursor = Cursors.Hand;
                    lblPause.Foreground = m_brLabelEnabled;
                }
                else
                {
                    imgPauseAudio.Cursor = Cursors.Arrow;
                    lblPause.Foreground = m_brLabelDisabled;
                }
            }
        }
        bool m_bCanPause = false;
        
        /// <summary>
        /// Setting true stops the media and rewinds it to the in point when one is set, otherwise
        /// to zero, and moves the slider and label to match. Setting false only stores the flag.
        /// </summary>
        public bool Stop
        {
            get { return m_bStopped; }
            set
            {
                m_bStopped = value;
                if (m_bStopped)
                {
                    Play = false;
                    this.audioPlayer.Stop();

                    // With an in point of 12 s, stopping leaves the position at 00:00:12, so the
                    // next Play starts from the in point.
                    if (this.InPoint != TimeSpan.MinValue)
                    {
                        this.audioPlayer.Position = this.InPoint;
                        
                        this.sldSeek.Value = this.InPoint.TotalMilliseconds;
                        lblPosition.Content = this.audioPlayer.Position.Hours.ToString("00") + ":" + this.audioPlayer.Position.Minutes.ToString("00") + ":" + this.audioPlayer.Position.Seconds.ToString("00");
                    }
                    else
                    {
                        this.audioPlayer.Position = TimeSpan.Zero;

                        this.sldSeek.Value = 0;
                        lblPosition.Content = "00:00:00";
                    }

                    CanStop = false;
                    CanPause = false;
                    // Clears the paused state, so after a stop from pause the pause button image
                    // returns to up.
                    Pause = false;
                    CanPlay = true;

                    tAudioPosition.Stop();
                    // Unlike Pause, Stop resets the reel animation to its start instead of
                    // freezing it.
                    RotateCassetteTeethStoryboard.Stop();
                }
            }
        }
        bool m_bStopped = true;

        public bool CanStop
        {
            get { return m_bCanStop; }
            set
            {
                m_bCanStop = value;
                if (m_bCanStop)
                {
                    imgStopAudio.Cursor = Cursors.Hand;
                    lblStop.Foreground = m_brLabelEnabled;
                }
                else
                {
                    imgStopAudio.Cursor = Cursors.Arrow;
                    lblStop.Foreground = m_brLabelDisabled;
                }
            }
        }
        bool m_bCanStop = false;
        
        
        /// <summary>
        /// Only swaps the button image; MediaEnded and the position timer read it to restart play
        /// after a stop.
        /// </summary>
        public bool Repeat
        {
            get { return m_bRepeat; }
            set
            {
                m_bRepeat = value;
                if (m_bRepeat)
                {
                    imgRepeat.Source = m_imgbrRepeatButtonDown.ImageSource;
                }
                else
                {
                    imgRepeat.Source = m_imgbrRepeatButtonUp.ImageSource;
                }
            }
        }
        bool m_bRepeat = false;
        
        public bool CanEject
        {
            get { return m_bCanEject; }
            set
            {
                m_bCanEject = value;
                if (m_bCanEject)
                {
                    imgEject.Cursor = Cursors.Hand;
                    lblEject.Foreground = m_brLabelEnabled;
                }
                else
                {
                    imgEject.Cursor = Cursors.Arrow;
                    lblEject.Foreground = m_brLabelDisabled;
                }
            }
        }
        bool m_bCanEject = false;

        /// <summary>
        /// Clamps to 0..100, shows the value in the tooltip, pushes value/100 to the media element
        /// and turns the knob to 100 - volume + 40 degrees: 0 gives 140, 50 gives 90 and 100 gives
        /// 40. Setting the current value again does nothing.
        /// </summary>
        public int Volume
        {
            get { return m_nVolume; }
            set
            {
                // The equality test runs before clamping, so setting 150 while already at 100
                // still runs the body, but the clamp leaves the value at 100.
                if (m_nVolume != value)
                {
                    if (value > 100)
                    {
                        m_nVolume = 100;
                    }
                    else if (value < 0)
                    {
                        m_nVolume = 0;
                    }
                    else
                    {
                        m_nVolume = value;
                    }

                    volumeTooltip.Content = m_nVolume.ToString() + "%";

                    if (audioPlayer != null) //Could get here with a mousewheel message before the page has initialised
                    {
                        audioPlayer.Volume = m_nVolume / 100.0;
                    }

                    m_VolumeRotation.Angle = 100 - m_nVolume + 40;
                }
            }
        }
        /// <summary>
        /// Starts at 0, so the constructor's Volume = 50 differs from it and the setter runs,
        /// filling in the tooltip, media volume and knob angle.
        /// </summary>
        int m_nVolume = 0; //Needs to be 50 after initialisation

        /// <summary>
        /// Setting true captures the mouse to the volume knob and opens its tooltip, so moves and
        /// the release keep arriving after the pointer leaves the knob; false releases capture and
        /// closes the tooltip. LayoutRoot_MouseMove reads it to pick which knob a drag changes.
        /// </summary>
        public bool ChangingVolume
        {
            get { return m_bChangingVolume; }
            set
            {
                m_bChangingVolume = value;
                if (m_bChangingVolume)
                {
                    imgVolume.CaptureMouse();

                    volumeTooltip.IsOpen = true;
                }
                else
                {
                    imgVolume.ReleaseMouseCapture();

                    volumeTooltip.IsOpen = false;
                }
            }
        }
        bool m_bChangingVolume = false;

        /// <summary>
        /// A percentage clamped to 50..200. The setter shows it as a multiplier (125 shows x1.25),
        /// sets the media and reel rates and turns the knob 0.67 degrees per point: 100 gives 100 -
        /// 33.5 + 40 = 106.5 degrees, the same as the constructor's 90 + 16.5; 50 gives 140 and 200
        /// gives 39.5.
        /// </summary>
        public int Speed
        {
            get { return m_nSpeed; }
            set
            {
                if (m_nSpeed != value)
                {
                    if (value > 200)
                    {
                        m_nSpeed = 200;
                    }
                    else if (value < 50)
                    {
                        m_nSpeed = 50;
                    }
                    else
                    {
                        m_nSpeed = value;
                    }

                    speedTooltip.Content = "x" + ((double)m_nSpeed / 100.0).ToString("0.00");
                    
                    if (audioPlayer != null) //Could get here before the page has initialised
                    {
                        audioPlayer.PlaybackRate = (double)m_nSpeed / 100.0;
                    }

                    double dDistanceFromMinimum = ((double)m_nSpeed - 50.0) * 0.67;
                    m_SpeedRotation.Angle = 100.0 - dDistanceFromMinimum + 40.0;

                    // This line has no null guard, unlike the media element line above, so the
                    // setter must not run before InitializeComponent.
                    RotateCassetteTeethStoryboard.SpeedRatio = this.audioPlayer.PlaybackRate;
                }
            }
        }
        /// <summary>
        /// Starts at 50, so the constructor's Speed = 100 differs from it and the setter runs,
        /// setting the knob angle, tooltip and rates.
        /// </summary>
        int m_nSpeed = 50;

        /// <summary>
        /// Does for the speed knob what ChangingVolume does for the volume knob: mouse capture and
        /// tooltip follow the flag.
        /// </summary>
        public bool ChangingSpeed
        {
            get { return m_bChangingSpeed; }
            set
            {
                m_bChangingSpeed = value;
                if (m_bChangingSpeed)
                {
                    imgSpeed.CaptureMouse();

                    speedTooltip.IsOpen = true;
                }
                else
                {
                    imgSpeed.ReleaseMouseCapture();

                    speedTooltip.IsOpen = false;
                }
            }
        }
        bool m_bChangingSpeed = false;

        /// <summary>
        /// The two knobs' tooltips, opened on hover and during drags; the Volume and Speed setters
        /// update their text.
        /// </summary>
        ToolTip speedTooltip = new ToolTip();
        ToolTip volumeTooltip = new ToolTip();
        
        /// <summary>
        /// Replaces the held Patch; UnloadCurrentAudioTrack later writes into whichever object is
        /// held at that point.
        /// </summary>
        public Patch CurrentPatch
        {
            get { return m_currentPatch; }
            set
            {
                m_currentPatch = value;
            }
        }


        //In and Out points for playback range
        public TimeSpan InPoint
        {
            get { return m_tsInPoint; }
            // Setting a real time moves the in-point marker slider to it in milliseconds and shows
            // the marker. Setting TimeSpan.MinValue only stores the sentinel and leaves the marker
            // as it was, so every caller that clears the point also collapses sldInPoint itself.
            set
            {
                m_tsInPoint = value;
                if (m_tsInPoint != TimeSpan.MinValue)
                {
                    sldInPoint.Value = value.TotalMilliseconds;
                    sldInPoint.Visibility = Visibility.Visible;
                }
            }
        }

        public TimeSpan OutPoint
        {
            get { return m_tsOutPoint; }
            // Mirrors InPoint, with TimeSpan.MaxValue as the unset value; clearing does not hide
            // sldOutPoint, so callers collapse it.
            set
            {
                m_tsOutPoint = value;
                if (m_tsOutPoint != TimeSpan.MaxValue)
                {
                    sldOutPoint.Value = value.TotalMilliseconds;
                    sldOutPoint.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Acts only when the value changes. Enabling makes both labels clickable and white;
        /// disabling hides both markers, resets both points to their sentinels and greys the
        /// labels. Because of the change check, LoadAudioTrack resets the points itself before
        /// setting this to true.
        /// </summary>
        public bool EnableInOutPoints
        {
            get { return m_bInOutPointsEnabled; }
            set
            {
                if (value != m_bInOutPointsEnabled)
                {
                    m_bInOutPointsEnabled = value;
                    if (m_bInOutPointsEnabled)
                    {
                        lblInPoint.IsEnabled = true;
                        lblInPoint.Foreground = m_brWhite;

                        lblOutPoint.IsEnabled = true;
                        lblOutPoint.Foreground = m_brWhite;
                    }
                    else
                    {
                        sldInPoint.Visibility = Visibility.Collapsed;
                        InPoint = TimeSpan.MinValue;
                        lblInPoint.IsEnabled = false;
                        lblInPoint.Foreground = m_brSilver;

                        sldOutPoint.Visibility = Visibility.Collapsed;
                        OutPoint = TimeSpan.MaxValue;
                        lblOutPoint.IsEnabled = false;
                        lblOutPoint.Foreground = m_brSilver;
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// The rotation transforms are created before Volume and Speed are set, because both
        /// setters write angles. After that the button-state bitmaps are loaded from component
        /// resources, the position timer is wired, and the library is read on a background worker
        /// so the folder scan does not block the UI thread.
        /// </summary>
        public AudioPlayer()
        {
            InitializeComponent();

            m_VolumeRotation = new RotateTransform();
            m_VolumeRotation.Angle = 90;
            // Rotates about the centre of the knob image, which relies on Width and Height being
            // set on the image.
            m_VolumeRotation.CenterX = imgVolume.Width / 2;
            m_VolumeRotation.CenterY = imgVolume.Height / 2;
            imgVolume.RenderTransform = m_VolumeRotation;
            volumeTooltip.VerticalOffset = 2;
            volumeTooltip.HorizontalOffset = 2;
         
            Volume = 50;

            m_SpeedRotation = new RotateTransform();
            m_SpeedRotation.Angle = 90 + 16.5;
            m_SpeedRotation.CenterX = imgSpeed.Width / 2;
            m_SpeedRotation.CenterY = imgSpeed.Height / 2;
            imgSpeed.RenderTransform = m_SpeedRotation;
            speedTooltip.VerticalOffset = 2;
            speedTooltip.HorizontalOffset = 2;
            
            Speed = 100;

            m_imgbrTape.ImageSource = new BitmapImage(new Uri("/IxvaBex;component/Images/CassetteDeckWithTapeCropped.png", UriKind.Relative));
            m_imgbrNoTape.ImageSource = new BitmapImage(new Uri("/IxvaBex;component/Images/CassetteDeckNoTapeCropped.png", UriKind.Relative));

            m_imgbrImportButtonDown.ImageSource = new BitmapImage(new Uri("/IxvaBex;component/Images/Button_Import_Pressed.png", UriKind.Relative));
            m_imgbrImportButtonUp.ImageSource = new BitmapImage(new Uri("/IxvaBex;component/Images/Button_Import_Norm.png", UriKind.Relative));

            m_imgbrPlayButtonDown.ImageSource = new BitmapImage(new Uri("/IxvaBex;component/Images/Button_Play_Pressed.png", UriKind.Relative));
            m_imgbrPlayButtonUp.ImageSource = new BitmapImage(new Uri("/IxvaBex;component/Images/Button_Play_Norm.png", UriKind.Relative));

            m_imgbrPauseButtonDown.ImageSource = new BitmapImage(new Uri("/IxvaBex;component/Images/Button_Pause_Pressed.png", UriKind.Relative));
            m_imgbrPauseButtonUp.ImageSource = new BitmapImage(new Uri("/IxvaBex;component/Images/Button_Pause_Norm.png", UriKind.Relative));
            
            m_imgbrStopButtonDown.ImageSource = new BitmapImage(new Uri("/IxvaBex;component/Images/Button_Stop_Pressed.png", UriKind.Relative));
            m_imgbrStopButtonUp.ImageSource = new BitmapImage(new Uri("/IxvaBex;component/Images/Button_Stop_Norm.png", UriKind.Relative));
            
            m_imgbrRepeatButtonDown.ImageSource = new BitmapImage(new Uri("/IxvaBex;component/Images/Button_Repeat_Pressed.png", UriKind.Relative));
            m_imgbrRepeatButtonUp.ImageSource = new BitmapImage(new Uri("/IxvaBex;component/Images/Button_Repeat_Norm.png", UriKind.Relative));
            
            m_imgbrEjectButtonDown.ImageSource = new BitmapImage(new Uri("/IxvaBex;component/Images/Button_Eject_Pressed.png", UriKind.Relative));
            m_imgbrEjectButtonUp.ImageSource = new BitmapImage(new Uri("/IxvaBex;component/Images/Button_Eject_Norm.png", UriKind.Relative));

            tAudioPosition = new DispatcherTimer();
            // One tick per second, so the position label and out-point check update at most once a
            // second, and playback can run up to a second past the out point before stopping.
            tAudioPosition.Interval = new TimeSpan(0, 0, 1);
            tAudioPosition.Tick += new EventHandler(AudioPosition_Tick);
            
            // handledEventsToo is true so this handler still runs after the slider has marked the
            // left-button press handled; this press is what starts a scrub.
            this.sldSeek.AddHandler(Slider.MouseLeftButtonDownEvent, new MouseButtonEventHandler(sldSeek_MouseLeftButtonDown), true);
            
            // The scan runs off the UI thread; ReadAudioTracksFromFile queues the library build
            // back onto the dispatcher.
            System.ComponentModel.BackgroundWorker bgWorker = new System.ComponentModel.BackgroundWorker();
            bgWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(ReadAudioTracksFromFile);
            bgWorker.RunWorkerAsync();

            CreateLibraryContextMenu();
            
            m_bInitialised = true;
        }

        /// <summary>
        /// Builds the library menu once: jump to top or bottom, four sort orders, search and
        /// delete, each with an icon from this control's resources and a click handler, with
        /// separators between groups. The delete separator and item are kept in fields so the
        /// right-click handler can hide them for blank cassettes.
        /// </summary>
        void CreateLibraryContextMenu()
        {
            m_ctxtTracks = new ContextMenu();
            m_ctxtTracks.Style = App.Current.Resources["TaldatecContextMenuStyle"] as Style;

            #region Jump Top
            m_menuJumpTop = new MenuItem() { Header = "JUMP TO TOP", FontFamily = new System.Windows.Media.FontFamily("/IxvaBex;component/Fonts/FrutigerCE45Light.ttf#Frutiger CE 45 Light"), IsEnabled = true };
            m_menuJumpTop.Foreground = new SolidColorBrush(Colors.White);
            m_menuJumpTop.Style = App.Current.Resources["TaldatecMenuItemStyle"] as Style;
            m_menuJumpTop.Icon = new Rectangle { Width = 16, Height = 16, Fill = this.Resources["imgBrJumpTop"] as ImageBrush };
            m_menuJumpTop.Click += new RoutedEventHandler(menuJumpTop_Click);
            m_ctxtTracks.Items.Add(m_menuJumpTop);

            m_menuJumpBottom = new MenuItem() { Header = "JUMP TO BOTTOM", FontFamily = new System.Windows.Media.FontFamily("/IxvaBex;component/Fonts/FrutigerCE45Light.ttf#Frutiger CE 45 Light"), IsEnabled = true };
            m_menuJumpBottom.Foreground = new SolidColorBrush(Colors.White);
            m_menuJumpBottom.Style = App.Current.Resources["TaldatecMenuItemStyle"] as Style;
            m_menuJumpBottom.Icon = new Rectangle { Width = 16, Height = 16, Fill = this.Resources["imgBrJumpBottom"] as ImageBrush };
            m_menuJumpBottom.Click += new RoutedEventHandler(menuJumpBottom_Click);
            m_ctxtTracks.Items.Add(m_menuJumpBottom);

            m_ctxtTracks.Items.Add(new Separator() { });
            #endregion

            #region Sort
            // m_menuSortZA holds the A-at-bottom entry and m_menuSortAZ the Z-at-bottom entry; the
            // wired handlers match the headers, not the field names.
            m_menuSortZA = new MenuItem() { Header = "SORT A @ BOTTOM", FontFamily = new System.Windows.Media.FontFamily("/IxvaBex;component/Fonts/FrutigerCE45Light.ttf#Frutiger CE 45 Light"), IsEnabled = true };
            m_menuSortZA.Foreground = new SolidColorBrush(Colors.White);
            m_menuSortZA.Style = App.Current.Resources["TaldatecMenuItemStyle"] as Style;
            m_menuSortZA.Icon = new Rectangle { Width = 16, Height = 16, Fill = this.Resources["imgBrSortABottom"] as ImageBrush };
            m_menuSortZA.Click += new RoutedEventHandler(menuSortABottom_Click);
            m_ctxtTracks.Items.Add(m_menuSortZA);

            m_menuSortAZ = new MenuItem() { Header = "SORT Z @ BOTTOM", FontFamily = new System.Windows.Media.FontFamily("/IxvaBex;component/Fonts/FrutigerCE45Light.ttf#Frutiger CE 45 Light"), IsEnabled = true };
            m_menuSortAZ.Foreground = new SolidColorBrush(Colors.White);
            m_menuSortAZ.Style = App.Current.Resources["TaldatecMenuItemStyle"] as Style;
            m_menuSortAZ.Icon = new Rectangle { Width = 16, Height = 16, Fill = this.Resources["imgBrSortZBottom"] as ImageBrush };
            m_menuSortAZ.Click += new RoutedEventHandler(menuSortZBottom_Click);
            m_ctxtTracks.Items.Add(m_menuSortAZ);

            m_menuSortNewest = new MenuItem() { Header = "SORT NEWEST @ BOTTOM", FontFamily = new System.Windows.Media.FontFamily("/IxvaBex;component/Fonts/FrutigerCE45Light.ttf#Frutiger CE 45 Light"), IsEnabled = true };
            m_menuSortNewest.Foreground = new SolidColorBrush(Colors.White);
            m_menuSortNewest.Style = App.Current.Resources["TaldatecMenuItemStyle"] as Style;
            m_menuSortNewest.Icon = new Rectangle { Width = 16, Height = 16, Fill = this.Resources["imgBrSortNewestBottom"] as ImageBrush };
            m_menuSortNewest.Click += new RoutedEventHandler(menuSortNewestBottom_Click);
            m_ctxtTracks.Items.Add(m_menuSortNewest);

            m_menuSortOldest = new MenuItem() { Header = "SORT OLDEST @ BOTTOM", FontFamily = new System.Windows.Media.FontFamily("/IxvaBex;component/Fonts/FrutigerCE45Light.ttf#Frutiger CE 45 Light"), IsEnabled = true };
            m_menuSortOldest.Foreground = new SolidColorBrush(Colors.White);
            m_menuSortOldest.Style = App.Current.Resources["TaldatecMenuItemStyle"] as Style;
            m_menuSortOldest.Icon = new Rectangle { Width = 16, Height = 16, Fill = this.Resources["imgBrSortOldestBottom"] as ImageBrush };
            m_menuSortOldest.Click += new RoutedEventHandler(menuSortOldestBottom_Click);
            m_ctxtTracks.Items.Add(m_menuSortOldest);

            m_ctxtTracks.Items.Add(new Separator() { });
            #endregion
            #region Search
            m_menuSearch = new MenuItem() { Header = "SEARCH AUDIO LIBRARY...", FontFamily = new System.Windows.Media.FontFamily("/IxvaBex;component/Fonts/FrutigerCE45Light.ttf#Frutiger CE 45 Light"), IsEnabled = true };
            m_menuSearch.Foreground = new SolidColorBrush(Colors.White);
            m_menuSearch.Style = App.Current.Resources["TaldatecMenuItemStyle"] as Style;
            m_menuSearch.Icon = new Rectangle { Width = 16, Height = 16, Fill = this.Resources["imgBrSearch"] as ImageBrush };
            m_menuSearch.Click += new RoutedEventHandler(menuSearch_Click);
            m_ctxtTracks.Items.Add(m_menuSearch);
            #endregion

            m_deleteSeparator = new Separator() { };
            m_ctxtTracks.Items.Add(m_deleteSeparator);
            #region Delete Track
            m_menuDelete = new MenuItem() { Header = "DELETE TRACK FROM AUDIO LIBRARY", FontFamily = new System.Windows.Media.FontFamily("/IxvaBex;component/Fonts/FrutigerCE45Light.ttf#Frutiger CE 45 Light"), IsEnabled = true };
            m_menuDelete.Foreground = new SolidColorBrush(Colors.White);
            m_menuDelete.Style = App.Current.Resources["TaldatecMenuItemStyle"] as Style;
            m_menuDelete.Icon = new Rectangle { Width = 16, Height = 16, Fill = this.Resources["imgBrDelete"] as ImageBrush };
            m_menuDelete.Click += new RoutedEventHandler(menuDelete_Click);
            m_ctxtTracks.Items.Add(m_menuDelete);
            #endregion
        }

        /// <summary>
        /// Runs on the background worker. It creates the tracks folder when missing; otherwise it
        /// collects each .mp3, .wma or .m4a file name (extension compared in lower case) and its
        /// creation time into two parallel lists that share indices. Cassette work is queued to the
        /// dispatcher because the library is a UI element.
        /// </summary>
        void ReadAudioTracksFromFile(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            List<DateTime> lstDatesCreated = new List<DateTime>();

            if(!Directory.Exists(App.AudioTracksPath))
            {
                Directory.CreateDirectory(App.AudioTracksPath);
            }
            else
            {
                DirectoryInfo info = new DirectoryInfo(App.AudioTracksPath);
                IEnumerable<FileInfo> files = info.EnumerateFiles("*");
                foreach (FileInfo fi in files)
                {
                    if (fi.Extension.ToLower() == ".mp3" || fi.Extension.ToLower() == ".wma" || fi.Extension.ToLower() == ".m4a")
                    {
                        m_lstAudioTracks.Add(fi.Name);
                        lstDatesCreated.Add(fi.CreationTime);
                    }
                }
            }

            // Deletion is allowed only with two or more tracks; with 0 or 1 the delete menu does
            // nothing.
            if (m_lstAudioTracks.Count <= 1)
            {
                m_bCanDelete = false;
            }
            else
            {
                m_bCanDelete = true;
            }

            this.Dispatcher.BeginInvoke(new Action
            (
                () => {
                    // The default-constructed cassette goes in first, and every track after it is
                    // placed at index 1.
                    scrlCassetteLibrary.InsertCassette(new CassetteCase(), 0, false); //Corresponds to position in list, not page. Can only insert 1 at a time.
                    for(int n = 0; n < m_lstAudioTracks.Count; n++)
                    {
                        // Names and dates are paired by index n, which the two lists keep in step.
                        scrlCassetteLibrary.InsertCassette(new CassetteCase(m_lstAudioTracks[n], lstDatesCreated[n]), 1, false);
                    }
                    //We were having gaps between the columns without this due to the BlankPosition.
                        int nBlankCount = 5 - m_lstAudioTracks.Count;
                        // Pads the library with blank cassettes up to five: 2 tracks give 3
                        // blanks, and 5 or more give none.
                        if (nBlankCount > 0)
                        {
                            for (int n = 0; n < nBlankCount; n++)
                            {
                                scrlCassetteLibrary.InsertCassette(new CassetteCase("", DateTime.MinValue), 1, false);
                            }
                        }

                    // The library is sorted A-at-bottom once every cassette has been inserted.
                    scrlCassetteLibrary.SortListABottom(true);

                    // Leaves the deck empty at start-up, with transport controls disabled and no
                    // track loaded.
                    UnloadCurrentAudioTrack();
                }
            ));

            // Called on the worker thread right after queuing, so the queued library build runs
            // later on the dispatcher.
            IxvaBex.SplashScreens.SplashScreenController.LoadingAudioTracksComplete();
        }

        #region Player Controls Event Handlers

        /// <summary>
        /// Sets Play without checking CanPlay, unlike the image mouse-up handler.
        /// </summary>
        private void btnPlayAudio_Click(object sender, RoutedEventArgs e)
        {
            Play = true;
        }

        /// <summary>
        /// Stop rewinds to the in point or zero; with Repeat on, play restarts from there, so the
        /// track loops.
        /// </summary>
        private void audioPlayer_MediaEnded(object sender, RoutedEventArgs e)
        {
            Stop = true;

            if (this.Repeat == true)
            {
                this.Play = true;
            }
        }

        private void btnPauseAudio_Click(object sender, RoutedEventArgs e)
        {
            Pause = true;
        }

        /// <summary>
        /// Runs once the new source opens. The seek and both marker sliders count in milliseconds,
        /// so their maxima become the track length (3 min 25 s gives 205000), and the duration
        /// label shows hh:mm:ss.
        /// </summary>
        private void audioPlayer_MediaOpened(object sender, RoutedEventArgs e)
        {
            //Silverlight MediaElement doesn't have a Length attribute
            Duration ts = this.audioPlayer.NaturalDuration;

            this.sldSeek.Maximum = ts.TimeSpan.TotalMilliseconds;
            this.sldInPoint.Maximum = ts.TimeSpan.TotalMilliseconds;
            this.sldOutPoint.Maximum = ts.TimeSpan.TotalMilliseconds; //Setting this will automatically update the slider thumb too

            lblPosition.Foreground = m_brSilver;
            lblDuration.Foreground = m_brSilver;
            lblDuration.Content = "/ " + ts.TimeSpan.Hours.ToString("00") + ":" + ts.TimeSpan.Minutes.ToString("00") + ":" + ts.TimeSpan.Seconds.ToString("00");
        }
        
        /// <summary>
        /// Shows an error and unloads, which closes the file stream and returns the controls to the
        /// no-track state.
        /// </summary>
        private void audioPlayer_MediaFailed(object sender, ExceptionRoutedEventArgs e)
        {
            MessageWindow msgw = new MessageWindow("An error occurred whilst attempting to load the track", "Playback Error", MessageBoxButton.OK);

            UnloadCurrentAudioTrack();
        }

        /// <summary>
        /// Copies the media position into the seek slider and label once a second. When an out
        /// point is set and reached, it stops, rewinding to the in point or zero, and plays again
        /// if Repeat is on, so the in-to-out range loops.
        /// </summary>
        private void AudioPosition_Tick(object sender, EventArgs e)
        {
            TimeSpan currentTime = this.audioPlayer.Position;

            this.sldSeek.Value = currentTime.TotalMilliseconds;
            lblPosition.Content = currentTime.Hours.ToString("00") + ":" + currentTime.Minutes.ToString("00") + ":" + currentTime.Seconds.ToString("00");
            
            // With an out point of 30 s, the first tick that reads 30.4 s stops playback.
            if (this.OutPoint != TimeSpan.MaxValue && currentTime >= this.OutPoint)
            {
                this.Stop = true;

                if (this.Repeat == true)
                {
                    this.Play = true;
                }
            }
        }

        /// <summary>
        /// Pauses only the media element, not the Pause property, so m_bPlaying keeps its value and
        /// the release can tell whether to resume.
        /// </summary>
        private void sldSeek_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            m_bAudioScrubbing = true;
            tAudioPosition.Stop();
            this.audioPlayer.Pause();
        }

        /// <summary>
        /// Applies the scrubbed position: the slider value is rounded to a whole millisecond, then
        /// clamped between the in and out points. With in 10 s and out 30 s, a release at 45000
        /// gives 30 s and a release at 5000 gives 10 s. With no points set, the sentinels make both
        /// tests false.
        /// </summary>
        private void sldSeek_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (m_bAudioScrubbing && this.audioPlayer != null)
            {
                TimeSpan timeSpanSelected = new TimeSpan(0, 0, 0, 0, Convert.ToInt32(this.sldSeek.Value));

                if (timeSpanSelected > this.OutPoint)
                {
                    this.audioPlayer.Position = this.OutPoint;
                }
                else if (timeSpanSelected < this.InPoint)
                {
                    this.audioPlayer.Position = this.InPoint;
                }
                else
                {
                    this.audioPlayer.Position = timeSpanSelected;
                }

                this.sldSeek.Value = this.audioPlayer.Position.TotalMilliseconds;
                lblPosition.Content = this.audioPlayer.Position.Hours.ToString("00") + ":" + this.audioPlayer.Position.Minutes.ToString("00") + ":" + this.audioPlayer.Position.Seconds.ToString("00");
            }

            // Resumes only if playback was running before the press; a paused or stopped track
            // stays at its new position.
            if (m_bPlaying)
            {
                tAudioPosition.Start();
                this.audioPlayer.Play();
            }
            m_bAudioScrubbing = false;
        }
        #endregion

        /// <summary>
        /// Returns the deck to the no-track state. It stops and rewinds, closes the stream kept for
        /// the media element, hides the cassette, reels and name, and disables play, eject and
        /// seek. It also resets the patch, clears the media source, clears the points, sets speed
        /// back to 100 and unhighlights the selected cassette. The stream and cassette are
        /// null-checked, so it also runs with nothing loaded.
        /// </summary>
        void UnloadCurrentAudioTrack()
        {
            Play = false;
            // Stop rewinds while any in point is still set; EnableInOutPoints clears the points
            // further down.
            Stop = true;

            if (m_fsCurrentTrack != null)
            {
                m_fsCurrentTrack.Close();
            }

            imgCassette.Visibility = Visibility.Collapsed;
            imgCassetteCover.Source = new BitmapImage(new Uri("/IxvaBex;component/Images/CassetteCoverNoTape.png", UriKind.Relative));
            imgLeftTeeth.Visibility = Visibility.Collapsed;
            imgRightTeeth.Visibility = Visibility.Collapsed;
            lblTrackName.Visibility = Visibility.Collapsed;

            CanPlay = false;
            CanEject = false;
            
            sldSeek.Value = 0;
            sldSeek.IsEnabled = false;

            lblPosition.Foreground = m_brLabelDisabled;
            lblDuration.Foreground = m_brLabelDisabled;
            lblDuration.Content = "/ 00:00:00";

            m_currentPatch.TrackName = "No Track";
            m_currentPatch.TrackRepeat = false;

            // Null, so no cassette name matches it and the next double-click loads again.
            m_szCurrentTrack = null;
            audioPlayer.Source = null;

            EnableInOutPoints = false;
            Speed = 100;

            if (m_SelectedCassette != null)
            {
                m_SelectedCassette.ShowHighlight = false;
                m_SelectedCassette = null;
            }
        }

        /// <summary>
        /// Loads a track by file name from the tracks folder; the path is plain concatenation, so
        /// App.AudioTracksPath must end with a separator. When the file exists, it stops the
        /// current track and shows the cassette with the name in upper case without its extension,
        /// in the cassette's font colour. It then resets the points and speed, closes the previous
        /// stream and hands a new one to the media element, and MediaOpened fills in the duration.
        /// A missing file only shows a message.
        /// </summary>
        void LoadAudioTrack(string szTrackName, SolidColorBrush brCassetteFontColour)
        {
            string szFullPath = App.AudioTracksPath + szTrackName;
            if (File.Exists(szFullPath))
            {
                Play = false;
                Stop = true;

                imgCassette.Visibility = Visibility.Visible;
                imgCassetteCover.Source = new BitmapImage(new Uri("/IxvaBex;component/Images/CassetteCoverTape.png", UriKind.Relative));
                imgLeftTeeth.Visibility = Visibility.Visible;
                imgRightTeeth.Visibility = Visibility.Visible;
                lblTrackName.Visibility = Visibility.Visible;
                lblTrackName.Content = System.IO.Path.GetFileNameWithoutExtension(szTrackName).ToUpper();
                lblTrackName.Foreground = brCassetteFontColour;

                sldSeek.IsEnabled = true;
                // The points are cleared directly here because EnableInOutPoints acts only on a
                // change, and it is usually already true after an earlier load.
                sldInPoint.Visibility = Visibility.Collapsed;
                InPoint = TimeSpan.MinValue;
                lblInPoint.Foreground = m_brWhite;

                sldOutPoint.Visibility = Visibility.Collapsed;
                OutPoint = TimeSpan.MaxValue;
                lblOutPoint.Foreground = m_brWhite;
                EnableInOutPoints = true;

                CanEject = true;

                Speed = 100;

                if (m_fsCurrentTrack != null)
                {
                    m_fsCurrentTrack.Close();
                }
                
                // Opened for the media element to read from, and kept in m_fsCurrentTrack until
                // the next load or an unload closes it.
                m_fsCurrentTrack = new FileStream(szFullPath, FileMode.Open);
                
                audioPlayer.SetSource(m_fsCurrentTrack);
                // Taken from m_SelectedCassette, not from szTrackName, so the caller must set the
                // selected cassette first, as the double-click handler does.
                m_szCurrentTrack = m_SelectedCassette.TrackName;
            }
            else
            {
                MessageWindow msgw = new MessageWindow("The selected track could not be found within the Audio Tracks library", "Track Not Found", MessageBoxButton.OK);
            }
        }
        #region Source File Library
        #region Context Menu Event Handlers
        /// <summary>
        /// Deletes the right-clicked cassette's track when more than one track exists, asking first
        /// only when warnings are on. If that track is loaded, it is unloaded first so its file
        /// stream is closed before File.Delete. The name leaves the list and the file is deleted at
        /// once; removing the cassette and padding back to five are queued on the dispatcher.
        /// </summary>
        private void menuDelete_Click(object sender, RoutedEventArgs e)
        {
            if (m_rightClickedCassette != null)
            {
                if (m_bCanDelete)
                {
                    string szDeleteTrackName = m_rightClickedCassette.TrackName;
                    if (GlobalSettingsData.Instance.ShowWarnings == true)
                    {
                        // Only OK goes ahead; any other result returns without changes.
                        if (MessageBox.Show("Are you sure you wish to delete \"" + szDeleteTrackName + "\" from your Eldarel library?", "Confirm Delete", MessageBoxButton.OKCancel).ToString() != "OK")
                        {
                            return;
                        }
                    }

                    if (m_szCurrentTrack == szDeleteTrackName && m_fsCurrentTrack != null)
                    {
                        UnloadCurrentAudioTrack();
                        m_fsCurrentTrack.Close();
                        Play = false;
                        Stop = true;
                    }

                    m_lstAudioTracks.Remove(szDeleteTrackName);
                    File.Delete(App.AudioTracksPath + szDeleteTrackName);

                    // Recomputed after the removal, so deleting down to one track disables further
                    // deletes.
                    if (m_lstAudioTracks.Count <= 1)
                    {
                        m_bCanDelete = false;
                    }

                    this.Dispatcher.BeginInvoke
                    (
                        new Action
                        (
                            () =>
                            {
                                scrlCassetteLibrary.RemoveCassette(m_rightClickedCassette, true);
                                // Keeps at least five cassettes in the library, matching the
                                // start-up padding.
                                if (scrlCassetteLibrary.CassetteList.Count < 5)
                                {
                                    scrlCassetteLibrary.InsertCassette(new CassetteCase("", DateTime.MinValue), 0, true);
                                }
                            }
                        )
                    );
                }
            }
        }

        /// <summary>
        /// This and the other library commands below are queued on the dispatcher, so they run
        /// after the menu click handler returns.
        /// </summary>
        private void menuJumpTop_Click(object sender, RoutedEventArgs e)
        {
            this.Dispatcher.BeginInvoke
            (
                new Action
                (
                    () =>
                    {
                        scrlCassetteLibrary.JumpToTop();
                    }
                )
            );
        }

        private void menuJumpBottom_Click(object sender, RoutedEventArgs e)
        {
            this.Dispatcher.BeginInvoke
            (
                new Action
                (
                    () =>
                    {
                        scrlCassetteLibrary.JumpToBottom();
                    }
                )
            );
        }

        private void menuSortZBottom_Click(object sender, RoutedEventArgs e)
        {
            this.Dispatcher.BeginInvoke
            (
                new Action
                (
                    () =>
                    {
                        scrlCassetteLibrary.SortListZBottom(true);
                    }
                )
            );
        }

        private void menuSortABottom_Click(object sender, RoutedEventArgs e)
        {
            this.Dispatcher.BeginInvoke
            (
                new Action
                (
                    () =>
                    {
                        scrlCassetteLibrary.SortListABottom(true);
                    }
                )
            );
        }

        private void menuSortOldestBottom_Click(object sender, RoutedEventArgs e)
        {
            this.Dispatcher.BeginInvoke
            (
                new Action
                (
                    () =>
                    {
                        scrlCassetteLibrary.SortListDateImportedOldestBottom(true);
                    }
                )
            );
        }

        private void menuSortNewestBottom_Click(object sender, RoutedEventArgs e)
        {
            this.Dispatcher.BeginInvoke
            (
                new Action
                (
                    () =>
                    {
                        scrlCassetteLibrary.SortListDateImportedNewestBottom(true);
                    }
                )
            );
        }

        /// <summary>
        /// Only constructs the search window and keeps no reference to it.
        /// </summary>
        private void menuSearch_Click(object sender, RoutedEventArgs e)
        {
            SearchAudioTracksWindow wndw = new SearchAudioTracksWindow();
        }
        #endregion

        /// <summary>
        /// Shows the pressed import image; the release swaps it back and opens the file picker.
        /// </summary>
        private void imgImportAudio_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            imgImportAudio.Source = m_imgbrImportButtonDown.ImageSource;
        }
        
        /// <summary>
        /// Copies the chosen audio files into the tracks folder and adds a cassette for each. Files
        /// with other extensions, and names already in the folder, are skipped and reported after
        /// the loop with one message per file. Each copy reads the whole source into memory, writes
        /// a new file byte by byte and queues the library update; the name goes into the track list
        /// in upper case and m_bCanDelete is recomputed.
        /// </summary>
        private void imgImportAudio_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            imgImportAudio.Source = m_imgbrImportButtonUp.ImageSource;

            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = "Audio Files (*.mp3, *.wma, *.m4a)|*.mp3;*.wma;*.m4a;";
            dlg.Multiselect = true;

            if (dlg.ShowDialog() == true)
            {
                try
                {
                    IEnumerable<FileInfo> files = dlg.Files;
                    List<string> lstUnsupportedFormats = new List<string>();
                    List<string> lstAlreadyExists = new List<string>();
                    foreach (FileInfo fi in files)
                    {
                        // The extension is compared in upper case, so .Mp3 and .mp3 both pass.
                        if (!(fi.Extension.ToUpper() == ".MP3" || fi.Extension.ToUpper() == ".WMA" || fi.Extension.ToUpper() == ".M4A")) //This needs to be prevented otherwise we can end up with a crash
                        {
                            lstUnsupportedFormats.Add(fi.Name);
                            continue;
                        }

                        // Declared inside the loop, so each queued lambda captures its own file
                        // name.
                        string szThisTrackName = fi.Name;
                        string szFullPath = App.AudioTracksPath + szThisTrackName;
                        if(File.Exists(szFullPath)) //Needed as overwriting files is not very user friendly, and doesn't remove the CassetteCase
                        {
                            lstAlreadyExists.Add(szThisTrackName);
                            continue;
                        }

                        // The buffer is sized to the whole file, so the entire source sits in
                        // memory before the copy is written.
                        FileStream source = fi.OpenRead();
                        byte[] buffer = new byte[source.Length];
                        source.Read(buffer, 0, (int)source.Length);

                        FileStream destination = new FileStream(szFullPath, FileMode.Create);
                        for (int i = 0; i < buffer.Length; i++)
                        {
                            destination.WriteByte(buffer[i]);
                        }
                        destination.Close();

                        this.Dispatcher.BeginInvoke
                        (
                            new Action
                            (
                                () =>
                                {
                                    // Replaces the first blank padding cassette, so the library
                                    // does not grow while blanks remain. Here a cassette counts as
                                    // blank when its name is empty and its CassetteStyle is not
                                    // -1.
                                    if(scrlCassetteLibrary.CurrentBlanksCount > 0)
                                    {
                                        int nIndexOfFirstBlank = -1;
                                        for(int n = 0; n < scrlCassetteLibrary.CassetteList.Count; n++)
                                        {
                                            if(scrlCassetteLibrary.CassetteList[n].TrackName == "" && scrlCassetteLibrary.CassetteList[n].CassetteStyle != -1)
                                            {
                                                nIndexOfFirstBlank = n;
                                                break;
                                            }
                                        }

                                        if (nIndexOfFirstBlank >= 0 && nIndexOfFirstBlank < scrlCassetteLibrary.CassetteList.Count)
                                        {
                                            scrlCassetteLibrary.RemoveCassette(nIndexOfFirstBlank, true);
                                        }
                                    }
                                    // Inserted at index 1, after the first cassette, as at
                                    // start-up; the displayed name is upper case while the file on
                                    // disk keeps its original name.
                                    scrlCassetteLibrary.InsertCassette(new CassetteCase(szThisTrackName.ToUpper(), DateTime.Now), 1, true);

                                    // With auto-arrange on, the new cassette is placed by
                                    // reapplying whichever sort ran last.
                                    if (GlobalSettingsData.Instance.AutoArrangeAudio == true)
                                    {
                                        scrlCassetteLibrary.RepeatLastSort();
                                    }
                                }
                            )
                        );
                        m_lstAudioTracks.Add(szThisTrackName.ToUpper());
                        m_bCanDelete = m_lstAudioTracks.Count > 1;
                    }

                    foreach (string szFormat in lstUnsupportedFormats)
                    {
                        MessageWindow msgw = new MessageWindow("The file format of \"" + szFormat + "\" is not supported and cannot be imported.\r\nSupported file formats are .mp3 .wma and .m4a", "File Format Not Supported", MessageBoxButton.OK);
                    }

                    foreach (string szCollision in lstAlreadyExists)
                    {
                        MessageWindow msgw = new MessageWindow("An audio track named \"" + szCollision + "\" is already present in your audio tracks library.", "Audio Track Already Exists", MessageBoxButton.OK);
                    }
                }
                catch (System.Security.SecurityException se)
                {
                    // A security exception is reported as a folder restriction, and any other
                    // exception gives a general error. Either way the loop stops at the failing
                    // file, files copied before it stay in the folder, and the skipped-file
                    // messages are not shown.
                    InsiderLogger.Log(se);

                    MessageWindow msgw = new MessageWindow("Files may only be imported from your 'Documents' folder", "", MessageBoxButton.OK);
                }
                catch (Exception ex)
                {
                    //We can end up here, if we read the file with no problem, but cannot copy it to the audio tracks directory.
                    //It does not matter what filetype these are, as we can still end up with an access denied error.
                    InsiderLogger.Log(ex);

                    MessageWindow msgw = new MessageWindow("An error occurred whilst importing the track(s)", "Error Importing Tracks", MessageBoxButton.OK);
                }
            }
        }
        #endregion
        #region Volume/Speed Control Event Handlers
        private void imgVolume_MouseWheel(object sender, MouseWheelEventArgs e)
        {
        }
        
        /// <summary>
        /// Records where the drag starts and enters volume-drag mode; LayoutRoot_MouseMove applies
        /// the movement.
        /// </summary>
        private void imgVolume_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MouseStartPosVolume = e.GetPosition(null);

            ChangingVolume = true;
        }
        #endregion
        #region Button Event Handlers
        private void imgPauseAudio_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Pauses only when allowed, so clicks on a stopped or already paused track are
            // ignored.
            if (CanPause == true)
            {
                Pause = true;
            }
        }

        private void imgPlayAudio_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (CanPlay == true)
            {
                Play = true;
            }
        }

        /// <summary>
        /// Toggles looping without touching current playback; it takes effect at the next end of
        /// track or out point.
        /// </summary>
        private void imgRepeat_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Repeat = !Repeat;
        }
        
        /// <summary>
        /// Ejects on press; the release handler restores the button image whether or not an eject
        /// happened.
        /// </summary>
        private void imgEject_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (CanEject)
            {
                imgEject.Source = m_imgbrEjectButtonDown.ImageSource;
                this.Eject();
            }
        }

        /// <summary>
        /// Public entry for ejecting; it does the same as unloading the current track.
        /// </summary>
        public void Eject()
        {
            UnloadCurrentAudioTrack();
        }
        
        private void imgEject_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            imgEject.Source = m_imgbrEjectButtonUp.ImageSource;
        }
        
        /// <summary>
        /// Shows the pressed image only when a stop is possible; the release always restores it.
        /// </summary>
        private void imgStopAudio_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (CanStop == true)
            {
                imgStopAudio.Source = m_imgbrStopButtonDown.ImageSource;
            }
        }

        private void imgStopAudio_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            imgStopAudio.Source = m_imgbrStopButtonUp.ImageSource;
            
            if (CanStop == true)
            {
                Stop = true;
            }
        }
        #endregion

        /// <summary>
        /// Remembers the right-clicked cassette for the delete item and opens the shared menu. The
        /// delete entry and its separator are hidden when the cassette has no track name.
        /// </summary>
        private void scrlCassetteLibrary_ItemRightClicked(object sender, EventArgs e)
        {
            CassetteCase clickedCassette = sender as CassetteCase;
            if (clickedCassette != null)
            {
                m_rightClickedCassette = clickedCassette;
                if (clickedCassette.TrackName == "")
                {
                    m_deleteSeparator.Visibility = Visibility.Collapsed;
                    m_menuDelete.Visibility = Visibility.Collapsed;
                }
                else
                {
                    m_deleteSeparator.Visibility = Visibility.Visible;
                    m_menuDelete.Visibility = Visibility.Visible;
                }
                m_ctxtTracks.IsOpen = true;
            }
        }

        /// <summary>
        /// Loads a track when a named, non-blank cassette is double-clicked. The old highlight is
        /// cleared and the new one set before loading, because LoadAudioTrack reads
        /// m_SelectedCassette. Double-clicking the loaded track only re-highlights it and does not
        /// reload.
        /// </summary>
        private void scrlCassetteLibrary_ItemDoubleClicked(object sender, EventArgs e)
        {
            CassetteCase clickedCassette = sender as CassetteCase;

            if (clickedCassette != null)
            {
                if (!clickedCassette.IsBlank && clickedCassette.TrackName != "")
                {
                    if (m_SelectedCassette != null)
                    {
                        m_SelectedCassette.ShowHighlight = false;
                    }

                    m_SelectedCassette = clickedCassette;
                    m_SelectedCassette.ShowHighlight = true;

                    if (m_SelectedCassette.TrackName != m_szCurrentTrack)
                    {
                        this.LoadAudioTrack(m_SelectedCassette.TrackName, m_SelectedCassette.FontColour);
                    }
                }
            }
        }

        /// <summary>
        /// Toggles the in point at the seek position, rounded to whole milliseconds. Clicking again
        /// without moving clears it; otherwise it becomes the new in point, and an out point at or
        /// before it is cleared. With out at 20 s, a new in at 25 s clears the out point; with no
        /// out point, MaxValue keeps that test false.
        /// </summary>
        private void lblInPoint_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            TimeSpan tsSeekPosition = new TimeSpan(0, 0, 0, 0, Convert.ToInt32(this.sldSeek.Value));
            if (InPoint == tsSeekPosition) //Turn off
            {
                sldInPoint.Visibility = Visibility.Collapsed;
                InPoint = TimeSpan.MinValue;
                lblInPoint.Foreground = m_brWhite;
            }
            else //Turn on
            {
                InPoint = tsSeekPosition;
                lblInPoint.Foreground = m_brInPointActive;
                
                if (InPoint >= OutPoint) //We've changed In so it's no longer preceding the Out Point
                {
                    OutPoint = TimeSpan.MaxValue;
                    sldOutPoint.Visibility = Visibility.Collapsed;
                    lblOutPoint.Foreground = m_brWhite;
                }
            }
        }

        /// <summary>
        /// Toggles the out point the same way but only accepts a position after the in point; with
        /// no in point, MinValue lets any position through. A click at or before the in point does
        /// nothing.
        /// </summary>
        private void lblOutPoint_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            TimeSpan tsSeekPosition = new TimeSpan(0, 0, 0, 0, Convert.ToInt32(this.sldSeek.Value));
            if (OutPoint == tsSeekPosition) //Turn off
            {
                sldOutPoint.Visibility = Visibility.Collapsed;
                OutPoint = TimeSpan.MaxValue;
                lblOutPoint.Foreground = m_brWhite;
            }
            else //Turn on
            {
                if (tsSeekPosition > InPoint)
                {
                    OutPoint = tsSeekPosition;
                    lblOutPoint.Foreground = m_brOutPointActive;
                }
            }
        }

        /// <summary>
        /// During a scrub the label previews the slider time; the (int) cast truncates, so the
        /// preview can sit a millisecond below the rounded value applied on release.
        /// </summary>
        private void sldSeek_MouseMove(object sender, MouseEventArgs e)
        {
            if (m_bAudioScrubbing)
            {
                TimeSpan tsSeekPosition = new TimeSpan(0, 0, 0, 0, (int)this.sldSeek.Value);
                lblPosition.Content = tsSeekPosition.Hours.ToString("00") + ":" + tsSeekPosition.Minutes.ToString("00") + ":" + tsSeekPosition.Seconds.ToString("00");
            }
        }

        /// <summary>
        /// Records where the drag starts and enters speed-drag mode; LayoutRoot_MouseMove applies
        /// the movement.
        /// </summary>
        private void imgSpeed_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MouseStartPosSpeed = e.GetPosition(null);

            ChangingSpeed = true;
        }

        private void imgSpeed_MouseWheel(object sender, MouseWheelEventArgs e)
        {
        }

        /// <summary>
        /// Hovering opens the volume tooltip unless a speed drag is running.
        /// </summary>
        private void imgVolume_MouseEnter(object sender, MouseEventArgs e)
        {
            if(!ChangingSpeed)
            {
                volumeTooltip.IsOpen = true;
            }
        }

        /// <summary>
        /// Keeps the tooltip open while a volume drag continues outside the knob.
        /// </summary>
        private void imgVolume_MouseLeave(object sender, MouseEventArgs e)
        {
            if(!ChangingVolume)
            {
                volumeTooltip.IsOpen = false;
            }
        }

        /// <summary>
        /// Hovering opens the speed tooltip unless a volume drag is running.
        /// </summary>
        private void imgSpeed_MouseEnter(object sender, MouseEventArgs e)
        {
            if (!ChangingVolume)
            {
                speedTooltip.IsOpen = true;
            }
        }

        private void imgSpeed_MouseLeave(object sender, MouseEventArgs e)
        {
            if (!ChangingSpeed)
            {
                speedTooltip.IsOpen = false;
            }
        }

        /// <summary>
        /// Resets speed to the constructor default of 100, shown as x1.00.
        /// </summary>
        private void menuSpeed_Click(object sender, RoutedEventArgs e)
        {
            Speed = 100;
        }

        /// <summary>
        /// Resets volume to the constructor default of 50.
        /// </summary>
        private void menuVolume_Click(object sender, RoutedEventArgs e)
        {
            Volume = 50;
        }

        /// <summary>
        /// Turns mouse travel into a volume or speed change while a drag is active. Each pixel
        /// upwards adds 4, or 1 with Shift held, and each pixel rightwards adds 1. Moving 5 px up
        /// and 2 px right adds 5*4 + 2 = 22, taking volume from 50 to 72, or 7 with Shift. The
        /// setter clamps the result, and the start point moves to the current position so the next
        /// move counts only new travel.
        /// </summary>
        private void LayoutRoot_MouseMove(object sender, MouseEventArgs e)
        {
            if (ChangingVolume)
            {
                ModifierKeys modifiers = Keyboard.Modifiers;
                int nFineControlScaleForKeyboard = 4;
                if((modifiers & ModifierKeys.Shift) != 0)
                {
                    nFineControlScaleForKeyboard = 1;
                }

                Point MousePositionNow = e.GetPosition(null);

                int nVolumeChange = Convert.ToInt32((MouseStartPosVolume.Y - MousePositionNow.Y) * nFineControlScaleForKeyboard); //Upwards (decreasing Y in screen coords) is positive
                    nVolumeChange = nVolumeChange + Convert.ToInt32((MousePositionNow.X - MouseStartPosVolume.X)); //Rightwards (increasing X in screen coords) is positive
                
                    Volume += nVolumeChange;
                MouseStartPosVolume = MousePositionNow;
            }
            else if (ChangingSpeed)
            {
                ModifierKeys modifiers = Keyboard.Modifiers;
                int nFineControlScaleForKeyboard = 4;
                if ((modifiers & ModifierKeys.Shift) != 0)
                {
                    nFineControlScaleForKeyboard = 1;
                }

                Point MousePositionNow = e.GetPosition(null);
                
                int nSpeedChange = Convert.ToInt32((MouseStartPosSpeed.Y - MousePositionNow.Y) * nFineControlScaleForKeyboard); //Upwards (decreasing Y in screen coords) is positive
                nSpeedChange = nSpeedChange + Convert.ToInt32((MousePositionNow.X - MouseStartPosSpeed.X)); //Rightwards (increasing X in screen coords) is positive
                
                Speed += nSpeedChange;
                MouseStartPosSpeed = MousePositionNow;
            }
        }

        /// <summary>
        /// Ends whichever drag was running by clearing both flags, which releases mouse capture and
        /// closes the tooltips.
        /// </summary>
        private void LayoutRoot_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ChangingVolume = false;

            ChangingSpeed = false;
        }
    }
}
