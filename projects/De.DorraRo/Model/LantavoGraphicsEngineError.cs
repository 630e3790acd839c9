namespace De.DorraRo.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// An error the graphics engine reported.
    /// </summary>
    [DataContract]
    [KnownType(typeof(LantavoPageGraphicsEngineError))]
    public class LantavoGraphicsEngineError
    {
        [DataMember]
        public int ExceptionNumber { get; set; }

        [DataMember]
        public string ExceptionMessage { get; set; }

        /// <summary>
        /// Takes the engine's message text.
        /// </summary>
        public void ParseParameter(string message)
        {
            this.ExceptionMessage = message == null ? string.Empty : message.Trim();
        }
    }
}
