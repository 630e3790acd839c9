namespace De.DorraRo.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The error the graphics engine reported for one page.
    /// </summary>
    [DataContract]
    public class LantavoPageGraphicsEngineError : LantavoGraphicsEngineError
    {
    }
}
