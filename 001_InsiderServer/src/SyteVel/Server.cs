/*
 * Relays data between one local TCP client and a USB device, hosted in a Windows Forms window
 * whose handle and message loop the USB interface needs. The constructor opens a loopback
 * listener, connects the USB interface, starts two background loops and watches two save folders.
 * Bytes from the client are queued to the USB interface, and the read loop forwards each USB
 * message to the client. USB attach changes and folder changes go to the client as 64-byte
 * messages with a 4-byte header, all through the shared m_socWorker. ProtocolLogger appends byte
 * traffic to a log file as hex text or binary records.
 */
using System;
using System.Net.Sockets;
using System.Net;
using System.Text;
using System.Windows.Forms;
using System.ComponentModel;
using System.IO;
using FenvaVo;

namespace SyteVel
{
    public partial class Server : Form
    {        
        /// <summary>
        /// Pairs a socket with its own receive buffer so the pair can travel as the async state of
        /// BeginReceive and come back in OnDataReceived.
        /// </summary>
        public class SocketPacket
        {
            public System.Net.Sockets.Socket m_currentSocket;
            /// <summary>
            /// Receives are 64 bytes at most, the same size as every message this class builds.
            /// </summary>
            public byte[] dataBuffer = new byte[64];
        }

        /// <summary>
        /// Set only at the end of the constructor, so WndProc does not pass messages to the USB
        /// interface while the form is still being built.
        /// </summary>
        private bool m_bInitialised                                          = false;

        private BackgroundWorker m_thRead                                    = null;
        private BackgroundWorker m_thUSBConnection                           = null;

        /// <summary>
        /// Holds the device state last sent to the client. The USBConnected setter compares against
        /// it.
        /// </summary>
        private bool m_bUSBConnected                                         = false;

        public bool ClientConnected
        {
            get { return m_bClientConnected; }
            set { m_bClientConnected = value;}
        }

        public bool USBConnected
        {
            get
            {
                return m_bUSBConnected;
            }

            set
            {
                // Only a real change is sent, so repeated USB events that report the same state
                // produce no traffic.
                if (value != m_bUSBConnected)
                {
                    m_bUSBConnected = value;
                    SendUSBConnectionState(m_bUSBConnected, USBDevicePID);
                }
            }
        }

        public int USBDevicePID
        {
            // Read from the USB interface on every call, so it gives the PID the interface holds
            // at the moment of sending.
            get { return m_usbInterface.DevicePID; }
        }

        #region Network Stuff
        /// <summary>
        /// Created lazily in WaitForData and reused for every receive.
        /// </summary>
        public AsyncCallback pfnWorkerCallBack;
        private Socket m_socListener;
        /// <summary>
        /// The one client socket that all sends use. Each accepted connection replaces it.
        /// </summary>
        private Socket m_socWorker;
        #endregion Network Stuff

        private UsbInterface m_usbInterface = new UsbInterface();

        private string m_szVID = "27D4";

        private int m_nPort = 4530;
        /// <summary>
        /// Fills the unused tail of each outgoing 64-byte buffer, so bytes past the payload are
        /// random rather than zero.
        /// </summary>
        private Random m_random = new Random();
        private bool m_bClientConnected = false;

        /// <summary>
        /// The directory monitors watch these folders, together with the matching extensions below.
        /// </summary>
        private string m_szSavedPatchesPath         = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "/Eldarel/Saved Patches/";
        private string m_szSavedEffectsPath         = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "/Eldarel/Saved Effects/";

        private string m_szSavedPatchesFileExtension = ".bstar";
        private string m_szSavedEffectsFileExtension = ".bsfx";

