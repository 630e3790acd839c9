namespace De.DorraRo
{
    using System;
    using System.Collections.Generic;
    using System.Text;

    /// <summary>
    /// Bytes read from a stream that are not consumed yet, with the encoding of their text
    /// (filled by <see cref="LantavoNewToolsPortable.ReadNextPart"/>, consumed by <see cref="LantavoNewToolsPortable.ReadEncodedLine"/>).
    /// </summary>
    public sealed class LantavoBuffer
    {
        private readonly List<byte> _data = new List<byte>();

        /// <param name="encodingName">The name of the text encoding, e.g. "utf-8".</param>
        public LantavoBuffer(string encodingName)
        {
            this.Encoding = Encoding.GetEncoding(encodingName);
        }

        public Encoding Encoding { get; }

        /// <summary>
        /// True when the stream has ended (a read returned nothing).
        /// </summary>
        public bool EndOfStream { get; internal set; }

        /// <summary>
        /// True while there are unconsumed bytes or the stream may hold more.
        /// </summary>
        public bool DataAvailable
        {
            get { return !this.EndOfStream || this._data.Count > 0; }
        }

        /// <summary>
        /// The unconsumed bytes as text.
        /// </summary>
        public string BufferAsEncodedString
        {
            get { return this.Encoding.GetString(this._data.ToArray()); }
        }

        internal void Append(byte[] bytes, int count)
        {
            this._data.AddRange(new ArraySegment<byte>(bytes, 0, count));
        }

        /// <summary>
        /// Removes and decodes the bytes up to and including the first line break; null when there is none.
        /// </summary>
        internal string TakeLine()
        {
            byte[] newLine = this.Encoding.GetBytes("\n");
            for (int i = 0; i + newLine.Length <= this._data.Count; i++)
            {
                int k = 0;
                while (k < newLine.Length && this._data[i + k] == newLine[k])
                {
                    k++;
                }

                if (k == newLine.Length)
                {
                    return this.Take(i + newLine.Length);
                }
            }

            return null;
        }

        /// <summary>
        /// Removes and decodes all bytes.
        /// </summary>
        internal string TakeAll()
        {
            return this.Take(this._data.Count);
        }

        private string Take(int count)
        {
            string text = this.Encoding.GetString(this._data.GetRange(0, count).ToArray());
            this._data.RemoveRange(0, count);
            return text.TrimEnd('\r', '\n');
        }
    }
}
