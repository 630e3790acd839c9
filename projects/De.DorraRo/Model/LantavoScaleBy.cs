using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// How the size of a printed image is chosen. Callers spell the modes in several ways; the
    /// aliases name the same values.
    /// </summary>
    [DataContract]
    public enum LantavoScaleBy
    {
        /// <summary>By a factor.</summary>
        [EnumMember]
        Factor = 0,
        Scale = Factor,
        Percent = Factor,
        ScaleByPercentage = Factor,
        ByFactor = Factor,

        /// <summary>To a standard page size (a page size helper).</summary>
        [EnumMember]
        StandardSize = 1,

        /// <summary>To fit the paper width.</summary>
        [EnumMember]
        ScaleToFit = 2,
        Paper = ScaleToFit,

        /// <summary>To the printable size of the printer.</summary>
        [EnumMember]
        ScaleToPrinter = 3,
        PageSize = ScaleToPrinter,
    }
}
