/*
 * A metronome control. The UI thread edits tempo, beats per bar, tone, volume and mute, while a
 * BackgroundWorker loop polls the clock and plays a sound each time one beat interval has passed.
 * The Tempo setter clamps the value, mirrors it into numBPM and derives m_tsTargetTickTime, which
 * the worker reads on every pass. numBPM's change handler in turn feeds Tempo and the LED flash
 * rate. Sounds are loaded only when the layout loads, so tone selection and playback depend on
 * LayoutRoot_Loaded having run first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using FenvaVo;
using Microsoft.Xna.Framework.Audio;
using FenvaVo.Utilities;
using IxvaBex.Utilities;

namespace IxvaBex
{
    public partial class Metronome : UserControl
    {
        #region Properties - Public

        public FenvaVo.Patch CurrentPatch
        {
            get { return m_currentPatch; }
            set { m_currentPatch = value; }
        }
        /// <summary>
        /// Clamps to MIN_TEMPO..MAX_TEMPO and, only when the value changes, updates numBPM and the
        /// beat interval in whole milliseconds. For example, 120 gives 60000 / 120 = 500 ms, and
        /// 270 gives 222 ms after integer division. Writing numBPM.Value re-enters
        /// numBPM_ValueChanged, which assigns the same value and stops at the equality check.
        /// </summary>
        public int Tempo
        {
            get { return m_nTempo; }
            private set
            {
                if (value != m_nTempo)
                {
                    if (value > MAX_TEMPO)
                        m_nTempo = MAX_TEMPO;
                    else if (value < MIN_TEMPO)
                        m_nTempo = MIN_TEMPO;
                    else m_nTempo = value;

                    numBPM.Value = m_nTempo;
                    m_tsTargetTickTime = new TimeSpan(0, 0, 0, 0, (60000 / m_nTempo));
                }
            }
        }
        /// <summary>
        /// Sets only the flag and the LED; starting or cancelling the worker is done by
        /// btnStartStop_MouseLeftButtonUp. Clearing it resets the beat counter to zero.
        /// </summary>
        public bool Running
        {
            get { return m_bRunning; }
            set
            {
                m_bRunning = value;
                if (m_bRunning)
                    ledbtnBPM.On = true;
                else
                {
                    ledbtnBPM.On = false;
                    m_nCurrentBeat = 0;
                }
            }
        }
        /// <summary>
        /// Clamped to 0..1, the range SoundEffectInstance.Volume accepts, and shown on the five-bar
        /// meter.
        /// </summary>
        public double Volume
        {
            get { return m_dVolume; }
            set
            {
                if(value > 1.0)
                    m_dVolume = 1.0;
                else if(value < 0.0)
                    m_dVolume = 0.0;
                else m_dVolume = value;

                SetVolumeImages(m_dVolume);
            }
        }
        /// <summary>
        /// Read by PlayTick on the worker thread. Muting silences the sound while the loop, the
        /// beat counter and the LED keep running.
        /// </summary>
        public bool Mute
        {
            get { return m_bMuted; }
            set { m_bMuted = value; }
        }

        #endregion

        #region Properties - Private

        private FenvaVo.Patch m_currentPatch = new FenvaVo.Patch();
        /// <summary>
        /// Starts at 60 so the constructor's Tempo = 120 passes the setter's equality check. An
        /// equal value would leave m_tsTargetTickTime at its zero default.
        /// </summary>
        private int m_nTempo = 60;
        private double m_dVolume = 1;

        /// <summary>
        /// cmbTone.SelectedIndex indexes this list directly, so its order must match the tone list
        /// bound in the constructor.
        /// </summary>
        private List<SoundEffect> m_lstMetronomeSounds = new List<SoundEffect>();
        /// <summary>
        /// Beats per bar, taken from numBeat; the tick on which m_nCurrentBeat has reached it is
        /// accented.
        /// </summary>
        private int m_nTargetBeat = 4;

        /// <summary>
        /// The moment the last tick fired, in DateTime ticks (100 ns units).
        /// </summary>
        private long m_lLastTickTime = DateTime.UtcNow.Ticks;
        private const int MAX_TEMPO = 270;
        private const int MIN_TEMPO = 1;
        private const int THREAD_SLEEP_TIME_MS = 1;

        private bool m_bInitialised = false;
        private bool m_bRunning = false;
        private bool m_bMuted = false;

        /// <summary>
        /// Advanced by the worker; reset or primed by the UI thread.
        /// </summary>
        private int m_nCurrentBeat = 0;
        private DispatcherTimer m_tIncreaseTempo;
        /// <summary>
        /// Set once the repeat timer has fired, so the button release adds no further step.
        /// </summary>
        private bool m_bHoldingDownIncreaseTempo = false;
        private DispatcherTimer m_tDecreaseTempo;
        private bool m_bHoldingDownDecreaseTempo = false;
        private ImageSource m_imgSrcTempoDown;
        private ImageSource m_imgSrcTempoDownPressed;
        private ImageSource m_imgSrcTempoUp;
        private ImageSource m_imgSrcTempoUpPressed;

        /// <summary>
        /// Null until LayoutRoot_Loaded runs; cmbTone_SelectionChanged relies on that to ignore
        /// selections made before the sounds exist.
        /// </summary>
        private SoundEffect m_tickSound;
        private BackgroundWorker m_thTick;
        private TimeSpan m_tsTargetTickTime;

        #endregion

        public Metronome()
        {
            InitializeComponent();

            // TickThreadProc runs on this worker and stops by polling the cancellation flag.
            m_thTick = new BackgroundWorker();
            m_thTick.DoWork += new DoWorkEventHandler(TickThreadProc);
            m_thTick.WorkerSupportsCancellation = true;

            // Repeat timer for holding the tempo arrow: each 150 ms tick steps the tempo by one
            // while the button is down.
            m_tIncreaseTempo = new DispatcherTimer();
            m_tIncreaseTempo.Interval = new TimeSpan(0, 0, 0, 0, 150);
            m_tIncreaseTempo.Tick += new EventHandler(IncreaseTempo_Tick);

            m_tDecreaseTempo = new DispatcherTimer();
            m_tDecreaseTempo.Interval = new TimeSpan(0, 0, 0, 0, 150);
            m_tDecreaseTempo.Tick += new EventHandler(DecreaseTempo_Tick);

            var lstMetronomeTypes = Enumeration.GetDescriptionList<Patch.MetronomeTypes>(
                Patch.MetronomeTypes.FirstMetronome,
                Patch.MetronomeTypes.LastMetronome);
            cmbTone.ItemsSource = lstMetronomeTypes;
            // m_tickSound is still null here, so the selection handler does nothing and
            // LayoutRoot_Loaded later picks sound 0.
            cmbTone.SelectedIndex = 0;

            m_imgSrcTempoDown = new BitmapImage(new Uri("/IxvaBex;component/Images/MetronomeTempoDown.png", UriKind.RelativeOrAbsolute));
            m_imgSrcTempoDownPressed = new BitmapImage(new Uri("/IxvaBex;component/Images/MetronomeTempoDownPressed.png", UriKind.RelativeOrAbsolute));
            m_imgSrcTempoUp = new BitmapImage(new Uri("/IxvaBex;component/Images/MetronomeTempoUp.png", UriKind.RelativeOrAbsolute));
            m_imgSrcTempoUpPressed = new BitmapImage(new Uri("/IxvaBex;component/Images/MetronomeTempoUpPressed.png", UriKind.RelativeOrAbsolute));

            // Bounds are set before Tempo so that 120 is within range when it is written into
            // numBPM.
            numBPM.Minimum = MIN_TEMPO;
            numBPM.Maximum = MAX_TEMPO;
            // Through numBPM_ValueChanged this also sets the LED flash rate to 500 ms, matching
            // the 500 ms tick interval.
            Tempo = 120;

            m_nTargetBeat = (int)numBeat.Value;

            // Goes through the setter so the volume bars are painted to match.
            Volume = 1;

            btnStartStop.WhatsThisContent = "Starts and stops the metronome.";
            ledbtnBPM.WhatsThisContent = "The Tap button is used to set the tempo of the metronome. The time between each press of the Tap button defines the tempo set. Once set, the Tap LED will flash in time with the tempo.";
            btnMute.WhatsThisContent = "Mutes the metronome sound whilst the Tap LED remains active. This allows you to keep time using only the flashing LED.";

            m_bInitialised = true;
        }

        /// <summary>
        /// Lights each bar whose threshold the volume reaches and dims the rest. For example, 0.5
        /// lights the 20 and 40 bars, and anything below 0.2 leaves all five dim.
        /// </summary>
        private void SetVolumeImages(double dVolume)
        {
            SolidColorBrush brushOn = new SolidColorBrush(Color.FromArgb(255, 221, 223, 216));
            SolidColorBrush brushOff = new SolidColorBrush(Color.FromArgb(255, 88, 87, 87));
            if (dVolume >= 1.0)
            {
                rectVolume20.Fill = brushOn;
                rectVolume20.Stroke = brushOn;
                rectVolume40.Fill = brushOn;
                rectVolume40.Stroke = brushOn;
                rectVolume60.Fill = brushOn;
                rectVolume60.Stroke = brushOn;
                rectVolume80.Fill = brushOn;
                rectVolume80.Stroke = brushOn;
                rectVolume100.Fill = brushOn;
                rectVolume100.Stroke = brushOn;
            }
            else if (dVolume >= 0.8)
            {
                rectVolume20.Fill = brushOn;
                rectVolume20.Stroke = brushOn;
                rectVolume40.Fill = brushOn;
                rectVolume40.Stroke = brushOn;
                rectVolume60.Fill = brushOn;
                rectVolume60.Stroke = brushOn;
                rectVolume80.Fill = brushOn;
                rectVolume80.Stroke = brushOn;
                rectVolume100.Fill = brushOff;
                rectVolume100.Stroke = brushOff;
            }
            else if (dVolume >= 0.6)
            {
                rectVolume20.Fill = brushOn;
                rectVolume20.Stroke = brushOn;
                rectVolume40.Fill = brushOn;
                rectVolume40.Stroke = brushOn;
                rectVolume60.Fill = brushOn;
                rectVolume60.Stroke = brushOn;
                rectVolume80.Fill = brushOff;
                rectVolume80.Stroke = brushOff;
                rectVolume100.Fill = brushOff;
                rectVolume100.Stroke = brushOff;
            }
            else if (dVolume >= 0.4)
            {
                rectVolume20.Fill = brushOn;
                rectVolume20.Stroke = brushOn;
                rectVolume40.Fill = brushOn;
                rectVolume40.Stroke = brushOn;
                rectVolume60.Fill = brushOff;
                rectVolume60.Stroke = brushOff;
                rectVolume80.Fill = brushOff;
                rectVolume80.Stroke = brushOff;
                rectVolume100.Fill = brushOff;
                rectVolume100.Stroke = brushOff;
            }
            else if (dVolume >= 0.2)
            {
                rectVolume20.Fill = brushOn;
                rectVolume20.Stroke = brushOn;
                rectVolume40.Fill = brushOff;
                rectVolume40.Stroke = brushOff;
                rectVolume60.Fill = brushOff;
                rectVolume60.Stroke = brushOff;
                rectVolume80.Fill = brushOff;
                rectVolume80.Stroke = brushOff;
                rectVolume100.Fill = brushOff;
                rectVolume100.Stroke = brushOff;
            }
            else
            {
                rectVolume20.Fill = brushOff;
                rectVolume20.Stroke = brushOff;
                rectVolume40.Fill = brushOff;
                rectVolume40.Stroke = brushOff;
                rectVolume60.Fill = brushOff;
                rectVolume60.Stroke = brushOff;
                rectVolume80.Fill = brushOff;
                rectVolume80.Stroke = brushOff;
                rectVolume100.Fill = brushOff;
                rectVolume100.Stroke = brushOff;
            }
        }
        #region Event Handlers

        /// <summary>
        /// Keeps numBPM, the LED flash period and Tempo in step. An out-of-range value is replaced
        /// by the current tempo, which raises this handler again with an accepted value.
        /// </summary>
        private void numBPM_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (numBPM != null)
            {
                if (numBPM.Value >= MIN_TEMPO && numBPM.Value <= MAX_TEMPO)
                {
                    // The spinner's double is truncated: 90.7 becomes 90 bpm, giving a flash
                    // period of 60000 / 90 = 666 ms.
                    int nBpm = (int)numBPM.Value;
                    ledbtnBPM.FlashRate = 60 * 1000 / nBpm;
                    Tempo = nBpm;
                }
                else
                {
                    numBPM.Value = Tempo;
                }
            }
        }

        private void numBeat_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The worker uses the new value at its next comparison, so no restart is needed.
            if (numBeat != null)
                m_nTargetBeat = (int)numBeat.Value;
        }

        private void LayoutRoot_Loaded(object sender, RoutedEventArgs e)
        {
            // Decodes the six tones from embedded WAV resources. List position is what cmbTone's
            // index selects, and the first entry becomes the default tone.
            m_lstMetronomeSounds.Add(SoundEffect.FromStream(Application.GetResourceStream(new Uri("/IxvaBex;component/Audio/Click.wav", UriKind.Relative)).Stream));
            m_lstMetronomeSounds.Add(SoundEffect.FromStream(Application.GetResourceStream(new Uri("/IxvaBex;component/Audio/Woodblock.wav", UriKind.Relative)).Stream));
            m_lstMetronomeSounds.Add(SoundEffect.FromStream(Application.GetResourceStream(new Uri("/IxvaBex;component/Audio/HiHat.wav", UriKind.Relative)).Stream));
            m_lstMetronomeSounds.Add(SoundEffect.FromStream(Application.GetResourceStream(new Uri("/IxvaBex;component/Audio/Snare.wav", UriKind.Relative)).Stream));
            m_lstMetronomeSounds.Add(SoundEffect.FromStream(Application.GetResourceStream(new Uri("/IxvaBex;component/Audio/Cowbell.wav", UriKind.Relative)).Stream));
            m_lstMetronomeSounds.Add(SoundEffect.FromStream(Application.GetResourceStream(new Uri("/IxvaBex;component/Audio/Kick.wav", UriKind.Relative)).Stream));
            m_tickSound = m_lstMetronomeSounds[0];
        }

        /// <summary>
        /// Polls until cancelled. With m_nTargetBeat 4 and the counter primed to 4, the first tick
        /// is accented, the counter resets to 0 and then becomes 1. The next three ticks are plain,
        /// and the counter reaches 4 again, giving one accent every four ticks.
        /// </summary>
        private void TickThreadProc(object sender, DoWorkEventArgs e)
        {
            while (!m_thTick.CancellationPending)
            {
                long dtNow = DateTime.UtcNow.Ticks;
                TimeSpan tsElapsed = new TimeSpan(dtNow - m_lLastTickTime);
                if (tsElapsed >= m_tsTargetTickTime)
                {
                    if (m_nCurrentBeat >= m_nTargetBeat)
                    {
                        m_nCurrentBeat = 0;
                        PlayTick(0.7);
                    }
                    else
                        PlayTick(0.0);
                    ++m_nCurrentBeat;

                    // The next interval counts from when this tick was detected, not from when it
                    // was due.
                    m_lLastTickTime = dtNow;
                }
                // The sleep sets the polling granularity, so a tick fires on the first pass after
                // its interval has elapsed.
                System.Threading.Thread.Sleep(THREAD_SLEEP_TIME_MS);
            }
        }

        /// <summary>
        /// Creates a fresh instance per tick so each sound plays on its own at the current volume.
        /// Pitch uses XNA's -1 to 1 octave range, so 0.7 raises the accent and 0.0 plays the sample
        /// unchanged.
        /// </summary>
        private void PlayTick(double dPitch)
        {
            if (!Mute)
            {
                SoundEffectInstance sei = m_tickSound.CreateInstance();
                sei.Volume = (float)Volume;
                sei.Pitch = (float)dPitch;
                sei.Play();
            }
        }

        private void ledbtnBPM_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Converts the LED's flash period in milliseconds back to bpm; for example, 400 ms
            // gives 150. The setter clamps the result.
            Tempo = 60 * 1000 / ledbtnBPM.FlashRate;
        }

        private void cmbTone_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Indexes past the list are ignored. The worker picks up the new sound on its next
            // tick.
            if (m_tickSound != null && cmbTone.SelectedIndex < m_lstMetronomeSounds.Count)
                m_tickSound = m_lstMetronomeSounds[cmbTone.SelectedIndex];
        }

        private void btnStartStop_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Running = !Running;
            if (Running)
            {
                // Priming the counter to the target makes the first tick the accent. Backdating
                // the last tick by one interval makes that tick play on the worker's first pass.
                m_nCurrentBeat = m_nTargetBeat;
                m_lLastTickTime = DateTime.UtcNow.Subtract(m_tsTargetTickTime).Ticks;
                // Stopping only requests cancellation; the loop exits after its current pass.
                m_thTick.RunWorkerAsync();
            }
            else
                m_thTick.CancelAsync();
        }

        private void btnMute_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Mute = !Mute;
        }

        private void rectVolume20_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Volume = 0.2;
        }

        private void rectVolume40_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Volume = 0.4;
        }

        private void rectVolume60_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Volume = 0.6;
        }

        private void rectVolume80_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Volume = 0.8;
        }

        private void rectVolume100_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Volume = 1.0;
        }

        private void imgIncreaseTempo_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            imgIncreaseTempo.Source = m_imgSrcTempoUpPressed;
            // Capture makes the release reach this handler even if the pointer has left the image,
            // so the timer gets stopped.
            imgIncreaseTempo.CaptureMouse();
            m_tIncreaseTempo.Start();
        }

        private void imgIncreaseTempo_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            imgIncreaseTempo.Source = m_imgSrcTempoUp;
            // A click released before the first 150 ms tick steps exactly once. A hold has already
            // stepped on every tick, so no extra step is added.
            if(!m_bHoldingDownIncreaseTempo)
                Tempo += 1;

            m_bHoldingDownIncreaseTempo = false;
            m_tIncreaseTempo.Stop();
            imgIncreaseTempo.ReleaseMouseCapture();
        }

        private void imgDecreaseTempo_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            imgDecreaseTempo.Source = m_imgSrcTempoDownPressed;
            imgDecreaseTempo.CaptureMouse();
            m_tDecreaseTempo.Start();
        }

        private void imgDecreaseTempo_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            imgDecreaseTempo.Source = m_imgSrcTempoDown;
            if(!m_bHoldingDownDecreaseTempo)
                Tempo -= 1;

            m_bHoldingDownDecreaseTempo = false;
            m_tDecreaseTempo.Stop();
            imgDecreaseTempo.ReleaseMouseCapture();
        }

        private void IncreaseTempo_Tick(object sender, EventArgs e)
        {
            m_bHoldingDownIncreaseTempo = true;
            // Holding for about one second steps six times; the setter stops the value at
            // MAX_TEMPO.
            ++Tempo;
        }

        private void DecreaseTempo_Tick(object sender, EventArgs e)
        {
            m_bHoldingDownDecreaseTempo = true;
            // Steps down on each tick; the setter stops the value at MIN_TEMPO.
            --Tempo;
        }
        #endregion
    }
}
