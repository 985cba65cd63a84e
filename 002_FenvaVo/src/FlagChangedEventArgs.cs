/*
 * Event data holding the new value of a boolean flag.
 */
using System;

namespace FenvaVo
{
    public class FlagChangedEventArgs : EventArgs
    {
        public bool Value { get; set; }
    }
}
