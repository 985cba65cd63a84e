/*
 * Drives a firmware upgrade of a connected amp over its connection, streaming an image sector by
 * sector. A manual start sends the start command and waits for the amp to reboot. A later incoming
 * message that matches a read-boot-info packet arrives through ParseFirmwareMessage and launches
 * the upgrade script on a worker task. The script sends each packet and blocks until a reply
 * completes the task queued for it, with retries and a timeout. Upgrade state, progress and errors
 * are reported through events, and a disconnect cancels the shared token so any pending wait
 * stops.
 */
using FenvaVo;
using FenvaVo.Amp;
using FenvaVo.Utilities;
using IxvaBex.Amp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace IxvaBex.FirmwareUpgrade
{
    public class IDBeamFirmwarePackage : IFirmwarePackage
    {
        public TimeSpan RebootLength { get; set; }
        public TimeSpan FirmwareCommandDelay { get; set; }
        public TimeSpan Timeout { get; set; }

        public Version PackageVersion
        {
            get { return _version; }
        }

        public IEnumerable<AmpRange> SuitableAmpRanges
        {
            get { return _suitableAmpRanges; }
        }

        public Exception Error
        {
            get { return _error; }
            set
            {
                _error = value;
                OnErrorOccurred();
            }
        }

        public bool IsUpgradingFirmware
        {
            get
            {
                return _isUpgradingFirmware;
            }

            set
            {
                if (_isUpgradingFirmware != value)
                {
                    _isUpgradingFirmware = value;
                    OnIsUpgradingFirmwareChanged();
                }
            }
        }

        public string SuccessMessage
        {
            get
            {
                string version = PackageVersion.ToString(3);
                string message = String.Format("Amp firmware sucessfully updated to v{0}. {1}If the amplifier Voice LEDs are flashing, please power your amplifier off and on again to complete the update.", version, "\n");
                return message;
            }
        }

        public event EventHandler<FlagChangedEventArgs> IsUpgradingFirmwareChanged;
        public event EventHandler<ProgressUpdateEventArgs> ProgressUpdated;
        public event EventHandler ErrorOccurred;

        /// <summary>
        /// Reported version of the embedded image; SuccessMessage shows its first three parts.
        /// </summary>
        private Version _version = new Version(1, 1, 1);
        private List<AmpRange> _suitableAmpRanges = new List<AmpRange> { Amps.GLEMRange };
        private byte[] _defaultData = new byte[100];
        private int _defaultTimeoutMilliseconds = 3000;
        private const int _sectorWriteTimeoutMilliseconds = 3000;
        private const int _upgradeInProgressSector = 8;
        /// <summary>
        /// The set and clear writes of the in-progress flag, counted in _totalChunks alongside the
        /// image sectors.
        /// </summary>
        private const int _upgradeInProgressFlagCount = 2;

        /// <summary>
        /// _queueLock guards the task queue, which is shared by the sending thread and the thread
        /// delivering messages; _upgradeLock guards the check-and-set of IsUpgradingFirmware.
        /// </summary>
        private object _queueLock = new object();
        private object _upgradeLock = new object();

        /// <summary>
        /// A packet is resent after each timeout until a call at depth 6 also times out, so there
        /// are at most seven sends before TimeoutException.
        /// </summary>
        private int _maxDepth = 5;


        private IAmpConnection _connection;
        private Stream _dataStream;
        private Exception _error;
        private TaskQueue _taskQueue;
        private bool _isUpgradingFirmware;
        private IDBeamSectorChunker _chunker;
        private CancellationTokenSource _cancellationTokenSource;
        private CancellationToken _cancellationToken;
        private int _totalChunks;
        private int _totalChunksWritten;
        private bool m_bIsBluetoothTriggerUpgradeRequired = false;


        public IDBeamFirmwarePackage(IAmpConnection connection)
        {
            // Uses the image embedded in the assembly; GetManifestResourceStream returns null when
            // no resource has that name.
            Stream dataStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("IxvaBex.FirmwareUpgrade.GlemFullImage.bin");
            Initialize(connection, dataStream);
        }

        public IDBeamFirmwarePackage(IAmpConnection connection, Stream dataStream)
        {
            Initialize(connection, dataStream);
        }

        private void Initialize(IAmpConnection connection, Stream dataStream)
        {
            _connection = connection;
            _connection.AmpConnectedChanged += _connection_AmpConnectedChanged;
            _dataStream = dataStream;
            _taskQueue = new TaskQueue();

            RebootLength = TimeSpan.FromMilliseconds(5000);
            FirmwareCommandDelay = TimeSpan.FromMilliseconds(1);
            Timeout = TimeSpan.FromMilliseconds(_defaultTimeoutMilliseconds);
            SetupCancellationToken();
        }

        /// <summary>
        /// A fresh source is needed per run because a cancelled token stays cancelled, so the
        /// script's finally calls this again before the next upgrade.
        /// </summary>
        private void SetupCancellationToken()
        {
            _cancellationTokenSource = new CancellationTokenSource();
            _cancellationToken = _cancellationTokenSource.Token;
        }

        public Task StartFirmwareUpdateAsync()
        {
            IxvaBex.Utilities.EldarelLogger.Log("ID:BEAM - Starting Firmware Upgrade - Manual");
            return Task.Factory.StartNew(DoFirmwareUpdate);
        }

        public Task ParseFirmwareMessage(byte[] message)
        {
            // Only 64-byte messages are accepted; any other length throws before the queue is
            // touched.
            if (message.Length != 64)
                throw new InvalidOperationException("Received message is an invalid length.");

            Task task;
            lock (_queueLock)
            {
                task = null;
                // A pending send takes this message as its reply; SendPacketSynchronously waits on
                // the task that Enqueue returned.
                if (!_taskQueue.IsEmpty)
                {
                    task = _taskQueue.DequeueAndStart(message);
                }
                else
                {
                    if (!IsUpgradingFirmware)
                    {
                        // With nothing pending and no upgrade running, the message is checked as a
                        // possible trigger to start the upgrade.
                        task = StartFirmwareUpdateIfNecessary(message, task);
                    }
                }
            }
            return task;
        }

        private Task StartFirmwareUpdateIfNecessary(byte[] message, Task newTask)
        {
            var builder = new IDBeamAmpMessageBuilder();
            byte[] comparison = builder.BuildReadBootInfoPacket(TimeSpan.Zero);
            // Only the first byte is compared with that of a freshly built read-boot-info packet.
            if (comparison[0] == message[0])
            {
                lock (_upgradeLock)
                {
                    // Checked again under the lock, so two messages arriving together start just
                    // one upgrade task.
                    if (!IsUpgradingFirmware)
                    {
                        IsUpgradingFirmware = true;
                        IxvaBex.Utilities.EldarelLogger.Log("ID:BEAM - Starting Firmware Upgrade - Firmware Upgrade Mode");

                        newTask = Task.Factory.StartNew(DoFirmwareUpdateCore);
                    }
                }
            }
            return newTask;
        }

        private void DoFirmwareUpdate()
        {
            _connection.SendStartFirmwareUpdateCommand();
            Thread.Sleep(5000); // pause to allow amp to "mostly" reboot into boot loader before sending handshake.
            // If the incoming boot-info message already started the upgrade during the pause, no
            // handshake is sent.
            if (!IsUpgradingFirmware)
            {
                _connection.SendStartupHandshakeUntilSuccessful();
            }
        }

        private void DoFirmwareUpdateCore()
        {
            try
            {
                IxvaBex.Utilities.EldarelLogger.Log("ID:BEAM - Starting Firmware Upgrade - Core");
                FirmwareUpdateScript();
            }
            catch (Exception ex)
            {
                Error = ex;
            }
            finally
            {
                lock (_upgradeLock)
                {
                    IsUpgradingFirmware = false;
                }
            }
        }

        private void FirmwareUpdateScript()
        {
            // A failure of an earlier run must not mark this one as failed.
            _error = null;
            try
            {
                SetupSectorChunker();

                // For example, an image of 10 sectors gives 12 steps, the extra two being the flag
                // writes.
                _totalChunks = (_chunker.Count) + _upgradeInProgressFlagCount;
                _totalChunksWritten = 0;

                var builder = new IDBeamAmpMessageBuilder();
                SendPacketSynchronously(builder.BuildReadBootInfoPacket(FirmwareCommandDelay));

                // The flag brackets the image writes: it is set before the first sector and
                // cleared after the last.
                SetUpgradeInProgressFlag(builder);

                SendFirmwareData(builder);

                ClearUpgradeInProgressFlag(builder);

                // The reboot packet is sent without waiting for a reply.
                _connection.SendPacket(builder.BuildRebootPacket());

                if (m_bIsBluetoothTriggerUpgradeRequired)
                {
                    TriggerBluetoothFirmwareUpgrade(builder);
                }

                IsUpgradingFirmware = false;
            }
            catch (OperationCanceledException cancelException)
            {
                // In the shown code, the token is cancelled only by a disconnect during an
                // upgrade, hence this message.
                Error = new InvalidOperationException("USB cable was disconnected.", cancelException);
            }
            catch (Exception ex)
            {
                // Set here, before the finally below reports the end of the upgrade, so the end
                // is not taken for a success.
                Error = ex;
            }
            finally
            {
                lock (_upgradeLock)
                {
                    // Runs on success and failure alike, so the next run starts with an
                    // uncancelled token.
                    SetupCancellationToken();
                    IsUpgradingFirmware = false;
                }
            }
        }


        private void SetUpgradeInProgressFlag(IDBeamAmpMessageBuilder builder)
        {
            byte[] flag = new byte[] { 0xF0, 0x0D, 0xFA, 0XCE };
            AlterUpgradeInProgressFlag(builder, flag);
        }

        private void ClearUpgradeInProgressFlag(IDBeamAmpMessageBuilder builder)
        {
            byte[] flag = new byte[] { 0xFF, 0xFF, 0xFF, 0xFF };
            AlterUpgradeInProgressFlag(builder, flag);
        }

        private void AlterUpgradeInProgressFlag(IDBeamAmpMessageBuilder builder, byte[] progressFlag)
        {
            // Builds a full sector of repeating filler, four 0x02 bytes then four 0x03 bytes, and
            // then overwrites its first four bytes with the flag; bytes 4 to 7 stay 0x03 and bytes
            // 8 to 11 are 0x02.
            byte[] data = new byte[IDBeamSectorAddresser.SectorSizeInBytes];
            int count = 0;
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = (byte)((count < 4) ? 0x02 : 0x03);
                count = ++count % 8;
            }

            Array.Copy(progressFlag, data, progressFlag.Length);
            // Follows the same write pattern as an image sector: a programming-info packet for the
            // flag sector's address, then the data in 60-byte chunk packets, then a fixed wait for
            // the flash write.
            byte[] packet = builder.BuildProgrammingInfoPacket(IDBeamSectorAddresser.GetAddressOfSector(_upgradeInProgressSector), data);
            SendPacketSynchronously(packet);

            var chunker = new StreamChunker(data, 60);
            foreach (byte[] chunk in chunker)
            {
                SendPacketSynchronously(builder.BuildFileChunkPacket(chunk));
                UpdateProgress(chunker.Progress);
            }

            WaitForSectorWrite();
            _totalChunksWritten++;
        }

        private void SendFirmwareData(IDBeamAmpMessageBuilder builder)
        {
            _chunker.Reset();
            foreach (IDBeamSectorChunk chunk in _chunker)
            {
                // Each sector chunk carries its own prebuilt programming-info packet, which is
                // sent before its data.
                SendPacketSynchronously(chunk.ProgrammingInfoPacket);

                var chunker = new StreamChunker(chunk.SectorData, 60);
                foreach (byte[] data in chunker)
                {
                    SendPacketSynchronously(builder.BuildFileChunkPacket(data));
                    UpdateProgress(chunker.Progress);
                }

                WaitForSectorWrite();
                _totalChunksWritten++;
            }
        }

        private void TriggerBluetoothFirmwareUpgrade(FenvaVo.Amp.IDBeamAmpMessageBuilder builder)
        {
        }

        private void UpdateProgress(int progressThroughCurrentChunk)
        {
            // Completed steps are scaled to 100, plus the current chunk's progress divided by the
            // step count. With 12 steps, 3 done and a chunk progress of 50, integer arithmetic
            // gives 300/12 + 50/12 = 25 + 4 = 29.
            OnProgressUpdated((((_totalChunksWritten * 100) / _totalChunks) + progressThroughCurrentChunk / _totalChunks));
        }

        private void SetupSectorChunker()
        {
            m_bIsBluetoothTriggerUpgradeRequired = false;

            var library = new FirmwareLibrary(_connection);
            var maps = library.GetFlashMaps(FenvaVo.Amp.Amps.AmpRangeEnum.Glem);
            uint flashMap = maps.GetFlashMapForVersion(_connection.AmpFirmwareVersion);

            // Any set bit under the 0x000F0000 mask marks the Bluetooth trigger as needed after
            // the reboot.
            m_bIsBluetoothTriggerUpgradeRequired = (flashMap & 0x000F0000) != 0 ? true : false;

            string flashMapValue = String.Format("Using FlashMap: {0:X8}", flashMap);
            IxvaBex.Utilities.EldarelLogger.Log(flashMapValue);
            _chunker = new IDBeamSectorChunker(_dataStream, flashMap);
        }

        private Task SendPacketSynchronously(byte[] packet)
        {
            return SendPacketSynchronously(packet, x => { });
        }

        /// <summary>
        /// Queues a waiter before sending, so a reply that arrives quickly still finds it; the
        /// calling thread then blocks until that task finishes or Timeout passes. On timeout, one
        /// queued task is dequeued if any remain, so waiters do not pile up across resends, and the
        /// packet is resent after 50 ms with the depth one higher. With the default 3 s timeout,
        /// seven attempts take about 21 s, plus 300 ms of pauses, before TimeoutException.
        /// </summary>
        private Task SendPacketSynchronously(byte[] packet, Action<object> action, int depth = 0)
        {
            Task newTask = null;
            // Cancellation is checked between steps, so an unplug ends the upgrade with
            // OperationCanceledException instead of waiting out a timeout.
            _cancellationToken.ThrowIfCancellationRequested();

            lock (_queueLock)
            {
                newTask = _taskQueue.Enqueue(action);
            }
            _cancellationToken.ThrowIfCancellationRequested();

            _connection.SendPacket(packet);
            _cancellationToken.ThrowIfCancellationRequested();

            if (!newTask.Wait(Timeout))
            {
                _cancellationToken.ThrowIfCancellationRequested();

                lock (_queueLock)
                {
                    _cancellationToken.ThrowIfCancellationRequested();

                    if (!_taskQueue.IsEmpty)
                    {
                        _taskQueue.Dequeue();
                    }
                }
                if (depth > _maxDepth)
                {
                    throw new TimeoutException();
                }
                Thread.Sleep(50);
                newTask = SendPacketSynchronously(packet, action, ++depth);
            }
            return newTask;
        }

        private void SendFirmwareUpdateCommand(enFirmwareMessageID command)
        {
            _connection.SendFirmwareUpdateCommand(command, (byte)FirmwareCommandDelay.TotalMilliseconds);
        }

        private void ParseGenericAmpResponse(object parameter)
        {
            TaskParameter taskData = (TaskParameter)parameter;
            var rawData = (byte[])taskData.Value;
            byte[] firmwareData = rawData.Skip(4).Take(4).ToArray();
            var dataLength = BitConverter.ToUInt32(firmwareData, 0);
        }

        private void WaitForSectorWrite()
        {
            int count = 15;
            // Splits 3000 ms into 15 slices of 200 ms and checks the token between slices, so a
            // disconnect stops the wait within one slice.
            int pauseDuration = _sectorWriteTimeoutMilliseconds / count;
            for (int i = 0; i < count; i++)
            {
                _cancellationToken.ThrowIfCancellationRequested();
                Thread.Sleep(pauseDuration);
            }
        }

        void _connection_AmpConnectedChanged(object sender, EventArgs e)
        {
            // Cancels only while an upgrade is running; a disconnect while idle leaves the token
            // usable.
            if (_connection.AmpConnected == false && IsUpgradingFirmware == true)
            {
                _cancellationTokenSource.Cancel();
            }
        }

        protected virtual void OnIsUpgradingFirmwareChanged()
        {
            if (IsUpgradingFirmwareChanged != null)
                IsUpgradingFirmwareChanged(this, new FlagChangedEventArgs { Value = IsUpgradingFirmware });
        }

        protected virtual void OnProgressUpdated(int progress)
        {
            if (ProgressUpdated != null)
                ProgressUpdated(this, new ProgressUpdateEventArgs { Value = progress });
        }

        protected virtual void OnErrorOccurred()
        {
            if (ErrorOccurred != null)
                ErrorOccurred(this, new EventArgs());
        }
    }
}
