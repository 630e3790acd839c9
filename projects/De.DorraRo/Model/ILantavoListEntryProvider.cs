using System.Collections.ObjectModel;

namespace De.DorraRo.Model
{
    /// <summary>
    /// Gives the active entries of a preset list and finds entries by id.
    /// </summary>
    public interface ILantavoListEntryProvider<T>
    {
        /// <summary>
        /// The visible and active entries.
        /// </summary>
        ObservableCollection<T> ActiveListEntries { get; }

        T FindActiveListEntryById(int id);

        T FindAllListEntryById(int id);
    }
}
