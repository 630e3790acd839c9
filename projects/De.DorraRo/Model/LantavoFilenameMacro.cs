using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// A macro that file names of scans may contain.
    /// </summary>
    [DataContract]
    public class LantavoFilenameMacro : LantavoListEntry
    {
        private string _macro;

        [DataMember]
        public string Macro
        {
            get { return this._macro; }
            set { this.SetField(ref this._macro, value); }
        }

        public override void CopyContentFrom(ILantavoListEntry other)
        {
            base.CopyContentFrom(other);
            var macro = other as LantavoFilenameMacro;
            if (macro != null)
                this.Macro = macro.Macro;
        }
    }
}
