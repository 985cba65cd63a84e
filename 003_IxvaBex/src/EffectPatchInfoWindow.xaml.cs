/*
 * Dialog that lets the user name and describe an effect patch and save it as a file in the
 * saved-effects folder. The constructor loads the given EffectPatch into the controls in upper
 * case, offsets the genre enums by one into the combo indexes, and shows the window. Every edit of
 * the name runs ValidateSaveFilename, which checks whether that file exists. The check sets the
 * overwrite flag and the red warning styling that the save and hover handlers depend on. Saving
 * copies the controls back into the same EffectPatch object, replaces any existing file (restoring
 * it if the write fails), and then updates and refreshes the shared library.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using IxvaBex.PatchData;
using FenvaVo.Utilities;
using IxvaBex.Utilities;
using FenvaVo;
using IxvaBex.XML;

namespace IxvaBex
{
    public partial class EffectPatchInfoWindow : ChildWindow
    {
        /// <summary>
        /// Static, so it is shared by every instance. It starts true and is set false at the end of
        /// the first constructor, so genre selection events raised while the first window is filled
        /// are ignored. For every later window it is already false.
        /// </summary>
        private static bool m_bIsCreation = true;

        /// <summary>
        /// The initial instance is replaced in the constructor by the caller's object, so all edits
        /// land directly in that object.
        /// </summary>
        private EffectPatch m_patchEditing = new EffectPatch();
        private EffectPatchLibrary m_effectPatchLibrary;

        /// <summary>
        /// Set only by ValidateSaveFilename. True means a file with the typed name already exists,
        /// which changes both the save path and the save button images.
        /// </summary>
        private bool m_bRequiresOverwrite;

        public EffectPatchInfoWindow(ref EffectPatch patch)
        {
            InitializeComponent();

            m_effectPatchLibrary = EffectPatchLibrary.Instance();

            // One description list backs both combos. Index i corresponds to genre value i − 1, so
            // genre value 0 sits at index 1, and index 0 is saved back as value −1.
            var genreNames = Enumeration.GetDescriptionList<Patch.Genres>(-1, 44);

            m_patchEditing = patch;

            this.txtEffectName.MaxLength = App.PatchNameMaxNumBytes;
            // ToUpper needs non-null EffectName, Creator, SearchTagsString and About values; a
            // null in any of them throws here.
            this.txtEffectName.Text = m_patchEditing.EffectName.ToUpper();
            this.txtCreator.Text = m_patchEditing.Creator.ToUpper();
            this.cmbGenre.ItemsSource = genreNames;
            this.cmbGenre.SelectedIndex = (int)patch.Genre + 1;
            this.cmbSubGenre.ItemsSource = genreNames;
            // The sub-genre combo is enabled only when the genre index is above 0.
            EnableSubGenre(this.cmbGenre.SelectedIndex > 0);
            this.cmbSubGenre.SelectedIndex = (int)patch.SubGenre + 1;
            this.txtSearchTags.Text = m_patchEditing.SearchTagsString.ToUpper();
            this.txtAbout.Text = m_patchEditing.About.ToUpper();

            Title = "SAVE EFFECT...";

            this.btnSaveEffect.Visibility = Visibility.Visible;
            this.btnOK.Visibility = Visibility.Collapsed;

            // Runs the existence check for the initial name so that the overwrite warning is
            // correct before anything is typed.
            ValidateSaveFilename(this.txtEffectName.Text);

            m_bIsCreation = false;

            // Calling Show from the constructor means that creating the window also displays it.
            Show();
        }

        private void EnableSubGenre(bool bEnable)
        {
            if (bEnable)
            {
                this.lblSubGenre.Foreground = new SolidColorBrush(Colors.White);
                this.cmbSubGenre.Cursor = Cursors.Hand;
                this.cmbSubGenre.IsEnabled = true;
            }
            else
            {
                this.lblSubGenre.Foreground = new SolidColorBrush(Colors.Gray);
                this.cmbSubGenre.Cursor = Cursors.Arrow;
                this.cmbSubGenre.IsEnabled = false;
            }
        }

        /// <summary>
        /// Copies the edited fields back without writing any file. In this constructor btnOK is
        /// collapsed, so saving goes through btnSaveEffect_Click.
        /// </summary>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            m_patchEditing.EffectName = this.txtEffectName.Text.ToUpper();
            m_patchEditing.Creator = this.txtCreator.Text.ToUpper();
            m_patchEditing.Genre = (Patch.Genres)(this.cmbGenre.SelectedIndex - 1);
            m_patchEditing.SubGenre = (Patch.Genres)(this.cmbSubGenre.SelectedIndex - 1);
            m_patchEditing.SearchTagsString = this.txtSearchTags.Text.ToUpper();
            m_patchEditing.About = this.txtAbout.Text.ToUpper();

            DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void btnSaveEffect_Click(object sender, RoutedEventArgs e)
        {
            m_patchEditing.EffectName = this.txtEffectName.Text.ToUpper();
            m_patchEditing.Creator = this.txtCreator.Text.ToUpper();
            m_patchEditing.Genre = (Patch.Genres)(this.cmbGenre.SelectedIndex - 1);
            m_patchEditing.SubGenre = (Patch.Genres)(this.cmbSubGenre.SelectedIndex - 1);
            m_patchEditing.SearchTagsString = this.txtSearchTags.Text.ToUpper();
            m_patchEditing.About = this.txtAbout.Text.ToUpper();
            // The path uses the typed text as entered, not upper-cased, while EffectName is
            // upper-cased. This matches the name that ValidateSaveFilename checked; for example,
            // typing "abc" checks and writes "abc" plus the extension.
            m_patchEditing.FileLocation = App.SavedEffectsPath + this.txtEffectName.Text + App.EffectFileExtenstion;
            m_patchEditing.DateModified = DateTime.Now;
            
            // The old file is removed before the edited patch is written, and its contents are kept
            // so they can be put back if the write fails.
            byte[] originalFileData = null;
            if (m_bRequiresOverwrite)
            {
                // The whole existing file is kept in memory so that the write failure branch below
                // can put it back.
                originalFileData = File.ReadAllBytes(m_patchEditing.FileLocation);
                File.Delete(m_patchEditing.FileLocation);
            }

            // The library is only changed and refreshed when the write succeeds, and the old entry
            // is removed before the edited patch is added, so the name appears once.
            if (!XMLWriter.WriteEffectFile(ref m_patchEditing, App.EncryptEffectFiles))
            {
                // Only an overwrite has a backup to restore. A failed first save leaves no file
                // behind.
                if (originalFileData != null)
                {
                    File.WriteAllBytes(m_patchEditing.FileLocation, originalFileData);
                }
                new MessageWindow("An error has occurred whilst trying to save this Effect.\r\nPlease try again.", "Error Saving Effect", MessageBoxButton.OK);
                // Setting DialogResult closes the dialog and reports false even though the error
                // window is shown.
                DialogResult = false;
                return;
            }

            if (m_bRequiresOverwrite)
            {
                // The library entry is removed by the upper-cased name before the edited patch is
                // added, so the name is listed only once.
                m_effectPatchLibrary.RemovePatchByName(m_patchEditing.EffectName);

                m_effectPatchLibrary.AddPatch(m_patchEditing);

                // The comparison holds only when the typed text was already upper case, because
                // EffectName is its upper-cased form. When it holds, the front panel's edited flag
                // is cleared for modulation, delay or reverb; distortion has no case here.
                if (txtEffectName.Text == m_patchEditing.EffectName)
                {
                    switch (m_patchEditing.EffectType)
                    {
                        case Patch.EffectTypes.Modulation:
                            App.UI.frontPanel.ModEffectPatchEdited = false;
                            break;

                        case Patch.EffectTypes.Delay:
                            App.UI.frontPanel.DlyEffectPatchEdited = false;
                            break;

                        case Patch.EffectTypes.Reverb:
                            App.UI.frontPanel.RvbEffectPatchEdited = false;
                            break;
                    }
                }
            }
            else
            {
                m_effectPatchLibrary.AddPatch(m_patchEditing);
            }

            // The refresh runs only after a successful write, whichever branch added the patch.
            m_effectPatchLibrary.RefreshLibrary();
            DialogResult = true;
        }

        private void txtPatchName_TextChanged(object sender, TextChangedEventArgs e)
        {
            ValidateSaveFilename(txtEffectName.Text);
        }

        /// <summary>
        /// Decides overwrite mode from whether path + name + extension exists on disk. An existing
        /// file turns the name bold and red, switches the save button to its red image, shows both
        /// overwrite labels and sets m_bRequiresOverwrite; otherwise all of these are reset.
        /// </summary>
        private void ValidateSaveFilename(string szFilename)
        {
            if (File.Exists(App.SavedEffectsPath + szFilename + App.EffectFileExtenstion))
            {
                this.txtEffectName.Foreground = new SolidColorBrush(Color.FromArgb((Byte)255, (Byte)255, (Byte)21, (Byte)51));
                this.txtEffectName.FontWeight = FontWeights.Bold;
                var normalImageBrush = new ImageBrush
                {
                    ImageSource = new BitmapImage(new Uri("/IxvaBex;component/Images/Save_LightRed.png", UriKind.RelativeOrAbsolute))
                };
                this.btnSaveEffect.Background = normalImageBrush;
                m_bRequiresOverwrite = true;
                this.lblOverwriteWarning.Visibility = Visibility.Visible;
                this.lblOverwrite.Visibility = Visibility.Visible;
            }
            else
            {
                this.txtEffectName.Foreground = new SolidColorBrush(Colors.Black);
                this.txtEffectName.FontWeight = FontWeights.Normal;
                var mouseoverImageBrush = new ImageBrush
                {
                    ImageSource = new BitmapImage(new Uri("/IxvaBex;component/Images/Save_mouseover.png", UriKind.RelativeOrAbsolute))
                };
                this.btnSaveEffect.Background = mouseoverImageBrush;
                m_bRequiresOverwrite = false;
                this.lblOverwriteWarning.Visibility = Visibility.Collapsed;
                this.lblOverwrite.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The OK button swaps between two background images on hover and leave.
        /// </summary>
        private void btnOK_MouseEnter(object sender, MouseEventArgs e)
        {
            var mouseoverImageBrush = new ImageBrush
            {
                ImageSource = new BitmapImage(new Uri("/IxvaBex;component/Images/Save_normal.png", UriKind.RelativeOrAbsolute))
            };
            this.btnOK.Background = mouseoverImageBrush;
        }

        private void btnOK_MouseLeave(object sender, MouseEventArgs e)
        {
            var normalImageBrush = new ImageBrush
            {
                ImageSource = new BitmapImage(new Uri("/IxvaBex;component/Images/Save_mouseover.png", UriKind.RelativeOrAbsolute))
            };
            this.btnOK.Background = normalImageBrush;
        }

        /// <summary>
        /// The cancel button swaps between grey and white return images on hover and leave.
        /// </summary>
        private void btnCancel_MouseEnter(object sender, MouseEventArgs e)
        {
            var mouseoverImageBrush = new ImageBrush
            {
                ImageSource = new BitmapImage(new Uri("/IxvaBex;component/Images/A_B_Return_Grey.png", UriKind.RelativeOrAbsolute))
            };
            this.btnCancel.Background = mouseoverImageBrush;
        }

        private void btnCancel_MouseLeave(object sender, MouseEventArgs e)
        {
            var normalImageBrush = new ImageBrush
            {
                ImageSource = new BitmapImage(new Uri("/IxvaBex;component/Images/A_B_Return_White.png", UriKind.RelativeOrAbsolute))
            };
            this.btnCancel.Background = normalImageBrush;
        }

        /// <summary>
        /// The hover image depends on m_bRequiresOverwrite, so the save button keeps its red
        /// styling while it would overwrite a file.
        /// </summary>
        private void btnSaveEffect_MouseEnter(object sender, MouseEventArgs e)
        {
            var mouseoverImageBrush = new ImageBrush();
            if (m_bRequiresOverwrite)
            {
                mouseoverImageBrush.ImageSource = new BitmapImage(new Uri("/IxvaBex;component/Images/Save_DarkRed.png", UriKind.RelativeOrAbsolute));
            }
            else
            {
                mouseoverImageBrush.ImageSource = new BitmapImage(new Uri("/IxvaBex;component/Images/Save_normal.png", UriKind.RelativeOrAbsolute));
            }
            this.btnSaveEffect.Background = mouseoverImageBrush;
        }

        /// <summary>
        /// Restores the resting image that ValidateSaveFilename chose for the current overwrite
        /// state.
        /// </summary>
        private void btnSaveEffect_MouseLeave(object sender, MouseEventArgs e)
        {
            var normalImageBrush = new ImageBrush();
            if (m_bRequiresOverwrite)
            {
                normalImageBrush.ImageSource = new BitmapImage(new Uri("/IxvaBex;component/Images/Save_LightRed.png", UriKind.RelativeOrAbsolute));
            }
            else
            {
                normalImageBrush.ImageSource = new BitmapImage(new Uri("/IxvaBex;component/Images/Save_mouseover.png", UriKind.RelativeOrAbsolute));
            }
            this.btnSaveEffect.Background = normalImageBrush;
        }

        /// <summary>
        /// Enables the sub-genre combo only for a genre index above 0. Disabling it does not reset
        /// its selection, so the saved SubGenre still comes from whatever index it holds.
        /// </summary>
        private void cmbGenre_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!m_bIsCreation)
            {
                if (this.cmbGenre.SelectedIndex > 0)
                {
                    EnableSubGenre(true);
                }
                else
                {
                    EnableSubGenre(false);
                }
            }
        }
        
        /// <summary>
        /// Marking the routed event handled stops handlers further up the element tree from
        /// processing the right-click.
        /// </summary>
        private void LayoutRoot_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        ///     Executes when the parent ChildWindow finishes loading.
        /// </summary>
        private void ChildWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // On macOS the window switches to the ChildWindowStyleMac resource. The as cast yields
            // null if that resource is not a Style.
            if (Environment.OSVersion.Platform == PlatformID.MacOSX)
            {
                Style = Application.Current.Resources["ChildWindowStyleMac"] as Style;
            }
        }
    }
}
