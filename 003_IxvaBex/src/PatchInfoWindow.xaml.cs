/*
 * A child window that edits a patch's name, creator, genres, search tags and about text, then
 * saves the patch as a file in the PC library. The constructor copies the given patch into
 * upper-cased text boxes and two genre combo boxes, then checks whether a file with the typed name
 * already exists. That check sets the overwrite flag, which the save handler and the save button's
 * hover images both read. Saving takes the patch either from the amp library or from current amp
 * data, applies the form values and writes the file. If the save fails, it undoes the library
 * change and puts back any file it replaced.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using IxvaBex.Logging;
using IxvaBex.PatchData;
using FenvaVo.Utilities;
using IxvaBex.Utilities;
using IxvaBex.XML;
using FenvaVo;
using IxvaBex.USB;
using System.Collections.Generic;

namespace IxvaBex
{
    public partial class PatchInfoWindow : ChildWindow
    {
        #region Private Members
        #region MonitorTargets

        // Patch info that we touch
        private Patch m_patchEditing = new Patch();

        // For PC save
        private PcPatchLibrary m_pcPatchLibrary;
        private AmpPatchLibrary m_ampPatchLibrary;
        /// <summary>
        /// Set only by ValidateSaveFilename, on every name change. True means a file with the typed
        /// name already exists and is deleted before saving.
        /// </summary>
        private bool m_bRequiresOverwrite;
        /// <summary>
        /// When true, the save edits the matching patch found in the amp library instead of
        /// building a new one from amp data.
        /// </summary>
        private bool m_bIsImportWindow;
        #endregion

        #endregion

        #region Public Methods

        /// <summary>
        /// Only the reference to the patch is kept. Its PatchName, Creator, SearchTagsString and
        /// About must be non-null, because ToUpper is called on each of them.
        /// </summary>
        public PatchInfoWindow(ref Patch patch, bool bIsImportWindow = false)
        {
            InitializeComponent();
            m_pcPatchLibrary = PcPatchLibrary.Instance();
            m_ampPatchLibrary = AmpPatchLibrary.Instance();
            List<string> lstGenres = Enumeration.GetDescriptionList<Patch.Genres>(-1, 44);

            // Keep reference to patch
            m_patchEditing = patch;
            m_bIsImportWindow = bIsImportWindow;

            // Copy across our info
            txtPatchName.MaxLength = App.PatchNameMaxNumBytes;
            txtPatchName.Text = m_patchEditing.PatchName.ToUpper();
            txtCreator.Text = m_patchEditing.Creator.ToUpper();

            // Add these items to our Genre combo box
            cmbGenre.ItemsSource = lstGenres;
            // Combo indexes are one above the enum value, and btnSaveSound_Click subtracts one
            // again. Index 0 stands for enum value -1, so a genre with value 3 selects item 4.
            cmbGenre.SelectedIndex = (int)patch.Genre + 1;
            cmbSubGenre.ItemsSource = lstGenres;

            // Enable Sub Genre if we are specified the primary condition
            EnableSubGenre(cmbGenre.SelectedIndex > 0);

            // Try and select subgenre as well
            cmbSubGenre.SelectedIndex = (int)patch.SubGenre + 1;

            // Save criteria
            txtSearchTags.Text = m_patchEditing.SearchTagsString.ToUpper();
            txtAbout.Text = m_patchEditing.About.ToUpper();

            // To show if we need to overwrite
            ValidateSaveFilename(txtPatchName.Text);

            // The sub-genre state has already been set directly above. Clearing this flag lets
            // cmbGenre_SelectionChanged handle later user choices. The field is static, so once
            // cleared it stays false for every later window.
            m_bIsCreation = false;
            Show();
        }
        #endregion    

        #region Private Methods

        /// <summary>
        /// Only changes the look and whether the combo can be used. It keeps the selected
        /// sub-genre, and save still reads it even while the combo is disabled.
        /// </summary>
        private void EnableSubGenre(bool bEnable)
        {
            if (bEnable)
            {
                lblSubGenre.Foreground = new SolidColorBrush(Colors.White);
                cmbSubGenre.Cursor = Cursors.Hand;
                cmbSubGenre.IsEnabled = true;
            }
            else
            {
                lblSubGenre.Foreground = new SolidColorBrush(Colors.Gray);
                cmbSubGenre.Cursor = Cursors.Arrow;
                cmbSubGenre.IsEnabled = false;
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        static bool m_bIsCreation = true;
        /// <summary>
        /// RespondToDirectoryMessages is off from just before the overwrite step until the end, and
        /// is turned back on in both the success and the error path. oldPatch, oldPatchData and
        /// addedPatch are declared outside the try so the catch block can roll back whatever steps
        /// were done.
        /// </summary>
        private void btnSaveSound_Click(object sender, RoutedEventArgs e)
        {
            Patch oldPatch = null;
            byte[] oldPatchData = null;
            Patch addedPatch = null;
            try
            {
                // Tidy up settings
                if (txtPatchName.Text.ToUpper() == "NEW PATCH")
                {
                    // The name is upper-cased before the compare, so any casing of the default
                    // name is rejected before anything is changed.
                    new MessageWindow("Please choose a name for your Patch.", "Patch Name", MessageBoxButton.OK);
                    return;
                }

                // Get clone of current settings / create new patch
                Patch patch = null;
                if (m_bIsImportWindow)
                {
                    // In import mode the patch is looked up by the name it had when the window
                    // opened, not by the newly typed name.
                    if (!m_ampPatchLibrary.FindPatch(m_patchEditing.PatchName, out patch))
                    {
                        throw new Exception("FAILED TO FIND TARGET PATCH IN AMP LIBRARY");
                    }
                }
                else
                    patch = App.UI.CreatePatchFromAmpData();
                // Every text field is stored upper-cased. The file path on the next lines uses the
                // text exactly as typed.
                patch.PatchName = txtPatchName.Text.ToUpper();
                patch.Creator = txtCreator.Text.ToUpper();
                patch.Genre = (Patch.Genres)(cmbGenre.SelectedIndex - 1);
                patch.SubGenre = (Patch.Genres)(cmbSubGenre.SelectedIndex - 1);
                patch.SearchTagsString = txtSearchTags.Text.ToUpper();
                patch.About = txtAbout.Text.ToUpper();
                // This path is built the same way as in ValidateSaveFilename, so the file that was
                // checked for overwrite is the file that gets written.
                patch.FileLocation = App.SavedPatchPath + txtPatchName.Text + App.PatchFileExtenstion;
                patch.DateModified = DateTime.UtcNow;
                // set firmware version
                patch.FirmwareVersion = AmpConnection.Instance.CurrentAmpRange.Generation;
                // Special clause for Stream Mod - set mix effects type
                if (patch.FirmwareVersion == "2") 
                {
                    // When the amp generation is "2", these two effect types are set to fixed
                    // values whatever the patch held.
                    patch.FlangerType = Patch.EffectVariants.ChorusFlanger;
                    patch.ChorusType = Patch.EffectVariants.Octaver;
                }

                // Dont respond to any messages whilst saving
                App.RespondToDirectoryMessages = false;

                // Need to delete old file?
                if (m_bRequiresOverwrite)
                {
                    // The old file's bytes are read before the library entry and the file are
                    // removed, so the catch block can write them back.
                    if(m_pcPatchLibrary.FindPatch(patch.PatchName, out oldPatch))
                    {
                        // Keep the old contents so they can be put back if the save fails
                        oldPatchData = File.ReadAllBytes(oldPatch.FileLocation);

                        // Remove from library
                        m_pcPatchLibrary.PatchesList.Remove(oldPatch);

                        // Remove from File System
                        File.Delete(oldPatch.FileLocation);
                    }
                    else
                    {
                        // If no library entry matches, nothing is deleted and the save carries on,
                        // so the write goes to the existing path.
                        EldarelLogger.Log("CANT FIND PATCH TO OVERWRITE IN PC LIBRARY");
                    }
                }

                // Add to PC library
                m_pcPatchLibrary.AddPatch(patch);
                // Recorded straight after adding, so a later failure, such as the file write, can
                // take this entry out of the library again.
                addedPatch = patch;

                // 16/10/15 Negate any changes
                if (txtPatchName.Text == m_patchEditing.PatchName)
                    // No changes to save, written to PC
                    App.UI.toolbar.PatchEdited = false;

                // Create File
                if (!XMLWriter.WritePatchFile(ref patch, App.EncryptPatchFiles))
                {
                    // A false return becomes an exception so that it goes through the same
                    // rollback as any other failure.
                    throw new Exception("ERROR WRITING PATCH FILE");
                }

                // Patch is no longer new
                patch.IsNewPatch = false;

                // Update Library
                m_pcPatchLibrary.RefreshLibrary();
                
                // Start listening again.
                App.RespondToDirectoryMessages = true;

                // Dialog successful
                DialogResult = true;
            }
            catch (Exception ex)
            {
                // Log this error
                InsiderLogger.Log(ex);

                // Put back the previous patch if it was replaced
                try
                {
                    // The new entry is removed first, then the old file and entry are restored. If
                    // the failure came before AddPatch, addedPatch is still null and only the old
                    // file is restored.
                    if (addedPatch != null)
                        m_pcPatchLibrary.PatchesList.Remove(addedPatch);
                    if (oldPatch != null && oldPatchData != null)
                    {
                        File.WriteAllBytes(oldPatch.FileLocation, oldPatchData);
                        m_pcPatchLibrary.AddPatch(oldPatch);
                    }
                }
                catch (Exception exRestore)
                {
                    // Errors during restore are logged on their own, so the user message, the flag
                    // reset and the dialog result below still happen.
                    InsiderLogger.Log(exRestore);
                }

                new MessageWindow("An error has occurred whilst trying to save this patch.\r\nPlease try again.", "Error Saving Patch", MessageBoxButton.OK);
                // Without this line, directory messages would stay ignored after a failed save.
                App.RespondToDirectoryMessages = true;

                // Dialog Failed
                DialogResult = false;
            }
        }

        private void txtPatchName_TextChanged(object sender, TextChangedEventArgs e)
        {
            ValidateSaveFilename(txtPatchName.Text);
        }

        /// <summary>
        /// Called from the constructor and on every keystroke. It tests the typed text, not the
        /// upper-cased name, and sets the overwrite flag, the red styling and both warning labels
        /// together.
        /// </summary>
        private void ValidateSaveFilename(string szFilename)
        {
            // Check for matching name in library
            if (File.Exists(App.SavedPatchPath + szFilename + App.PatchFileExtenstion))
            {
                
                // Opaque red: alpha 255, red 255, green 21, blue 51.
                txtPatchName.Foreground = new SolidColorBrush(Color.FromArgb(255, 255, 021, 051));
                txtPatchName.FontWeight = FontWeights.Bold;
                ImageBrush imgBrush = new ImageBrush();
                imgBrush.ImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri("/IxvaBex;component/Images/Save_LightRed.png", UriKind.RelativeOrAbsolute));
                btnSaveSound.Background = imgBrush;
                m_bRequiresOverwrite = true;
                lblOverwriteWarning.Visibility = Visibility.Visible;
                lblOverwrite.Visibility = Visibility.Visible;
            }
            else
            {
                txtPatchName.Foreground = new SolidColorBrush(Colors.Black);
                txtPatchName.FontWeight = FontWeights.Normal;
                ImageBrush imgBrush = new ImageBrush();
                imgBrush.ImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri("/IxvaBex;component/Images/Save_mouseover.png", UriKind.RelativeOrAbsolute));
                btnSaveSound.Background = imgBrush;
                m_bRequiresOverwrite = false;
                lblOverwriteWarning.Visibility = Visibility.Collapsed;
                lblOverwrite.Visibility = Visibility.Collapsed;
            }
        }

        #region Animations

        private void btnCancel_MouseEnter(object sender, MouseEventArgs e)
        {
            ImageBrush imgBrush = new ImageBrush();
            imgBrush.ImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri("/IxvaBex;component/Images/A_B_Return_Grey.png", UriKind.RelativeOrAbsolute));
            btnCancel.Background = imgBrush;
        }

        private void btnCancel_MouseLeave(object sender, MouseEventArgs e)
        {
            ImageBrush imgBrush = new ImageBrush();
            imgBrush.ImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri("/IxvaBex;component/Images/A_B_Return_White.png", UriKind.RelativeOrAbsolute));
            btnCancel.Background = imgBrush;
        }

        private void btnSaveSound_MouseEnter(object sender, MouseEventArgs e)
        {
            ImageBrush imgBrush = new ImageBrush();
            // Dark red is the hover image when saving would overwrite. The leave handler below
            // goes back to light red, matching ValidateSaveFilename.
            if (m_bRequiresOverwrite)
            {
                imgBrush.ImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri("/IxvaBex;component/Images/Save_DarkRed.png", UriKind.RelativeOrAbsolute));
            }
            else
            {
                imgBrush.ImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri("/IxvaBex;component/Images/Save_normal.png", UriKind.RelativeOrAbsolute));
            }
            btnSaveSound.Background = imgBrush;
        }

        private void btnSaveSound_MouseLeave(object sender, MouseEventArgs e)
        {
            ImageBrush imgBrush = new ImageBrush();
            if (m_bRequiresOverwrite)
            {
                imgBrush.ImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri("/IxvaBex;component/Images/Save_LightRed.png", UriKind.RelativeOrAbsolute));
            }
            else
            {
                imgBrush.ImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri("/IxvaBex;component/Images/Save_mouseover.png", UriKind.RelativeOrAbsolute));

            }
            btnSaveSound.Background = imgBrush;
        }
        #endregion


        private void cmbGenre_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignored until the constructor clears m_bIsCreation. After that, index 0 (no genre)
            // disables the sub-genre combo and any other choice enables it.
            if (!m_bIsCreation)
            {
                if (cmbGenre.SelectedIndex > 0)
                {
                    EnableSubGenre(true);
                }
                else
                {
                    EnableSubGenre(false);
                }
            }
        }

        private void LayoutRoot_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Disables right click menu
            e.Handled = true;
        }


        private void ChildWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // On macOS the window uses a different style resource, looked up by key in the
            // application resources.
            if(Environment.OSVersion.Platform == PlatformID.MacOSX)
                this.Style = (Style)Application.Current.Resources["ChildWindowStyleMac"];
        }
        #endregion


    }
}
