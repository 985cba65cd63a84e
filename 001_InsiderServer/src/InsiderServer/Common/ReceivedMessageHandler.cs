/*
 * Reads fixed-size packets from a connected TCP client and routes them. GUI_Internal packets are
 * handled here, and packets of any other non-NULL type are queued unchanged to the USB interface.
 * WaitForData posts an asynchronous receive, DataReceived keeps reading until the buffer is full,
 * and HandleReceivedData parses it and then posts the next receive, so each socket runs one
 * receive chain. A log message longer than one packet is held in _unfinishedPacket and joined with
 * the next receive, whose size comes from the packet's length field. Replies go out through
 * ISocketOutput, and a closed or failed socket raises ClientDisconnected.
 */
using System;
using FenvaVo;
using System.Linq;
using System.Net.Sockets;

namespace InsiderServer.Common
{
    public class ReceivedMessageHandler
    {
        public event EventHandler ClientDisconnected;

        /// <summary>
        /// Carries, within one receive, how many bytes the next receive must ask for and the
        /// message to parse; a null message means nothing is ready to parse yet.
        /// </summary>
        class StateDescriptor
        {
            public int ExpectedDataSize { get; set; }
            public byte[] MessageToParse { get; set; }
        }

        /// <summary>
        /// The BeginReceive state object; BytesReceived counts the bytes filled so far, so a short
        /// read can resume at that offset.
        /// </summary>
        class SocketPacket
        {
            public SocketPacket(System.Net.Sockets.Socket currentSocket) : this(currentSocket, MessageConstants.PacketSize)
            {}

            public SocketPacket(System.Net.Sockets.Socket currentSocket, int bufferSize)
            {
                CurrentSocket = currentSocket;
                DataBuffer = new byte[bufferSize];
            }

            public System.Net.Sockets.Socket CurrentSocket { get; private set; }
            public byte[] DataBuffer { get; private set; }
            public int BytesReceived { get; set; }
        }

        private IUsbInterface _usbInterface;
        private ILogController _logController;
        private ISocketOutput _socketOutput;
        private IPrerequisiteChecker _prerequisiteChecker;

        AsyncCallback pfnWorkerCallBack ;
        /// <summary>
        /// Holds the first part of a multi-packet log message until the next receive completes;
        /// since it is a single field, only one such message can be pending at a time.
        /// </summary>
        byte[] _unfinishedPacket;

        public ReceivedMessageHandler(IUsbInterface usbInterface, ILogController logController, ISocketOutput socketOutput, IPrerequisiteChecker prerequisiteChecker)
        {
            _usbInterface = usbInterface;
            _logController = logController;
            _socketOutput = socketOutput;
            _prerequisiteChecker = prerequisiteChecker;
        }

        public void WaitForData(Socket soc)
        {
            WaitForData(soc, MessageConstants.PacketSize);
        }

        public void WaitForData(Socket soc, int dataSize)
        {
            try
            {
                // The callback delegate is created once and reused for every receive.
                if (pfnWorkerCallBack == null)
                {
                    pfnWorkerCallBack = DataReceived;
                }
                SocketPacket theSocPkt = new SocketPacket(soc, dataSize);
                if (soc.Connected)
                    soc.BeginReceive(theSocPkt.DataBuffer, 0, 
                        theSocPkt.DataBuffer.Length,
                        SocketFlags.None, 
                        pfnWorkerCallBack, 
                        theSocPkt);
                else
                {
                    // close the connection and notify with
                    // a closed event
                    soc.Close();
                    // A socket that is no longer connected ends the chain: it is closed and
                    // ClientDisconnected is raised instead of posting a receive.
                    OnClientDisconnected();
                }
            }
            catch (Exception ex)
            {
                // Exceptions here are only logged; no receive is posted and ClientDisconnected is
                // not raised.
                EldarelLogger.Log(ex.ToString());
            }
        }

        void DataReceived(IAsyncResult asyn)
        {
            try
            {
                SocketPacket socketPacket = (SocketPacket)asyn.AsyncState ;
                SocketError errorCode;
                int bytesReceived = socketPacket.CurrentSocket.EndReceive(asyn, out errorCode);
                // No bytes, or an error, means the client has gone.
                if (bytesReceived == 0 || errorCode != SocketError.Success)
                {
                    socketPacket.CurrentSocket.Close();
                    OnClientDisconnected();
                    return;
                }
                // A short read is parsed only once the rest of the buffer has arrived.
                socketPacket.BytesReceived += bytesReceived;
                // Example: with a 64-byte buffer and 40 bytes read, the next receive asks for 24
                // bytes at offset 40, and parsing waits until all 64 are in.
                if (socketPacket.BytesReceived < socketPacket.DataBuffer.Length)
                {
                    socketPacket.CurrentSocket.BeginReceive(socketPacket.DataBuffer, socketPacket.BytesReceived,
                        socketPacket.DataBuffer.Length - socketPacket.BytesReceived,
                        SocketFlags.None, pfnWorkerCallBack, socketPacket);
                    return;
                }
                HandleReceivedData(socketPacket);
            }
            catch (Exception ex)
            {
                EldarelLogger.Log(ex.ToString());
            }
        }

