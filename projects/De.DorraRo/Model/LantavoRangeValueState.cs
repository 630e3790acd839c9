using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// Whether a bound of a range is set.
    /// </summary>
    [DataContract]
    public enum LantavoRangeValueState
    {
        [EnumMember]
        RangeValueUndefined = 0,
    }
}
