/*
 * Small helpers: start and stop a System.Threading.Timer through Change, copy a header into the
 * front of an array, and get BitConverter bytes of int and ushort values in machine byte order.
 */
using System;
using System.Text;
using System.Threading;

namespace FenvaVo.Utilities
{
    public static class Extensions
    {
        public static void Stop(this Timer timer)
        {
            timer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        public static void Start(this Timer timer, TimeSpan period)
        {
            // The due time equals the period, so the first callback comes one full period after
            // Start.
            timer.Change(period, period);
        }

        public static byte[] SetHeader(this byte[] target, byte[] source)
        {
            Buffer.BlockCopy(source, 0, target, 0, source.Length);
            return target;
        }

        public static byte[] GetBytes(this int target)
        {
            return BitConverter.GetBytes(target);
        }

        public static byte[] GetBytes(this ushort target)
        {
            return BitConverter.GetBytes(target);
        }
    }
}
