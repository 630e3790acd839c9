using System.Collections.Generic;

namespace De.Lantavo.Client.Common.Views
{
    /// <summary>
    /// Shows the window in which the user picks the files for a job.
    /// </summary>
    public interface ILantavoFilePickerWindowProvider
    {
        /// <summary>
        /// Lets the user pick files; returns their paths, or none when the user cancels.
        /// </summary>
        IEnumerable<string> PickFiles();
    }
}
