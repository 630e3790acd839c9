namespace De.DorraRo.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Which exit trays of a printer are used by default.
    /// </summary>
    [DataContract]
    public class LantavoExitTrayConfiguration
    {
        [DataMember]
        public LantavoExitTrayLocation Default { get; set; }

        /// <summary>
        /// Takes over the configuration of <paramref name="other"/>.
        /// </summary>
        public void Merge(LantavoExitTrayConfiguration other)
        {
            if (other != null)
            {
                this.Default = other.Default;
            }
        }
    }
}
