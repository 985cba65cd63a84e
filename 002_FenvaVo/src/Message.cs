namespace FenvaVo
{
    public abstract class Message
    {
        public IBasicPacketFactory PacketFactory { get; protected set; }

        // Constructor without an IBasicPacketFactory implementation uses the default (obfuscated) packet type.
        protected Message()
            : this(DefaultPacketFactory)
        { }

        protected Message(IBasicPacketFactory packetFactory)
        {
            this.PacketFactory = packetFactory;
        }

        /// <summary>
        /// One static factory instance is shared by every message built without its own factory.
        /// </summary>
        protected static IBasicPacketFactory DefaultPacketFactory = new ObfuscatedPacketFactory();

        public abstract byte[] ToBytes();
    }
}
