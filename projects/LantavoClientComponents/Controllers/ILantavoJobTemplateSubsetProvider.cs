namespace De.Lantavo.Client.Common.Controllers
{
    using System;
    using System.Collections.ObjectModel;
    using De.DorraRo.Model;

    /// <summary>
    /// Gives the job templates the user can use.
    /// </summary>
    public interface ILantavoJobTemplateSubsetProvider
    {
        /// <summary>
        /// Occurs when the templates were read again.
        /// </summary>
        event EventHandler<EventArgs> JobTemplateSubsetsChanged;

        /// <summary>
        /// Gets the templates.
        /// </summary>
        ObservableCollection<LantavoJobTemplateSubset> JobTemplateSubsets { get; }
    }
}
