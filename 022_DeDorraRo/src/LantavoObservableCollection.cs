namespace De.DorraRo
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    /// <summary>
    /// An observable collection of the project (<see cref="LantavoNewTools.ClearAndAdd{T}"/> refills it).
    /// </summary>
    public class LantavoObservableCollection<T> : ObservableCollection<T>
    {
        public LantavoObservableCollection()
        {
        }

        public LantavoObservableCollection(IEnumerable<T> items)
            : base(items)
        {
        }
    }
}
