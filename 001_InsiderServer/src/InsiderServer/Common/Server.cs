/*
 * Bridges a local TCP client and a USB device. Packets from the client go through
 * ReceivedMessageHandler, which either handles them locally or queues them to USB, and a
 * background loop forwards messages read from USB to the client. The constructor resolves the
 * saved patches and effects folders and wires up the handler. Start must then be called to open
 * the loopback listener, attach USB events, start the read loop and watch both folders. USB
 * connection changes and folder changes become PacketSize GUI_Internal packets, and m_socWorker,
 * the latest accepted socket, is the only output channel.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using FenvaVo;

namespace InsiderServer.Common
{
    public class Server : ILogController, ISocketOutput
    {
        readonly Random m_random = new Random();
        private IUsbInterface m_usbInterface;
        private BackgroundWorker m_thRead;
        private bool m_bUSBConnected = false;
        /// <summary>
        /// The fixed listening port; Start binds it on the loopback address only, so only processes
        /// on the same machine can connect.
        /// </summary>
        private int m_nPort = 4530;
        private Socket m_socListener;
        /// <summary>
        /// The socket of the most recently accepted client; every send goes here, and each new
        /// connection replaces it.
        /// </summary>
        private Socket m_socWorker;
        private bool m_bClientConnected = false;
        private ReceivedMessageHandler m_recievedMessageHandler;
        private string m_szSavedPatchesPath;
        private string m_szSavedEffectsPath;
        private MonitorPatches m_patchesDirectoryMonitor;
        private MonitorPatches m_effectsDirectoryMonitor;
        private string m_szSavedPatchesFileExtension = ".bstar";
        private string m_szSavedEffectsFileExtension = ".bsfx";

        public bool ClientConnected
        {
            get
            {
                return m_bClientConnected;
            }
            set
            {
                m_bClientConnected = value;
            }
        }

        public bool USBConnected
        {
            get
            {
                return m_bUSBConnected;
            }
            set
            {
                EldarelLogger.Log("ServerUSBConnected");
                // Only a real change is logged and sent to the client, so repeated connect events
                // send a single message.
                if (value != m_bUSBConnected)
                {
                    EldarelLogger.Log("ServerUSBConnected: " + value.ToString());
                    m_bUSBConnected = value;
                    SendUSBConnectionState(m_bUSBConnected, m_usbInterface.DevicePid);
                }
            }
        }

        bool _loggingActive;
        public bool IsLoggingActive
        {
            get => _loggingActive;
            // Unlike USBConnected, every assignment raises IsLoggingActiveChanged, even when the
            // value is unchanged.
            set
            {
                _loggingActive = value;
                OnLoggingActiveChanged(_loggingActive);
            }
        }

        public event EventHandler<FlagChangedEventArgs> IsLoggingActiveChanged;

        protected virtual void OnLoggingActiveChanged(bool loggingActive)
        {
            IsLoggingActiveChanged?.Invoke(this, new FlagChangedEventArgs {Value = loggingActive});
        }

        public Server(IUsbInterface usbInterface, IPrerequisiteChecker prerequisiteChecker)
        {
            EldarelLogger.Log("Server Class created.");
            SetupPatchPaths();
            m_usbInterface = usbInterface;
            // Passes itself as both ILogController and ISocketOutput, so logging-state requests
            // change this object and replies leave through SendData.
            m_recievedMessageHandler = new ReceivedMessageHandler(m_usbInterface, this, this, prerequisiteChecker);
            m_recievedMessageHandler.ClientDisconnected += ClientDisconnected;
        }

        public void Start()
        {
            try
            {
                //TCP TRANSACTIONS
                EldarelLogger.Log("Trying to start network...");

                m_socListener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                m_socListener.NoDelay = true;

                IPEndPoint ipEndPoint = new IPEndPoint(IPAddress.Loopback, m_nPort);
                m_socListener.Bind(ipEndPoint);
                // The backlog is one; later clients are still accepted, because OnClientConnect
                // re-arms BeginAccept after each connection.
                m_socListener.Listen(1);

                m_socListener.BeginAccept(OnClientConnect, null);

                EldarelLogger.Log("Network started.");

                //USB TRANSACTIONS
                m_usbInterface.OnConnect += Event_UsbConnected;
                m_usbInterface.OnDisconnect += Event_UsbDisconnected;
                // The handlers are attached before EstablishConnection, so a connect raised during
                // that call still updates USBConnected.
                m_usbInterface.EstablishConnection();

                EldarelLogger.Log("USB Started.");

                //Start the Eldarel sending/reading thread
                m_thRead = new BackgroundWorker();
                // The read loop has no exit, so the worker runs for as long as the process does.
                m_thRead.DoWork += ReadThread_DoWork;
                m_thRead.WorkerReportsProgress = true;
                m_thRead.RunWorkerAsync();

                EldarelLogger.Log("Message Queue started.");

                //SETUP DIRECTORY MONITORING

                //Saved Patches
                m_patchesDirectoryMonitor = new MonitorPatches(m_szSavedPatchesPath, "*" + m_szSavedPatchesFileExtension);
                // Filters such as "*.bstar" limit each watcher to its own file type.
                m_patchesDirectoryMonitor.DirectoryChanged += patchesDirectoryMonitor_DirectoryChanged;

                //Saved Effects
                m_effectsDirectoryMonitor = new MonitorPatches(m_szSavedEffectsPath, "*" + m_szSavedEffectsFileExtension);
                m_effectsDirectoryMonitor.DirectoryChanged += effectsDirectoryMonitor_DirectoryChanged;

                EldarelLogger.Log("Patch monitoring started.");
            }
            catch (Exception ex)
            {
                EldarelLogger.Log(ex.ToString());
                // Any startup failure is logged and then rethrown to the caller.
                throw;
            }
        }

        void SetupPatchPaths()
        {
            var szEldarelPath = SetupEldarelPathForPlatform();

            m_szSavedPatchesPath = szEldarelPath + "Saved Patches";
            m_szSavedEffectsPath = szEldarelPath + "Saved Effects";
        }

        /// <summary>
        /// Builds the path with a trailing separator so that callers can append a folder name
        /// directly. Example: with a Personal folder P, Windows gives P\Eldarel\ and Unix or macOS
        /// gives P/Documents/Eldarel/.
        /// </summary>
        static string SetupEldarelPathForPlatform()
        {
            var separator = Path.DirectorySeparatorChar;
            var szEldarelPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            if (Environment.OSVersion.Platform == PlatformID.MacOSX || Environment.OSVersion.Platform == PlatformID.Unix)
            {
                szEldarelPath += separator + "Documents";
            }

            szEldarelPath += separator + "Eldarel" + separator;
            return szEldarelPath;
        }

        void patchesDirectoryMonitor_DirectoryChanged(object sender, DirectoryChangedArgs e)
        {
            // Each watcher change type maps to a file-change ID; this handler and the effects
            // handler differ only in the directory ID they send.
            switch(e.ChangeType)
            {
                case WatcherChangeTypes.Created:
                    {
                        SendPatchDirectoryChanged(enGuiInternalMessageID.PatchesDirectoryChanged, enFileChangeTypeMessageID.FileCreated, e.FileName);
                        break;
                    }
                case WatcherChangeTypes.Deleted:
                    {
                        SendPatchDirectoryChanged(enGuiInternalMessageID.PatchesDirectoryChanged, enFileChangeTypeMessageID.FileDeleted, e.FileName);
                        break;
                    }
                case WatcherChangeTypes.Renamed:
                    {
                        SendPatchDirectoryChanged(enGuiInternalMessageID.PatchesDirectoryChanged, enFileChangeTypeMessageID.FileRenamed, e.FileName);
                        break;
                    }
                case WatcherChangeTypes.Changed:
                    {
                        SendPatchDirectoryChanged(enGuiInternalMessageID.PatchesDirectoryChanged, enFileChangeTypeMessageID.FileChanged, e.FileName);
                        break;
                    }
            }
        }

        void effectsDirectoryMonitor_DirectoryChanged(object sender, DirectoryChangedArgs e)
        {
            switch (e.ChangeType)
            {
                case WatcherChangeTypes.Created:
                    {
                        SendPatchDirectoryChanged(enGuiInternalMessageID.EffectsDirectoryChanged , enFileChangeTypeMessageID.FileCreated, e.FileName);
                        break;
                    }
                case WatcherChangeTypes.Deleted:
                    {
                        SendPatchDirectoryChanged(enGuiInternalMessageID.EffectsDirectoryChanged , enFileChangeTypeMessageID.FileDeleted, e.FileName);
                        break;
                    }
                case WatcherChangeTypes.Renamed:
                    {
                        SendPatchDirectoryChanged(enGuiInternalMessageID.EffectsDirectoryChanged , enFileChangeTypeMessageID.FileRenamed, e.FileName);
                        break;
                    }
                case WatcherChangeTypes.Changed:
                    {
                        SendPatchDirectoryChanged(enGuiInternalMessageID.EffectsDirectoryChanged , enFileChangeTypeMessageID.FileChanged, e.FileName);
                        break;
                    }
            }
        }

        private void SendUSBConnectionState(bool bState, int devicePID)
        {
            // Nothing is sent or kept while no client is connected; OnClientConnect sends the
            // current state to each new client instead.
            if (m_socWorker == null || !m_socWorker.Connected)
            {
                return;
            }

            byte[] byArrSendPacket = new byte[MessageConstants.PacketSize];
            byte[] byArrPID = BitConverter.GetBytes(devicePID);
            // The packet is filled with random bytes first, so every byte beyond the written
            // fields is noise that the client must ignore.
            m_random.NextBytes(byArrSendPacket);

            // Layout: byte 0 is the message type, byte 1 is UsbConnectionState, byte 2 is zero,
            // byte 3 repeats the type, byte 4 holds the state as 0 or 1, and bytes 5 to 8 hold the
            // device PID as a four-byte int in machine byte order.
            byArrSendPacket[0] = (byte)enMessageType.GUI_Internal;
            byArrSendPacket[1] = (byte)enGuiInternalMessageID.UsbConnectionState;
            byArrSendPacket[2] = (byte)0;
            byArrSendPacket[3] = (byte)enMessageType.GUI_Internal;
            byArrSendPacket[4] = Convert.ToByte(bState);
            Array.Copy(byArrPID, 0, byArrSendPacket, 5, byArrPID.Length);
            SendData(byArrSendPacket);
        }

        private void SendPatchDirectoryChanged(enGuiInternalMessageID enDirectoryChangedID, enFileChangeTypeMessageID enFileChangeTypeID, string szFilename)
        {
            if (m_socWorker == null || !m_socWorker.Connected)
            {
                return;
            }

            byte[] byArrSendPacket = new byte[MessageConstants.PacketSize];
            m_random.NextBytes(byArrSendPacket);

            // The name is encoded as little-endian UTF-16 and cut to MaximumSinglePacketDataSize
            // bytes. Example: "a.bstar" has 7 characters, so byte 3 holds 14 and bytes 4 to 17
            // hold the name.
            byte[] byArrFilename = Encoding.Unicode.GetBytes(szFilename);
            if (byArrFilename.Length > MessageConstants.MaximumSinglePacketDataSize)
            {
                Array.Resize(ref byArrFilename, MessageConstants.MaximumSinglePacketDataSize);
            }

            byArrSendPacket[0] = (byte)enMessageType.GUI_Internal;
            byArrSendPacket[1] = Convert.ToByte(enDirectoryChangedID);
            byArrSendPacket[2] = Convert.ToByte(enFileChangeTypeID);
            // Convert.ToByte throws OverflowException for values above 255, so the truncated
            // length must fit in one byte.
            byArrSendPacket[3] = Convert.ToByte(byArrFilename.Length);

            for (int i = 0; i < byArrFilename.Length; i++)
            {
                byArrSendPacket[i + 4] = byArrFilename[i];
            }

            SendData(byArrSendPacket);
        }

        // simple function to send data 
        public bool SendData(byte[] byArrMessage)
        {
            // Returns false when there is no client, the socket is not connected, the message is
            // null, or the send fails with a socket or disposed-object error. It returns true only
            // when Send reports that every byte was written; other exception types propagate to
            // the caller.
            if (m_socWorker != null)
            {
                if (m_socWorker.Connected)
                {
                    if (byArrMessage != null)
                    {
                        bool bResult;
                        try
                        {
                            // This is a synchronous send, and it is reached from several threads:
                            // the USB read loop, the folder watchers and the receive callbacks.
                            bResult = (m_socWorker.Send(byArrMessage) == byArrMessage.Length);
                        }
                        catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException)
                        {
                            EldarelLogger.Log(ex.ToString());
                            return false;
                        }
                        // The log entry is written after the send, with a byte count of six.
                        EldarelLogger.Log("SOCKETTX: " + EldarelLogger.FormatBytes(byArrMessage, 6));
                        return bResult;
                    }
                }
                else
                {
                    return false;
                }
            }
            return false;
        }

        public void OnClientConnect(IAsyncResult asyn)
        {
            try
            {
                // The accepted socket replaces m_socWorker, so from now on replies and USB traffic
                // go only to the newest client.
                m_socWorker = m_socListener.EndAccept(asyn);
                try
                {
                    // If setting the debug option fails, the error is logged and the connection
                    // goes ahead.
                    m_socWorker.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Debug, true);
                }
                catch (SocketException ex)
                {
                    EldarelLogger.Log(ex.ToString());
                }
                m_recievedMessageHandler.WaitForData(m_socWorker);
                ClientConnected = true;
                // The new client learns the current USB state at once, since state changes are
                // sent only while a client is connected.
                SendUSBConnectionState(USBConnected, m_usbInterface.DevicePid);
                // Accept is re-armed after each connection, and again in the catch block, so a
                // single failed accept does not stop the listener.
                m_socListener.BeginAccept(OnClientConnect, null);
            }
            catch (Exception ex)
            {
                EldarelLogger.Log(ex.ToString());
                try
                {
                    m_socListener.BeginAccept(OnClientConnect, null);
                }
                catch (Exception exAccept)
                {
                    EldarelLogger.Log(exAccept.ToString());
                }
            }
        }

        private void ReadThread_DoWork(object sender, DoWorkEventArgs e)
        {
            while (true)
            {
                // Blocks until the USB layer signals that messages are ready, then forwards each
                // popped message to the client as it is. With no client connected, SendData
                // returns false and the message is dropped.
                m_usbInterface.ReadEvent.WaitOne();
                foreach (byte[] bytes in m_usbInterface.PopMessages())
                {
                    SendData(bytes);
                }
            }
        }

        private void Event_UsbConnected(object sender, EventArgs e)
        {
            EldarelLogger.Log("SERVERUSBCONNECTIONEVENT");
            USBConnected = true;
        }

        private void Event_UsbDisconnected(object sender, EventArgs e)
        {
            USBConnected = false;
            return;
        }

        private void ClientDisconnected(object sender, EventArgs e)
        {
            // This only clears the flag; the handler has already closed the socket.
            ClientConnected = false;
            return;
        }
    }
}
