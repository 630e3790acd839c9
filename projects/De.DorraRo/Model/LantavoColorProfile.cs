using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// A colour profile: an ICC/ICM file and the colour space it converts from. Built-in profiles
    /// name a bare file name, custom profiles a full path.
    /// </summary>
    [DataContract]
    public class LantavoColorProfile : LantavoListEntry
    {
        private string _fileName;
        private LantavoColorManagementColorSpace _inputColorManagementColorSpace;
        private LantavoColorProfileIconKey _iconKey;

        [DataMember]
        public string FileName
        {
            get { return this._fileName; }
            set { this.SetField(ref this._fileName, value); }
        }

        [DataMember]
        public LantavoColorManagementColorSpace InputColorManagementColorSpace
        {
            get { return this._inputColorManagementColorSpace; }
            set { this.SetField(ref this._inputColorManagementColorSpace, value); }
        }

        [DataMember]
        public LantavoColorProfileIconKey IconKey
        {
            get { return this._iconKey; }
            set { this.SetField(ref this._iconKey, value); }
        }

        public override void CopyContentFrom(ILantavoListEntry other)
        {
            base.CopyContentFrom(other);
            var profile = other as LantavoColorProfile;
            if (profile != null)
            {
                this.FileName = profile.FileName;
                this.InputColorManagementColorSpace = profile.InputColorManagementColorSpace;
                this.IconKey = profile.IconKey;
            }
        }
    }
}
