namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Media type parameters a printer knows a medium by.
    /// </summary>
    [DataContract]
    public class LantavoMediaType
    {
        [DataMember]
        public string MediaTypeParameter { get; set; }

        [DataMember]
        public string MediaSubTypeParameter { get; set; }

        public LantavoMediaType DeepClone()
        {
            return LantavoDataContractCloner.Clone(this);
        }
    }
}