        protected virtual void OnClientDisconnected()
        {
            ClientDisconnected?.Invoke(this, new EventArgs());
        }

        private void HandleReceivedData(SocketPacket socketData)
        {
            var state = new StateDescriptor
            {
                ExpectedDataSize = MessageConstants.PacketSize,
                MessageToParse = socketData.DataBuffer
            };
            try
            {
                // HandlePartialPackets may withhold the message and change the next expected size;
                // the finally block posts that receive even if parsing throws, and the exception
                // then reaches DataReceived's handler to be logged.
                state = HandlePartialPackets(state);
                if (state.MessageToParse != null)
                {
                    ParseIncomingMessage(state.MessageToParse);
                }
            }
            finally {
                // set up the next receive asap
                WaitForData(socketData.CurrentSocket, state.ExpectedDataSize);
            }
        }

        /// <summary>
        /// Returns a new state and leaves the one passed in untouched. With nothing pending, an
        /// unfinished log packet is stored, parsing is skipped, and the next receive is sized to
        /// the remaining bytes. With a packet pending, the new buffer is appended to it and the
        /// whole is parsed, while ExpectedDataSize stays as passed in, which HandleReceivedData
        /// sets to PacketSize.
        /// </summary>
        StateDescriptor HandlePartialPackets(StateDescriptor state)
        {
            var newState = new StateDescriptor
            {
                ExpectedDataSize = state.ExpectedDataSize,
                MessageToParse = state.MessageToParse
            };
            if (_unfinishedPacket == null)
            {
                if (IsPacketUnfinished(state.MessageToParse))
                {
                    _unfinishedPacket = state.MessageToParse;
                    newState.ExpectedDataSize = CalculateRemainingDataSize(_unfinishedPacket);
                    newState.MessageToParse = null; // We'll need more data to finish this
                }
            }
            else
            {
                // The joined array is the whole first packet followed by the second receive, so
                // its length is PacketSize plus the remaining size.
                newState.MessageToParse = _unfinishedPacket.Concat(state.MessageToParse).ToArray();
                _unfinishedPacket = null;
            }
            return newState;
        }

        static bool IsPacketUnfinished(byte[] buffer)
        {
            // Only a GUI_Internal log message can span two receives, and only when its length
            // field exceeds the single-packet maximum.
            return
                buffer[0] == (byte) enMessageType.GUI_Internal &&
                buffer[1] == (byte) enGuiInternalMessageID.LogMessage &&
                CalculateRemainingDataSize(buffer) > 0;
        }

        static int CalculateRemainingDataSize(byte[] buffer)
        {
            // Bytes 2 and 3 hold the total data length in the machine's byte order. Example: on a
            // little-endian machine the bytes 0x2C, 0x01 read as 300; if
            // MaximumSinglePacketDataSize were 250, the next receive would ask for 50 bytes. A
            // length at or below the maximum gives zero or less, which IsPacketUnfinished treats
            // as complete.
            return BitConverter.ToUInt16(buffer, 2) - MessageConstants.MaximumSinglePacketDataSize;
        }

        private void ParseIncomingMessage(byte[] buffer)
        {
            // A first byte of enMessageType.NULL marks a packet that is dropped without logging or
            // forwarding.
            if (buffer[0] == (byte)enMessageType.NULL)
            {
                return;
            }

            EldarelLogger.Log("SOCKETRX: " + EldarelLogger.FormatBytes(buffer, count: 6));

            if (buffer[0] == (byte)enMessageType.GUI_Internal)
            {
                ParseMessage(buffer);
            }
            else
            {
                // Every other message type is passed to the hardware unchanged.
                _usbInterface.QueMessage(buffer);
            }
        }

        private void ParseMessage(byte[] buffer)
        {
            // GUI_Internal IDs not listed here fall through the switch and are ignored.
            switch (buffer[1])
            {
                case (byte)enGuiInternalMessageID.LoggingState:
                    {
                        ParseLoggingState(buffer);
                        break;
                    }
                case (byte)enGuiInternalMessageID.LogMessage:
                    {
                        ParseLogMessage(buffer);
                        break;
                    }
                case (byte)enGuiInternalMessageID.IsFlashInstalled:
                {
                    ParseIsFlashInstalledMessage(buffer);
                    break;
                }


            }
        }

        private void ParseLoggingState(byte[] buffer)
        {
            // Byte 2 equal to 1 turns logging on, and any other value turns it off; in Server the
            // setter also raises IsLoggingActiveChanged.
            _logController.IsLoggingActive = buffer[2] == 1;
        }

        private void ParseLogMessage(byte[] buffer)
        {
            var loggingMessage = new LoggingMessage(buffer);
            EldarelLogger.Log(loggingMessage.Message);
        }

        private void ParseIsFlashInstalledMessage(byte[] buffer)
        {
            // The reply goes back through ISocketOutput, which in Server is the most recently
            // accepted client socket.
            var isFlashInstalled = _prerequisiteChecker.IsFlashInstalled();
            var message = new FlashDetectReplyMessage(isFlashInstalled);
            _socketOutput.SendData(message.ToBytes());
        }
    }
}
