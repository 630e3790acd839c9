namespace De.DorraRo.Model
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Walks the tree of job, files, pages and areas from one of its items.
    /// </summary>
    public static class LantavoJobCreationListItemExtensions
    {
        /// <summary>
        /// The nearest item of type <typeparamref name="T"/> above the item (the item itself first if
        /// <paramref name="includeSelf"/>), or null.
        /// </summary>
        public static T GetAncestor<T>(this ILantavoJobCreationListItem item, bool includeSelf) where T : class, ILantavoJobCreationListItem
        {
            for (var current = includeSelf ? item : item?.Parent; current != null; current = current.Parent)
            {
                var found = current as T;
                if (found != null)
                    return found;
            }

            return null;
        }

        /// <summary>
        /// The first item of type <typeparamref name="T"/> below the item, depth first (the item itself first if
        /// <paramref name="includeSelf"/>), or null.
        /// </summary>
        public static T GetFirstDescendant<T>(this ILantavoJobCreationListItem item, bool includeSelf) where T : class, ILantavoJobCreationListItem
        {
            if (item == null)
                return null;
            if (includeSelf && item is T)
                return (T)item;
            return Children(item).Select(x => x.GetFirstDescendant<T>(true)).FirstOrDefault(x => x != null);
        }

        private static IEnumerable<ILantavoJobCreationListItem> Children(ILantavoJobCreationListItem item)
        {
            var jobItem = item as LantavoJobItem;
            if (jobItem != null)
                return jobItem.JobFiles;
            var jobFile = item as LantavoJobFile;
            if (jobFile != null)
                return jobFile.JobPages;
            var jobPage = item as LantavoJobPage;
            return jobPage != null ? jobPage.JobAreas : Enumerable.Empty<ILantavoJobCreationListItem>();
        }
    }
}
