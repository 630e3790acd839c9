namespace De.DorraRo.Model
{
    using System;
    using System.Collections.ObjectModel;
    using System.Runtime.Serialization;

    /// <summary>
    /// The print modes of a medium for one colorant set.
    /// </summary>
    [DataContract]
    public class LantavoMediaColorantCompatibility
    {
        [DataMember]
        public LantavoColorantTypes ColorantTypes { get; set; }

        [DataMember]
        public Collection<LantavoPrintMode> PrintModes { get; set; }

        /// <summary>
        /// A copy of this compatibility without its print modes.
        /// </summary>
        public LantavoMediaColorantCompatibility CloneWithoutColorantPrintModes()
        {
            var result = (LantavoMediaColorantCompatibility)this.MemberwiseClone();
            result.PrintModes = null;
            return result;
        }
    }
}
