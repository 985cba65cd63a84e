/*
 * Shows one track as a cassette picture with its name on a label, or as an empty placeholder. The
 * two-argument constructor sets the track name and import date, chooses the cassette picture,
 * shifts the cassette sideways and picks the label colour, all from App.GetNextRandom results. The
 * parameterless constructor builds a blank case with no picture and a hidden label. The setters
 * write straight to XAML elements, so they only work after InitializeComponent has run.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace IxvaBex
{
    public partial class CassetteCase : UserControl
    {
        #region Track Cassette Properties
        public bool IsBlank { get; private set; }
        public SolidColorBrush FontColour { get; private set; }

        public DateTime DateTrackImported { get; set; }

        private string m_szTrackName = "TRACK NAME.MP3";
        public string TrackName
        {
            get { return m_szTrackName; }
            private set
            {
                m_szTrackName = value;
                // Both folder and extension are dropped before upper-casing, so "music/my
                // song.mp3" is displayed as "MY SONG", and an empty name gives an empty label.
                DisplayName = System.IO.Path.GetFileNameWithoutExtension(m_szTrackName).ToUpper();
            }
        }

        private string m_szDisplayName = "TRACK NAME";
        public string DisplayName
        {
            get { return m_szDisplayName; }
            private set
            {
                m_szDisplayName = value;
                // The label is refreshed only through this setter, so changing m_szDisplayName
                // directly would leave the text on screen stale.
                this.lblTrackName.Text = m_szDisplayName;
            }
        }

        private bool m_bShowHighlight = false;
        public bool ShowHighlight
        {
            get { return m_bShowHighlight; }
            set
            {
                m_bShowHighlight = value;

                if (m_bShowHighlight)
                    this.rectHighlight.Visibility = System.Windows.Visibility.Visible;
                else
                    this.rectHighlight.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        private int m_nCassetteStyle = 0;
        public int CassetteStyle
        {
            get { return m_nCassetteStyle; }
            private set
            {
                m_nCassetteStyle = value;
                ImageBrush brushBG = new ImageBrush();

                // The default branch covers 0 and any value outside -1..6, so all of these get the
                // first cassette picture. Each picture has its own label grid margin and size.
                switch (m_nCassetteStyle)
                {
                    case -1:
                        // Style -1 clears the picture but leaves gridLabel at whatever margin and
                        // size it already had.
                        brushBG.ImageSource = null;
                        break;
                    default:
                        brushBG.ImageSource = new BitmapImage(new Uri("/IxvaBex;component/Images/Cassettes/Cassette1_V2.png", UriKind.RelativeOrAbsolute));
                        this.gridLabel.Margin = new Thickness(117, 15, 35, 10);
                        this.gridLabel.Width = 191;
                        this.gridLabel.Height = 32;
                        break;
                    case 1:
                        brushBG.ImageSource = new BitmapImage(new Uri("/IxvaBex;component/Images/Cassettes/Cassette2_V2.png", UriKind.RelativeOrAbsolute));
                        this.gridLabel.Margin = new Thickness(160, 9, 31, 11);
                        this.gridLabel.Width = 156;
                        this.gridLabel.Height = 43;
                        break;
                    case 2:
                        brushBG.ImageSource = new BitmapImage(new Uri("/IxvaBex;component/Images/Cassettes/Cassette3_V2.png", UriKind.RelativeOrAbsolute));
                        this.gridLabel.Margin = new Thickness(37, 10, 114, 10);
                        this.gridLabel.Width = 195;
                        this.gridLabel.Height = 43;
                        break;
                    case 3:
                        brushBG.ImageSource = new BitmapImage(new Uri("/IxvaBex;component/Images/Cassettes/Cassette4_V2.png", UriKind.RelativeOrAbsolute));
                        this.gridLabel.Margin = new Thickness(139, 11, 35, 9);
                        this.gridLabel.Width = 172;
                        this.gridLabel.Height = 40;
                        break;
                    case 4:
                        brushBG.ImageSource = new BitmapImage(new Uri("/IxvaBex;component/Images/Cassettes/Cassette5_V2.png", UriKind.RelativeOrAbsolute));
                        this.gridLabel.Margin = new Thickness(39, 10, 89, 23);
                        this.gridLabel.Width = 218;
                        this.gridLabel.Height = 43;
                        break;
                    case 5:
                        brushBG.ImageSource = new BitmapImage(new Uri("/IxvaBex;component/Images/Cassettes/Cassette6_V2.png", UriKind.RelativeOrAbsolute));
                        this.gridLabel.Margin = new Thickness(143, 12, 30, 13);
                        this.gridLabel.Width = 170;
                        this.gridLabel.Height = 40;
                        break;
                    case 6:
                        brushBG.ImageSource = new BitmapImage(new Uri("/IxvaBex;component/Images/Cassettes/Cassette7_V2.png", UriKind.RelativeOrAbsolute));
                        this.gridLabel.Margin = new Thickness(140, 12, 43, 13);
                        this.gridLabel.Width = 147;
                        this.gridLabel.Height = 39;
                        break;
                }

                // A new brush is assigned on every set, including -1, so any earlier picture is
                // replaced.
                this.cassette.Background = brushBG;
            }
        }
        #endregion

        #region Constructors
        public CassetteCase(string szTrackName, DateTime tDateImported)
        {
            // The XAML elements must exist before TrackName and CassetteStyle are set, because
            // their setters write to lblTrackName, gridLabel and cassette.
            InitializeComponent();
            this.TrackName = szTrackName;
            this.DateTrackImported = tDateImported;

            // A case counts as blank only when the name is exactly the empty string.
            if (szTrackName == "")
                this.IsBlank = true;
            else
                this.IsBlank = false;

            // The value from App.GetNextRandom(7) goes to the CassetteStyle setter, which picks
            // the picture and label layout.
            this.CassetteStyle = App.GetNextRandom(7);
            // Only the left margin changes, by the value App.GetNextRandom(34) returns, so the
            // cassette moves right while its other margins stay as set in XAML.
            this.cassette.Margin = new Thickness(this.cassette.Margin.Left + App.GetNextRandom(34), this.cassette.Margin.Top, this.cassette.Margin.Right, this.cassette.Margin.Bottom);

            // A result of 1 gives black text, and any other result gives the dark blue ARGB(255,
            // 0, 0, 147).
            if(App.GetNextRandom(2) == 1)
                FontColour = new SolidColorBrush(Colors.Black);
            else
                FontColour = new SolidColorBrush(Color.FromArgb(255, 0, 0, 147));

            this.lblTrackName.Foreground = FontColour;
        }

        public CassetteCase()
        {
            InitializeComponent();
            // An empty name sets DisplayName to an empty string, and the label is then collapsed
            // anyway.
            this.TrackName = "";
            this.DateTrackImported = DateTime.MinValue;
            this.IsBlank = true;
            // Style -1 leaves the cassette without a background picture, and FontColour stays null
            // because no colour is chosen for a blank case.
            this.CassetteStyle = -1;

            this.lblTrackName.Visibility = System.Windows.Visibility.Collapsed;
        }
        #endregion
    }
}
