/*
 * A user control for picking the emulated output cabinet. A combo box lists the descriptions of
 * Patch.EmulatedOutputs. The index the user selects becomes the Cabinet property. Cabinet swaps
 * the cabinet picture and sends the Emulated_Cab_Size setting to the shared amp connection.
 * Changes are ignored until the constructor has finished.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using IxvaBex.USB;
using FenvaVo.Utilities;
using IxvaBex.Utilities;
using FenvaVo;

namespace IxvaBex
{
    public partial class EmulatedOut : UserControl
    {
        #region Constructors
        public EmulatedOut()
        {
            
	        InitializeComponent();
            // The amp connection is the shared singleton, so the setting goes to whichever amp
            // that connection currently serves.
            m_ampConnection = AmpConnection.Instance;

            imgBr112 = new ImageBrush();
            imgBr112.ImageSource = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("/IxvaBex;component/Images/112.png", System.UriKind.Relative));


            imgBr412 = new ImageBrush();
            imgBr412.ImageSource = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("/IxvaBex;component/Images/412.png", System.UriKind.Relative));

            // The index of each entry in this list is the value Cabinet receives, so its order
            // must match the 0 and 1 cases in the Cabinet setter.
            List<String> emulatedOutChoices = Enumeration.GetDescriptionList<Patch.EmulatedOutputs>(0, 1);
	        cmbCabinets.ItemsSource = emulatedOutChoices;
            // This raises SelectionChanged while m_bInitialised is still false, so the handler
            // ignores it and nothing is sent to the amp during construction.
            cmbCabinets.SelectedIndex = 0;
            m_bInitialised = true;
        }
        #endregion

        #region Properties
        public Patch CurrentPatch
        {
            get { return m_currentPatch; }
            set { m_currentPatch = value; }
        }

        public int Cabinet
        {
            get { return m_nCabinet; }
            set 
            {
                // Nothing happens before initialisation or when the value is unchanged. For
                // example, m_nCabinet starts at 0, so selecting index 0 again sends nothing.
                if (m_bInitialised && m_nCabinet != value)
                {
                    // Index 0 shows the 412 image and index 1 shows the 112 image. Any other
                    // value, such as -1 from a cleared selection, leaves m_nCabinet as it was but
                    // still sends it below.
                    if (value == 0)
                    {
                        m_nCabinet = 0;
                        imgCabinet.Source = imgBr412.ImageSource;
                    }
                    else if (value == 1)
                    {
                        m_nCabinet = 1;
                        imgCabinet.Source = imgBr112.ImageSource;
                    }
                    m_ampConnection.SendSetting(enSettingsMessageID.Emulated_Cab_Size, m_nCabinet);
                }
            }
        }

        #endregion

        #region EventHandlers

        private void cmbCabinets_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (m_bInitialised)
            {
                // Passes the raw selected index to Cabinet, which decides whether anything
                // changes.
                Cabinet = cmbCabinets.SelectedIndex;
            }
        }
        #endregion

        #region Variables
        private Patch m_currentPatch = new Patch();
        private AmpConnection m_ampConnection;

        private bool m_bInitialised;
        #endregion

        private ImageBrush imgBr112;
        private ImageBrush imgBr412;
        private int m_nCabinet;
    }
}
