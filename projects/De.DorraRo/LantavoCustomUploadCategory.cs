namespace De.DorraRo
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// The kind of files a client asks the server to put into a mailbox.
    /// </summary>
    [DataContract]
    public enum LantavoCustomUploadCategory
    {
        /// <summary>
        /// The log files of the system.
        /// </summary>
        [EnumMember]
        SystemLogFiles = 0,

        /// <summary>
        /// The accounting log files.
        /// </summary>
        [EnumMember]
        AccountingLogFiles = 1,
    }
}
