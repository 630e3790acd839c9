namespace De.DorraRo.Model
{
    using System.IO;
    using System.Linq;
    using System.Reflection;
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

        /// <summary>
        /// Takes the data members of <paramref name="source"/> over into <paramref name="target"/>. A member that
        /// is itself a data contract is copied into the target's object, so subscribers to that object stay attached.
        /// </summary>
        public static void CopyDataMembers(object source, object target)
        {
            var properties = target.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0 && p.IsDefined(typeof(DataMemberAttribute), true));
            foreach (var property in properties)
            {
                var value = property.GetValue(source);
                var current = property.GetValue(target);
                if (value != null && current != null && property.PropertyType.IsClass && property.PropertyType.IsDefined(typeof(DataContractAttribute), false))
                {
                    CopyDataMembers(value, current);
                }
                else if (value != null || !property.PropertyType.IsDefined(typeof(DataContractAttribute), false))
                {
                    property.SetValue(target, value);
                }
            }
        }
    }
}
