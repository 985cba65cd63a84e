/*
 * Adds IsSet, which checks a wait handle's signal without blocking.
 */
using System.Threading;

namespace IxvaBex.Utilities
{
    public static class WaitHandleExtensions
    {
        public static bool IsSet(this WaitHandle e)
        {
            return e.WaitOne(0);
        }
    }
}
