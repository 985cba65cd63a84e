/*
 * Shows one patch's amp voicing switches (bright, fat, hot bias and solid-state rectifier) as
 * image toggle buttons and lets the user flip them before saving them back into the patch. Each
 * property setter stores its flag and repaints its button with one of two shared brushes, down for
 * on and up for off; HotBias also swaps the valve picture. Assigning CurrentPatch pulls every
 * value from the patch through these setters, so the constructor must load the images before it
 * assigns the patch it was given. Clicks change only the control's own fields, and the Save button
 * copies the flags into the patch.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

using IxvaBex.USB;
using FenvaVo;

namespace IxvaBex
{
    public partial class BriansBench : UserControl
    {
        // Member Variables ///////////////////////////
        AmpConnection m_ampConnection = null;

        /// <summary>
        /// The patch being shown and edited: CurrentPatch's setter replaces it, and btnSave_Click
        /// writes the toggle flags back into it.
        /// </summary>
        Patch m_patchEditing = new Patch();
        private bool m_bBright = false;
        bool m_bFat = false;
        bool m_bHotBias = false;
        bool m_bSolidStateRectifier = false;
        /// <summary>
        /// These defaults hold only until the constructor assigns CurrentPatch, which overwrites
        /// them from the patch.
        /// </summary>
        Patch.TVPs m_enTVPSetting = Patch.TVPs.TVP_EL34;
        bool m_bTVPOn = false;
                
        /// <summary>
        /// Both brushes are shared by all four toggle buttons and are filled in by the constructor
        /// before CurrentPatch is set, because every toggle setter assigns one of them.
        /// </summary>
        ImageBrush imgbrToggleUp = new ImageBrush();
        ImageBrush imgbrToggleDown = new ImageBrush();
        
        /// <summary>
        /// Valve pictures that HotBias switches between; both are loaded in the constructor.
        /// </summary>
        ImageSource imgbrEL34Normal;
        ImageSource imgbrEL34Hot;

        // Properties /////////////////////////////////
        public Patch CurrentPatch
        {
            get { return m_patchEditing; }
            // Each value goes through its property rather than its field, so the buttons and the
            // valve image repaint to match the new patch.
            set
            {
                m_patchEditing = value;
                // The name label shows the patch name in capitals.
                lblSoundName.Content = m_patchEditing.PatchName.ToUpper();
                Bright = m_patchEditing.Bright;
                Fat = m_patchEditing.Fat;
                HotBias = m_patchEditing.HotBias;
                SolidStateRectifier = m_patchEditing.SolidStateRectifier;
                // TVPOn is set before TVPSetting because the TVPSetting setter reads TVPOn to
                // decide whether to act on the new value.
                TVPOn = m_patchEditing.TvpOn;
                TVPSetting = m_patchEditing.TVP;
            }
        }

        public Boolean Bright
        {
            get { return m_bBright; }
            // A pressed-down image means on and an up image means off; Fat, HotBias and
            // SolidStateRectifier use the same pattern.
            set
            {
                m_bBright = value;
                if (m_bBright)
                {
                    btnBright.Background = imgbrToggleDown;
                }
                else
                {
                    btnBright.Background = imgbrToggleUp;
                }
            }
        }

        public Boolean Fat
        {
            get { return m_bFat; }
            set
            {
                m_bFat = value;
                if (m_bFat)
                {
                    btnFat.Background = imgbrToggleDown;
                }
                else
                {
                    btnFat.Background = imgbrToggleUp;
                }
            }
        }

        public Boolean HotBias
        {
            get { return m_bHotBias; }
            set
            {
                m_bHotBias = value;
                // Besides changing the button, hot bias swaps the valve picture between the hot
                // and normal EL34 images.
                if ( m_bHotBias )
                {
                    btnBias.Background = imgbrToggleDown;
                    imgValve.Source = imgbrEL34Hot;
                }
                else
                {
                    btnBias.Background = imgbrToggleUp;
                    imgValve.Source = imgbrEL34Normal;
                }
            }
        }

        public Boolean SolidStateRectifier
        {
            get { return m_bSolidStateRectifier; }
            set
            {
                m_bSolidStateRectifier = value;
                if (m_bSolidStateRectifier)
                {
                    btnRectifier.Background = imgbrToggleDown;
                }
                else
                {
                    btnRectifier.Background = imgbrToggleUp;
                }
            }
        }

        public Patch.TVPs TVPSetting
        {
            get { return m_enTVPSetting; }
            set
            {
                m_enTVPSetting = value;
                // The selection is stored whether or not TVPOn is set, but the switch is reached
                // only while it is true.
                if (TVPOn)
                {
                    switch (m_enTVPSetting)
                    {
                        case Patch.TVPs.TVP_EL84:
                            break;
                        case Patch.TVPs.TVP_6V6:
                            break;
                        case Patch.TVPs.TVP_EL34:
                            break;
                        case Patch.TVPs.TVP_KT66:
                            break;
                        case Patch.TVPs.TVP_6L6:
                            break;
                        case Patch.TVPs.TVP_KT88:
                            break;
                    }
                }
               
            }
        }

        public Boolean TVPOn
        {
            get { return m_bTVPOn; }
            set
            {
                // Stores the flag without touching any control; TVPSetting reads it.
                m_bTVPOn = value;
            }
        }


        // Construction ///////////////////////////////

        public BriansBench( ref Patch patch )
        {
            // This must run first so that the named controls, such as btnBright and imgValve,
            // exist before the setters below use them.
            InitializeComponent();

            m_ampConnection = AmpConnection.Instance;

            // These are pack URIs into this assembly's Images folder; the brushes are built once
            // and shared, so toggling never reloads the files.
            imgbrToggleUp.ImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri("/IxvaBex;component/Images/ToggleSwitchUp.png", UriKind.RelativeOrAbsolute));
            imgbrToggleDown.ImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri("/IxvaBex;component/Images/ToggleSwitchDown.png", UriKind.RelativeOrAbsolute));
            
            // Valves
            imgbrEL34Normal = new System.Windows.Media.Imaging.BitmapImage(new Uri("/IxvaBex;component/Images/ValveEL34NormalBias.png", UriKind.RelativeOrAbsolute));
            imgbrEL34Hot = new System.Windows.Media.Imaging.BitmapImage(new Uri("/IxvaBex;component/Images/ValveEL34HotBias.png", UriKind.RelativeOrAbsolute));
        

            // Assigned only after the brushes and valve images are loaded, since this setter
            // drives every toggle setter.
            CurrentPatch = patch;

            // Requests fresh measure and arrange passes so the control lays out again with the new
            // backgrounds and label.
            this.InvalidateMeasure();
            this.InvalidateArrange();
        }

        // Event Handlers ///////////////////////////

        private void btnBright_Click(object sender, RoutedEventArgs e)
        {
            // Each toggle click inverts its property, and the setter repaints the button; the
            // patch itself does not change until Save is pressed.
            Bright = !Bright;
        }

        private void btnFat_Click(object sender, RoutedEventArgs e)
        {
            Fat = !Fat;
        }

        private void btnBias_Click(object sender, RoutedEventArgs e)
        {
            HotBias = !HotBias;
        }

        private void btnRectifier_Click(object sender, RoutedEventArgs e)
        {
            SolidStateRectifier = !SolidStateRectifier;
        }

        private void LayoutRoot_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
           
        }

        private void LayoutRoot_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the right-button press as handled stops it from bubbling further, which in
            // Silverlight keeps the plug-in's own context menu from opening over the control.
            e.Handled = true;
        }

        private void LayoutRoot_MouseMove(object sender, MouseEventArgs e)
        {
        }

        private void LayoutRoot_MouseWheel(object sender, MouseWheelEventArgs e)
        {
        }
      
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Get the settings.
            m_patchEditing.Bright = Bright;
            // Only the four toggle flags are copied; the name and the TVP values in the patch keep
            // what they had.
            m_patchEditing.Fat = Fat;
            m_patchEditing.HotBias = HotBias;
            m_patchEditing.SolidStateRectifier = SolidStateRectifier;
        }


        private void btnSave_MouseEnter(object sender, MouseEventArgs e)
        {
            // A new brush and bitmap are built on every hover, and the leave handler swaps back to
            // the normal image the same way.
            ImageBrush imgbr = new ImageBrush();
            imgbr.ImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri("/IxvaBex;component/Images/Save_mouseover.png", UriKind.RelativeOrAbsolute));
            btnSave.Background = imgbr;

        }

        private void btnSave_MouseLeave(object sender, MouseEventArgs e)
        {
            ImageBrush imgbr = new ImageBrush();
            imgbr.ImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri("/IxvaBex;component/Images/Save_normal.png", UriKind.RelativeOrAbsolute));
            btnSave.Background = imgbr;
        }

        private void btnRevert_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btnRevert_MouseEnter(object sender, MouseEventArgs e)
        {
            // Revert shows grey on hover and white otherwise, the same image pair that the sync
            // window's cancel button uses.
            ImageBrush imgbr = new ImageBrush();
            imgbr.ImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri("/IxvaBex;component/Images/A_B_Return_Grey.png", UriKind.RelativeOrAbsolute));
            btnRevert.Background = imgbr;
        }

        private void btnRevert_MouseLeave(object sender, MouseEventArgs e)
        {
            ImageBrush imgbr = new ImageBrush();
            imgbr.ImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri("/IxvaBex;component/Images/A_B_Return_White.png", UriKind.RelativeOrAbsolute));
            btnRevert.Background = imgbr;

        }
    }
}
