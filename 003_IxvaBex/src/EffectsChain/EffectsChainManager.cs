using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using IxvaBex.USB;
using FenvaVo;
using FenvaVo.Amp;

namespace IxvaBex.EffectsChain
{
    /// <summary>
    /// The twin of FrontPanelManager for the effects: one chain per range, built once and reused,
    /// plus the bass chain, which takes over while a bass voice is selected. The EffectsChain shown
    /// first is not in the map and serves until a range is known.
    /// </summary>
    public partial class EffectsChainManager : UserControl, IEffectsChain
    {
        public EffectsChainManager()
        {
            _effectsChainsByAmpRange = new Dictionary<AmpRange, IEffectsChain>
                                    {
                                        {Amps.IDSeries, new EffectsChain()},
                                        {Amps.IDCore, new EffectsChain()},
                                        {Amps.GLEMRange, new EffectsChain()},
                                        {Amps.Kennet, new KennetEffectsChain()},
                                    };
            _bassEffectsChain = new BassEffectsChain();
            InitializeComponent();
            _rangeEffectsChain = new EffectsChain();
            _effectsChain = _rangeEffectsChain;
            this.LayoutRoot.Children.Add(_effectsChain as UserControl);
        }

        private IEffectsChain _effectsChain;

        public AmpConnection Amp
        {
            get { return _effectsChain.Amp; }
            set
            {
                _amp = value;
                _effectsChain.Amp = _amp;
                SendAmpToNewEffectsChain(this, null);
                _amp.AmpConnectedChanged += this.SendAmpToNewEffectsChain;
            }
        }

        /// <summary>
        /// Nothing happens while the range is null; a range not in the map throws
        /// KeyNotFoundException inside the queued call.
        /// </summary>
        private void SendAmpToNewEffectsChain(object sender, EventArgs e)
        {
            if (_amp.CurrentAmpRange != null)
            {
                // Queued because it changes LayoutRoot.
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    _rangeEffectsChain = _effectsChainsByAmpRange[_amp.CurrentAmpRange];
                    ShowEffectsChain(_rangeEffectsChain);
                });
            }
        }

        /// <summary>
        /// Called by every front panel with the voice as sent to the amp: a bass voice brings in the
        /// bass chain, any other voice the chain of the connected range. bIsSecondGeneration is the
        /// flag EffectsManager.SwitchEffectsIfNeeded takes; the second-generation (Kennet) chain
        /// already comes with the range here.
        /// </summary>
        public void SwitchEffectsIfNeeded(int bankVoice, bool bIsSecondGeneration = false)
        {
            ShowEffectsChain(Patch.IsBassVoice(bankVoice) ? _bassEffectsChain : _rangeEffectsChain);
        }

        /// <summary>
        /// A chain gets the amp before the patch, because showing a patch reads the amp range. The
        /// effect patches and the patch are copied across from the chain shown until now.
        /// </summary>
        private void ShowEffectsChain(IEffectsChain newEffectsChain)
        {
            if (newEffectsChain == _effectsChain)
            {
                return;
            }

            this.LayoutRoot.Children.Remove(_effectsChain as UserControl);

            newEffectsChain.Amp = _amp;
            newEffectsChain.CurrentModEffectPatch = _effectsChain.CurrentModEffectPatch;
            newEffectsChain.CurrentDlyEffectPatch = _effectsChain.CurrentDlyEffectPatch;
            newEffectsChain.CurrentRvbEffectPatch = _effectsChain.CurrentRvbEffectPatch;
            if (_effectsChain.CurrentPatch != null)
            {
                newEffectsChain.CurrentPatch = _effectsChain.CurrentPatch;
            }

            _effectsChain = newEffectsChain;
            this.LayoutRoot.Children.Add(_effectsChain as UserControl);
        }

        /// <summary>
        /// Forwards to whichever chain is displayed at the time of the call.
        /// </summary>
        public Patch CurrentPatch
        {
            get { return _effectsChain.CurrentPatch; }
            set { _effectsChain.CurrentPatch = value; }
        }

        public EffectPatch CurrentDlyEffectPatch
        {
            get { return _effectsChain.CurrentDlyEffectPatch; }
            set { _effectsChain.CurrentDlyEffectPatch = value; }
        }

        public EffectPatch CurrentModEffectPatch
        {
            get { return _effectsChain.CurrentModEffectPatch; }
            set { _effectsChain.CurrentModEffectPatch = value; }
        }

        public EffectPatch CurrentRvbEffectPatch
        {
            get { return _effectsChain.CurrentRvbEffectPatch; }
            set { _effectsChain.CurrentRvbEffectPatch = value; }
        }

        public void EnableContextMenus(bool bEnable)
        {
            _effectsChain.EnableContextMenus(bEnable);
        }

        public void RefreshModSpeedFromAmpValue()
        {
            _effectsChain.RefreshModSpeedFromAmpValue();
        }

        public void RefreshDlyTimeFromAmpValue()
        {
            _effectsChain.RefreshDlyTimeFromAmpValue();
        }

        public void SetCurrentDlyType(Patch.DlyTypes dlyType)
        {
            _effectsChain.SetCurrentDlyType(dlyType);
        }

        public void SetCurrentModType(Patch.ModTypes modType)
        {
            _effectsChain.SetCurrentModType(modType);
        }

        public void SetCurrentRvbType(Patch.RvbTypes rvbType)
        {
            _effectsChain.SetCurrentRvbType(rvbType);
        }

        public double GetCurrentModMaxRateMS(bool bIsSecondGeneration = false)
        {
            return _effectsChain.GetCurrentModMaxRateMS(bIsSecondGeneration);
        }

        public double GetCurrentModMinRateMS(bool bIsSecondGeneration = false)
        {
            return _effectsChain.GetCurrentModMinRateMS(bIsSecondGeneration);
        }

        public void UnsetMismatchIndications()
        {
            _effectsChain.UnsetMismatchIndications();
        }

        private AmpConnection _amp;
        private IEffectsChain _rangeEffectsChain;
        private readonly IEffectsChain _bassEffectsChain;

        private readonly Dictionary<AmpRange, IEffectsChain> _effectsChainsByAmpRange;
    }
}