        public Server()
        {
            InitializeComponent();

            try
            {
                // Create the listening socket...
                m_socListener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                m_socListener.NoDelay = true;
                IPEndPoint ipLocal = new IPEndPoint(IPAddress.Loopback, m_nPort);

                // Bind to local IP Address...
                m_socListener.Bind(ipLocal);
                // Start listening...
                m_socListener.Listen(1);
                // Create the call back for any client connections...
                m_socListener.BeginAccept(new AsyncCallback(OnClientConnect), null);
            }
            catch (Exception)
            {
            }

            // Reading Handle makes the window handle exist now. The USB interface gets its
            // notifications through WndProc.
            m_usbInterface.EstablishConnection(m_szVID, FenvaVo.Amp.Amps.AmpRanges, Handle);

            m_thRead = new BackgroundWorker();
            m_thRead.DoWork += new DoWorkEventHandler(ReadThread_DoWork);


            //Have to set this true otherwise ProgressChanged doesn't get fired
            m_thRead.WorkerReportsProgress = true;                      

            //start the thread
            m_thRead.RunWorkerAsync();

            m_thUSBConnection = new BackgroundWorker();
            m_thUSBConnection.DoWork += new DoWorkEventHandler(USBThread_DoWork);
            
            //Have to set this true otherwise ProgressChanged doesn't get fired
            m_thUSBConnection.WorkerReportsProgress = true;

            //start the thread
            m_thUSBConnection.RunWorkerAsync();

            // The filter is "*" plus the extension, for example "*.bstar".
            MonitorPatches patchesDirectoryMonitor =new MonitorPatches(m_szSavedPatchesPath, "*" + m_szSavedPatchesFileExtension);
            patchesDirectoryMonitor.DirectoryChanged +=new MonitorPatches.DirectoryChangedHandler(patchesDirectoryMonitor_DirectoryChanged);

            MonitorPatches effectsDirectoryMonitor = new MonitorPatches(m_szSavedEffectsPath, "*" + m_szSavedEffectsFileExtension);
            effectsDirectoryMonitor.DirectoryChanged += new MonitorPatches.DirectoryChangedHandler(effectsDirectoryMonitor_DirectoryChanged);

            m_bInitialised = true;
        }

        /// <summary>
        /// Maps file events to change codes for the patch folder. Created is sent as FCTMID_Changed
        /// and Changed as FCTMID_Updated. Other change types send nothing.
        /// </summary>
        private void patchesDirectoryMonitor_DirectoryChanged(object sender, DirectoryChangedArgs e)
        {
            switch (e.ChangeType)
            {
                case WatcherChangeTypes.Created:
                    SendPatchDirectoryChanged(enGuiInternalMessageID.GIMID_PatchFolder,enFileChangeTypeMessageID.FCTMID_Changed,e.FileName);
                    break;
                case WatcherChangeTypes.Deleted:
                    SendPatchDirectoryChanged(enGuiInternalMessageID.GIMID_PatchFolder, enFileChangeTypeMessageID.FCTMID_Deleted, e.FileName);
                    break;
                case WatcherChangeTypes.Renamed:
                    SendPatchDirectoryChanged(enGuiInternalMessageID.GIMID_PatchFolder, enFileChangeTypeMessageID.FCTMID_Renamed, e.FileName);
                    break;
                case WatcherChangeTypes.Changed:
                    SendPatchDirectoryChanged(enGuiInternalMessageID.GIMID_PatchFolder, enFileChangeTypeMessageID.FCTMID_Updated, e.FileName);
                    break;
            }     
        }


        /// <summary>
        /// Uses the same mapping as the patch handler, but tags each message with
        /// GIMID_EffectFolder.
        /// </summary>
        private void effectsDirectoryMonitor_DirectoryChanged(object sender, DirectoryChangedArgs e)
        {
            switch (e.ChangeType)
            {
                case WatcherChangeTypes.Created:
                    SendPatchDirectoryChanged(enGuiInternalMessageID.GIMID_EffectFolder, enFileChangeTypeMessageID.FCTMID_Changed, e.FileName);
                    break;
                case WatcherChangeTypes.Deleted:
                    SendPatchDirectoryChanged(enGuiInternalMessageID.GIMID_EffectFolder, enFileChangeTypeMessageID.FCTMID_Deleted, e.FileName);
                    break;
                case WatcherChangeTypes.Renamed:
                    SendPatchDirectoryChanged(enGuiInternalMessageID.GIMID_EffectFolder, enFileChangeTypeMessageID.FCTMID_Renamed, e.FileName);
                    break;
                case WatcherChangeTypes.Changed:
                    SendPatchDirectoryChanged(enGuiInternalMessageID.GIMID_EffectFolder, enFileChangeTypeMessageID.FCTMID_Updated, e.FileName);
                    break;
            }
        }

        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            if (m_bInitialised)
            {
                m_usbInterface.UsbWndProc(ref m);
            }

            base.WndProc(ref m);
        }

