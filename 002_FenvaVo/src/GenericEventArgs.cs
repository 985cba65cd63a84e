using System;

namespace FenvaVo
{
    /// <summary>
    /// Carries a single value of any type for events with no dedicated class.
    /// </summary>
    public class GenericEventArgs<T> : EventArgs
    {
        public T Value { get; set; }
    }
}
