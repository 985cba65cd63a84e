/*
 * Hosts one front panel in LayoutRoot and forwards the IFrontPanel members to it. It starts with a
 * plain FrontPanel. Each time the amp connection raises AmpConnectedChanged, it looks up the panel
 * for the connection's current amp range and carries the patch and the three edited flags across.
 * It then swaps the new panel in on the UI dispatcher. Panels are created once in the constructor
 * and reused, so returning to an earlier range shows the same panel object again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using IxvaBex.USB;
using System.Collections.Generic;
using FenvaVo;
using FenvaVo.Amp;

namespace IxvaBex.FrontPanel
{
    public partial class FrontPanelManager : UserControl, IFrontPanel
    {
        public FrontPanelManager()
        {
            // IDSeries and IDCore get separate FrontPanel instances. Any amp range not listed here
            // makes the lookup in SendAmpToNewFrontPanel throw.
            _frontPanelsByAmpRange = new Dictionary<AmpRange, IFrontPanel>
                                    {
                                        {Amps.IDSeries, new FrontPanel()},
                                        {Amps.IDCore, new FrontPanel()},
                                        {Amps.GLEMRange, new GLEMFrontPanel()},
                                        {Amps.Kennet, new KennetFrontPanel()},
                                    };
            InitializeComponent();
            // This starting panel is not one of the dictionary entries, so the first swap always
            // replaces it.
            _frontPanel = new FrontPanel();
            this.LayoutRoot.Children.Add(_frontPanel as UserControl);
        }

        private IFrontPanel _frontPanel;

        public AmpConnection Amp
        {
            // Returns the amp held by the panel on display, which can differ from _amp until the
            // queued swap has run.
            get { return _frontPanel.Amp; }
            set
            {
                // The current range is applied at once. A subscription is also added on every
                // assignment, so setting Amp twice makes each change trigger the swap twice.
                _amp = value;
                SendAmpToNewFrontPanel(this, null);
                _amp.AmpConnectedChanged += this.SendAmpToNewFrontPanel;
            }
        }

        private void SendAmpToNewFrontPanel(object sender, EventArgs e)
        {
            // When there is no amp range yet, the current panel stays as it is.
            if (_amp.CurrentAmpRange != null)
            {
                // The swap is posted to the UI dispatcher because it changes LayoutRoot and may be
                // started by a connection event.
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    //Remove the existing front panel GUI as the amp range could have changed.
                    this.LayoutRoot.Children.Remove(_frontPanel as UserControl);
                
                    //Tell the old front panel not to refresh the GUI.
                    _frontPanel.Amp = null; 

                    // When the range has not changed, this is the panel already shown. It is
                    // removed and added back, and its Amp is cleared and then set again.
                    IFrontPanel newFrontPanel = _frontPanelsByAmpRange[_amp.CurrentAmpRange];
                    newFrontPanel.Amp = _amp;
                    
                    //Copy the patch details across.
                    newFrontPanel.CurrentPatch = _frontPanel.CurrentPatch;
                    // Only the patch and these three flags carry over to the new panel; any other
                    // state stays with the old one.
                    newFrontPanel.DlyEffectPatchEdited = _frontPanel.DlyEffectPatchEdited;
                    newFrontPanel.ModEffectPatchEdited = _frontPanel.ModEffectPatchEdited;
                    newFrontPanel.RvbEffectPatchEdited = _frontPanel.RvbEffectPatchEdited;

                    //Now set the variable and add to the GUI.
                    _frontPanel = newFrontPanel;
                    // After this, every forwarding member below acts on the new panel.
                    this.LayoutRoot.Children.Add(_frontPanel as UserControl);
                });
            }
        }

        /// <summary>
        /// Reads and writes go to whichever panel is on display when the call is made.
        /// </summary>
        public Patch CurrentPatch
        {
            get { return _frontPanel.CurrentPatch; }
            set { _frontPanel.CurrentPatch = value; }
        }

        public bool DlyEffectPatchEdited
        {
            get { return _frontPanel.DlyEffectPatchEdited; }
            set { _frontPanel.DlyEffectPatchEdited = value;  }
        }

        public bool ModEffectPatchEdited
        {
            get { return _frontPanel.ModEffectPatchEdited; }
            set { _frontPanel.ModEffectPatchEdited = value; }
        }

        public bool RvbEffectPatchEdited
        {
            get { return _frontPanel.RvbEffectPatchEdited; }
            set { _frontPanel.RvbEffectPatchEdited = value; }
        }

        public void ClearEffects()
        {
            _frontPanel.ClearEffects();
        }


        public void ClearEffectPatch(Patch.EffectTypes effectType)
        {
            _frontPanel.ClearEffectPatch(effectType);
        }

        /// <summary>
        /// The ref is passed through, so a reassignment by the panel reaches the caller.
        /// </summary>
        public void SetLoadedEffectPatch(ref EffectPatch effectPatch)
        {
            _frontPanel.SetLoadedEffectPatch(ref effectPatch);
        }

        private AmpConnection _amp;

        private readonly Dictionary<AmpRange, IFrontPanel> _frontPanelsByAmpRange;
    }
}
