namespace De.DorraRo.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Finishing of an area: the exit tray and the folding preset (by id; <see cref="Folding"/> is
    /// the preset the folding provider knows under that id).
    /// </summary>
    [DataContract]
    public class LantavoFinishingSetting
    {
        [DataMember]
        public int FoldingId { get; set; }

        [DataMember]
        public LantavoExitTrayLocation ExitTray { get; set; }

        /// <summary>
        /// Set with the providers of the area.
        /// </summary>
        public ILantavoProviders Providers { get; set; }

        /// <summary>
        /// The folding preset of <see cref="FoldingId"/>; null without a folding provider or when the id is unknown.
        /// </summary>
        public LantavoFoldingPreset Folding
        {
            get { return this.Providers?.FoldingPresetProvider?.FindAllListEntryById(this.FoldingId); }
        }
    }
}
