/*
 * Dialog that edits the footswitch modes for FS-12 buttons D and E and FS-13 buttons A and B in a
 * GlobalSettingsData object. The constructor fills the four combo boxes, copies the stored modes
 * into them and shows the window itself. Each combo change writes its mode into the settings and
 * then re-reads its paired box from GlobalSettingsData.Instance. That box's handler is detached
 * during the re-read, so the pair stays in step without the two handlers triggering each other.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using FenvaVo.Utilities;


namespace IxvaBex
{
    public partial class KennetFootcontrollerWindow : ChildWindow
    {
        GlobalSettingsData m_settings;

        public KennetFootcontrollerWindow(GlobalSettingsData settings)
        {
            InitializeComponent();

            m_settings = settings;

            // A combo position stands for an enum value, because the handlers cast SelectedIndex
            // to the enum and RefreshSettingsControls casts it back, so the list order must match
            // the enum order; the FS-13 boxes get a different upper argument than the FS-12 boxes.
            cmbFS12ButtonD.ItemsSource = Enumeration.GetDescriptionList<GlobalSettingsData.enKennetFootcontrollerData>(0, 9);
            cmbFS12ButtonE.ItemsSource = Enumeration.GetDescriptionList<GlobalSettingsData.enKennetFootcontrollerData>(0, 9);
            cmbFS13ButtonA.ItemsSource = Enumeration.GetDescriptionList<GlobalSettingsData.enKennetFootcontrollerData>(0, 8);
            cmbFS13ButtonB.ItemsSource = Enumeration.GetDescriptionList<GlobalSettingsData.enKennetFootcontrollerData>(0, 8);
            // m_settings must be set before this call, because the refresh reads the modes from
            // it.
            RefreshSettingsControls(m_settings.EnableAmpSettings);

            this.Show();
        }

        /// <summary>
        /// Selects each stored mode and enables or locks the boxes; with bEnable false the values
        /// stay visible but can't be changed, and setting SelectedIndex here can raise the
        /// selection handlers, which write the same values back.
        /// </summary>
        public void RefreshSettingsControls(bool bEnable)
        {
            cmbFS12ButtonD.SelectedIndex = (byte)m_settings.FS12ButtonDMode;
            cmbFS12ButtonE.SelectedIndex = (byte)m_settings.FS12ButtonEMode;
            cmbFS13ButtonA.SelectedIndex = (byte)m_settings.FS13ButtonAMode;
            cmbFS13ButtonB.SelectedIndex = (byte)m_settings.FS13ButtonBMode;
            
            cmbFS12ButtonD.IsEnabled = bEnable;
            cmbFS12ButtonE.IsEnabled = bEnable;
            cmbFS13ButtonA.IsEnabled = bEnable;
            cmbFS13ButtonB.IsEnabled = bEnable;
        }

        private void LayoutRoot_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the right-click as handled stops it from being routed further up the element
            // tree.
            e.Handled = true;
        }

        private void ChildWindow_Loaded(object sender, RoutedEventArgs e)
        {
            //need to set mac fonts here
            if (Environment.OSVersion.Platform == PlatformID.MacOSX)
            {
                this.Style = (Style)Application.Current.Resources["ChildWindowStyleMac"];
            }
        }

        private void cmbFS12ButtonD_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // If settings are null the choice is not stored, but the partner box is still resynced
            // below.
            if (m_settings != null)
            {
                m_settings.FS12ButtonDMode = (GlobalSettingsData.enKennetFootcontrollerData)cmbFS12ButtonD.SelectedIndex;
            }
            // Detaching E's handler stops this programmatic change from running it, which would
            // store E and then resync D, re-entering this handler.
            cmbFS12ButtonE.SelectionChanged -= new SelectionChangedEventHandler(cmbFS12ButtonE_SelectionChanged);
            cmbFS12ButtonE.SelectedIndex = (byte)GlobalSettingsData.Instance.FS12ButtonEMode;
            cmbFS12ButtonE.SelectionChanged += new SelectionChangedEventHandler(cmbFS12ButtonE_SelectionChanged);
        }

        private void cmbFS12ButtonE_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (m_settings != null)
            {
                m_settings.FS12ButtonEMode = (GlobalSettingsData.enKennetFootcontrollerData)cmbFS12ButtonE.SelectedIndex;
            }
            // Same pairing in reverse: D is refreshed from the shared Instance while its own
            // handler is off.
            cmbFS12ButtonD.SelectionChanged -= new SelectionChangedEventHandler(cmbFS12ButtonD_SelectionChanged);
            cmbFS12ButtonD.SelectedIndex = (byte)GlobalSettingsData.Instance.FS12ButtonDMode;
            cmbFS12ButtonD.SelectionChanged += new SelectionChangedEventHandler(cmbFS12ButtonD_SelectionChanged);
        }

        private void cmbFS13ButtonA_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (m_settings != null)
            {
                m_settings.FS13ButtonAMode = (GlobalSettingsData.enKennetFootcontrollerData)cmbFS13ButtonA.SelectedIndex;
            }
            // FS-13 A and B are kept as a pair in the same way as FS-12 D and E.
            cmbFS13ButtonB.SelectionChanged -= new SelectionChangedEventHandler(cmbFS13ButtonB_SelectionChanged);
            cmbFS13ButtonB.SelectedIndex = (byte)GlobalSettingsData.Instance.FS13ButtonBMode;
            cmbFS13ButtonB.SelectionChanged += new SelectionChangedEventHandler(cmbFS13ButtonB_SelectionChanged);
        }


        private void cmbFS13ButtonB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (m_settings != null)
            {
                m_settings.FS13ButtonBMode = (GlobalSettingsData.enKennetFootcontrollerData)cmbFS13ButtonB.SelectedIndex;
            }
            cmbFS13ButtonA.SelectionChanged -= new SelectionChangedEventHandler(cmbFS13ButtonA_SelectionChanged);
            cmbFS13ButtonA.SelectedIndex = (byte)GlobalSettingsData.Instance.FS13ButtonAMode;
            cmbFS13ButtonA.SelectionChanged += new SelectionChangedEventHandler(cmbFS13ButtonA_SelectionChanged);
        }

        private void menuKennetFootcontrollersOptions_Click(object sender, RoutedEventArgs e)
        {
            // Opens a help dialog describing the footswitch options; its result is not used.
            new EducationalInfoWindow(
                "Selects the behaviour of the customisable footswitches of the optional FS-12 5-button footcontroller and " +
                "FS-13 2-button footcontroller when used as an extension.\r\n\r\n" +
                "Looper Mode must be selected in pairs."
                , "FOOTCONTROLLER FUNCTIONS", MessageBoxButton.OK);  
        }
    }
}
