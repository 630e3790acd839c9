namespace De.DorraRo.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A printer driven through its open API.
    /// </summary>
    [DataContract]
    public class LantavoConnectionOpenApi : LantavoConnectionBase
    {
    }
}
