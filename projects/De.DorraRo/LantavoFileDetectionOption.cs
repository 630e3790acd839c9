namespace De.DorraRo
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Options of the size detection of a file added to a job: the template the job file is built from and whether
    /// colours are detected.
    /// </summary>
    [DataContract]
    public class LantavoFileDetectionOption
    {
        public LantavoFileDetectionOption(Guid? templateId, bool detectColor)
        {
            this.TemplateId = templateId;
            this.DetectColor = detectColor;
        }

        [DataMember]
        public Guid? TemplateId { get; set; }

        [DataMember]
        public bool DetectColor { get; set; }
    }
}
