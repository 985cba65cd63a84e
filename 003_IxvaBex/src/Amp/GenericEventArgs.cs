using System;

namespace IxvaBex.Amp
{
    /// <summary>
    /// Event arguments for an event which contains a generic type object.
    /// </summary>
    /// <typeparam name="T">Type of the value carried by the event</typeparam>
    public class GenericEventArgs<T> : EventArgs
    {
        /// <summary>
        /// The carried value; it holds default(T) until whoever raises the event assigns it.
        /// </summary>
        public T Value { get; set; }
    }
}