        /// <summary>
        /// Builds the state message. Byte 4 is 1 or 0, and bytes 5 to 8 hold the PID from
        /// BitConverter in machine byte order.
        /// </summary>
        private void SendUSBConnectionState(bool bState,int devicePID)
        {
            // With no connected client the state is not sent. OnClientConnect sends the current
            // state when a client arrives.
            if ((m_socWorker == null) || !m_socWorker.Connected)
                return;

            int nBufferLength = 64;

            Byte[] msgBuff = new Byte[nBufferLength];

            Byte[] byArrayDevicePID = BitConverter.GetBytes(devicePID);

            m_random.NextBytes(msgBuff);

            msgBuff[0] = (Byte)enGuiMessageID.GMID_Internal;
            msgBuff[1] = (Byte)enGuiInternalMessageID.GIMID_USBConnectionState;
            msgBuff[2] = 0;
            // BitConverter gives 4 bytes for an int, so the length byte is 1 + 4 = 5.
            msgBuff[3] = (Byte)(1 + byArrayDevicePID.Length);

            msgBuff[4] = Convert.ToByte(bState);

            //Copy the device PID to the send buffer, doing it this way you could send up to 59 char or other data you might want to send to the app
            System.Array.Copy(byArrayDevicePID, 0, msgBuff, 5, byArrayDevicePID.Length);

            SendData(msgBuff);

        }

        /// <summary>
        /// Byte 1 names the folder, byte 2 the change type, byte 3 the filename byte count, and the
        /// UTF-16 filename starts at byte 4.
        /// </summary>
        private void SendPatchDirectoryChanged(enGuiInternalMessageID enDirectoryChangedID, enFileChangeTypeMessageID enFileChangeTypeID, string szFilename)
        {
            if ((m_socWorker == null) || !m_socWorker.Connected)
                return;

            int nBufferLength = 64;

            Byte[] msgBuff = new Byte[nBufferLength];

            m_random.NextBytes(msgBuff);

            //Get the raw filename
            byte[] byArrayFilename = Encoding.Unicode.GetBytes(szFilename);

            //Trim the array so that it fits into the transmit buffer after the 4 byte header
            if (byArrayFilename.Length>(64-4))
                Array.Resize<byte>(ref byArrayFilename, (64 - 4));

            msgBuff[0] = (Byte)enGuiMessageID.GMID_Internal;
            msgBuff[1] = Convert.ToByte(enDirectoryChangedID);
            msgBuff[2] = Convert.ToByte(enFileChangeTypeID);
            msgBuff[3] = Convert.ToByte(byArrayFilename.Length);

            for (int nCharIndex = 0; nCharIndex < byArrayFilename.Length; nCharIndex++)
            {
                msgBuff[nCharIndex + 4] = byArrayFilename[nCharIndex];
            }

            SendData(msgBuff);
        }


        /// <summary>
        /// Returns true only when a client is connected, the message is non-null and Send reports
        /// every byte sent. Short-circuiting means Send is never called in the other cases.
        /// </summary>
        private Boolean SendData(Byte[] byArrMessage)
        {
            // Confirm that we have one connection to send to...
            if ((m_socWorker != null) && m_socWorker.Connected && (byArrMessage != null) && (m_socWorker.Send(byArrMessage) == byArrMessage.Length))
            {
                return true;
            }

            return false;            
        }

