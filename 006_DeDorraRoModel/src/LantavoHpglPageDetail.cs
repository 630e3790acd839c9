namespace De.DorraRo.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Details of a page of an HP-GL file.
    /// </summary>
    [DataContract(IsReference = true)]
    public class LantavoHpglPageDetail : LantavoPageDetail
    {
    }
}
