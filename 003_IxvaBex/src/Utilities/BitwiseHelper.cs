namespace IxvaBex.Utilities
{
    /// <summary>
    /// Byte and nibble packing for protocol values: a 16-bit tempo goes out as a low and a high
    /// byte, and two footswitch assignments share one byte, one per nibble.
    /// </summary>
    public static class BitwiseHelper
    {
        public static byte GetLoByte(int nValue)
        {
            return (byte)(nValue & 0xFF);
        }

        public static byte GetHiByte(int nValue)
        {
            return (byte)((nValue >> 8) & 0xFF);
        }

        /// <summary>
        /// With bShift the high nibble comes back in the low four bits (0xA3 gives 0x0A);
        /// otherwise it stays in place (0xA3 gives 0xA0).
        /// </summary>
        public static byte GetHiNibble(byte byValue, bool bShift)
        {
            return bShift ? (byte)(byValue >> 4) : (byte)(byValue & 0xF0);
        }

        public static byte GetLoNibble(byte byValue)
        {
            return (byte)(byValue & 0x0F);
        }

        /// <summary>
        /// With bShift byNibble is given in its low four bits and moved up (0x0A into 0x03 gives
        /// 0xA3); otherwise its high four bits are taken as they are.
        /// </summary>
        public static byte SetHiNibble(byte byValue, byte byNibble, bool bShift)
        {
            byte byHi = bShift ? (byte)(byNibble << 4) : (byte)(byNibble & 0xF0);
            return (byte)((byValue & 0x0F) | byHi);
        }

        public static byte SetLoNibble(byte byValue, byte byNibble)
        {
            return (byte)((byValue & 0xF0) | (byNibble & 0x0F));
        }
    }
}
