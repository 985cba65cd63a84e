/*
 * Flattens mixed arguments into one byte array. A byte, ushort, short, int or uint adds one byte,
 * a byte array is appended whole, and anything else, null included, throws InvalidCastException.
 */
using System;
using System.Collections.Generic;

namespace FenvaVo.Utilities
{
    public static class ByteArray
    {
        public static byte[] Build(params object[] objects)
        {
            List<byte> raw = new List<byte>();
            
            foreach(object item in objects)
            {
                if(item is byte || item is ushort || item is Int16 || item is int || item is uint)
                {
                    // Convert.ToByte throws OverflowException outside 0 to 255, for example for an
                    // int of 300.
                    raw.Add(Convert.ToByte(item));
                }
                else if(item is byte[])
                {
                    raw.AddRange((byte[])item);
                }
                else
                {
                    throw new InvalidCastException();
                }
            }

            return raw.ToArray();
        }
    }
}
