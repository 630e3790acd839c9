using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// The antialiasing of PostScript rendering, as samples per pixel.
    /// </summary>
    [DataContract]
    public enum LantavoPostscriptAntialiasingMode
    {
        [EnumMember]
        SamplesPerPixel1 = 0,
    }
}
