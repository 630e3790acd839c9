using System;
using System.ComponentModel;
using De.DorraRo.Model;

namespace De.Lantavo.Client.Common.Controllers {
    /// <summary>
    /// What the job items controller knows about one job being prepared, for reading.
    /// </summary>
    public interface ILantavoClientJobInfoReadOnly : INotifyPropertyChanged {
        Guid? JobKey { get; }

        LantavoJobItem JobItem { get; }

        bool WasReopened { get; }

        int NextFileIndex { get; }

        bool IsSubmittable { get; }

        LantavoJobItemResult Result { get; }

        Guid TemplateId { get; }

        LantavoJobItem WorkingTemplate { get; }

        Guid? CustomId { get; }

        long TargetId { get; }

        bool DoColorDetection { get; }

        bool IgnoreFileExtensionCheck { get; }

        bool RequiresValidation { get; set; }
    }
}
