namespace De.Lantavo.Client.Common.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using De.DorraRo.Model;

    /// <summary>
    /// Keeps the entries of one list: all of them, the visible ones and the active ones.
    /// </summary>
    /// <typeparam name="T">The entry.</typeparam>
    public interface ILantavoListEntryController<T> : ILantavoListEntryProvider<T>
        where T : class, ILantavoListEntry
    {
        event EventHandler<EventArgs> AllListEntriesUpdatedSuccessfully;

        event EventHandler<EventArgs> VisibleListEntriesUpdatedSuccessfully;

        event EventHandler<EventArgs> ActiveListEntriesUpdatedSuccessfully;

        event EventHandler<EventArgs> ListEntriesUpdated;

        ObservableCollection<T> AllListEntries { get; }

        ObservableCollection<T> VisibleListEntries { get; }

        void AddOrUpdateListEntry(T entry);

        void AddOrUpdateListEntries(IEnumerable<T> entries);

        void AddOrUpdateListEntries(IEnumerable<ILantavoListEntry> entries);
    }
}
