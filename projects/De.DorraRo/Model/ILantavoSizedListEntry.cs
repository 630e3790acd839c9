using System;

namespace De.DorraRo.Model
{
    /// <summary>
    /// An entry of a size-limited queue: its size and its last use decide which entries go first.
    /// </summary>
    public interface ILantavoSizedListEntry
    {
        long Size { get; }

        DateTime LastUse { get; }
    }
}
