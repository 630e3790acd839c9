using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// A plain size in millimetres, e.g. a paper size of a printer.
    /// </summary>
    [DataContract]
    public class LantavoMillimeterSizePlain
    {
        /// <summary>Creates the size 0 x 0.</summary>
        public LantavoMillimeterSizePlain()
        {
        }

        /// <summary>Creates a size.</summary>
        public LantavoMillimeterSizePlain(double width, double height)
        {
            this.Width = width;
            this.Height = height;
        }

        /// <summary>The id of the media size this size stands for.</summary>
        [DataMember]
        public int Id { get; set; }

        /// <summary>The name of the media size.</summary>
        [DataMember]
        public string DisplayName { get; set; }

        /// <summary>The width in millimetres.</summary>
        [DataMember]
        public double Width { get; set; }

        /// <summary>The height in millimetres.</summary>
        [DataMember]
        public double Height { get; set; }
    }
}
