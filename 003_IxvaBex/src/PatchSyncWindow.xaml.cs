/*
 * Lets the user pick an amp storage slot and writes the patch being edited into it. The
 * constructor caps the slot picker at the current amp range's slot count, preselects a starting
 * slot, keeps the patch and shows itself, so callers only need to construct it. Store first asks
 * AmpConnection whether the patch can go in that slot and shows the refusal reason if not. On
 * success it writes the patch, records the slot on the patch and in App.UI.LastSyncLocation, and
 * sets DialogResult to true. Cancel and every refused store leave DialogResult false.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using FenvaVo;

using IxvaBex.USB;
using System.Windows.Input;


namespace IxvaBex
{
    /// <summary>
    /// Store the patch being edited in a chosen location on the amp
    /// </summary>
    public partial class PatchSyncWindow : ChildWindow
    {
        /// <summary>
        /// The constructor replaces this with the caller's patch. That patch is the object written
        /// to the amp and given its new AmpLocation.
        /// </summary>
        private Patch m_patchEditing = new Patch();
        private AmpConnection m_ampConnection = AmpConnection.Instance;
        
        public PatchSyncWindow(ref Patch patch, int nStartLocation = 1)
        {
            InitializeComponent();

            // The picker's upper bound matches the range check in btnStore_Click: with a range of
            // 24 slots the user can pick at most slot 24.
            this.numTargetLocation.Maximum = m_ampConnection.CurrentAmpRange.StandardPatchStorageSlots;
            this.numTargetLocation.Value = nStartLocation;
            m_patchEditing = patch;

            Show();
        }

        #region Event Handlers
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void btnStore_Click(object sender, RoutedEventArgs e)
        {
            // Starts as false so a refused store reports false; only the successful branch below
            // changes it to true.
            this.DialogResult = false;

            int nStoreLoc = Convert.ToInt32(this.numTargetLocation.Value);
            if (!m_ampConnection.CanStorePatchInAmp(m_patchEditing, nStoreLoc))
            {
                // The reason text is fetched with the same patch and slot as the check, so it
                // explains this exact refusal.
                new MessageWindow(m_ampConnection.CanStorePatchInAmpReason(m_patchEditing, nStoreLoc), "Cannot Store Patch", MessageBoxButton.OK);
            }
            else if (nStoreLoc >= 1 && nStoreLoc <= m_ampConnection.CurrentAmpRange.StandardPatchStorageSlots)
            {
                // The patch is written before AmpLocation and LastSyncLocation are updated, so
                // both record a slot the store was actually issued for.
                m_ampConnection.StorePatchInAmp(m_patchEditing, nStoreLoc);
                m_patchEditing.AmpLocation = nStoreLoc;
                App.UI.LastSyncLocation = nStoreLoc;
                this.DialogResult = true;
            }
        }

        private void btnStore_MouseEnter(object sender, MouseEventArgs e)
        {
            ImageBrush imgBrush = new ImageBrush();
            // Each hover swap builds a new brush from an image compiled into the IxvaBex assembly
            // and addressed by its component path.
            imgBrush.ImageSource = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("/IxvaBex;component/Images/Save_DarkRed.png", System.UriKind.RelativeOrAbsolute));
            this.btnStore.Background = imgBrush;
        }
        private void btnStore_MouseLeave(object sender, MouseEventArgs e)
        {
            ImageBrush imgBrush = new ImageBrush();
            imgBrush.ImageSource = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("/IxvaBex;component/Images/Save_LightRed.png", System.UriKind.RelativeOrAbsolute));
            this.btnStore.Background = imgBrush;
        }

        private void btnCancel_MouseEnter(object sender, MouseEventArgs e)
        {
            ImageBrush imgBrush = new ImageBrush();
            imgBrush.ImageSource = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("/IxvaBex;component/Images/A_B_Return_Grey.png", System.UriKind.RelativeOrAbsolute));
            this.btnCancel.Background = imgBrush;
        }
        private void btnCancel_MouseLeave(object sender, MouseEventArgs e)
        {
            ImageBrush imgBrush = new ImageBrush();
            imgBrush.ImageSource = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("/IxvaBex;component/Images/A_B_Return_White.png", System.UriKind.RelativeOrAbsolute));
            this.btnCancel.Background = imgBrush;
        }

        private void ChildWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // When running on Mac OS, use a different style for the pop-up window (no border, title bar)
            if (Environment.OSVersion.Platform == PlatformID.MacOSX)
            {
                this.Style = Application.Current.Resources["ChildWindowStyleMac"] as Style;
            }
        }
        #endregion   
    }
}
