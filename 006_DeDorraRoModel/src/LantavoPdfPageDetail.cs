namespace De.DorraRo.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Details of a page of a PDF file.
    /// </summary>
    [DataContract(IsReference = true)]
    public class LantavoPdfPageDetail : LantavoPageDetail
    {
    }
}
