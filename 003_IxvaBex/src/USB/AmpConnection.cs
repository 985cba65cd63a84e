/*
 * Gives the program one shared amp connection: a lazily created wrapper around an
 * AmpConnectionBase that forwards every property and method to it and re-raises all of its events
 * as its own. Callers reach it only through Instance, which builds the wrapper and its inner
 * connection on first use under a lock. The constructor subscribes to every event on the inner
 * connection, so notifications flow inner connection, private handler, public event, subscriber.
 * No state lives here besides the inner connection reference; all reads and writes pass straight
 * through.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using FenvaVo;
using FenvaVo.Amp;
using IxvaBex.Amp;

namespace IxvaBex.USB
{
    
    // AmpConnection class which wraps/proxies another IAmpConnection
    // and re-publishes its events.
     
    public class AmpConnection : INotifyPropertyChanged, IAmpConnection
    {
        /// <summary>
        /// Holds the single wrapper; it stays null until the first read of Instance and nothing in
        /// this class resets it afterwards.
        /// </summary>
        static AmpConnection m_wrapper = null;
        /// <summary>
        /// Static and readonly, so every thread locks the same object when reading Instance.
        /// </summary>
        static readonly Object m_padlock = new Object();
        /// <summary>
        /// Set once in the constructor; every member of this class forwards to this object.
        /// </summary>
        IAmpConnection m_ampInstance;
 
        /// <summary>
        /// Returns the same wrapper on every call; the first call also creates the
        /// AmpConnectionBase it wraps, inside the lock.
        /// </summary>
        public static AmpConnection Instance
        {
            get
            {
                // Singleton access.
                lock (m_padlock)
                {
                    // The null test sits inside the lock, so two threads reading Instance for the
                    // first time create one wrapper and one inner connection, not two; later reads
                    // still take the lock before returning.
                    if (m_wrapper == null)
                    {
                        // Since we only have one for now, hardcode.
                        m_wrapper = new AmpConnection(new AmpConnectionBase());
                    }
                    return m_wrapper;
                }
            }
        }

        /// <summary>
        /// Private, so within this class Instance is the only way to obtain a wrapper.
        /// </summary>
        private AmpConnection(IAmpConnection connection)
        {
            // The field must be assigned before the subscriptions below, since each one is made
            // through it.
            m_ampInstance = connection;

            // Wire up events, to re-publish.
            m_ampInstance.AmpConnectedChanged += new EventHandler(m_ampInstance_AmpConnectedChanged);
            // Re-raising PropertyChanged lets code that listens on this wrapper see changes to the
            // pass-through properties, which hold no values of their own here.
            m_ampInstance.PropertyChanged += new PropertyChangedEventHandler(m_ampInstance_PropertyChanged);
            m_ampInstance.UsbDataReceived += new EventHandler(m_ampInstance_UsbDataReceived);
            m_ampInstance.CurrentlySyncingPatchesChanged += new EventHandler<FlagChangedEventArgs>(m_ampInstance_CurrentlySyncingPatchesChanged);
            m_ampInstance.PatchSyncingErrorOcurred += new EventHandler<ErrorEventArgs>(m_ampInstance_PatchSyncingErrorOcurred);
            m_ampInstance.FirmwareErrorOcurred += new EventHandler<ErrorEventArgs>(m_ampInstance_FirmwareErrorOcurred);
            m_ampInstance.UpgradingFirmwareChanged += new EventHandler<FlagChangedEventArgs>(m_ampInstance_UpgradingFirmwareChanged);
            m_ampInstance.UpgradingFirmwareProgressChanged += new EventHandler<ProgressUpdateEventArgs>(m_ampInstance_UpgradingFirmwareProgressChanged);
            m_ampInstance.TunerMessageReceived += new EventHandler<GenericEventArgs<TunerMessage>>(m_ampInstance_TunerMessageReceived);
            m_ampInstance.TunerModeChanged += new EventHandler<FlagChangedEventArgs>(m_ampInstance_TunerModeChanged);
            // The handlers are never unsubscribed, so the inner connection keeps this wrapper
            // reachable for as long as the inner connection itself lives.
            m_ampInstance.CurrentPatchChanged += new EventHandler<GenericEventArgs<Int32>>(m_ampInstance_CurrentPatchChanged);
        }

        /// <summary>
        /// Every event here mirrors the inner connection's event of the same name and is raised
        /// only from the matching handler in the Events region, with the inner sender and
        /// arguments.
        /// </summary>
        public event EventHandler AmpConnectedChanged;
        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler UsbDataReceived;
        public event EventHandler<FlagChangedEventArgs> CurrentlySyncingPatchesChanged;
        public event EventHandler<ErrorEventArgs> PatchSyncingErrorOcurred;
        public event EventHandler<ErrorEventArgs> FirmwareErrorOcurred;
        public event EventHandler<GenericEventArgs<Int32>> CurrentPatchChanged;
        public event EventHandler<FlagChangedEventArgs> UpgradingFirmwareChanged;
        public event EventHandler<ProgressUpdateEventArgs> UpgradingFirmwareProgressChanged;
        public event EventHandler<GenericEventArgs<TunerMessage>> TunerMessageReceived;
        public event EventHandler<FlagChangedEventArgs> TunerModeChanged;

        /// <summary>
        /// Answers by asking the inner connection; nothing about the patch or location is checked
        /// here.
        /// </summary>
        public bool CanStorePatchInAmp(Patch patch, int targetLocation)
        {
            return m_ampInstance.CanStorePatchInAmp(patch, targetLocation);
        }

        /// <summary>
        /// Companion to CanStorePatchInAmp with the same arguments, returning whatever text the
        /// inner connection gives.
        /// </summary>
        public string CanStorePatchInAmpReason(Patch patch, int targetLocation)
        {
            return m_ampInstance.CanStorePatchInAmpReason(patch, targetLocation);
        }

        public Boolean IsServerConnected 
        { 
            get { return m_ampInstance.IsServerConnected; } 
        }
 
        public Boolean AmpConnected
        {
            get { return m_ampInstance.AmpConnected; }
            // Writes go straight to the inner connection; any AmpConnectedChanged or
            // PropertyChanged that follows comes from it through the handlers below.
            set { m_ampInstance.AmpConnected = value; }
        }
        
        public Version AmpFirmwareVersion 
        { 
            get { return m_ampInstance.AmpFirmwareVersion; } 
        }
        
        public AmpRange CurrentAmpRange 
        { 
            get { return m_ampInstance.CurrentAmpRange; } 
        }
        
        public Boolean CurrentlySyncingPatches
        {
            get { return m_ampInstance.CurrentlySyncingPatches; }
            // As with AmpConnected, the value is not stored here; a change is only seen through
            // the inner connection's events.
            set { m_ampInstance.CurrentlySyncingPatches = value; }
        }
        
        public Int32 CurrentPatch
        {
            get { return m_ampInstance.CurrentPatch; }
        }
        
        public Boolean UpgradingFirmware
        {
            get { return m_ampInstance.UpgradingFirmware; }
        }

        public Boolean IsFirmwareUpgradeAvailable
        {
            get { return m_ampInstance.IsFirmwareUpgradeAvailable; }
        }

        public Boolean IsAdobeFlashInstalled
        {
            get { return m_ampInstance.IsAdobeFlashInstalled; }
        }

        public Boolean TunerMode
        {
            get { return m_ampInstance.TunerMode; }
        }
        
        public String FirmwareSuccessMessage 
        { 
            get { return m_ampInstance.FirmwareSuccessMessage; } 
        }

        public void GetAmpPatchData(int nTargetPatch)
        {
            // Only starts the request on the inner connection; results reach callers, if at all,
            // through the inner connection's events.
            m_ampInstance.GetAmpPatchData(nTargetPatch);
        }

        public Int32 GetParameter(enParameterMessageID enParameterID)
        {
            return m_ampInstance.GetParameter(enParameterID);
        }
        
        public void RestoreInitialParameterValues()
        {
            m_ampInstance.RestoreInitialParameterValues();
        }
        
        public void SendAudioControl(enAudioControlMessageID enAudioControlID, int nValue)
        {
            m_ampInstance.SendAudioControl(enAudioControlID, nValue);
        }
        
        public void SendAudioControl(enAudioControlMessageID enStartAudioControlID, Byte[] byArrValues)
        {
            m_ampInstance.SendAudioControl(enStartAudioControlID, byArrValues);
        }

        public void SendDistributorModelSelectMessage(byte byValue)
        {
            m_ampInstance.SendDistributorModelSelectMessage(byValue);
        }
        
        public void SendParameter(enParameterMessageID enParameterID, int nValue)
        {
            m_ampInstance.SendParameter(enParameterID, nValue);
        }
        
        /// <summary>
        /// Both SendParameters overloads forward unchanged; the list is passed as the same
        /// reference, not copied here.
        /// </summary>
        public void SendParameters(enParameterMessageID enStartParameterID, List<Byte> lstValues)
        {
            m_ampInstance.SendParameters(enStartParameterID, lstValues);
        }
        
        public void SendParameters(Patch patch)
        {
            m_ampInstance.SendParameters(patch);
        }

        public void SendRecallPatchCommand(int nPatchNum)
        {
            m_ampInstance.SendRecallPatchCommand(nPatchNum);
        }
        
        public void SendSetting(enSettingsMessageID enSettingID, int nValue)
        {
            m_ampInstance.SendSetting(enSettingID, nValue);
        }
        
        public void SendSetting(enSettingsMessageID enStartSettingID, Byte[] byArrValues)
        {
            m_ampInstance.SendSetting(enStartSettingID, byArrValues);
        }
        
        public void SendStartFirmwareUpdateCommand()
        {
            m_ampInstance.SendStartFirmwareUpdateCommand();
        }
        
        public void SendFirmwareUpdateCommand(enFirmwareMessageID enCommand, Byte firmwareMessageDelay)
        {
            m_ampInstance.SendFirmwareUpdateCommand(enCommand, firmwareMessageDelay);
        }
        
        /// <summary>
        /// The flag is always passed on explicitly, so a caller using this class without naming it
        /// sends true, whatever default the interface declares.
        /// </summary>
        public void SendFirmwareUpdateData(enFirmwareMessageID enDataType, Byte[] byArrData, Boolean bRandomiseEmptyBytes = true)
        {
            m_ampInstance.SendFirmwareUpdateData(enDataType, byArrData, bRandomiseEmptyBytes);
        }
        
        /// <summary>
        /// Forwarded as a direct call, so the caller waits for as long as the inner method takes to
        /// return.
        /// </summary>
        public void SendStartupHandshakeUntilSuccessful()
        {
            m_ampInstance.SendStartupHandshakeUntilSuccessful();
        }
        
        public void SendTunerMessage(enTunerMessageID enTunerID, Int32 nValue)
        {
            m_ampInstance.SendTunerMessage(enTunerID, nValue);
         }
        
        public void SetParameter(Patch patch)
        {
            m_ampInstance.SetParameter(patch);
        }
        
        /// <summary>
        /// StartSyncingPatches and StopSyncingPatches both forward without tracking state here;
        /// CurrentlySyncingPatches and its change event come from the inner connection.
        /// </summary>
        public void StopSyncingPatches()
        {
            m_ampInstance.StopSyncingPatches();
        }

        public void StorePatchInAmp(Patch patch, int nTargetLocation)
        {
            m_ampInstance.StorePatchInAmp(patch, nTargetLocation);
        }
        
        public void StartSyncingPatches()
        {
            m_ampInstance.StartSyncingPatches();
        }
        
        public void SendLogMessage(string message)
        {
            m_ampInstance.SendLogMessage(message);
        }

        public void SendPacket(byte[] packet)
        {
            // The packet array goes to the inner connection as given, with no length or content
            // checks here.
            m_ampInstance.SendPacket(packet);
        }
    
        #region Events
        
        /// <summary>
        /// Each handler below follows one pattern: if anything is subscribed to the matching public
        /// event, invoke it with the sender and arguments received; otherwise the notification is
        /// dropped, since nothing is queued.
        /// </summary>
        void m_ampInstance_AmpConnectedChanged(object sender, EventArgs e)
        {
            if (AmpConnectedChanged != null)
            {
                // The sender passed on is the inner connection, not this wrapper, so subscribers
                // must not expect to compare it to Instance.
                AmpConnectedChanged(sender, e);
            }
        }

        void m_ampInstance_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                // Property names pass through unchanged, and they line up because this class
                // exposes the same property names as the inner connection.
                PropertyChanged(sender, e);
            }
        }
        
        void m_ampInstance_UsbDataReceived(object sender, EventArgs e)
        {
            if (UsbDataReceived != null)
            {
                // UsbDataReceived carries plain EventArgs, so any received data must be read from
                // the inner sender rather than from the arguments.
                UsbDataReceived(sender, e);
            }
        }

        void m_ampInstance_CurrentlySyncingPatchesChanged(object sender, FlagChangedEventArgs e)
        {
            if (CurrentlySyncingPatchesChanged != null)
            {
                CurrentlySyncingPatchesChanged(sender, e);
            }
        }
        
        void m_ampInstance_PatchSyncingErrorOcurred(object sender, ErrorEventArgs e)
        {
            if (PatchSyncingErrorOcurred != null)
            {
                // Patch syncing and firmware errors arrive as separate events with the same
                // argument type and are kept separate when re-raised.
                PatchSyncingErrorOcurred(sender, e);
            }
        }

        void m_ampInstance_FirmwareErrorOcurred(object sender, ErrorEventArgs e)
        {
            if (FirmwareErrorOcurred != null)
            {
                FirmwareErrorOcurred(sender, e);
            }
        }

        void m_ampInstance_CurrentPatchChanged(object sender, GenericEventArgs<int> e)
        {
            if (CurrentPatchChanged != null)
            {
                // The integer payload is passed on untouched, so subscribers receive the same
                // GenericEventArgs object the inner connection raised.
                CurrentPatchChanged(sender, e);
            }
        }

        void m_ampInstance_UpgradingFirmwareChanged(object sender, FlagChangedEventArgs e)
        {
            if (UpgradingFirmwareChanged != null)
            {
                UpgradingFirmwareChanged(sender, e);
            }
        }

        void m_ampInstance_UpgradingFirmwareProgressChanged(object sender, ProgressUpdateEventArgs e)
        {
            if (UpgradingFirmwareProgressChanged != null)
            {
                // Progress arguments are re-raised as received, so progress values follow whatever
                // range the inner connection uses.
                UpgradingFirmwareProgressChanged(sender, e);
            }
        }

        void m_ampInstance_TunerMessageReceived(object sender, GenericEventArgs<TunerMessage> e)                
        {
            if (TunerMessageReceived != null)
            {
                // Tuner messages pass through one at a time, in the order the inner connection
                // raises them.
                TunerMessageReceived(sender, e);
            }
        }

        void m_ampInstance_TunerModeChanged(object sender, FlagChangedEventArgs e)                
        {
            if (TunerModeChanged != null)
            {
                // TunerMode changes arrive as FlagChangedEventArgs like the sync and firmware
                // flags, and subscribers read the new state from those arguments or from the
                // TunerMode property.
                TunerModeChanged(sender, e);
            }
        }

        #endregion        
    }
}
