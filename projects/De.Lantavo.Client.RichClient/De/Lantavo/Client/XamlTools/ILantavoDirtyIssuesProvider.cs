using System.Collections.ObjectModel;

namespace De.Lantavo.Client.XamlTools
{
    /// <summary>
    /// This interface must be implemented by a view model that wants to show dirty in a dirty issues view
    /// </summary>
    public interface ILantavoDirtyIssuesProvider
    {
        string GetDirtyIssuesHeader();
        Collection<string> GetDirtyIssues();
        /// <summary>
        /// Discards the issues that GetDirtyIssues reports for this provider.
        /// </summary>
        void ResetDirtyIssues();
    }
}
