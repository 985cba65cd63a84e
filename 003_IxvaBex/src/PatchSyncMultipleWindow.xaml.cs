/*
 * Dialog that writes a batch of patches into consecutive storage slots on the amp, starting at a
 * slot the user picks with a numeric spinner. A nested settings class keeps the start slot clamped
 * so the run ends within the amp's slot count, and it works out the end slot shown in a label.
 * Storing first checks every patch against its target slot through the amp connection and stops
 * with a message at the first one that cannot be stored. If the range is valid, it then writes
 * them all, records the end slot in App.UI.LastSyncLocation and closes with a true result. The
 * window shows itself from its constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

using FenvaVo;
using IxvaBex.USB;

namespace IxvaBex
{
    public partial class PatchSyncMultipleWindow : ChildWindow
    {
        /// <summary>
        /// Holds the patches and the first target slot, keeping the start low enough that the whole
        /// run of consecutive slots fits under the maximum.
        /// </summary>
        private class MultiplePatchSyncSettings
        {
            public MultiplePatchSyncSettings( IEnumerable<Patch> patches, int startLocation, int maximumPatches )
            {
                _patches = patches;
                _maximumPatches = maximumPatches;

                StartIndex = startLocation;
            }

            public IEnumerable<Patch> Patches
            {
                get
                {
                    return _patches;
                }
            }

            public int StartIndex
            {
                get
                {
                    return _startIndex;
                }
                set
                {
                    // The value is clamped to at least 0 and then to at most MaximumStartIndex;
                    // with 100 slots and 3 patches, 99 becomes 98. Because the upper clamp runs
                    // last, it wins when MaximumStartIndex is negative: 7 patches and 5 slots give
                    // -1.
                    _startIndex = value;
                    _startIndex = Math.Max( _startIndex, 0 );
                    _startIndex = Math.Min( _startIndex, MaximumStartIndex );
                }
            }

            public int EndIndex
            {
                get
                {
                    // Slot of the last patch: a start of 98 with 3 patches gives 100. With no
                    // patches this is one below the start.
                    return StartIndex + Patches.Count() - 1;
                }
            }

            public int MaximumStartIndex
            {
                get
                {
                    // Highest start that keeps the last patch in range: 100 - (3 - 1) = 98.
                    return _maximumPatches - ( _patches.Count() - 1 );
                }
            }

            private IEnumerable<Patch>  _patches;
            private int                 _startIndex;
            private int                 _maximumPatches;
        }

        private AmpConnection _ampConnection = AmpConnection.Instance;
        private MultiplePatchSyncSettings _settings;

        public PatchSyncMultipleWindow( IEnumerable<Patch> patches, int nStartLocation = 1 )
        {
            InitializeComponent();

            // The maximum is the connected amp's standard patch slot count, read once here.
            _settings = new MultiplePatchSyncSettings( patches, nStartLocation, _ampConnection.CurrentAmpRange.StandardPatchStorageSlots );

            // The spinner is bounded by the same maximum and shows the already-clamped start, so
            // an out-of-range starting location appears corrected.
            numTargetLocation.Maximum = _settings.MaximumStartIndex;
            numTargetLocation.Value = _settings.StartIndex;
            // The handler is subscribed after the initial Value is set, so that assignment does
            // not run it.
            numTargetLocation.ValueChanged += new RoutedPropertyChangedEventHandler<double>( numTargetLocation_ValueChanged );

            setEndLocationLabel();

            // Show the window now - it's otherwise annoying!
            Show();
        }

        void numTargetLocation_ValueChanged( object sender, RoutedPropertyChangedEventArgs<double> e )
        {
            // The spinner's double is truncated to an int and re-clamped by StartIndex, and the
            // end label is updated to follow.
            _settings.StartIndex = (int)e.NewValue;
            setEndLocationLabel();
        }

        private void CancelButton_Click( object sender, RoutedEventArgs e )
        {
            DialogResult = false;
        }

        private void btnStore_Click( object sender, RoutedEventArgs e )
        {
            DialogResult = false;

            // Check each patch can be stored.
            for ( int i = 0; i < _settings.Patches.Count(); ++i )
            {
                // Every patch is checked before any is written, so one failure leaves the amp
                // untouched; each is checked against the slot it would occupy, which is the start
                // plus its position.
                var patch = _settings.Patches.ElementAt( i );

                var index = _settings.StartIndex + i;

                if ( !_ampConnection.CanStorePatchInAmp( patch, index ) )
                {
                    // The message names the patch and gives the reason the connection reports for
                    // that slot.
                    var message = string.Format( "Cannot store Patch '{0}' :{1}", patch.PatchName, _ampConnection.CanStorePatchInAmpReason( patch, index ) );

                    var _messageWindow = new MessageWindow( message, "Cannot Store Patch", MessageBoxButton.OK );

                    // Cannot store!
                    return;
                }
            }

            // The start must be at least 1 even though the clamp allows 0, and the last slot must
            // lie within the amp's storage; otherwise nothing is stored.
            if ( _settings.StartIndex >= 1 && _settings.EndIndex <= _ampConnection.CurrentAmpRange.StandardPatchStorageSlots)
            {
                for ( int i = 0; i < _settings.Patches.Count(); ++i )
                {
                    var patch = _settings.Patches.ElementAt( i );
                    // AmpLocation is updated before storing, so each patch object records the slot
                    // it was written to.
                    patch.AmpLocation = _settings.StartIndex + i;

                    _ampConnection.StorePatchInAmp( patch, patch.AmpLocation );
                }

                // remember this location
                App.UI.LastSyncLocation = _settings.EndIndex;

                // A true result tells the opener that the whole batch was stored.
                DialogResult = true;
            }
        }

        private void btnStore_MouseEnter( object sender, MouseEventArgs e )
        {
            ImageBrush imgbr = new ImageBrush();
            imgbr.ImageSource = new System.Windows.Media.Imaging.BitmapImage( new Uri( "/IxvaBex;component/Images/Save_DarkRed.png", UriKind.RelativeOrAbsolute ) );
            btnStore.Background = imgbr;
        }

        private void btnStore_MouseLeave( object sender, MouseEventArgs e )
        {
            ImageBrush imgbr = new ImageBrush();
            imgbr.ImageSource = new System.Windows.Media.Imaging.BitmapImage( new Uri( "/IxvaBex;component/Images/Save_LightRed.png", UriKind.RelativeOrAbsolute ) );
            btnStore.Background = imgbr;
        }

        private void btnCancel_MouseEnter( object sender, MouseEventArgs e )
        {
            ImageBrush imgbr = new ImageBrush();
            imgbr.ImageSource = new System.Windows.Media.Imaging.BitmapImage( new Uri( "/IxvaBex;component/Images/A_B_Return_Grey.png", UriKind.RelativeOrAbsolute ) );
            btnCancel.Background = imgbr;
        }

        private void btnCancel_MouseLeave( object sender, MouseEventArgs e )
        {
            ImageBrush imgbr = new ImageBrush();
            imgbr.ImageSource = new System.Windows.Media.Imaging.BitmapImage( new Uri( "/IxvaBex;component/Images/A_B_Return_White.png", UriKind.RelativeOrAbsolute ) );
            btnCancel.Background = imgbr;
        }

        private void setEndLocationLabel()
        {
            // Shows the last slot the batch would fill for the current start.
            lblSoundEndLocation.Content = _settings.EndIndex.ToString();
        }

        private void ChildWindow_Loaded( object sender, RoutedEventArgs e )
        {
            // On Mac OS X the window takes the ChildWindowStyleMac style from the application
            // resources in place of its default style.
            if ( Environment.OSVersion.Platform == PlatformID.MacOSX )
            {
                Style = (Style)App.Current.Resources[ "ChildWindowStyleMac" ];
            }
        }
    }
}
