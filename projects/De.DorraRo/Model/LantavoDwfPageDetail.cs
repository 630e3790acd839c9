namespace De.DorraRo.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Details of a page of a DWF file.
    /// </summary>
    [DataContract(IsReference = true)]
    public class LantavoDwfPageDetail : LantavoPageDetail
    {
    }
}
