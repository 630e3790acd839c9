namespace De.DorraRo.Model
{
    using System.IO;
    using System.Runtime.Serialization;

    /// <summary>
    /// Deep copies of data contracts by a serializer round trip, so a copy shares no object with its source.
    /// </summary>
    internal static class LantavoDataContractCloner
    {
        public static T Clone<T>(T source) where T : class
        {
            if (source == null)
            {
                return null;
            }

            var serializer = new DataContractSerializer(source.GetType());
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, source);
                stream.Position = 0;
                return (T)serializer.ReadObject(stream);
            }
        }

        /// <summary>
        /// The serialized form of a data contract, e.g. to compare two contracts by content.
        /// </summary>
        public static string ToXml<T>(T source) where T : class
        {
            if (source == null)
            {
                return null;
            }

            var serializer = new DataContractSerializer(source.GetType());
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, source);
                return System.Text.Encoding.UTF8.GetString(stream.ToArray());
            }
        }
    }
}
