namespace De.DorraRo.Model
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// The identifying part of a print mode, as lists and clients need it.
    /// </summary>
    [DataContract]
    public class LantavoPrintModeSubset
    {
        [DataMember]
        public LantavoPrintModeIdentifier Identifier { get; set; }

        [DataMember]
        public string DisplayName { get; set; }

        [DataMember]
        public List<int> SystemTagIds { get; set; }

        [DataMember]
        public List<int> UserTagIds { get; set; }
    }
}
