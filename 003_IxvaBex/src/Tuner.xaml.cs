/*
 * Shows the amp's tuner reading as a note name, a sliding cent marker, one of ten band highlights
 * and a red or green tuning bar. Readings come from AmpConnection's TunerMessageReceived event or
 * from the numCents and cmbClosestNote controls, and all of them pass through the ClosestNote and
 * CentsAway setters. Cents run from 0 to 99 with 50 as dead on. CentsAway clamps the value and
 * flips the private IsInTune flag, which swaps the bar image and hides the marker and highlights
 * while in tune. Out of tune, SetCentIndicatorPosition moves the marker and ShowCorrectHighlight
 * lights the band holding the value.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using IxvaBex.USB;
using IxvaBex.Amp;
using FenvaVo;

namespace IxvaBex
{
    public partial class Tuner : UserControl
    {
        /// <summary>
        /// Cents use a 0 to 99 scale where 50 is on pitch. Values below 50 map to the minus
        /// highlights and values above 50 to the plus highlights.
        /// </summary>
        private const int MIN_TOTAL_CENTS = 0;
        private const int MAX_TOTAL_CENTS = 99;
        /// <summary>
        /// Half-width of the in-tune window around 50: with 4, any value from 46 to 54 counts as in
        /// tune.
        /// </summary>
        private const int IN_TUNE_CENTS_THRESHOLD = 4;

        /// <summary>
        /// These backing fields change only through the setters below, which compare before acting,
        /// so repeated identical readings do nothing.
        /// </summary>
        private Amp.enClosestNotes m_enClosestNote;
        private int m_nCentsAway;
        private bool m_bIsInTune;

        /// <summary>
        /// Loaded once in the constructor; IsInTune switches imgTuningBar between these two
        /// sources.
        /// </summary>
        private ImageSource imgSrcTuningBarOutOfTune = null;
        private ImageSource imgSrcTuningBarInTune = null;

        #region Properties

        /// <summary>
        /// The closest note that the amp has detected on its tuner
        /// </summary>
        public Amp.enClosestNotes ClosestNote
        {
            get { return m_enClosestNote; }
            set
            {
                // Only a change of note redraws; the same note arriving again leaves the text,
                // marker and highlight untouched.
                if (value != m_enClosestNote)
                {
                    m_enClosestNote = value;
                    switch (m_enClosestNote)
                    {
                        case Amp.enClosestNotes.A:
                            txtClosestNote.Text = "A";
                            imgCentMarker.Visibility = Visibility.Visible;
                            // The highlight uses the previously stored CentsAway, because a new
                            // message sets the note before its cents.
                            ShowCorrectHighlight(this.CentsAway);
                            break;

                        // A_SHARP and D_SHARP are shown with flat names (B flat, E flat), while
                        // the other accidentals keep their sharp names.
                        case Amp.enClosestNotes.A_SHARP:
                            // U+266D - Black Flat sign
                            txtClosestNote.Text = "B" + char.ConvertFromUtf32(0x266D);
                            imgCentMarker.Visibility = Visibility.Visible;
                            ShowCorrectHighlight(this.CentsAway);
                            break;

                        case Amp.enClosestNotes.B:
                            txtClosestNote.Text = "B";
                            imgCentMarker.Visibility = Visibility.Visible;
                            ShowCorrectHighlight(this.CentsAway);
                            break;

                        case Amp.enClosestNotes.C:
                            txtClosestNote.Text = "C";
                            imgCentMarker.Visibility = Visibility.Visible;
                            ShowCorrectHighlight(this.CentsAway);
                            break;

                        case Amp.enClosestNotes.C_SHARP:
                            // U+266F - Black Sharp sign
                            txtClosestNote.Text = "C" + char.ConvertFromUtf32(0x266F);
                            imgCentMarker.Visibility = Visibility.Visible;
                            ShowCorrectHighlight(this.CentsAway);
                            break;

                        case Amp.enClosestNotes.D:
                            txtClosestNote.Text = "D";
                            imgCentMarker.Visibility = Visibility.Visible;
                            ShowCorrectHighlight(this.CentsAway);
                            break;

                        case Amp.enClosestNotes.D_SHARP:
                            // U+266D - Black Flat sign
                            txtClosestNote.Text = "E" + char.ConvertFromUtf32(0x266D);
                            imgCentMarker.Visibility = Visibility.Visible;
                            ShowCorrectHighlight(this.CentsAway);
                            break;

                        case Amp.enClosestNotes.E:
                            txtClosestNote.Text = "E";
                            imgCentMarker.Visibility = Visibility.Visible;
                            ShowCorrectHighlight(this.CentsAway);
                            break;

                        case Amp.enClosestNotes.F:
                            txtClosestNote.Text = "F";
                            imgCentMarker.Visibility = Visibility.Visible;
                            ShowCorrectHighlight(this.CentsAway);
                            break;

                        case Amp.enClosestNotes.F_SHARP:
                            // U+266F - Black Sharp sign
                            txtClosestNote.Text = "F" + char.ConvertFromUtf32(0x266F);
                            imgCentMarker.Visibility = Visibility.Visible;
                            ShowCorrectHighlight(this.CentsAway);
                            break;

                        case Amp.enClosestNotes.G:
                            txtClosestNote.Text = "G";
                            imgCentMarker.Visibility = Visibility.Visible;
                            ShowCorrectHighlight(this.CentsAway);
                            break;

                        case Amp.enClosestNotes.G_SHARP:
                            // U+266F - Black Sharp sign
                            txtClosestNote.Text = "G" + char.ConvertFromUtf32(0x266F);
                            imgCentMarker.Visibility = Visibility.Visible;
                            ShowCorrectHighlight(this.CentsAway);
                            break;

                        // NO_NOTE blanks the name and removes the marker and highlights; CentsAway
                        // then ignores input until a real note is set.
                        case Amp.enClosestNotes.NO_NOTE:
                            txtClosestNote.Text = "";
                            imgCentMarker.Visibility = Visibility.Collapsed;
                            HideAllHighlights();
                            break;
                    }

                    // While in tune, the green bar stands alone without marker or highlight.
                    if (this.IsInTune)
                    {
                        imgCentMarker.Visibility = Visibility.Collapsed;
                        HideAllHighlights();
                    }
                }
            }
        }

        /// <summary>
        /// The number of cents the note the amp is tuned to is off
        /// </summary>
        /// Note: Value should be between 0 and 99
        public int CentsAway
        {
            get { return m_nCentsAway; }
            set
            {
                // If no note is shown, ignore the cents value
                if (ClosestNote == Amp.enClosestNotes.NO_NOTE)
                    return;

                // The comparison uses the raw value, so an out-of-range value such as 150 still
                // passes when the stored value is 99, and is then clamped back to 99.
                if (value != m_nCentsAway)
                {
                    if (value > MAX_TOTAL_CENTS)
                    {
                        m_nCentsAway = MAX_TOTAL_CENTS;
                    }
                    else if (value < MIN_TOTAL_CENTS)
                    {
                        m_nCentsAway = MIN_TOTAL_CENTS;
                    }
                    else
                    {
                        m_nCentsAway = value;
                    }

                    // With a threshold of 4 this window is 46 to 54. Entering it only flips
                    // IsInTune, and the marker keeps its last position because it is hidden
                    // anyway. Example: 52 is in tune, while 56 moves the marker and lights the +10
                    // band.
                    if (m_nCentsAway >= (50 - IN_TUNE_CENTS_THRESHOLD) && m_nCentsAway <= (50 + IN_TUNE_CENTS_THRESHOLD))
                        this.IsInTune = true;
                    else
                    {
                        this.IsInTune = false;
                        SetCentIndicatorPosition(m_nCentsAway);
                        ShowCorrectHighlight(m_nCentsAway);
                    }
                }
            }
        }

        /// <summary>
        /// Private flag driven only by CentsAway. It acts only on a change, so the bar image is
        /// swapped once each time a reading crosses the in-tune window.
        /// </summary>
        private bool IsInTune
        {
            get { return m_bIsInTune; }
            set
            {
                if (value != m_bIsInTune)
                {
                    m_bIsInTune = value;
                    if (m_bIsInTune)
                    {
                        imgCentMarker.Visibility = Visibility.Collapsed;
                        imgTuningBar.Source = this.imgSrcTuningBarInTune;
                        HideAllHighlights();
                    }
                    else
                    {
                        // Leaving the in-tune state shows the marker again; CentsAway positions it
                        // and picks the highlight straight after.
                        imgCentMarker.Visibility = Visibility.Visible;
                        imgTuningBar.Source = this.imgSrcTuningBarOutOfTune;
                    }
                }
            }
        }

        #endregion

        public Tuner()
        {
            InitializeComponent();
            
            // Load the two tuning bar images so they can be used to alter the tuning bar state
            this.imgSrcTuningBarOutOfTune = new BitmapImage(new Uri(@"/IxvaBex;component/Images/Tuner/Tuner_RedbarV2.png", UriKind.RelativeOrAbsolute));
            this.imgSrcTuningBarInTune = new BitmapImage(new Uri(@"/IxvaBex;component/Images/Tuner/Tuner_GreenbarV2.png", UriKind.RelativeOrAbsolute));
            // Goes through the setter, which updates the display only if NO_NOTE differs from the
            // field's default enum value.
            this.ClosestNote = enClosestNotes.NO_NOTE;

            // Every tuner message from the shared AmpConnection reaches this control through this
            // handler.
            AmpConnection.Instance.TunerMessageReceived += this.AmpConnection_TunerMessageReceived;
        }

        #region Tuner Helper Functions
        /// <summary>
        /// Collapses all ten band highlights. ShowCorrectHighlight calls this before showing its
        /// one band, so at most one band is ever visible.
        /// </summary>
        private void HideAllHighlights()
        {
            imgMinus50Highlight.Visibility = Visibility.Collapsed;
            imgMinus40Highlight.Visibility = Visibility.Collapsed;
            imgMinus30Highlight.Visibility = Visibility.Collapsed;
            imgMinus20Highlight.Visibility = Visibility.Collapsed; ;
            imgMinus10Highlight.Visibility = Visibility.Collapsed; ;
            imgPlus10Highlight.Visibility = Visibility.Collapsed;
            imgPlus20Highlight.Visibility = Visibility.Collapsed;
            imgPlus30Highlight.Visibility = Visibility.Collapsed;
            imgPlus40Highlight.Visibility = Visibility.Collapsed;
            imgPlus50Highlight.Visibility = Visibility.Collapsed; 
        }

        private void ShowCorrectHighlight(int nCents)
        {
            // Bands from the top: 95-99 is +50, 85-94 +40, 75-84 +30, 65-74 +20, 55-64 +10, 34-54
            // -10, 24-33 -20, 14-23 -30, 4-13 -40 and 0-3 -50. Values from 46 to 54 land in the
            // -10 band, but the in-tune path hides highlights there. A negative value matches no
            // branch and leaves the current highlight as it is.
            if (nCents >= 95)
            {
                HideAllHighlights();
                imgPlus50Highlight.Visibility = Visibility.Visible;
            }
            else if (nCents >= 85)
            {
                HideAllHighlights();
                imgPlus40Highlight.Visibility = Visibility.Visible;
            }
            else if (nCents >= 75)
            {
                HideAllHighlights();
                imgPlus30Highlight.Visibility = Visibility.Visible;
            }
            else if (nCents >= 65)
            {
                HideAllHighlights();
                imgPlus20Highlight.Visibility = Visibility.Visible;
            }
            else if (nCents > 50 + IN_TUNE_CENTS_THRESHOLD)
            {
                HideAllHighlights();
                imgPlus10Highlight.Visibility = Visibility.Visible;
            }
            else if (nCents >= 34)
            {
                HideAllHighlights();
                imgMinus10Highlight.Visibility = Visibility.Visible;
            }
            else if (nCents >= 24)
            {
                HideAllHighlights();
                imgMinus20Highlight.Visibility = Visibility.Visible;
            }
            else if (nCents >= 14)
            {
                HideAllHighlights();
                imgMinus30Highlight.Visibility = Visibility.Visible;
            }
            else if (nCents >= 4)
            {
                HideAllHighlights();
                imgMinus40Highlight.Visibility = Visibility.Visible;
            }
            else if (nCents >= 0)
            {
                HideAllHighlights();
                imgMinus50Highlight.Visibility = Visibility.Visible;
            }
        }

        private void SetCentIndicatorPosition(int nCents)
        {
            int nExtraOffset = 0;
            // The left margin is six pixels per cent, plus 28 for values above 50: 30 gives 180,
            // and 60 gives 360 + 28 = 388.
            if (nCents > 50) nExtraOffset = 28;          // Added to compensate for gap in tuner layout

            // Only the left margin changes; top, right and bottom are copied from the current
            // margin.
            imgCentMarker.Margin = new Thickness((nCents * 6) + nExtraOffset, imgCentMarker.Margin.Top, imgCentMarker.Margin.Right, imgCentMarker.Margin.Bottom);
        }    
        #endregion

        #region Event Handlers
        private void numCents_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // ValueChanged can fire while InitializeComponent is still building the tree, before
            // numCents is assigned, and the null check skips that early call.
            if (this.numCents != null)
            {
                this.CentsAway = Convert.ToInt32(e.NewValue);
            }
        }
        private void cmbClosestNote_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.cmbClosestNote != null)
            {
                // The combo box index is cast straight to the enum, so its items must be in the
                // same order as enClosestNotes.
                this.ClosestNote = (Amp.enClosestNotes)cmbClosestNote.SelectedIndex;
            }
        }
        #endregion

        #region AmpConnection Event Handlers
        private void AmpConnection_TunerMessageReceived(object sender, GenericEventArgs<Amp.TunerMessage> e)
        {
            Amp.TunerMessage tunerMsg = e.Value;

            // The event may be raised off the UI thread. BeginInvoke queues the update onto the
            // control's dispatcher without waiting for it.
            this.Dispatcher.BeginInvoke(() =>
            {
                // The note must be set before the cents. CentsAway ignores values while the note
                // is NO_NOTE, so the first reading after silence keeps its cents only because the
                // note is set first.
                this.ClosestNote = tunerMsg.ClosestNote;
                this.CentsAway = tunerMsg.CentsAway;
            });
        }    
        #endregion

    }
}
