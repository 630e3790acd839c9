namespace De.DorraRo.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Details of a page of a PostScript file.
    /// </summary>
    [DataContract(IsReference = true)]
    public class LantavoPostscriptPageDetail : LantavoPageDetail
    {
    }
}
