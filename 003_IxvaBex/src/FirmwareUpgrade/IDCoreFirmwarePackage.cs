/*
 * Flashes a firmware image to an amp over the amp connection, driven either by a manual start or
 * by the amp announcing its boot loader. StartFirmwareUpdateAsync tells the amp to enter the boot
 * loader and handshakes with it. Replies fed into ParseFirmwareMessage either complete the oldest
 * queued wait or, when nothing waits and a boot-info reply arrives, start the core script on a
 * worker task. The script picks sectors from the range's flash map for the amp's current version,
 * sends each as 60-byte chunks with one reply awaited per packet, then reboots the amp. A
 * disconnect during the upgrade cancels the shared token, and the script reports that as an error.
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
    /// <summary>
    /// Writes the embedded ID:Core firmware image to the amp sector by sector, as
    /// IDBeamFirmwarePackage does for the ID:Core BEAM. Amp replies arrive through
    /// ParseFirmwareMessage and complete the waits that SendPacketSynchronously queues.
    /// </summary>
    public class IDCoreFirmwarePackage : IFirmwarePackage
    {
        /// <summary>
        /// Set but not read by the upgrade steps here; FirmwareCommandDelay only goes into the
        /// read-boot-info packet.
        /// </summary>
        public TimeSpan RebootLength { get; set; }
        public TimeSpan FirmwareCommandDelay { get; set; }
        /// <summary>
        /// How long SendPacketSynchronously waits for each reply before resending; with the default
        /// 3000 ms, a silent amp costs 7 × 3 s plus 6 × 50 ms, about 21.3 s per packet before a
        /// TimeoutException.
        /// </summary>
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
            // ErrorOccurred is raised on every assignment, even when the same exception is set
            // again.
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

            // Events fire only on a real change, so the repeated resets to false in the script's
            // finally blocks raise nothing after the first.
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
            get { return "The firmware has been successfully updated to " + PackageVersion.ToString(3); }
        }

        public event EventHandler<FlagChangedEventArgs> IsUpgradingFirmwareChanged;
        public event EventHandler<ProgressUpdateEventArgs> ProgressUpdated;
        public event EventHandler ErrorOccurred;

        private Version _version;
        private List<AmpRange> _suitableAmpRanges;
        private string _rangeName;
        private int _defaultTimeoutMilliseconds = 3000;
        private const int _sectorWriteTimeoutMilliseconds = 3000;

        private object _queueLock = new object();
        private object _upgradeLock = new object();

        /// <summary>
        /// The retry limit: depth runs from 0, and a timeout is fatal once depth exceeds this.
        /// </summary>
        private int _maxDepth = 5;

        private IAmpConnection _connection;
        private Stream _dataStream;
        private Exception _error;
        private TaskQueue _taskQueue;
        private bool _isUpgradingFirmware;
        private List<SectorChunk> _sectors;
        private CancellationTokenSource _cancellationTokenSource;
        private CancellationToken _cancellationToken;
        private int _totalChunks;
        private int _totalChunksWritten;

        public IDCoreFirmwarePackage(IAmpConnection connection)
            : this(connection, Assembly.GetExecutingAssembly().GetManifestResourceStream("IxvaBex.FirmwareUpgrade.IDCoreFullImage.bin"))
        {
        }

        /// <summary>
        /// The version is the newest release in IDCoreFirmwareFlashMaps: an amp on it has nothing
        /// left to write.
        /// </summary>
        public IDCoreFirmwarePackage(IAmpConnection connection, Stream dataStream)
            : this(connection, dataStream, new Version(1, 2, 1), Amps.IDCore, "ID:CORE")
        {
        }

        /// <summary>
        /// Lets a derived package supply its own version, range, name and image while reusing the
        /// whole protocol.
        /// </summary>
        protected IDCoreFirmwarePackage(IAmpConnection connection, Stream dataStream, Version version, AmpRange range, string rangeName)
        {
            _version = version;
            _suitableAmpRanges = new List<AmpRange> { range };
            _rangeName = rangeName;
            _connection = connection;
            // Needed for cancellation: the handler below is the only place the token source is
            // cancelled.
            _connection.AmpConnectedChanged += _connection_AmpConnectedChanged;
            _dataStream = dataStream;
            _taskQueue = new TaskQueue();

            RebootLength = TimeSpan.FromMilliseconds(5000);
            FirmwareCommandDelay = TimeSpan.FromMilliseconds(1);
            Timeout = TimeSpan.FromMilliseconds(_defaultTimeoutMilliseconds);
            SetupCancellationToken();
        }

        private void SetupCancellationToken()
        {
            _cancellationTokenSource = new CancellationTokenSource();
            _cancellationToken = _cancellationTokenSource.Token;
        }

        /// <summary>
        /// Runs on a worker task because DoFirmwareUpdate blocks for seconds; the flashing itself
        /// starts later, from ParseFirmwareMessage.
        /// </summary>
        public Task StartFirmwareUpdateAsync()
        {
            IxvaBex.Utilities.EldarelLogger.Log(_rangeName + " - Starting Firmware Upgrade - Manual");
            return Task.Factory.StartNew(DoFirmwareUpdate);
        }

        public Task ParseFirmwareMessage(byte[] message)
        {
            // A reply of any other length is rejected before any queue or flag is touched.
            if (message.Length != 64)
                throw new InvalidOperationException("Received message is an invalid length.");

            Task task;
            lock (_queueLock)
            {
                task = null;
                // A queued wait takes priority, so during an upgrade every reply goes to the
                // packet that is waiting, never to the start check.
                if (!_taskQueue.IsEmpty)
                {
                    task = _taskQueue.DequeueAndStart(message);
                }
                else
                {
                    if (!IsUpgradingFirmware)
                    {
                        // Returns null when no wait is queued and the reply is not a boot-info
                        // reply, so callers must accept a null task.
                        task = StartFirmwareUpdateIfNecessary(message, task);
                    }
                }
            }
            return task;
        }

        private Task StartFirmwareUpdateIfNecessary(byte[] message, Task newTask)
        {
            var builder = new IDCoreAmpMessageBuilder();
            byte[] comparison = builder.BuildReadBootInfoPacket(TimeSpan.Zero);
            // Only the first byte is compared, so any reply whose first byte matches a
            // read-boot-info packet counts as the boot loader asking for an upgrade.
            if (comparison[0] == message[0])
            {
                lock (_upgradeLock)
                {
                    // Checked again under _upgradeLock because the flag can change between the
                    // caller's check and taking the lock, which would otherwise start two scripts.
                    if (!IsUpgradingFirmware)
                    {
                        IsUpgradingFirmware = true;
                        IxvaBex.Utilities.EldarelLogger.Log(_rangeName + " - Starting Firmware Upgrade - Firmware Upgrade Mode");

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
            // If the amp's boot-info reply already started the upgrade during the sleep, the
            // handshake is skipped.
            if (!IsUpgradingFirmware)
            {
                _connection.SendStartupHandshakeUntilSuccessful();
            }
        }

        private void DoFirmwareUpdateCore()
        {
            try
            {
                IxvaBex.Utilities.EldarelLogger.Log(_rangeName + " - Starting Firmware Upgrade - Core");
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

        /// <summary>
        /// Read boot info, write every sector of the flash map, then reboot.
        /// </summary>
        private void FirmwareUpdateScript()
        {
            // A failure of an earlier run must not mark this one as failed.
            _error = null;
            try
            {
                // Done before the first packet so _totalChunks is known when progress is first
                // reported.
                SetupSectorChunker();

                _totalChunks = _sectors.Count;
                _totalChunksWritten = 0;

                var builder = new IDCoreAmpMessageBuilder();
                SendPacketSynchronously(builder.BuildReadBootInfoPacket(FirmwareCommandDelay));

                SendFirmwareData(builder);

                // Sent without waiting for a reply.
                _connection.SendPacket(builder.BuildRebootPacket());

                IsUpgradingFirmware = false;
            }
            catch (OperationCanceledException cancelException)
            {
                // Cancellation comes only from a disconnect in mid-upgrade, so it is reported as a
                // cable problem with the cancellation kept as the inner exception.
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
                    // A cancelled token source stays cancelled, so a fresh one is made here;
                    // otherwise the next run's first check would throw at once.
                    SetupCancellationToken();
                    IsUpgradingFirmware = false;
                }
            }
        }

        private void SendFirmwareData(IDCoreAmpMessageBuilder builder)
        {
            foreach (SectorChunk chunk in _sectors)
            {
                SendPacketSynchronously(chunk.ProgrammingInfoPacket);

                // Each sector is split into 60-byte pieces, each sent as its own file-chunk packet
                // and acknowledged before the next goes out.
                var chunker = new StreamChunker(chunk.SectorData, 60);
                foreach (byte[] data in chunker)
                {
                    SendPacketSynchronously(builder.BuildFileChunkPacket(data));
                    UpdateProgress(chunker.Progress);
                }

                // The amp gets a fixed pause to commit the sector before the next programming-info
                // packet.
                WaitForSectorWrite();
                _totalChunksWritten++;
            }
        }

        private void UpdateProgress(int progressThroughCurrentChunk)
        {
            // Integer arithmetic: with 4 sectors, 2 written and the current chunker at 50, this
            // gives 200/4 + 50/4 = 50 + 12 = 62.
            OnProgressUpdated((((_totalChunksWritten * 100) / _totalChunks) + progressThroughCurrentChunk / _totalChunks));
        }

        private void SetupSectorChunker()
        {
            var library = new FirmwareLibrary(_connection);
            // The range's numeric ID is cast to the enum the firmware library looks maps up by.
            var maps = library.GetFlashMaps((Amps.AmpRangeEnum)_suitableAmpRanges[0].RangeID);
            // The map depends on the version installed now, so an amp partway through its releases
            // gets only the sectors it lacks.
            uint flashMap = maps.GetFlashMapForVersion(_connection.AmpFirmwareVersion);

            string flashMapValue = String.Format("Using FlashMap: {0:X8}", flashMap);
            IxvaBex.Utilities.EldarelLogger.Log(flashMapValue);
            _sectors = ChunkImage(_dataStream, flashMap);
        }

        /// <summary>
        /// The sectors of the image that the flash map selects, in the range's flash layout.
        /// </summary>
        protected virtual List<SectorChunk> ChunkImage(Stream image, uint flashMap)
        {
            // Virtual so a derived package can substitute its own sector layout.
            return new SectorChunker(image, flashMap).ToList();
        }

        private Task SendPacketSynchronously(byte[] packet)
        {
            return SendPacketSynchronously(packet, x => { });
        }

        /// <summary>
        /// As in IDBeamFirmwarePackage: the wait is queued before the packet goes out; on timeout
        /// the head of the queue is dropped and the packet is resent after 50 ms, up to seven sends.
        /// </summary>
        private Task SendPacketSynchronously(byte[] packet, Action<object> action, int depth = 0)
        {
            // The wait is enqueued before the send so that a fast reply cannot arrive with nothing
            // queued and be taken for a start request.
            Task newTask = null;
            // Cancellation is checked between every step so a disconnect stops the script before
            // the next packet or wait.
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
                        // Drops the wait that timed out, so the retry's wait is the one that the
                        // next reply completes.
                        _taskQueue.Dequeue();
                    }
                }
                if (depth > _maxDepth)
                {
                    throw new TimeoutException();
                }
                Thread.Sleep(50);
                // The task returned is that of the send which finally got a reply.
                newTask = SendPacketSynchronously(packet, action, ++depth);
            }
            return newTask;
        }

        private void WaitForSectorWrite()
        {
            int count = 15;
            // 3000 ms in 15 slices of 200 ms, so a disconnect is noticed within about 200 ms
            // instead of after the full wait.
            int pauseDuration = _sectorWriteTimeoutMilliseconds / count;
            for (int i = 0; i < count; i++)
            {
                _cancellationToken.ThrowIfCancellationRequested();
                Thread.Sleep(pauseDuration);
            }
        }

        void _connection_AmpConnectedChanged(object sender, EventArgs e)
        {
            // Only a disconnect during an upgrade cancels; connects and idle disconnects leave the
            // token alone.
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
