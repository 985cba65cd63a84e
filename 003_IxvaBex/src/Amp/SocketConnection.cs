/*
 * Carries fixed 64-byte messages over a TCP connection to a port on the local machine. SendMessage
 * appends outgoing messages to a locked list, and a background worker drains that list through
 * SendPacket, which allows only one asynchronous send to be outstanding at a time. Incoming bytes
 * are gathered into 64-byte blocks, copied into Messages and announced through MessagesRecieved.
 * Nothing can be sent until the connect callback has run, because that callback creates the send
 * arguments and starts the receive loop.
 */
using FenvaVo;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace IxvaBex.Amp
{
    public class SocketConnection
    {
        #region Eventhandler

        public event EventHandler<FlagChangedEventArgs> ConnectedToServerChanged;

        public event EventHandler MessagesRecieved;

        #endregion Eventhandler

        #region Queues

        /// <summary>
        /// It starts signalled so the first SendPacket does not wait. Each wait consumes the
        /// signal, and the send-completion path sets it again.
        /// </summary>
        private AutoResetEvent m_evSendComplete = new AutoResetEvent(true);
        /// <summary>
        /// SendMessage sets this, and the writer leaves it set while unsent messages remain, so the
        /// writer loop runs again.
        /// </summary>
        private ManualResetEvent m_evMsgToSend = new ManualResetEvent(false);
        private List<byte[]> m_lstMessageQue = new List<byte[]>();
        /// <summary>
        /// Being static, this one lock is shared by every instance.
        /// </summary>
        private static readonly object m_writeLock = new object();
        public Queue<byte[]> Messages { get; private set; }

        public void SendMessage(byte[] arrMessage)
        {
            lock (m_writeLock)
            {
                m_lstMessageQue.Add(arrMessage);
                m_evMsgToSend.Set();
            }
        }

        #endregion Queues

        #region Connection Monitoring

        #region Variables

        /// <summary>
        /// Every received message has this size, and a message is queued only once this many bytes
        /// have arrived.
        /// </summary>
        private static int BUFFER_SIZE = 64;
        private static int PORT = 4530;
        private const int SEND_TIMEOUT_MILLISECONDS = 100;
        private static DnsEndPoint IP_END_POINT = new DnsEndPoint("127.0.0.1", PORT);
        private bool _connectedToServer = false;

        private Socket socket;
        private SocketAsyncEventArgs connectEventArgs;
        private byte[] transferBuffer;
        private SocketAsyncEventArgs sendEventArgs;
        private BackgroundWorker m_thWrite;

        #endregion Variables

        public bool ConnectedToServer
        {
            get { return _connectedToServer; }
            // Raises ConnectedToServerChanged on every assignment, even when the value does not
            // change.
            private set
            {
                _connectedToServer = value;
                OnConnectedToServerChanged(_connectedToServer);
            }
        }

        public SocketConnection()
        {
            Messages = new Queue<byte[]>();
            socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            socket.NoDelay = true; //make sure data buffers are sent as they are without other stuff being added

            connectEventArgs = new SocketAsyncEventArgs();
            connectEventArgs.RemoteEndPoint = IP_END_POINT;
            connectEventArgs.Completed += new EventHandler<SocketAsyncEventArgs>(connectEventArgs_Completed);
            // sendEventArgs is created in the callback of this connect, so sending cannot start
            // until it completes.
            socket.ConnectAsync(connectEventArgs);

            m_thWrite = new BackgroundWorker();
            m_thWrite.DoWork += new DoWorkEventHandler(m_thWrite_DoWork);
            // The writer starts at once, and messages queued before the connection exists stay in
            // the list while it keeps retrying.
            m_thWrite.RunWorkerAsync();
        }

        ~SocketConnection()
        {
            socket.Close();
        }

        private void OnConnectedToServerChanged(bool connectedToServer)
        {
            if (ConnectedToServerChanged != null)
                ConnectedToServerChanged(this, new FlagChangedEventArgs { Value = connectedToServer });
        }

        protected virtual void OnMessagesReceived()
        {
            if (MessagesRecieved != null)
                MessagesRecieved(this, new EventArgs());
        }

        private bool SendPacket(byte[] arrMessage)
        {
            if (socket != null && socket.Connected && sendEventArgs != null)
            {
                // Waits at most 100 ms for the previous asynchronous send. On timeout it returns
                // false, and the writer keeps the message for a later pass.
                bool bPreviousSendDone = m_evSendComplete.WaitOne(SEND_TIMEOUT_MILLISECONDS);
                if (bPreviousSendDone)
                {
                    bool bSent = false;
                    int nNumberOfTries = 1000;
                    // An exception from setting the buffer or from SendAsync is retried, up to
                    // 1000 attempts.
                    while (!bSent && nNumberOfTries > 0)
                    {
                        try
                        {
                            //Length is set from the arrMessage message

                            List<ArraySegment<byte>> lstArrMessage = new List<ArraySegment<byte>>();
                            lstArrMessage.Add(new ArraySegment<byte>(arrMessage));
                            sendEventArgs.BufferList = lstArrMessage;

                            // A false return means the send finished synchronously and Completed
                            // will not fire, so the completion signal is set here instead.
                            if (!socket.SendAsync(sendEventArgs))
                                m_evSendComplete.Set();
                            bSent = true;
                        }
                        catch
                        {
                            bSent = false;
                            nNumberOfTries--;
                        }
                    }
                    return bSent;
                }
            }
            return false;
        }

        /// <summary>
        /// On success, the same args object is reused for receiving by swapping its handler.
        /// sendEventArgs exists only from here on, so SendPacket checks it before sending.
        /// </summary>
        private void connectEventArgs_Completed(object sender, SocketAsyncEventArgs e)
        {
            if (e.SocketError == SocketError.Success)
            {
                sendEventArgs = new SocketAsyncEventArgs();
                sendEventArgs.RemoteEndPoint = IP_END_POINT;
                sendEventArgs.Completed += new EventHandler<SocketAsyncEventArgs>(sendEventArgs_Completed);

                // Removing with a new delegate works because delegates with the same target and
                // method compare equal.
                e.Completed -= new EventHandler<SocketAsyncEventArgs>(connectEventArgs_Completed);
                e.Completed += new EventHandler<SocketAsyncEventArgs>(receiveEventArgs_Completed);

                transferBuffer = new byte[BUFFER_SIZE];
                e.SetBuffer(transferBuffer, 0, transferBuffer.Length);
                // A synchronous completion does not raise Completed, so the handler is called
                // directly.
                if (!socket.ReceiveAsync(e))
                    receiveEventArgs_Completed(socket, e);

                ConnectedToServer = true;
            }
        }

        private void sendEventArgs_Completed(object sender, SocketAsyncEventArgs e)
        {
            m_evSendComplete.Set();
        }

        /// <summary>
        /// Every entry in Messages is a copy of the whole 64-byte buffer, queued once all 64 bytes
        /// have arrived; a short read is completed by the next. A failed or zero-byte read ends
        /// receiving. The next receive is posted after listeners have run, on the socket's thread.
        /// </summary>
        private void receiveEventArgs_Completed(object sender, SocketAsyncEventArgs e)
        {
            // Loops while ReceiveAsync completes synchronously, because Completed is not raised
            // then; otherwise the next call arrives through Completed.
            do
            {
                if (e.SocketError != SocketError.Success || e.BytesTransferred == 0)
                    return;
                // Offset marks how much of the buffer is already filled. For example, a 20-byte
                // read gives 20, so the next read goes into bytes 20 to 63; a following 44-byte
                // read brings the total to 64.
                int nBytesInBuffer = e.Offset + e.BytesTransferred;
                if (nBytesInBuffer < BUFFER_SIZE)
                {
                    e.SetBuffer(nBytesInBuffer, BUFFER_SIZE - nBytesInBuffer);
                    continue;
                }
                // The buffer is copied because transferBuffer is reused for the next read.
                byte[] arrMessage = (byte[])transferBuffer.Clone();
                Messages.Enqueue(arrMessage);
                OnMessagesReceived();
                e.SetBuffer(0, BUFFER_SIZE);
            } while (!socket.ReceiveAsync(e));
        }

        #endregion Connection Monitoring

        #region Write to Amp

        private void m_thWrite_DoWork(object sender, DoWorkEventArgs e)
        {
            while (true)
            {
                try
                {
                    m_evMsgToSend.WaitOne();
                    lock (m_writeLock)
                    {
                        if (socket != null && socket.Connected)
                        {
                            // A snapshot is iterated so that sent items can be removed from the
                            // list inside the loop.
                            byte[][] arrMessages = m_lstMessageQue.ToArray();
                            foreach (byte[] arrMessage in arrMessages)
                            {
                                if (SendPacket(arrMessage))
                                {
                                    m_lstMessageQue.Remove(arrMessage);
                                }
                            }
                        }
                        // The event is reset and then set again if anything is left, so unsent
                        // messages make the next WaitOne return at once.
                        m_evMsgToSend.Reset();
                        if (m_lstMessageQue.Count > 0)
                        {
                            m_evMsgToSend.Set();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions are logged and the loop continues, so the worker never exits.
                    Logging.InsiderLogger.Log(ex);
                }
            }
        }

        #endregion Write to Amp
    }
}