        /// <summary>
        /// Runs on a thread-pool thread. The receive loop starts first, then the current USB state
        /// is sent so the new client knows it at once. Re-arming BeginAccept lets a later client
        /// connect, which then replaces m_socWorker.
        /// </summary>
        public void OnClientConnect(IAsyncResult asyn)
        {
            try
            {
                m_socWorker = m_socListener.EndAccept(asyn);

                WaitForData(m_socWorker);

                ClientConnected = true;

                SendUSBConnectionState(USBConnected,USBDevicePID);
             
                m_socListener.BeginAccept(new AsyncCallback(OnClientConnect), null);
            }
            catch (Exception es)
            {
                MessageBox.Show(es.ToString());
            }
        }
        /// <summary>
        /// Each receive gets a new SocketPacket, so a pending receive never shares its buffer with
        /// the one before.
        /// </summary>
        public void WaitForData(System.Net.Sockets.Socket soc)
        {
            try
            {
                if (pfnWorkerCallBack == null)
                {
                    pfnWorkerCallBack = new AsyncCallback(OnDataReceived);
                }

                SocketPacket theSocPkt = new SocketPacket();
                theSocPkt.m_currentSocket = soc;

                // Start listening to the data asynchronously
                if (soc.Connected)
                {
                    soc.BeginReceive(theSocPkt.dataBuffer, 0, theSocPkt.dataBuffer.Length, SocketFlags.None, pfnWorkerCallBack, theSocPkt);
                }
                else
                {
                    soc.Close();
                    ClientConnected = false;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Each completed receive starts the next one through WaitForData, which keeps one receive
        /// pending at a time.
        /// </summary>
        public void OnDataReceived(IAsyncResult asyn)
        {
            try
            {
                SocketPacket socketPacket = (SocketPacket)asyn.AsyncState;

                SocketError thisError;

                // A zero byte count means the connection was closed, so the socket is closed and
                // no further receive is started. thisError is not checked.
                int nBytesReceived = socketPacket.m_currentSocket.EndReceive(asyn, out thisError);
                if (nBytesReceived == 0)
                {
                    socketPacket.m_currentSocket.Close();
                    ClientConnected = false;
                    return;
                }

                //Send to usb..if the first byte is 0 its a empty message from
                //the app
                if (socketPacket.dataBuffer[0]!=0)                
                    m_usbInterface.QueMessage(socketPacket.dataBuffer);
                
                //Wait again
                WaitForData(socketPacket.m_currentSocket);

            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Puts the newest line at the top of the text box. When called off the UI thread it
        /// marshals through Invoke, because the control may only be changed on the thread that
        /// created it.
        /// </summary>
        public void AddDebugString(string szData)
        {
            if (this.chkPrintDebug.Checked == true)
            {
                if (this.txtDebugData.InvokeRequired)
                {
                    this.txtDebugData.Invoke((MethodInvoker)delegate { this.txtDebugData.Text = szData + "\r\n" + this.txtDebugData.Text; });
                }
                else
                {
                    this.txtDebugData.Text = szData + "\r\n" + this.txtDebugData.Text;
                }
            }
        }

        /// <summary>
        /// Runs for the life of the process.
        /// </summary>
        private void ReadThread_DoWork(object sender, DoWorkEventArgs e)
        {
            while (true)
            {
                //Wait to recieve data
                m_usbInterface.ReadEvent.WaitOne();
                try
                {
                    SendData(m_usbInterface.GetNextMessage());
                }
                catch (Exception)
                {
                }
                // This call sits outside the try, so the interface is told the message is handled
                // even when sending throws.
                m_usbInterface.MessageHandled();             
            }
        }

        /// <summary>
        /// Runs for the life of the process.
        /// </summary>
        private void USBThread_DoWork(object sender, DoWorkEventArgs e)
        {
            while (true)
            {
                //Wait for a USB connection change
                m_usbInterface.USBEvent.WaitOne();

                try
                {
                    // A device that is attached but reported as broken still counts as connected.
                    this.USBConnected = m_usbInterface.DeviceAttached || m_usbInterface.DeviceAttachedButBroken;
                }
                catch (Exception)
                {
                }

                // Reset after each pass, so the next WaitOne blocks until the interface signals
                // again.
                m_usbInterface.USBEvent.Reset();
            }
        }
      
    }

    /// <summary>
    /// Summary description for ProtocolLogger.
    /// </summary>
    public class ProtocolLogger
    {
        public enum Direction
        {
            Incoming,
            Outgoing
        }

        /// <summary>
        /// This file sits in the local application data folder.
        /// </summary>
        private const string DEFAULT_FILENAME = "protocol.log";
        private string _logPath;
        /// <summary>
        /// Serializes appends from all writers that share this instance, so their lines and records
        /// do not interleave.
        /// </summary>
        private object _lock = new object();

        public ProtocolLogger()
        {
            _logPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), DEFAULT_FILENAME);
        }

        /// <summary>
        /// Writes each byte as two hex digits with a 0x prefix, so {0x01, 0xFF} becomes "0x01,
        /// 0xFF, ", trailing comma included.
        /// </summary>
        public void Write(byte[] data, Direction direction)
        {
            StringBuilder sb = new StringBuilder();

            // Package the raw bytes into a string with the 0x format
            foreach (byte b in data)
            {
                sb.AppendFormat("0x{0}, ", b.ToString("X2"));
            }
            Write(sb.ToString(), direction);
        }

        /// <summary>
        /// Each call appends one line: a UTC timestamp in round-trip format, the direction name,
        /// then the data. FileMode.Append creates the file if it is missing.
        /// </summary>
        public void Write(string data, Direction direction)
        {
            lock (_lock)
            {
                using (FileStream fs = File.Open(_logPath, FileMode.Append))
                {
                    using (StreamWriter writer = new StreamWriter(fs))
                    {
                        string s = String.Format("{0} {1}: {2}", DateTime.UtcNow.ToString("O"), Enum.GetName(typeof(Direction), direction), data);
                        writer.WriteLine(s);
                    }
                }
            }
        }

        /// <summary>
        /// Appends a binary record: the direction as a 4-byte int (0 for Incoming, 1 for Outgoing)
        /// followed by the raw bytes, with no length field.
        /// </summary>
        public void WriteBytes(byte[] data, Direction direction)
        {
            lock (_lock)
            {
                using (FileStream fs = File.Open(_logPath, FileMode.Append))
                {
                    fs.Write(BitConverter.GetBytes((int)direction), 0, 4);
                    fs.Write(data, 0, data.Length);

                }
            }
        }
    }
}
