using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// A value of an output file setting that the user may be asked to confirm or change when a
    /// job is submitted.
    /// </summary>
    [DataContract(Name = "LantavoConfirmableValueOf{0}")]
    public class LantavoConfirmableValue<T>
    {
        [DataMember]
        public T Value { get; set; }

        [DataMember]
        public bool ConfirmOnSubmission { get; set; }
    }
}
