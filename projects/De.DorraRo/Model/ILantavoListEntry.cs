using System.ComponentModel;
using System.Threading;

namespace De.DorraRo.Model
{
    /// <summary>
    /// An entry of a preset list (presets, page sizes, tags, notification entries...) as the
    /// server keeps it in its system and user lists and the clients show it.
    /// </summary>
    public interface ILantavoListEntry : INotifyPropertyChanged
    {
        int Id { get; set; }

        /// <summary>
        /// The index of the entry inside its list, independent of the id range of the list.
        /// </summary>
        int BaseIndex { get; set; }

        string DisplayName { get; set; }

        bool IsActive { get; set; }

        bool IsVisible { get; set; }

        /// <summary>
        /// A private entry belongs to the user named by <see cref="UserSid"/> only.
        /// </summary>
        bool IsPrivate { get; set; }

        int Order { get; set; }

        string UserSid { get; set; }

        LantavoTagType TagType { get; set; }

        /// <summary>
        /// Whether the entry belongs into the system or the user file of its list.
        /// </summary>
        LantavoClassificationType Classification { get; }

        /// <summary>
        /// The lock of the list that holds the entry.
        /// </summary>
        ReaderWriterLockSlim ReaderWriterLock { get; set; }

        /// <summary>
        /// Takes over the content of another entry; settings are copied, not shared.
        /// </summary>
        void CopyContentFrom(ILantavoListEntry other);

        /// <summary>
        /// True for a visible, active entry that is not private.
        /// </summary>
        bool IsPublicVisibleActive();
    }
}
