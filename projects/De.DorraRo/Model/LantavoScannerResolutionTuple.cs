namespace De.DorraRo.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A scanner resolution in dpi across (X) and along (Y) the original.
    /// </summary>
    [DataContract]
    public class LantavoScannerResolutionTuple
    {
        public LantavoScannerResolutionTuple()
        {
        }

        public LantavoScannerResolutionTuple(double x, double y)
        {
            this.X = x;
            this.Y = y;
        }

        [DataMember]
        public double X { get; set; }

        [DataMember]
        public double Y { get; set; }
    }
}
