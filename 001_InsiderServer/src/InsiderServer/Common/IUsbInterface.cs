using System;
using System.Threading;

namespace InsiderServer.Common
{
    /// <summary>
    /// Device link: inbound messages are signalled through ReadEvent and collected with
    /// PopMessages.
    /// </summary>
    public interface IUsbInterface
    {
        /// <summary>
        /// Read on each connection change and put into the state packet sent to the client.
        /// </summary>
        int DevicePid { get; }

        event EventHandler OnConnect;
        event EventHandler OnDisconnect;
        void EstablishConnection();
        /// <summary>
        /// Enqueues a message to be sent over usb
        /// </summary>
        /// <param name="message">Message to queue</param>
        /// <returns>bool if message was enqueued</returns>
        bool QueMessage(byte[] message);

        /// <summary>
        /// Flag indicating whether there are messages to read, set by a background read thread
        /// </summary>
        ManualResetEvent ReadEvent { get; }

        /// <summary>
        /// Pops any messages coming back from the hardware that are ready to read
        /// </summary>
        /// <returns>Popped messages</returns>
        byte[][] PopMessages();
    }
}
