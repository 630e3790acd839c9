namespace De.DorraRo.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Print output written into a folder.
    /// </summary>
    [DataContract]
    public class LantavoConnectionFolder : LantavoConnectionBase
    {
        [DataMember]
        public string FolderName { get; set; }
    }
}
