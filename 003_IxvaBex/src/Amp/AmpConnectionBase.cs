/*
 * Links the application to an amplifier through a SocketConnection. Outgoing commands are built as
 * 64-byte packets and handed to the socket: a type byte, a sub-ID, a third header byte, a data
 * count, then up to 60 data bytes, with unused bytes usually random filler. Incoming packets are
 * drained from the socket's queue and dispatched by their first byte, and a local parameter cache
 * mirrors values both sent and reported. Patch syncing is a request/reply loop: a BackgroundWorker
 * waits on a ManualResetEvent, reply handlers wake it, and a DispatcherTimer re-sends or gives up.
 * A handshake repeats every three seconds after connection until answered; its reply either offers
 * a firmware package or starts the sync.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Threading;
using Microsoft.Xna.Framework.Media;
using IxvaBex.ParameterData;
using IxvaBex.PatchData;
using IxvaBex.Logging;
using IxvaBex.FirmwareUpgrade;
using System.Windows;
using IxvaBex.Utilities;
using IxvaBex.SplashScreens;
using FenvaVo;
using FenvaVo.Amp;
using FenvaVo.Utilities;
// Full .NET also has System.IO.ErrorEventArgs; the events here carry the library's.
using ErrorEventArgs = FenvaVo.ErrorEventArgs;

namespace IxvaBex.Amp
{
    /// <summary>
    /// Implements IAmpConnection. The constructor starts the patch-sync worker at once, so every
    /// instance owns a BackgroundWorker thread that blocks on m_evPatchSync for as long as the
    /// process runs, because PatchSync_DoWork never returns.
    /// </summary>
    public class AmpConnectionBase : IAmpConnection
    {

        #region Public

        /// <summary>
        /// These events are raised synchronously on whatever thread changes the state; for received
        /// packets that is the thread raising the socket's MessagesRecieved event, so handlers that
        /// touch UI must marshal to the dispatcher themselves.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler AmpConnectedChanged;
        public event EventHandler UsbDataReceived;
        public event EventHandler<FlagChangedEventArgs> CurrentlySyncingPatchesChanged;
        public event EventHandler<GenericEventArgs<int>> CurrentPatchChanged;
        public event EventHandler<ErrorEventArgs> PatchSyncingErrorOcurred;
        public event EventHandler<ErrorEventArgs> FirmwareErrorOcurred;
        public event EventHandler<FlagChangedEventArgs> UpgradingFirmwareChanged;
        public event EventHandler<ProgressUpdateEventArgs> UpgradingFirmwareProgressChanged;
        public event EventHandler<GenericEventArgs<TunerMessage>> TunerMessageReceived;
        public event EventHandler<FlagChangedEventArgs> TunerModeChanged;
        /// <summary>
        /// The setter raises CurrentlySyncingPatchesChanged on every assignment, including one that
        /// leaves the value unchanged; reply handlers, the timeout tick and the disconnect path all
        /// write it while holding m_patchLock.
        /// </summary>
        public bool CurrentlySyncingPatches
        {
            get
            {
                return m_currentlySyncingPatches;
            }
            set
            {
                m_currentlySyncingPatches = value;
                OnCurrentlySyncingPatchesChanged();
            }
        }
        /// <summary>
        /// Set only from a Status reply in ParsePatch, where byte 2 of the packet is the slot
        /// number; each assignment raises CurrentPatchChanged even if the number is the same.
        /// </summary>
        public int CurrentPatch
        {
            get { return m_currentPatch; }
            private set
            {
                m_currentPatch = value;
                OnCurrentPatchChanged();
            }
        }
        /// <summary>
        /// Reflects the socket link itself, which is tracked apart from AmpConnected; the latter
        /// changes only when a UsbConnectionState packet arrives over that link.
        /// </summary>
        public bool IsServerConnected
        {
            get { return m_socketConnection.ConnectedToServer; }
        }
        /// <summary>
        /// Acts only on a real change. Going to connected starts the handshake loop unless a
        /// firmware upgrade is running, after a five-second sleep if the last upgrade ended
        /// cleanly. Going to disconnected clears handshake, upgrade and demo state, hides the wait
        /// splash and, outside startup, abandons a running sync with an error event.
        /// AmpConnectedChanged fires after either branch.
        /// </summary>
        public bool AmpConnected
        {
            get { return m_bAmpconnected; }
            set
            {
                if (value != m_bAmpconnected)
                {
                    m_bAmpconnected = value;

                    if (m_bAmpconnected)
                    {
                        if (!UpgradingFirmware)
                        {
                            // App.FirmwareWasUpdated is set in OnUpgradingFirmwareChanged when an
                            // upgrade ends with no package error. This sleep blocks the thread
                            // that parsed the UsbConnectionState packet while it holds
                            // m_messageLock, so all later packets wait those five seconds.
                            if (App.FirmwareWasUpdated)
                            {
                                // give amp time to settle after firmware update.
                                System.Threading.Thread.Sleep(5000);
                            }

                            // Returns at once; a background task keeps re-sending the handshake
                            // until a reply sets m_handshakeResponseReceived.
                            SendStartupHandshakeUntilSuccessful();
                        }
                    }
                    else
                    {
                        // Ensure that a subsequent reconnect of the amp will result in the unit 
                        // requesting the firmware update again.
                        m_handshakeResponseReceived = false;

                        // Recomputed from the next handshake reply in ParseConnectionHandshake.
                        IsFirmwareUpgradeAvailable = false;

                        GlobalSettingsData.Instance.DemoMode = false;

                        // Queued to the UI dispatcher because this setter runs on the
                        // message-parsing thread.
                        Deployment.Current.Dispatcher.BeginInvoke(() => PleaseWaitSplash.Instance.ShowSplash(false));

                        if (!App.StartingUp)
                        {
                            // The sync fields are reset to the values PatchSyncTimeout_Tick uses
                            // when retries run out, so a later StartSyncingPatches begins again at
                            // slot 1 with a name request and 25 counted tries.
                            lock (m_patchLock)
                            {
                                if (CurrentlySyncingPatches == true)
                                {
                                    m_nCurrentPatchToSync = 1;
                                    m_nPatchSyncTries = 25;
                                    m_bRetryPatchSyncMessage = true;
                                    m_enNextPatchSyncMsgToSend = enPatchSyncMessageID.COMMAND_GET_PATCH_NAME;
                                    CurrentlySyncingPatches = false;

                                    OnPatchSyncingErrorOcurred("The amplifier patches were not synced to the Library as the USB connection was lost");
                                }
                            }
                        }
                    }

                    OnAmpConnectedChanged();
                }
            }
        }
        /// <summary>
        /// Set from each handshake reply by the current range's AmpMessageParser in
        /// ParseConnectionHandshake; null before the first reply.
        /// </summary>
        public Version AmpFirmwareVersion { get; protected set; }
        /// <summary>
        /// No change check is made, and PropertyChanged is raised from a new task rather than
        /// inline, so listeners are notified asynchronously and not on the thread that set the
        /// range.
        /// </summary>
        public AmpRange CurrentAmpRange
        {
            get
            {
                return _currentAmpRange;
            }
            protected set
            {
                _currentAmpRange = value;

                Task.Factory.StartNew(() => OnPropertyChanged("CurrentAmpRange"));
            }
        }
        /// <summary>
        /// Recomputed from FirmwareLibrary on each handshake reply and cleared on disconnect.
        /// </summary>
        public bool IsFirmwareUpgradeAvailable { get; private set; }
        /// <summary>
        /// Filled from the FlashDetectReplyMessage that answers the request sent in SetupServer.
        /// </summary>
        public bool IsAdobeFlashInstalled { get; private set; }
        /// <summary>
        /// Changed only by a Tuner_Enable setting from the amp, where 1 means on and any other
        /// value off; each assignment raises TunerModeChanged.
        /// </summary>
        public bool TunerMode
        {
            get { return m_tunerMode; }
            private set
            {
                m_tunerMode = value;
                OnTunerModeChanged();
            }
        }
        /// <summary>
        /// False while no package has been assigned; a package is assigned when a handshake offers
        /// an upgrade or when a firmware-type packet arrives before any handshake.
        /// </summary>
        public bool UpgradingFirmware => FirmwarePackage != null && FirmwarePackage.IsUpgradingFirmware;
        /// <summary>
        /// Reads the current package directly, so a package must have been assigned first or this
        /// throws NullReferenceException.
        /// </summary>
        public string FirmwareSuccessMessage => FirmwarePackage.SuccessMessage;

        /// <summary>
        /// Stops the retry timer and lowers the worker's event, but leaves CurrentlySyncingPatches
        /// and the slot counters as they are; a name or data reply that arrives afterwards still
        /// sets the event and moves the loop on.
        /// </summary>
        public void StopSyncingPatches()
        {
            m_tPatchSyncTimeout.Stop();
            m_evPatchSync.Reset();
        }
        /// <summary>
        /// Reads the local cache, not the amp: the value is whatever was last sent through
        /// SendParameter or SendParameters, copied in from a patch, or received in a parameter
        /// packet, looked up by numeric parameter ID.
        /// </summary>
        public int GetParameter(enParameterMessageID enParameterID)
        {
            return m_Parameters[Convert.ToInt32(enParameterID)].ParamValue;
        }
        /// <summary>
        /// Copies a patch into the local cache only; nothing is sent. The field-to-ID mapping is
        /// the same as the cache update in ComposePatchMessage, and the effects-order and
        /// slot-contents entries are always set to 0.
        /// </summary>
        public void SetParameter(Patch patch)
        {
            SetParameter(Convert.ToInt32(enParameterMessageID.Voice),       (int)patch.Voice);
            SetParameter(Convert.ToInt32(enParameterMessageID.Gain),        patch.Gain);
            SetParameter(Convert.ToInt32(enParameterMessageID.Volume),      patch.Volume);
            SetParameter(Convert.ToInt32(enParameterMessageID.Bass),        patch.Bass);
            SetParameter(Convert.ToInt32(enParameterMessageID.Middle),      patch.Middle);
            SetParameter(Convert.ToInt32(enParameterMessageID.Treble),      patch.Treble);
            SetParameter(Convert.ToInt32(enParameterMessageID.ISF),         patch.ISF);
            SetParameter(Convert.ToInt32(enParameterMessageID.TVP),         (int)patch.TVP);
            SetParameter(Convert.ToInt32(enParameterMessageID.TVPOn),       Convert.ToInt32(patch.TvpOn));
            SetParameter(Convert.ToInt32(enParameterMessageID.ModOn),       Convert.ToInt32(patch.ModOn));
            SetParameter(Convert.ToInt32(enParameterMessageID.DlyOn),       Convert.ToInt32(patch.DlyOn));
            SetParameter(Convert.ToInt32(enParameterMessageID.RvbOn),       Convert.ToInt32(patch.RvbOn));
            SetParameter(Convert.ToInt32(enParameterMessageID.ModType),     (int)patch.CurrentMod);
            SetParameter(Convert.ToInt32(enParameterMessageID.ModAdjust),   patch.ModAdjust);
            SetParameter(Convert.ToInt32(enParameterMessageID.ModAdjust2),  patch.ModAdjust2);
            SetParameter(Convert.ToInt32(enParameterMessageID.ModLevel),    patch.ModLevel);
            SetParameter(Convert.ToInt32(enParameterMessageID.ModRate),     patch.ModRate);
            SetParameter(Convert.ToInt32(enParameterMessageID.DlyType),     (int)patch.CurrentDly);
            SetParameter(Convert.ToInt32(enParameterMessageID.DlyAdjust),   patch.DlyAdjust);
            SetParameter(Convert.ToInt32(enParameterMessageID.DlyAdjust2),  patch.DlyAdjust2);
            SetParameter(Convert.ToInt32(enParameterMessageID.DlyLevel),    patch.DlyLevel);

            // BitConverter orders the bytes by platform; on little-endian machines a tempo of 500
            // (0x01F4) caches DlyTapLo as 244 and DlyTapHi as 1.
            byte[] byArrTempo = BitConverter.GetBytes(patch.DlyTempo);
            SetParameter(Convert.ToInt32(enParameterMessageID.DlyTapLo),    byArrTempo[0]);
            SetParameter(Convert.ToInt32(enParameterMessageID.DlyTapHi),    byArrTempo[1]);
            SetParameter(Convert.ToInt32(enParameterMessageID.RvbType),     (int)patch.CurrentRvb);
            SetParameter(Convert.ToInt32(enParameterMessageID.RvbAdjust),   patch.RvbAdjust);
            SetParameter(Convert.ToInt32(enParameterMessageID.RvbAdjust2),  patch.RvbAdjust2);
            SetParameter(Convert.ToInt32(enParameterMessageID.RvbLevel),    patch.RvbLevel);

            SetParameter(Convert.ToInt32(enParameterMessageID.CurrentlyFocusedEffect), (int)patch.FocusedEffect);

            SetParameter(Convert.ToInt32(enParameterMessageID.EffectsOrder1), 0);
            SetParameter(Convert.ToInt32(enParameterMessageID.EffectsOrder2), 0);
            SetParameter(Convert.ToInt32(enParameterMessageID.ModSlot2_1Contents), 0);
            SetParameter(Convert.ToInt32(enParameterMessageID.ModSlot4_3Contents), 0);
            SetParameter(Convert.ToInt32(enParameterMessageID.DlySlot2_1Contents), 0);
            SetParameter(Convert.ToInt32(enParameterMessageID.DlySlot4_3Contents), 0);
        }
        /// <summary>
        /// Sends a Packet that identifies the user's GUI version, then waits in a loop until the 
        /// firmware has responded.
        /// </summary>
        public void SendStartupHandshakeUntilSuccessful()
        {
            // send a startup handshake message until a response is receiced from the amp
            m_task = Task.Factory.StartNew(() =>
            {
                // Runs on a task and polls the flag that ParseConnectionHandshake or the firmware
                // branch of ParseMessage sets; each pass sends one handshake, then waits 3000 ms,
                // so a reply is noticed up to three seconds after it arrives.
                while (!m_handshakeResponseReceived)
                {
                    EldarelLogger.Log("Sending startup handshake");
                    SendStartupHandshake();
                    Thread.Sleep(3000);
                }

                // Clearing the flag on exit lets the loop started by the next connection run
                // again.
                m_handshakeResponseReceived = false;
            });
        }
        /// <summary>
        /// Requests one slot's patch data; the Read_Data reply is decoded in ParsePatch. The slot
        /// goes through Convert.ToByte, so a slot above 255 throws OverflowException before
        /// anything is sent.
        /// </summary>
        public void GetAmpPatchData(int nTargetPatch)
        {
            const int packetLength = 64;
            byte[] byArrMessage = new byte[packetLength];
            // The whole packet is filled with random bytes first, so every byte not written
            // afterwards is random filler rather than zero; the header writes below overwrite
            // bytes 0 to 3.
            m_random.NextBytes(byArrMessage);

            byArrMessage[0] = Convert.ToByte(enMessageType.Patch);
            byArrMessage[1] = Convert.ToByte(enPatchMessageID.Read_Data);
            byArrMessage[2] = Convert.ToByte(nTargetPatch);
            byArrMessage[3] = 0x00;

            SendMessage(byArrMessage);
        }

        /// <summary>
        /// Both checks delegate to the current range's PatchSaveValidator, so CurrentAmpRange must
        /// already have been set by a UsbConnectionState packet.
        /// </summary>
        public bool CanStorePatchInAmp(Patch patch, int targetLocation)
        {
            return CurrentAmpRange.PatchSaveValidator.CanStorePatchInAmp(patch, targetLocation);
        }

        public string CanStorePatchInAmpReason(Patch patch, int targetLocation)
        {
            return CurrentAmpRange.PatchSaveValidator.CanStorePatchInAmpReason(patch, targetLocation);
        }
       
        /// <summary>
        /// Stores in two packets: a Store_Name packet, a 500 ms pause, then a Store_Data packet for
        /// the same slot. A patch the range's validator refuses throws InvalidOperationException
        /// carrying the validator's reason; an over-long name shows a message and stores nothing.
        /// </summary>
        public void StorePatchInAmp(Patch patch, int nTargetLocation)
        {
            if (!CanStorePatchInAmp(patch, nTargetLocation))
            {
                throw new InvalidOperationException(CanStorePatchInAmpReason(patch, nTargetLocation));
            }

            // The limit is counted in UTF-8 bytes, not characters: a 12-character name containing
            // three two-byte letters is 15 bytes, so it fails a hypothetical 14-byte limit though
            // it has only 12 characters.
            if (Encoding.UTF8.GetByteCount(patch.PatchName) > App.PatchNameMaxNumBytes)
            {
                Deployment.Current.Dispatcher.BeginInvoke(delegate ()
                {
                    new MessageWindow("The patch name length exceeds the maximum allowed", "Patch Name Too Long", MessageBoxButton.OK);
                });
                return;
            }

            const int PacketSize = 64;

            byte[] byArrPatchNameMsg = new byte[PacketSize];
            m_random.NextBytes(byArrPatchNameMsg);
            byArrPatchNameMsg[0] = Convert.ToByte(enMessageType.Patch);
            byArrPatchNameMsg[1] = Convert.ToByte(enPatchMessageID.Store_Name);
            byArrPatchNameMsg[2] = Convert.ToByte(nTargetLocation);
            // Byte 3 always carries the full name-field length, and the name is copied into a
            // zeroed array of that length, so a short name goes out as its bytes followed by zero
            // padding.
            byArrPatchNameMsg[3] = Convert.ToByte(App.PatchNameMaxNumBytes);

            byte[] aNameBytes = Encoding.UTF8.GetBytes(patch.PatchName);
            byte[] byArrPatchNameData = new byte[App.PatchNameMaxNumBytes];

            for (int i = 0; i < aNameBytes.Length; i++)
            {
                byArrPatchNameData[i] = aNameBytes[i];
            }


            for (int i = 0; i < App.PatchNameMaxNumBytes; i++)
            {
                byArrPatchNameMsg[i + 4] = byArrPatchNameData[i];
            }

            SendMessage(byArrPatchNameMsg);

            Thread.Sleep(500); // allow time for amp to react to patch name command & prepare buffers.

            // Uses the same data layout as SendParameters(Patch); byte 3 holds the numeric value
            // of DlySlot2_1Contents as the data count.
            byte[] byArrPatchMsg = new byte[PacketSize];
            m_random.NextBytes(byArrPatchMsg);

            byArrPatchMsg[0] = Convert.ToByte(enMessageType.Patch);
            byArrPatchMsg[1] = Convert.ToByte(enPatchMessageID.Store_Data);
            byArrPatchMsg[2] = Convert.ToByte(nTargetLocation);
            byArrPatchMsg[3] = Convert.ToByte(enParameterMessageID.DlySlot2_1Contents);
            // bSetParameter is false, so storing a patch in a slot leaves the local parameter
            // cache as it was.
            ComposePatchMessage(ref patch, ref byArrPatchMsg, false);
            SendMessage(byArrPatchMsg);
        }
        /// <summary>
        /// Asks the amp to load a slot; the local cache is not updated here, and CurrentPatch
        /// changes only when a Status reply arrives.
        /// </summary>
        public void SendRecallPatchCommand(int nPatchNum)
        {
            const int PacketSize = 64;

            byte[] byArrMessage = new byte[PacketSize];
            m_random.NextBytes(byArrMessage);

            byArrMessage[0] = Convert.ToByte(enMessageType.Patch);
            byArrMessage[1] = Convert.ToByte(enPatchMessageID.Recall);
            byArrMessage[2] = Convert.ToByte(nPatchNum);
            byArrMessage[3] = 0x00;
       
            SendMessage(byArrMessage);
        }


        /// <summary>
        /// Picks the packet builder by comparing CurrentAmpRange with the AmpRange instances in
        /// Amps: GLEMRange and Kennet each have their own builder, and any other range, null
        /// included, uses the core builder.
        /// </summary>
        public void SendStartFirmwareUpdateCommand()
        {
            if (CurrentAmpRange == Amps.GLEMRange)
            {
                SendMessage(m_BeamMessageBuilder.BuildStartFirmwareUpgradePacket());
            }
            else if(CurrentAmpRange == Amps.Kennet)
            {
                SendMessage(m_KennetMessageBuilder.BuildStartFirmwareUpgradePacket());
            }
            else
            {
                SendMessage(m_messageBuilder.BuildStartFirmwareUpgradePacket());
            }
        }
        /// <summary>
        /// Sends a firmware command with CRC framing: byte 0 is the command ID, bytes 1 and 2 the
        /// CRC, byte 3 the data count and bytes 4 to 63 the data and filler.
        /// </summary>
        public void SendFirmwareUpdateCommand(enFirmwareMessageID enCommand, byte firmwareMessageDelay)
        {
            const int PacketSize = 64;

            byte[] byArrMessage = new byte[PacketSize];
            m_random.NextBytes(byArrMessage);
            byArrMessage[0] = Convert.ToByte(enCommand);
                
            // Only COMMAND_READ_BOOT_INFO carries data; for every other command the count is 0 and
            // bytes 4 to 63 remain random filler, which still enters the CRC.
            if (enCommand == enFirmwareMessageID.COMMAND_READ_BOOT_INFO)
            {
                byArrMessage[3] = 1;
                // COMMAND_READ_BOOT_INFO carries one data byte, the delay, which is why byte 3 is 1.
                byArrMessage[4] = firmwareMessageDelay; // user defined delay between subseqently sent messages
            }
            else
            {
                byArrMessage[3] = 0; // no data to send
            }

            // Calculate the CRC value...
            byte[] byArrCrcData = new byte[PacketSize - 4];
            // The CRC covers bytes 4 to 63, all 60 bytes after the header whatever the count, and
            // so must be computed after the data is written; its high byte goes to byte 1 and its
            // low byte to byte 2, so 0xA1B2 gives 0xA1 then 0xB2.
            Array.Copy(byArrMessage, 4, byArrCrcData, 0, byArrCrcData.Length);
            UInt16 usCrc = Crc.Calculate(byArrCrcData, byArrCrcData.Length);
            byArrMessage[1] = Convert.ToByte((usCrc >> 8) & 0xFF);
            byArrMessage[2] = Convert.ToByte((usCrc & 0xFF));

            SendMessage(byArrMessage);
        }
        /// <summary>
        /// Sends up to 60 bytes of firmware data with the same CRC framing as
        /// SendFirmwareUpdateCommand. More than 60 bytes makes Array.Copy throw ArgumentException
        /// before anything is sent. With bRandomiseEmptyBytes false the unused tail stays zero, so
        /// identical data yields a repeatable CRC.
        /// </summary>
        public void SendFirmwareUpdateData(enFirmwareMessageID enDataType, byte[] byArrData, bool bRandomiseEmptyBytes = true)
        {
            const int nPacketSize = 64;

            byte[] byArrMessage = new byte[nPacketSize];
            int nCount = byArrData.Length;

            if (bRandomiseEmptyBytes)
            {
                m_random.NextBytes(byArrMessage);
            }

            byArrMessage[0] = Convert.ToByte(enDataType);
            byArrMessage[3] = Convert.ToByte(nCount);

            Array.Copy(byArrData, 0, byArrMessage, 4, nCount);

            // Calculate the CRC value...
            byte[] byArrCrcData = new byte[nPacketSize - 4];
            Array.Copy(byArrMessage, 4, byArrCrcData, 0, byArrCrcData.Length);
            UInt16 usCrc = Crc.Calculate(byArrCrcData, byArrCrcData.Length);
            byArrMessage[1] = Convert.ToByte((usCrc >> 8) & 0xFF);
            byArrMessage[2] = Convert.ToByte((usCrc & 0xFF));

            SendMessage(byArrMessage);
        }
        /// <summary>
        /// Sends one parameter and records it in the cache. The value passes through Convert.ToByte
        /// before the cache is touched, so a value outside 0 to 255 throws OverflowException with
        /// neither the cache nor the amp changed.
        /// </summary>
        public void SendParameter(enParameterMessageID enParameterID, int nValue)
        {
            // END_PARAMETERS marks the end of the parameter IDs and is not a parameter, so it is
            // ignored. SendParameters(Patch) uses it to count parameters.
            if (enParameterID == enParameterMessageID.END_PARAMETERS)
            {
                return;
            }

            const int PacketSize = 64;

            byte[] byArrMessage = new byte[PacketSize];
            m_random.NextBytes(byArrMessage);

            byArrMessage[0] = Convert.ToByte(enMessageType.Parameter);
            byArrMessage[1] = Convert.ToByte(enParameterID);
            byArrMessage[2] = 0x00;
            byArrMessage[3] = 0x01;
            byArrMessage[4] = Convert.ToByte(nValue);

            SetParameter(Convert.ToInt32(enParameterID), nValue);

            SendMessage(byArrMessage);
        }
        /// <summary>
        /// Same single-value layout as SendParameter, with the Settings type and no cache update;
        /// GlobalSettingsData takes amp values only through ParseSetting.
        /// </summary>
        public void SendSetting(enSettingsMessageID enSettingID, int nValue)
        {
            const int PacketSize = 64;

            byte[] byArrMessage = new byte[PacketSize];
            m_random.NextBytes(byArrMessage);

            byArrMessage[0] = Convert.ToByte(enMessageType.Settings);
            byArrMessage[1] = Convert.ToByte(enSettingID);
            byArrMessage[2] = 0x00;
            byArrMessage[3] = 0x01;
            byArrMessage[4] = Convert.ToByte(nValue);

            SendMessage(byArrMessage);
        }
        /// <summary>
        /// Multi-value form: bytes 4 onward hold consecutive setting values starting at
        /// enStartSettingID. An array longer than 60 is dropped with no error, and this packet has
        /// no random filler, so unused bytes are zero.
        /// </summary>
        public void SendSetting(enSettingsMessageID enStartSettingID, byte[] byArrValues)
        {
            const int PacketSize = 64;

            byte[] byArrMessage = new byte[PacketSize];

            if (byArrValues.Length > (PacketSize - 4))
            {
                return;
            }

            byArrMessage[0] = Convert.ToByte(enMessageType.Settings);
            byArrMessage[1] = Convert.ToByte(enStartSettingID);
            byArrMessage[2] = 0x00;
            byArrMessage[3] = Convert.ToByte(byArrValues.Length);

            for (int i = 0; i < byArrValues.Length; i++)
            {
                byArrMessage[i + 4] = byArrValues[i];
            }

            SendMessage(byArrMessage);
        }
        /// <summary>
        /// One tuner value in byte 4; no local state changes. The amp's tuner readings come back
        /// through ParseTunerMessage.
        /// </summary>
        public void SendTunerMessage(enTunerMessageID enTunerID, int nValue)
        {
            const int PacketSize = 64;

            byte[] byArrMessage = new byte[PacketSize];
            m_random.NextBytes(byArrMessage);

            byArrMessage[0] = Convert.ToByte(enMessageType.Tuner);
            byArrMessage[1] = Convert.ToByte(enTunerID);
            byArrMessage[2] = 0x00;
            byArrMessage[3] = 0x01;
            byArrMessage[4] = Convert.ToByte(nValue);

            SendMessage(byArrMessage);
        }

        /// <summary>
        /// Sends consecutive parameter values from enStartParameterID and caches each under ID
        /// start+i; with a start ID of 10 and values [7, 9], IDs 10 and 11 are cached as 7 and 9. A
        /// 61st value throws IndexOutOfRangeException writing byte 64, after 60 values are cached
        /// and before anything is sent.
        /// </summary>
        public void SendParameters(enParameterMessageID enStartParameterID, List<byte> lstValues)
        {
            const int PacketSize = 64;
            byte[] byArrMessage = new byte[PacketSize];
            m_random.NextBytes(byArrMessage);

            byArrMessage[0] = Convert.ToByte(enMessageType.Parameter);
            byArrMessage[1] = Convert.ToByte(enStartParameterID);
            byArrMessage[2] = 0x00;
            byArrMessage[3] = Convert.ToByte(lstValues.Count);

            for (int i = 0; i < lstValues.Count; i++)
            {
                byArrMessage[i + 4] = lstValues[i];
                SetParameter(((int)enStartParameterID) + i, lstValues[i]);
            }

            SendMessage(byArrMessage);
        }
        /// <summary>
        /// Sends a whole patch as one parameter block starting at ID 1 and mirrors it into the
        /// cache through ComposePatchMessage.
        /// </summary>
        public void SendParameters(Patch patch)
        {
            const int PacketSize = 64;
            byte[] byArrMessage = new byte[PacketSize];
            m_random.NextBytes(byArrMessage);

            byArrMessage[0] = Convert.ToByte(enMessageType.Parameter);
            // This sends a full block starting at parameter 1. The count is every parameter ID
            // below END_PARAMETERS.
            byArrMessage[1] = 0x01;
            byArrMessage[2] = 0x00;

            // Counts every parameter ID from 1 up to the one before END_PARAMETERS; if
            // END_PARAMETERS were 43 the count would be 42, covering bytes 4 to 45. Bytes 12 to 16
            // and 38 are not written by ComposePatchMessage and keep random filler.
            int nNumParams = Convert.ToInt32(enParameterMessageID.END_PARAMETERS) - 1;
            byArrMessage[3] = Convert.ToByte(nNumParams);
            ComposePatchMessage(ref patch, ref byArrMessage, true);

            SendMessage(byArrMessage);
        }
        /// <summary>
        /// Audio-control counterpart of SendSetting: one value in byte 4 and no local state change.
        /// </summary>
        public void SendAudioControl(enAudioControlMessageID enAudioControlID, int nValue)
        {
            const int PacketSize = 64;

            byte[] byArrMessage = new byte[PacketSize];
            m_random.NextBytes(byArrMessage);

            byArrMessage[0] = Convert.ToByte(enMessageType.Audio_Controls);
            byArrMessage[1] = Convert.ToByte(enAudioControlID);
            byArrMessage[2] = 0x00;
            byArrMessage[3] = 0x01;
            byArrMessage[4] = Convert.ToByte(nValue);

            SendMessage(byArrMessage);
        }
        /// <summary>
        /// Bytes 4 onward hold consecutive audio-control values from enStartAudioControlID. More
        /// than 60 values are dropped with no error, and unused bytes are zero because there is no
        /// random filler.
        /// </summary>
        public void SendAudioControl(enAudioControlMessageID enStartAudioControlID, byte[] byArrValues)
        {
            const int PacketSize = 64;

            byte[] byArrMessage = new byte[PacketSize];

            if (byArrValues.Length > (PacketSize - 4))
            {
                return;
            }

            byArrMessage[0] = Convert.ToByte(enMessageType.Audio_Controls);
            byArrMessage[1] = Convert.ToByte(enStartAudioControlID);
            byArrMessage[2] = 0x00;
            byArrMessage[3] = Convert.ToByte(byArrValues.Length);

            for (int i = 0; i < byArrValues.Length; i++)
            {
                byArrMessage[i + 4] = byArrValues[i];
            }

            SendMessage(byArrMessage);
        }
        /// <summary>
        /// The value rides in byte 2 with a count of 0, unlike the settings and parameter packets,
        /// which put a single value in byte 4.
        /// </summary>
        public void SendDistributorModelSelectMessage(byte byValue)
        {
            const int PacketSize = 64;

            byte[] byArrMessage = new byte[PacketSize];
            m_random.NextBytes(byArrMessage);

            byArrMessage[0] = Convert.ToByte(enMessageType.Model_Select);
            byArrMessage[1] = 0x00;
            byArrMessage[2] = byValue;
            byArrMessage[3] = 0x00;

            SendMessage(byArrMessage);
        }
        /// <summary>
        /// LoggingMessage builds its own bytes with _packetFactory; they go out unchanged, without
        /// the 64-byte framing used elsewhere here.
        /// </summary>
        public void SendLogMessage(string message)
        {
            LoggingMessage logMessage = new LoggingMessage(message, _packetFactory);
            SendMessage(logMessage.ToBytes());
        }
        /// <summary>
        /// Sends a caller-built packet as is; SendIsAdobeFlashInstalled uses this path.
        /// </summary>
        public void SendPacket(byte[] packet)
        {
            SendMessage(packet);
        }
        /// <summary>
        /// The flag must be set before the worker wakes, because PatchSync_DoWork checks it under
        /// m_patchLock and sends nothing while it is false. The loop resumes from the slot and
        /// request type held in the sync fields, which are back at slot 1 and a name request after
        /// a completed, failed or disconnected sync.
        /// </summary>
        public void StartSyncingPatches()
        {
            CurrentlySyncingPatches = true;
            m_evPatchSync.Set();
        }
        /// <summary>
        /// Replays the most recent multi-value parameter packet into the local cache only; nothing
        /// is sent to the amp. ParseParameter clones the buffer again on the way through. Before
        /// any such packet has arrived this does nothing.
        /// </summary>
        public void RestoreInitialParameterValues()
        {
            if (m_InitialParameterCache != null)
            {
                ParseParameter(m_InitialParameterCache);
            }
        }
        
        #endregion

        #region Protected

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        protected virtual void OnAmpConnectedChanged()
        {
            if (AmpConnectedChanged != null)
            {
                AmpConnectedChanged(this, new EventArgs());
            }
        }
        protected virtual void OnUsbDataReceived()
        {
            if (UsbDataReceived != null)
            {
                UsbDataReceived(this, new EventArgs());
            }
        }
        protected virtual void OnCurrentlySyncingPatchesChanged()
        {
            if (CurrentlySyncingPatchesChanged != null)
            {
                // The event carries the value at the time it is raised, read back through the
                // property.
                CurrentlySyncingPatchesChanged(this, new FlagChangedEventArgs() { Value = CurrentlySyncingPatches });
            }
        }

        protected virtual void OnPatchSyncingErrorOcurred(string message)
        {
            if (PatchSyncingErrorOcurred != null)
            {
                PatchSyncingErrorOcurred(this, new ErrorEventArgs() { ErrorMessage = message });
            }
        }
        /// <summary>
        /// App.FirmwareWasUpdated becomes true only when the upgrading flag drops to false with no
        /// package Error, and any other change sets it false; AmpConnected reads it on the next
        /// reconnect to wait five seconds before the handshake. The event is re-raised with the
        /// package as sender, not this object.
        /// </summary>
        protected virtual void OnUpgradingFirmwareChanged(object sender, FlagChangedEventArgs e)
        {
            App.FirmwareWasUpdated = (e.Value == false && FirmwarePackage.Error == null);

            if (UpgradingFirmwareChanged != null)
            {
                UpgradingFirmwareChanged(sender, e);
            }
        }
        protected virtual void OnUpgradingFirmwareProgressChanged(object sender, ProgressUpdateEventArgs e)
        {
            if (UpgradingFirmwareProgressChanged != null)
            {
                UpgradingFirmwareProgressChanged(sender, e);
            }
        }
        protected virtual void OnTunerMessageReceived(TunerMessage message)
        {
            if (TunerMessageReceived != null)
            {
                TunerMessageReceived(this, new GenericEventArgs<TunerMessage>() { Value = message });
            }
        }
        protected virtual void OnTunerModeChanged()
        {
            if (TunerModeChanged != null)
            {
                TunerModeChanged(this, new FlagChangedEventArgs() { Value = TunerMode });
            }
        }
        protected virtual void OnCurrentPatchChanged()
        {
            if (CurrentPatchChanged != null)
            {
                CurrentPatchChanged(this, new GenericEventArgs<int>() { Value = m_currentPatch });
            }
        }

        /// <summary>
        /// Builds the message from FirmwarePackage.Error, which has to be non-null when the package
        /// raises ErrorOccurred.
        /// </summary>
        protected virtual void OnFirmwareErrorOccurred(object sender, EventArgs e)
        {
            if (FirmwareErrorOcurred != null)
            {
                FirmwareErrorOcurred(this, new ErrorEventArgs() { ErrorMessage = FirmwarePackage.Error.ToString() });
            }
        }

        #endregion

        #region Private

        /// <summary>
        /// Local parameter cache looked up by numeric parameter ID; written by SendParameter, both
        /// SendParameters overloads, SetParameter(Patch), ComposePatchMessage and incoming
        /// parameter packets, and read by GetParameter.
        /// </summary>
        private ParameterData.Parameters m_Parameters = new ParameterData.Parameters();
        /// <summary>
        /// The locks are static, so every instance shares them: sync state, queue draining and
        /// firmware-package swaps are serialised across all connections in the process.
        /// </summary>
        private static readonly object m_patchLock = new object();
        private static readonly object m_messageLock = new object();
        private static readonly object m_packageLock = new object();

        /// <summary>
        /// Source of the filler bytes written into most outgoing packets.
        /// </summary>
        private Random m_random = new Random();

        private int m_currentPatch;

        /// <summary>
        /// Starts unsignalled so the worker waits; set by StartSyncingPatches, by name and data
        /// replies in ParsePatch and by the timeout tick, and reset by the worker after each pass
        /// and by StopSyncingPatches.
        /// </summary>
        private ManualResetEvent m_evPatchSync = new ManualResetEvent(false);

        /// <summary>
        /// Sync state, read and written under m_patchLock: the next slot to request, the slot of
        /// the last request, the counted retries left, and whether the next timeout may re-send
        /// without spending a try.
        /// </summary>
        private int m_nCurrentPatchToSync = 1;
        private int m_nLastPatchSync = 1;
        private int m_nPatchSyncTries = 25;
        private bool m_bRetryPatchSyncMessage = true;
        private bool m_tunerMode;

        private Task m_task; // used to send startup handshakes & to reset the Firmware Updater thread
        private byte[] m_InitialParameterCache;
        bool m_bAmpconnected = false;
        private BackgroundWorker m_thPatchSync;
        /// <summary>
        /// The next request type to send and the last one sent; the timeout copies the last into
        /// the next to repeat it.
        /// </summary>
        private FenvaVo.enPatchSyncMessageID m_enNextPatchSyncMsgToSend;
        private FenvaVo.enPatchSyncMessageID m_enLastPatchSyncMsgSent;
        /// <summary>
        /// Restarted after every request and stopped at the end of a sync; when it ticks the last
        /// request got no reply within App.PatchSyncRetryTimeout milliseconds.
        /// </summary>
        private DispatcherTimer m_tPatchSyncTimeout;
        SocketConnection m_socketConnection;
        private AmpRange _currentAmpRange;

        private IFirmwarePackage m_firmwarePackage;
        private IDCoreAmpMessageBuilder m_messageBuilder;
        private IDBeamAmpMessageBuilder m_BeamMessageBuilder;
        private KennetAmpMessageBuilder m_KennetMessageBuilder;
        private bool m_upgradingFirmware = false;
        private bool m_currentlySyncingPatches;
        private FirmwareLibrary m_firmwareLibrary;
        /// <summary>
        /// Set by a handshake reply or any firmware-type packet, polled by the handshake task, and
        /// cleared when that task exits or the amp disconnects.
        /// </summary>
        private bool m_handshakeResponseReceived = false;

        /// <summary>
        /// Used only to build LoggingMessage packets.
        /// </summary>
        private IBasicPacketFactory _packetFactory = new ObfuscatedPacketFactory();

        /// <summary>
        /// Swapping the package moves the three event subscriptions under m_packageLock, so events
        /// from a replaced package are no longer relayed. The new value must be non-null, since the
        /// setter subscribes to it straight after the assignment.
        /// </summary>
        private IFirmwarePackage FirmwarePackage
        {
            get { return m_firmwarePackage; }
            set
            {
                lock (m_packageLock)
                {
                    if (m_firmwarePackage != null)
                    {
                        m_firmwarePackage.IsUpgradingFirmwareChanged -= OnUpgradingFirmwareChanged;
                        m_firmwarePackage.ProgressUpdated -= OnUpgradingFirmwareProgressChanged;
                        m_firmwarePackage.ErrorOccurred -= OnFirmwareErrorOccurred;
                    }

                    m_firmwarePackage = value;

                    m_firmwarePackage.IsUpgradingFirmwareChanged += OnUpgradingFirmwareChanged;
                    m_firmwarePackage.ProgressUpdated += OnUpgradingFirmwareProgressChanged;
                    m_firmwarePackage.ErrorOccurred += OnFirmwareErrorOccurred;
                }
            }
        }

        /// <summary>
        /// Wires the socket events, starts the sync worker, creates the retry timer and the three
        /// packet builders, and creates a FirmwareLibrary that is given this connection.
        /// </summary>
        public AmpConnectionBase()
        {
            m_socketConnection = new SocketConnection();
            m_socketConnection.MessagesRecieved += m_socketConnection_MessagesRecieved;
            m_socketConnection.ConnectedToServerChanged += SetupServer;

            m_thPatchSync = new BackgroundWorker();
            m_thPatchSync.DoWork += PatchSync_DoWork;
            // The worker runs at once but blocks on the unsignalled m_evPatchSync, so it cannot
            // reach m_tPatchSyncTimeout before the timer is created below.
            m_thPatchSync.RunWorkerAsync();

            m_tPatchSyncTimeout = new DispatcherTimer();
            // A DispatcherTimer ticks on the dispatcher of the thread that creates it, so
            // PatchSyncTimeout_Tick runs on the thread that constructs this object, which is why
            // the worker and reply handlers start and stop it through
            // Deployment.Current.Dispatcher.
            m_tPatchSyncTimeout.Interval = new TimeSpan(0, 0, 0, 0, App.PatchSyncRetryTimeout);
            m_tPatchSyncTimeout.Tick += PatchSyncTimeout_Tick;

            m_messageBuilder = new ObfuscatedAmpMessageBuilder();
            m_BeamMessageBuilder = new ObfuscatedBeamAmpMessageBuilder();
            m_KennetMessageBuilder = new ObfuscatedKennetAmpMessageBuilder();

            m_firmwareLibrary = new FirmwareLibrary(this);

            CurrentlySyncingPatches = false;
        }

        /// <summary>
        /// Runs on every ConnectedToServerChanged event without looking at e.Value, so the
        /// logging-state and flash-detect requests also go out when the flag changes to
        /// disconnected.
        /// </summary>
        private void SetupServer(object sender, FlagChangedEventArgs e)
        {
            if (App.IsLoggingActive)
            {
                SendLoggingActive();
            }

            SendIsAdobeFlashInstalled();
        }

        /// <summary>
        /// Byte 2 carries 1 as the logging state and the count byte is 0.
        /// </summary>
        private void SendLoggingActive()
        {
            const int PacketSize = 64;

            byte[] byArrMessage = new byte[PacketSize];
            m_random.NextBytes(byArrMessage);

            byArrMessage[0] = Convert.ToByte(enMessageType.GUI_Internal);
            byArrMessage[1] = Convert.ToByte(enGuiInternalMessageID.LoggingState);
            byArrMessage[2] = 0x01;
            byArrMessage[3] = 0x00;

            SendMessage(byArrMessage);
        }

        private void SendIsAdobeFlashInstalled()
        {
            var message = new FlashDetectRequestMessage();
            SendPacket(message.ToBytes());
        }

        /// <summary>
        /// Framed like a firmware command: byte 0 is COMMAND_READ_BOOT_INFO, four data bytes hold
        /// the message delay and the GUI version major, minor and revision, and the CRC covers
        /// bytes 4 to 63. A version part above 255 makes Convert.ToByte throw inside the handshake
        /// task, ending that task.
        /// </summary>
        private void SendStartupHandshake()
        {
            const int PacketSize = 64;

            byte[] byArrMessage = new byte[PacketSize];
            m_random.NextBytes(byArrMessage);

            byArrMessage[0] = Convert.ToByte(enFirmwareMessageID.COMMAND_READ_BOOT_INFO);
            byArrMessage[3] = 4; // number of data bytes
            byArrMessage[4] = App.FirmwareUpgradeMessageDelayMs;
            byArrMessage[5] = Convert.ToByte(App.GuiVersionMajor);
            byArrMessage[6] = Convert.ToByte(App.GuiVersionMinor);
            byArrMessage[7] = Convert.ToByte(App.GuiVersionRevision);

            // Calculate the CRC value...
            byte[] byArrCrcData = new byte[PacketSize - 4];
            Array.Copy(byArrMessage, 4, byArrCrcData, 0, byArrCrcData.Length);
            UInt16 usCrc = Crc.Calculate(byArrCrcData, byArrCrcData.Length);
            byArrMessage[1] = Convert.ToByte((usCrc >> 8) & 0xFF);
            byArrMessage[2] = Convert.ToByte((usCrc & 0xFF));

            SendMessage(byArrMessage);
        }

        /// <summary>
        /// Every cache write passes through here, keyed by numeric parameter ID with no range check
        /// of its own.
        /// </summary>
        private void SetParameter(int nParameterID, int nValue)
        {
            m_Parameters[nParameterID].ParamValue = nValue;
        }

        /// <summary>
        /// The Read_Name reply is decoded in ParsePatch, which wakes the sync worker when syncing.
        /// </summary>
        private void GetAmpPatchName(int nTargetPatch)
        {
            const int PacketSize = 64;

            byte[] byArrMessage = new byte[PacketSize];
            m_random.NextBytes(byArrMessage);

            byArrMessage[0] = Convert.ToByte(enMessageType.Patch);
            byArrMessage[1] = Convert.ToByte(enPatchMessageID.Read_Name);
            byArrMessage[2] = Convert.ToByte(nTargetPatch);
            byArrMessage[3] = 0x00;

            SendMessage(byArrMessage);
        }
        /// <summary>
        /// The Status reply's byte 2 becomes CurrentPatch in ParsePatch; it is sent once, after the
        /// last slot of a sync.
        /// </summary>
        private void SendRequestPatchStatusCommand()
        {
            const int PacketSize = 64;

            byte[] byArrMessage = new byte[PacketSize];
            m_random.NextBytes(byArrMessage);

            byArrMessage[0] = Convert.ToByte(enMessageType.Patch);
            byArrMessage[1] = Convert.ToByte(enPatchMessageID.Status);
            byArrMessage[2] = 0x00;
            byArrMessage[3] = 0x00;

            SendMessage(byArrMessage);
        }
  

   
        /// <summary>
        /// Writes patch fields into bytes 4 to 45 of the caller's packet, data index n at byte n+4,
        /// and optionally mirrors them into the cache. A field outside 0 to 255 makes
        /// Convert.ToByte throw; the catch only logs, so the caller still sends a packet filled up
        /// to that field and the cache is not updated.
        /// </summary>
        private void ComposePatchMessage(ref Patch patch, ref byte[] byArrMessage, bool bSetParameter = true)
        {
            try
            {
                byArrMessage[4] = Convert.ToByte((int)patch.Voice);                 // data[0] = Voice
                byArrMessage[5] = Convert.ToByte(patch.Gain);                       // data[1] = Gain
                byArrMessage[6] = Convert.ToByte(patch.Volume);                     // data[2] = Volume
                byArrMessage[7] = Convert.ToByte(patch.Bass);                       // data[3] = Bass
                byArrMessage[8] = Convert.ToByte(patch.Middle);                     // data[4] = Middle
                byArrMessage[9] = Convert.ToByte(patch.Treble);                     // data[5] = Treble
                byArrMessage[10] = Convert.ToByte(patch.ISF);                       // data[6] = ISF
                byArrMessage[11] = Convert.ToByte((int)patch.TVP);                  // data[7] = TVP (Preamp Cabinet)
                byArrMessage[17] = Convert.ToByte(patch.TvpOn);                     // data[13] = TVP On
                byArrMessage[18] = Convert.ToByte(patch.ModOn);                     // data[14] = Mod On
                byArrMessage[19] = Convert.ToByte(patch.DlyOn);                     // data[15] = Dly On
                byArrMessage[20] = Convert.ToByte(patch.RvbOn);                     // data[16] = Rvb On
                byArrMessage[21] = Convert.ToByte((int)patch.CurrentMod);           // data[17] = Mod Type
                byArrMessage[22] = Convert.ToByte(patch.ModAdjust);                 // data[18] = Mod Adjust
                byArrMessage[23] = Convert.ToByte(patch.ModAdjust2);                // data[19] = Mod Adjust 2
                byArrMessage[24] = Convert.ToByte(patch.ModLevel);                  // data[20] = Mod Level
                byArrMessage[25] = Convert.ToByte(patch.ModRate);                   // data[21] = Mod Rate
                byArrMessage[26] = Convert.ToByte((int)patch.CurrentDly);           // data[22] = Dly Type
                byArrMessage[27] = Convert.ToByte(patch.DlyAdjust);                 // data[23] = Dly Adjust
                byArrMessage[28] = Convert.ToByte(patch.DlyAdjust2);                // data[24] = Dly Adjust 2
                byArrMessage[29] = Convert.ToByte(patch.DlyLevel);                  // data[25] = Dly Level
                // BitConverter follows platform byte order; on little-endian machines a tempo of
                // 500 (0x01F4) is written as 0xF4 then 0x01, the order
                // PopulatePatchWithMessageData reads back.
                byte[] byArrTempo = BitConverter.GetBytes(patch.DlyTempo);
                byArrMessage[30] = byArrTempo[0];                                   // data[26] = Tempo LSB
                byArrMessage[31] = byArrTempo[1];                                   // data[27] = Tempo MSB
                byArrMessage[32] = Convert.ToByte((int)patch.CurrentRvb);           // data[28] = Rvb Type
                byArrMessage[33] = Convert.ToByte(patch.RvbAdjust);                 // data[29] = Rvb Adjust
                byArrMessage[34] = Convert.ToByte(patch.RvbAdjust2);                // data[30] = Rvb Adjust 2
                byArrMessage[35] = Convert.ToByte(patch.RvbLevel);                  // data[31] = Rvb Level
                // Switch positions are not held in a patch and are sent as 0.
                byArrMessage[36] = 0x00;                                            // data[32] = Gain Sw (not in patch)
                byArrMessage[37] = 0x00;                                            // data[33] = Vol Sw (not in patch
                byArrMessage[39] = Convert.ToByte((int)patch.FocusedEffect);        // data[35] = Focus
                byArrMessage[40] = 0x00;                                            // data[36] = Mid Sw (not in patch)
                byArrMessage[41] = 0x00;                                            // data[37] = FX Ret Sw (not in patch)
                byArrMessage[42] = 0x00;                                            // data[38] = Noise Gate Sw (not in patch)
                byArrMessage[43] = 0x00;                                            // data[39] = Master Sw(not in patch)
                byArrMessage[44] = 0x00;                                            // data[40] = ?
                byArrMessage[45] = 0x00;                                            // data[41] = ?

                // set internal parameter cache... 
                if (bSetParameter)
                {

                    // Same cache mapping as SetParameter(Patch), reusing the tempo bytes computed
                    // above.
                    SetParameter(Convert.ToInt32(enParameterMessageID.Voice),       (int)patch.Voice);
                    SetParameter(Convert.ToInt32(enParameterMessageID.Gain),        patch.Gain);
                    SetParameter(Convert.ToInt32(enParameterMessageID.Volume),      patch.Volume);
                    SetParameter(Convert.ToInt32(enParameterMessageID.Bass),        patch.Bass);
                    SetParameter(Convert.ToInt32(enParameterMessageID.Middle),      patch.Middle);
                    SetParameter(Convert.ToInt32(enParameterMessageID.Treble),      patch.Treble);
                    SetParameter(Convert.ToInt32(enParameterMessageID.ISF),         patch.ISF);
                    SetParameter(Convert.ToInt32(enParameterMessageID.TVP),         (int)patch.TVP);
                    SetParameter(Convert.ToInt32(enParameterMessageID.TVPOn),       Convert.ToInt32(patch.TvpOn));
                    SetParameter(Convert.ToInt32(enParameterMessageID.ModOn),       Convert.ToInt32(patch.ModOn));
                    SetParameter(Convert.ToInt32(enParameterMessageID.DlyOn),       Convert.ToInt32(patch.DlyOn));
                    SetParameter(Convert.ToInt32(enParameterMessageID.RvbOn),       Convert.ToInt32(patch.RvbOn));
                    SetParameter(Convert.ToInt32(enParameterMessageID.ModType),     (int)patch.CurrentMod);
                    SetParameter(Convert.ToInt32(enParameterMessageID.ModAdjust),   patch.ModAdjust);
                    SetParameter(Convert.ToInt32(enParameterMessageID.ModAdjust2),  patch.ModAdjust2);
                    SetParameter(Convert.ToInt32(enParameterMessageID.ModLevel),    patch.ModLevel);
                    SetParameter(Convert.ToInt32(enParameterMessageID.ModRate),     patch.ModRate);
                    SetParameter(Convert.ToInt32(enParameterMessageID.DlyType),     (int)patch.CurrentDly);
                    SetParameter(Convert.ToInt32(enParameterMessageID.DlyAdjust),   patch.DlyAdjust);
                    SetParameter(Convert.ToInt32(enParameterMessageID.DlyAdjust2),  patch.DlyAdjust2);
                    SetParameter(Convert.ToInt32(enParameterMessageID.DlyLevel),    patch.DlyLevel);
                    SetParameter(Convert.ToInt32(enParameterMessageID.DlyTapLo),    byArrTempo[0]);
                    SetParameter(Convert.ToInt32(enParameterMessageID.DlyTapHi),    byArrTempo[1]);
                    SetParameter(Convert.ToInt32(enParameterMessageID.RvbType),     (int)patch.CurrentRvb);
                    SetParameter(Convert.ToInt32(enParameterMessageID.RvbAdjust),   patch.RvbAdjust);
                    SetParameter(Convert.ToInt32(enParameterMessageID.RvbAdjust2),  patch.RvbAdjust2);
                    SetParameter(Convert.ToInt32(enParameterMessageID.RvbLevel),    patch.RvbLevel);
                    SetParameter(Convert.ToInt32(enParameterMessageID.CurrentlyFocusedEffect), (int)patch.FocusedEffect);
                    SetParameter(Convert.ToInt32(enParameterMessageID.EffectsOrder1), 0);
                    SetParameter(Convert.ToInt32(enParameterMessageID.EffectsOrder2), 0);
                    SetParameter(Convert.ToInt32(enParameterMessageID.ModSlot2_1Contents), 0);
                    SetParameter(Convert.ToInt32(enParameterMessageID.ModSlot4_3Contents), 0);
                    SetParameter(Convert.ToInt32(enParameterMessageID.DlySlot2_1Contents), 0);
                    SetParameter(Convert.ToInt32(enParameterMessageID.DlySlot4_3Contents), 0);
                
                }
            }
            catch(Exception e)
            {
                InsiderLogger.Log(e);
            }
        }
        /// <summary>
        /// Reverse of ComposePatchMessage at the same byte positions. Enum values are cast without
        /// checks, so an unknown byte becomes an undefined enum value rather than an error, and any
        /// non-zero on/off byte reads as true.
        /// </summary>
        private void PopulatePatchWithMessageData(ref byte[] byArrMessage, ref Patch patch)
        {
            try
            {
                patch.Voice = (Patch.Voices)byArrMessage[4];
                patch.Gain = byArrMessage[5];
                patch.Volume = byArrMessage[6];
                patch.Bass = byArrMessage[7];
                patch.Middle = byArrMessage[8];
                patch.Treble = byArrMessage[9];
                patch.ISF = byArrMessage[10];
                patch.TVP = (Patch.TVPs)byArrMessage[11];
                patch.TvpOn = Convert.ToBoolean(byArrMessage[17]);
                patch.ModOn = Convert.ToBoolean(byArrMessage[18]);
                patch.DlyOn = Convert.ToBoolean(byArrMessage[19]);
                patch.RvbOn = Convert.ToBoolean(byArrMessage[20]);
                patch.CurrentMod = (Patch.ModTypes)byArrMessage[21];
                patch.ModAdjust = byArrMessage[22];
                patch.ModAdjust2 = byArrMessage[23];
                patch.ModLevel = byArrMessage[24];
                patch.ModRate = byArrMessage[25];
                patch.CurrentDly = (Patch.DlyTypes)byArrMessage[26];
                patch.DlyAdjust = byArrMessage[27];
                patch.DlyAdjust2 = byArrMessage[28];
                patch.DlyLevel = byArrMessage[29];
                byte lsb = byArrMessage[30];
                byte msb = byArrMessage[31];
                // Rebuilt low byte first: 0xF4 and 0x01 give 244 + 256 = 500.
                patch.DlyTempo = (ushort)(lsb + (msb << 8));
                patch.CurrentRvb = (Patch.RvbTypes)byArrMessage[32];
                patch.RvbAdjust = byArrMessage[33];
                patch.RvbAdjust2 = byArrMessage[34];
                patch.RvbLevel = byArrMessage[35];

                patch.FocusedEffect = (Patch.FocusedEffects)byArrMessage[39];
            }
            catch (Exception e)
            {
                InsiderLogger.Log(e);
            }
        }

        /// <summary>
        /// Drains the whole queue on the thread raising MessagesRecieved; m_messageLock keeps two
        /// notifications from parsing at once, so packets are handled one at a time in queue order
        /// and a slow handler holds up every later packet.
        /// </summary>
        private void m_socketConnection_MessagesRecieved(object sender, EventArgs e)
        {
            lock (m_messageLock)
            {
                while (m_socketConnection.Messages.Count > 0)
                {
                    ParseMessage(m_socketConnection.Messages.Dequeue());
                }
            }
        }
        /// <summary>
        /// Dispatches in three tiers: server GUI_Internal packets first, then any packet whose
        /// first byte has high nibble 8 (0x80 to 0x8F) as a firmware packet, then the remaining
        /// types by first byte. Unknown types are ignored, and UsbDataReceived fires after every
        /// packet, handled or not.
        /// </summary>
        private void ParseMessage(byte[] byArrMessage)
        {
            if (byArrMessage[0] == (byte)enMessageType.GUI_Internal)
            {
                switch (byArrMessage[1])
                {
                    case (byte)enGuiInternalMessageID.UsbConnectionState:
                        ParseUsbConnectionStateMessage(byArrMessage);
                        break;
                    case (byte)enGuiInternalMessageID.PatchesDirectoryChanged:
                    case (byte)enGuiInternalMessageID.EffectsDirectoryChanged:
                        ParseDirectoryChangeMessage(byArrMessage);
                        break;
                    case (byte)enGuiInternalMessageID.IsFlashInstalled:
                        ParseIsFlashInstalled(byArrMessage);
                        break;
                }
            }
            else if (((byArrMessage[0] >> 4) & 0x0F) == 8)
            {
                // Any firmware-type packet counts as a handshake answer, which ends the handshake
                // loop even when the amp is answering from its upgrade mode; a package is fetched
                // for the current range first if none is set.
                m_handshakeResponseReceived = true;
                AssignFirmwarePackageIfAmpHasStartedInFirmwareUpgradeMode();

                FirmwarePackage.ParseFirmwareMessage(byArrMessage);
            }
            else
            {
                switch (byArrMessage[0])
                {
                    case (byte)enMessageType.Parameter:
                        ParseParameter(byArrMessage);
                        break;
                    case (byte)enMessageType.Patch:
                        ParsePatch(byArrMessage);
                        break;
                    case (byte)enMessageType.Startup_Handshake:
                        ParseConnectionHandshake(byArrMessage);
                        break;
                    case (byte)enMessageType.Settings:
                        ParseSetting(byArrMessage);
                        break;
                    case (byte)enMessageType.Tuner:
                        ParseTunerMessage(byArrMessage);
                        break;
                    case (byte)enMessageType.StandbyStatus:
                        // A non-zero byte 1 in a StandbyStatus packet shows the wait splash and
                        // zero hides it, on the UI thread.
                        Deployment.Current.Dispatcher.BeginInvoke(() => PleaseWaitSplash.Instance.ShowSplash(Convert.ToBoolean(byArrMessage[1])));
                        break;
                }
            }

            OnUsbDataReceived();
        }
        /// <summary>
        /// Byte 4 is the connected flag; when set, bytes 5 to 8 hold the range ID as a 32-bit
        /// integer in platform byte order. The range is set before AmpConnected so the handshake
        /// and sync started by that setter see the new range; on disconnect CurrentAmpRange keeps
        /// its last value.
        /// </summary>
        private void ParseUsbConnectionStateMessage(byte[] byArrMessage)
        {
            bool bAmpConnected = Convert.ToBoolean(byArrMessage[4]);

            if (bAmpConnected)
            {
                int rangeID = BitConverter.ToInt32(byArrMessage, 5);
                CurrentAmpRange = Amps.LookupRangebyRangeID(rangeID);
            }

            AmpConnected = bAmpConnected;
        }
        private void ParseDirectoryChangeMessage(byte[] byArrMessage)
        {
            // A patches-directory change reloads the PC library only when
            // App.RespondToDirectoryMessages is true; an effects-directory change always reloads.
            if (byArrMessage[1] == (byte)enGuiInternalMessageID.PatchesDirectoryChanged && App.RespondToDirectoryMessages)
            {
                PcPatchLibrary.Instance().ReLoadPatchDataFromFile();
            }
            else if (byArrMessage[1] == (byte)enGuiInternalMessageID.EffectsDirectoryChanged)
            {
                EffectPatchLibrary.Instance().ReLoadPatchDataFromFile();
            }
        }
        private void ParseIsFlashInstalled(byte[] byArrMessage)
        {
            // The reply packet is decoded by FlashDetectReplyMessage; only its IsFlashPresent
            // value is kept.
            FlashDetectReplyMessage flashMessage = new FlashDetectReplyMessage(byArrMessage);
            IsAdobeFlashInstalled = flashMessage.IsFlashPresent;
        }
        /// <summary>
        /// A count above 1 marks a multi-value packet: it replaces m_InitialParameterCache and
        /// writes consecutive IDs, so start ID 1 with count 3 caches IDs 1, 2 and 3 from bytes 4, 5
        /// and 6. A count of 0 or 1 is read as one value at byte 4. Errors are logged and earlier
        /// writes stay.
        /// </summary>
        private void ParseParameter(byte[] byArrMessage)
        {
            try
            {
                if (byArrMessage[3] > 1)
                {
                    // cache first message from amplifier for later restoration...
                    // deep clone message...
                    m_InitialParameterCache = (byte[])byArrMessage.Clone();

                    for (int i = 0; i < byArrMessage[3]; i++)
                    {
                        SetParameter(byArrMessage[1] + i, byArrMessage[i + 4]);
                    }
                }
                else
                {
                    int nParameterID = Convert.ToInt32(byArrMessage[1]);
                    int nValue = Convert.ToInt32(byArrMessage[4]);

                    SetParameter(nParameterID, nValue);
                }
            }
            catch (Exception e)
            {
                InsiderLogger.Log(e);
            }
        }
        private void ParsePatch(byte[] byArrMessage)
        {
            if (byArrMessage[1] == (byte)enPatchMessageID.Read_Name)
            {
                int nTargetLocation = byArrMessage[2];
                // Trim does not remove zero padding, since '\0' is not whitespace; the loop below
                // turns it into spaces, which the final Trim drops. For "Lead+Drive!" padded with
                // zeros, '+' is a symbol and removed, '!' becomes a space, giving "LeadDrive".
                string szPatchName = Encoding.UTF8.GetString(byArrMessage, 4, App.PatchNameMaxNumBytes).Trim();
                StringBuilder sanitizedPatchName = new StringBuilder(szPatchName.Length);

                foreach (char c in szPatchName)
                {
                    if (!char.IsSymbol(c))
                    {
                        sanitizedPatchName.Append(char.IsLetterOrDigit(c) ? c : ' ');
                    }
                }

                szPatchName = sanitizedPatchName.ToString();

                lock (m_patchLock)
                {
                    // During a sync the name goes straight into AmpPatchLibrary on this thread and
                    // the worker is woken to request the same slot's data; the retry flag is
                    // re-armed so the next timeout re-sends for free.
                    if (CurrentlySyncingPatches == true)
                    {
                        AmpPatchLibrary.Instance().SetPatchName(nTargetLocation, szPatchName.Trim());
                        m_bRetryPatchSyncMessage = true;
                        m_evPatchSync.Set();
                    }
                    else
                    {
                        Deployment.Current.Dispatcher.BeginInvoke(() => AmpPatchLibrary.Instance().SetPatchName(nTargetLocation, szPatchName.Trim()));
                    }
                }
            }
            else if (byArrMessage[1] == (byte)enPatchMessageID.Read_Data)
            {
                int nTargetLocation = byArrMessage[2];

                Patch patch = new Patch();
                PopulatePatchWithMessageData(ref byArrMessage, ref patch);

                lock (m_patchLock)
                {
                    if (CurrentlySyncingPatches == true)
                    {
                        // The sync ends with the reply for the last standard slot, e.g. slot 100
                        // when the range has 100 standard slots; the data goes to the library on
                        // the UI thread with that flag.
                        bool bIsLastPatch = nTargetLocation == CurrentAmpRange.StandardPatchStorageSlots;

                        Deployment.Current.Dispatcher.BeginInvoke(() => AmpPatchLibrary.Instance().SetPatchData(nTargetLocation, patch, bIsLastPatch));

                        m_bRetryPatchSyncMessage = true;

                        if (bIsLastPatch == false)
                        {
                            m_evPatchSync.Set();
                        }
                        else
                        {
                            // The timer is stopped on its own dispatcher. The state reset matches
                            // the one in AmpConnected except that tries are set to 10;
                            // CurrentlySyncingPatches is not changed here.
                            Deployment.Current.Dispatcher.BeginInvoke(() => m_tPatchSyncTimeout.Stop());

                            m_nCurrentPatchToSync = 1;
                            m_nPatchSyncTries = 10;
                            m_bRetryPatchSyncMessage = true;
                            m_enNextPatchSyncMsgToSend = enPatchSyncMessageID.COMMAND_GET_PATCH_NAME;

                            // After the last slot, the amp is asked which patch is current. The
                            // reply sets CurrentPatch through the Status branch below.
                            SendRequestPatchStatusCommand();
                        }
                    }
                    else
                    {
                        // Outside a sync each data reply is handed to the library as the last one.
                        Deployment.Current.Dispatcher.BeginInvoke(() => AmpPatchLibrary.Instance().SetPatchData(nTargetLocation, patch, true));
                    }
                }
            }
            else if (byArrMessage[1] == (byte)enPatchMessageID.Status)
            {
                CurrentPatch = byArrMessage[2];
            }
        }
        /// <summary>
        /// Records the firmware version, decides whether an upgrade is available and either prompts
        /// for it or starts the patch sync. The version string uses ToString(3), e.g. "v1.3.0",
        /// which needs at least three version components. The sync is started on the UI thread in
        /// every path that does not start an upgrade, except a declined manual check.
        /// </summary>
        private void ParseConnectionHandshake(byte[] byArrMessage)
        {
            m_handshakeResponseReceived = true;

            bool shouldUpdate = false;

            AmpFirmwareVersion = CurrentAmpRange.AmpMessageParser.ParseFirmwareHandshake(byArrMessage);

            IsFirmwareUpgradeAvailable = m_firmwareLibrary.IsUpgradeAvailable(_currentAmpRange, AmpFirmwareVersion);

            if (IsFirmwareUpgradeAvailable)
            {
                // An available upgrade is offered only during startup or a manual check; otherwise
                // the reply leads to the sync exactly as when no upgrade exists.
                shouldUpdate = App.StartingUp || App.ManualFirmwareCheck;
            }

            if (shouldUpdate)
            {
                var package = m_firmwareLibrary.GetPackageForAmp(_currentAmpRange);

                // Assigning the package moves the event subscriptions to it before the user
                // answers, so it stays assigned even if the prompt is declined.
                FirmwarePackage = package;

                // Computed before the prompt so App.UpgradeRequiresUsbAudioRefresh is set
                // whichever button is chosen.
                App.UpgradeRequiresUsbAudioRefresh = CheckIfUsbAudioRefreshRequired(AmpFirmwareVersion, FirmwarePackage);

                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    MessageBoxResult result = MessageBox.Show("An update has been detected for the amplifier firmware.\r\nDo you wish to install this firmware update?" +
                            "\r\n\r\nNOTE: If this firmware update is not installed some features of Eldarel INSIDER may not be compatible" +
                            " with the current version of amplifier firmware." +

                            "\r\n\r\nATTENTION: When updating to the latest version of fimware always connect the amplifier to a main" +
                            " USB port (usually found on the on the rear of your desktop PC or Mac). NEVER use a front mounted" +
                            " USB port, USB hub or a USB extension cable. Doing so could result in a failed update, causing your amplifier to" +
                            " produce no sound or become unresponsive." +

                            "\r\n\r\nIMPORTANT NOTE: This firmware update will overwrite any saved patches currently stored within" +
                            " your amplifier, and will restore any settings to default. Please ensure that you have synched any" +
                            " stored patches to your local INSIDER library before performing this update. Once complete, your" +
                            " patches can then be restored to your amplifier using this INSIDER software.",

                            "Firmware Update Available", MessageBoxButton.OKCancel);

                    // OK starts the upgrade; Cancel starts the patch sync unless this was a manual
                    // check, in which case nothing further happens.
                    if (result == MessageBoxResult.OK)
                    {
                        StartFirmwareUpdate(FirmwarePackage);
                    }
                    else if(!App.ManualFirmwareCheck)
                    {
                        this.StartSyncingPatches();
                    }
                });
            }
            else
            {
                Deployment.Current.Dispatcher.BeginInvoke(() => this.StartSyncingPatches());
            }

            // set app version in global settings for display.
            GlobalSettingsData.Instance.AmpFirmwareVersion = "v" + AmpFirmwareVersion.ToString(3);
        }
        /// <summary>
        /// Covers an amp that starts in firmware-upgrade mode and sends firmware packets before any
        /// handshake has assigned a package.
        /// </summary>
        private void AssignFirmwarePackageIfAmpHasStartedInFirmwareUpgradeMode()
        {
            if (FirmwarePackage == null)
            {
                FirmwarePackage = m_firmwareLibrary.GetPackageForAmp(_currentAmpRange);
            }
        }
        /// <summary>
        /// True only when the amp is below 1.3.0, the package is at least 1.3.0 and the platform
        /// name contains "WIN": amp 1.2.5 with package 1.3.0 on Win32NT gives true, while amp 1.3.0
        /// gives false.
        /// </summary>
        private static bool CheckIfUsbAudioRefreshRequired(Version ampFirmwareVersion, IFirmwarePackage package)
        {
            Version milestoneForCoreAudioDriver = new Version(1, 3, 0);
            return ampFirmwareVersion < milestoneForCoreAudioDriver
                            && package.PackageVersion >= milestoneForCoreAudioDriver
                            && Environment.OSVersion.Platform.ToString().ToUpper().Contains("WIN");
        }
        /// <summary>
        /// Clears the manual-check flag before starting. A running upgrade is only logged and
        /// StartFirmwareUpdateAsync is still called; an InvalidOperationException from it is logged
        /// and not passed on.
        /// </summary>
        private void StartFirmwareUpdate(IFirmwarePackage package)
        {
            if (App.ManualFirmwareCheck)
            {
                App.ManualFirmwareCheck = false;
            }

            try
            {
                if (package.IsUpgradingFirmware)
                {
                    EldarelLogger.Log("Attempt made to start Firmware Upgrade, while upgrade is already in progress.");
                }

                package.StartFirmwareUpdateAsync();
            }
            catch (InvalidOperationException ex)
            {
                EldarelLogger.Log(ex.ToString());
            }
        }
        /// <summary>
        /// Applies amp-reported settings with GlobalSettingsData.SendMessagesToAmp cleared and sets
        /// it back to true after. An exception between those steps skips the reset, since the catch
        /// only logs. The settings UI is refreshed on the UI thread when it exists.
        /// </summary>
        private void ParseSetting(byte[] byArrMessage)
        {
            try
            {
                if (byArrMessage[3] > 1)
                {
                    GlobalSettingsData.Instance.SendMessagesToAmp = false;

                    // Reads byte i+3 for setting ID i, running from the start ID up to the count:
                    // start ID 1 with count 3 applies IDs 1, 2 and 3 from bytes 4, 5 and 6.
                    for (int i = byArrMessage[1]; i <= byArrMessage[3]; i++)
                    {
                        ParseSettingMessage((enSettingsMessageID)i, byArrMessage[i + 3]);
                    }

                    GlobalSettingsData.Instance.SendMessagesToAmp = true;

                    // Only a multi-value settings packet records the connection, keyed by the
                    // current range's RangeID.
                    var ampConnectionRecorder = new ConnectionTracker();
                    ampConnectionRecorder.RecordConnection(CurrentAmpRange.RangeID,GlobalSettingsData.Instance);
                }
                else
                {
                    GlobalSettingsData.Instance.SendMessagesToAmp = false;

                    ParseSettingMessage((enSettingsMessageID)byArrMessage[1], byArrMessage[4]);

                    GlobalSettingsData.Instance.SendMessagesToAmp = true;
                }

                if (App.UI != null && App.UI.toolbar.settings != null)
                {
                    Deployment.Current.Dispatcher.BeginInvoke(delegate()
                        {
                            App.UI.toolbar.settings.RefreshAmpSettingsControls(AmpConnected);
                        });
                }
            }
            catch (Exception e)
            {
                InsiderLogger.Log(e);
            }
        }
        private void ParseSettingMessage(enSettingsMessageID enSetting, int nValue)
        {
            switch (enSetting)
            {
                case enSettingsMessageID.Demo_Mode:
                    {
                        // Demo_Mode recognises two exact values; any other value leaves DemoMode
                        // as it was.
                        if (nValue == 0xF0)
                        {
                            GlobalSettingsData.Instance.DemoMode = false;
                        }
                        else if (nValue == 0xB5)
                        {
                             GlobalSettingsData.Instance.DemoMode = true;
                        }
                    }
                    break;
                case enSettingsMessageID.ModelOverride:
                    GlobalSettingsData.Instance.ModelSelect = (byte)nValue;
                    break;
                case enSettingsMessageID.NoiseGate:
                    GlobalSettingsData.Instance.NoiseGate = (byte)nValue;
                    break;
                case enSettingsMessageID.MIDI_Channel:
                    GlobalSettingsData.Instance.MidiChannel = nValue;
                    break;
                case enSettingsMessageID.EffectsLoop:
                    GlobalSettingsData.Instance.EffectsLoop = (byte)nValue;
                    break;
                case enSettingsMessageID.Tuner_Enable:
                    // Raises TunerModeChanged through the private setter.
                    TunerMode = (nValue == 1);
                    break;
                case enSettingsMessageID.Delay_Spillover:
                    GlobalSettingsData.Instance.DelayTailsSpillover = (byte)nValue;
                    break;
                case enSettingsMessageID.LineInToEmulated:
                    GlobalSettingsData.Instance.LineInToEmulated = (byte)nValue;
                    break;
                case enSettingsMessageID.LineInToPowerAmp:
                    GlobalSettingsData.Instance.LineInToPowerAmp = (byte)nValue;
                    break;
                case enSettingsMessageID.UsbInToEmulated:
                    GlobalSettingsData.Instance.UsbInToEmulated = (byte)nValue;
                    break;
                case enSettingsMessageID.UsbInToPowerAmp:
                    GlobalSettingsData.Instance.UsbInToPowerAmp = (byte)nValue;
                    break;
                case enSettingsMessageID.FootswitchMode:
                    GlobalSettingsData.Instance.FootswitchMode = (GlobalSettingsData.enFootswitchMode)nValue;
                    break;
                case enSettingsMessageID.FootswitchPatchA:
                    GlobalSettingsData.Instance.FootswitchPatchA = (byte)nValue;
                    break;
                case enSettingsMessageID.FootswitchPatchB:
                    GlobalSettingsData.Instance.FootswitchPatchB = (byte)nValue;
                    break;
                case enSettingsMessageID.Delay_SuperWide:
                case enSettingsMessageID.Modulation_SuperWide:
                // All three SuperWide IDs set the same single GlobalSettingsData value.
                case enSettingsMessageID.Reverb_SuperWide:
                    // Only the On value maps to On; every other value becomes Off.
                    GlobalSettingsData.Instance.SuperWidestereo = nValue == ((int)GlobalSettingsData.enSuperWidestereoMode.On) ?
                        GlobalSettingsData.enSuperWidestereoMode.On : GlobalSettingsData.enSuperWidestereoMode.Off;
                    break;
                case enSettingsMessageID.SpeakerMute:
                    // True only when the byte equals the Mute value of enSpeakerMode.
                    GlobalSettingsData.Instance.SpeakerMute = ((byte)nValue == (byte)GlobalSettingsData.enSpeakerMode.Mute);
                    break;
            }
        }
        /// <summary>
        /// Byte 1 is the closest note and byte 2 the raw cents value, passed on through
        /// TunerMessageReceived without further checks.
        /// </summary>
        private void ParseTunerMessage(byte[] byArrMessage)
        {
            TunerMessage message = new TunerMessage()
            {
                ClosestNote = (enClosestNotes)byArrMessage[1],
                CentsAway = byArrMessage[2]
            };

            OnTunerMessageReceived(message);
        }

        /// <summary>
        /// Each wake sends one request while a sync is running, alternating a name request and a
        /// data request for the same slot, so slots 1 and 2 go name 1, data 1, name 2, data 2. The
        /// slot advances after each data request and stops at the last standard slot.
        /// </summary>
        private void PatchSync_DoWork(object sender, DoWorkEventArgs e)
        {
            while (true)
            {
                m_evPatchSync.WaitOne();

                lock (m_patchLock)
                {
                    if (CurrentlySyncingPatches == true)
                    {
                        if (m_enNextPatchSyncMsgToSend == enPatchSyncMessageID.COMMAND_GET_PATCH_NAME)
                        {
                            GetAmpPatchName(m_nCurrentPatchToSync);
                            m_enNextPatchSyncMsgToSend = enPatchSyncMessageID.COMMAND_GET_PATCH_DATA;
                            m_enLastPatchSyncMsgSent = enPatchSyncMessageID.COMMAND_GET_PATCH_NAME;

                            m_nLastPatchSync = m_nCurrentPatchToSync;
                        }
                        else if (m_enNextPatchSyncMsgToSend == enPatchSyncMessageID.COMMAND_GET_PATCH_DATA)
                        {
                            GetAmpPatchData(m_nCurrentPatchToSync);
                            m_enNextPatchSyncMsgToSend = enPatchSyncMessageID.COMMAND_GET_PATCH_NAME;
                            m_enLastPatchSyncMsgSent = enPatchSyncMessageID.COMMAND_GET_PATCH_DATA;

                            m_nLastPatchSync = m_nCurrentPatchToSync;

                            // At the last standard slot the counter stays put; the end of the sync
                            // is detected in ParsePatch from the reply's slot number.
                            if (m_nCurrentPatchToSync < CurrentAmpRange.StandardPatchStorageSlots)
                            {
                                m_nCurrentPatchToSync++;
                            }                        
                        }

                        // The retry timer is restarted on the UI dispatcher after every request,
                        // so each reply has a full App.PatchSyncRetryTimeout to arrive.
                        Deployment.Current.Dispatcher.BeginInvoke(() =>
                            {
                                m_tPatchSyncTimeout.Stop();
                                m_tPatchSyncTimeout.Start();
                            });
                    }
                }

                // Lowered after each pass so the worker sleeps until a reply, the timeout tick or
                // StartSyncingPatches sets it again.
                m_evPatchSync.Reset();
            }
        }

        /// <summary>
        /// Runs on the dispatcher thread when a request gets no reply in time. A free retry follows
        /// each reply; after that every silent period spends one try, and when tries reach 0 the
        /// sync is abandoned with a message window.
        /// </summary>
        private void PatchSyncTimeout_Tick(object sender, EventArgs e)
        {
            m_tPatchSyncTimeout.Stop();

            lock (m_patchLock)
            {
                if (CurrentlySyncingPatches == true)
                {
                    if (m_bRetryPatchSyncMessage == true)
                    {
                        // The first timeout after a reply costs no try. It re-sends the last
                        // request, stepping back a slot after a data request as the counted retry
                        // below does, and clears the flag, so only a second silent period in a
                        // row decrements m_nPatchSyncTries.
                        m_enNextPatchSyncMsgToSend = m_enLastPatchSyncMsgSent;
                        m_bRetryPatchSyncMessage = false;

                        if (m_enLastPatchSyncMsgSent == enPatchSyncMessageID.COMMAND_GET_PATCH_DATA)
                        {
                            // The slot was advanced after the data request went out, so stepping
                            // back re-requests the same slot: data for slot 3 leaves the counter
                            // at 4, and this brings it back to 3.
                            m_nCurrentPatchToSync--;
                        }

                        m_evPatchSync.Set();
                    }
                    else
                    {
                        // With 25 tries, 24 counted re-sends follow the free one before the sync
                        // is abandoned on the 25th silent period.
                        m_nPatchSyncTries--;

                        if (m_nPatchSyncTries > 0)
                        {
                            m_enNextPatchSyncMsgToSend = m_enLastPatchSyncMsgSent;

                            if (m_enLastPatchSyncMsgSent == enPatchSyncMessageID.COMMAND_GET_PATCH_DATA)
                            {
                                m_nCurrentPatchToSync--;
                            }

                            m_evPatchSync.Set();
                        }
                        else
                        {
                            // Resets the sync fields to their starting values, so a later
                            // StartSyncingPatches begins at slot 1; the message window and splash
                            // are created on this dispatcher thread.
                            CurrentlySyncingPatches = false;
                            m_nCurrentPatchToSync = 1;
                            m_nPatchSyncTries = 25;
                            m_bRetryPatchSyncMessage = true;
                            m_enNextPatchSyncMsgToSend = enPatchSyncMessageID.COMMAND_GET_PATCH_NAME;

                            new MessageWindow("An error has occurred whilst attempting to sync the amplifier " +
                            "patches into the Library.\r\nPlease ensure that the USB cable is connected and the amplifier is switched on.", "Patch Sync Error", MessageBoxButton.OK);

                            ConnectingSplash.Instance.ShowSplash(false);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// All outgoing packets go through here to the socket connection.
        /// </summary>
        private void SendMessage(byte[] message)
        {
            m_socketConnection.SendMessage(message);
        }

        #endregion
    }
}
