namespace De.DorraRo
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// A mailbox on the client side (e.g. a removable drive): browses its files and checks where a file can be written.
    /// </summary>
    public interface IMidaNorModule
    {
        MidaNorInfo MailboxInfo { get; }

        void Initialize();

        bool FileExists(string mailboxIdentifier);

        MidaNorObject GetRoot();

        MidaNorObject GetParent(MidaNorObject mailboxObject);

        IEnumerable<MidaNorObject> GetChildren(MidaNorObject mailboxObject);

        /// <summary>
        /// Whether the path is taken, the free path and the requested path, the naming schema and counter used.
        /// </summary>
        Tuple<bool, string, string, string, int> TestPath(MidaNorTestPathObject testPathObject);
    }
}
