namespace InsiderServer.Common
{
    /// <summary>
    /// Lets the message handler reply to the client without depending on Server.
    /// </summary>
    public interface ISocketOutput
    {
        /// <summary>
        /// Writes data to the socket
        /// </summary>
        /// <param name="data">Data to send to the socket</param>
        /// <returns>Whether all bytes were written to the socket</returns>
        bool SendData(byte[] data);
    }
}
