using System.IO;
using System.Runtime.Serialization;

namespace IxvaBex.Utilities
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// Copies an object through a serialize and deserialize round trip, so the copy shares no
        /// reference with the original. Only public read/write properties are carried over; the
        /// rest are worked out again by the copy's setters.
        /// </summary>
        public static T DeepCopy<T>(this T source)
        {
            DataContractSerializer serializer = new DataContractSerializer(typeof(T));
            using (MemoryStream stream = new MemoryStream())
            {
                serializer.WriteObject(stream, source);
                stream.Position = 0;
                return (T)serializer.ReadObject(stream);
            }
        }
    }
}
