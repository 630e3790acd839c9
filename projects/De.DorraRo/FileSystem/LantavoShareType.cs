using System;

namespace De.DorraRo.FileSystem
{
    /// <summary>
    /// The type of a network share (the STYPE_* values of the Windows network API).
    /// </summary>
    [Flags]
    public enum LantavoShareType : uint
    {
        /// <summary>STYPE_PRINTQ: a print queue.</summary>
        Printer = 1,

        /// <summary>STYPE_DEVICE: a communication device.</summary>
        Device = 2,

        /// <summary>STYPE_IPC: interprocess communication (IPC$).</summary>
        Ipc = 3,

        /// <summary>STYPE_SPECIAL: an administrative share (e.g. C$).</summary>
        Special = 0x80000000,
    }
}
