namespace De.DorraRo.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Details of a page of a raster file.
    /// </summary>
    [DataContract(IsReference = true)]
    public class LantavoRasterPageDetail : LantavoPageDetail
    {
    }
}
