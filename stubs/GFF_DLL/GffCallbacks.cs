// Stand-in for the native GFF graphics engine (GFF_DLL), written from the setup strings and calls of its managed wrapper.
namespace Gff
{
    using System;

    /// <summary>
    /// The callbacks of one engine call; every member may be null.
    /// </summary>
    public sealed class GffCallbacks
    {
        /// <summary>Progress 0..100; returning false interrupts the call.</summary>
        public Func<double, bool> Progress { get; set; }

        /// <summary>Image streaming: width, height, bits per pixel, bytes per line, x dpi, y dpi.</summary>
        public Action<long, long, int, int, double, double> DataInit { get; set; }

        /// <summary>Image streaming: a packet and whether it is the last one.</summary>
        public Action<byte[], bool> Data { get; set; }

        /// <summary>Packet size in bytes for <see cref="Data"/> (0: one line a packet).</summary>
        public uint DataWidth { get; set; }

        /// <summary>A page of a multipage file has been written: file, page index.</summary>
        public Action<string, int> PageFinished { get; set; }

        /// <summary>A page has been printed: page number (from 0), coverage 0..1, coverage of the black plane 0..1.</summary>
        public Action<int, double, double> Coverage { get; set; }
    }
}
