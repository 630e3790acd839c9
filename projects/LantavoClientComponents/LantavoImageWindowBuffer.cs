/*
 * Keeps a sliding window over the most recently written image rows as byte chunks arrive. Write
 * appends into an array twice the window size and mirrors bytes between its two halves, so the
 * latest rows can be read as one contiguous span. GetImageArray copies the complete rows that end
 * at the current write position into a reusable result array.
 */
namespace De.Lantavo.Client.Common
{
    using System;
    using De.DorraRo;

    public class LantavoImageWindowBuffer
    {
        private readonly int _heightInPixel;
        private readonly int _widthInPixel;
        private readonly int _pixelInBytes;

        /// <summary>
        /// Derived sizes, e.g. height 4, width 2, 1 byte per pixel gives 2 bytes per row, 8 data
        /// bytes and 16 total bytes.
        /// </summary>
        private readonly int _bytesPerRow;
        private readonly int _heightInPixelMinusOne;
        private readonly int _dataSizeInBytes;
        private readonly int _dataTotalSizeInBytes;
        
        private readonly byte[] _data;
        private readonly byte[] _resultData;

        /// <summary>
        /// The absolute offset only grows with every byte written; the relative offset stays below
        /// the total size and is the write position in _data.
        /// </summary>
        private int _currentAbsoluteOffsetInBytes;
        private int _currentRelativeOffsetInBytes;

        public int CurrentAbsoluteHeight
        {
            get { return _currentAbsoluteOffsetInBytes/_bytesPerRow; }
        }

        public int CurrentRelativeHeight
        {
            // Counts complete rows, capped at height minus one, so one row may still be partially
            // filled.
            get 
            { 
                if (_currentRelativeOffsetInBytes > _dataSizeInBytes)
                {
                    return _heightInPixelMinusOne;
                }

                return Math.Min(_currentRelativeOffsetInBytes / _bytesPerRow, _heightInPixelMinusOne);
            }
        }

        public LantavoImageWindowBuffer(int heightInPixel, int widthInPixel, int pixelInBytes)
        {
            // Height must be at least 2, which keeps the height-minus-one cap at one or more.
            if (heightInPixel <= 1)
            {
                throw new ArgumentException("Value must be larger then 1", "heightInPixel");
            }

            if (widthInPixel < 1)
            {
                throw new ArgumentException("Value must be larger then 0", "widthInPixel");
            }

            if (pixelInBytes < 1)
            {
                throw new ArgumentException("Value must be larger then 0", "pixelInBytes");
            }

            _heightInPixel = heightInPixel;
            _widthInPixel = widthInPixel;
            _pixelInBytes = pixelInBytes;

            _heightInPixelMinusOne = _heightInPixel - 1;
            _bytesPerRow = _widthInPixel*_pixelInBytes;
            _dataSizeInBytes = _heightInPixel*_bytesPerRow;
            _dataTotalSizeInBytes = 2*_dataSizeInBytes;

            _data = new byte[_dataTotalSizeInBytes];
            _resultData = new byte[_dataSizeInBytes];
            LantavoTracer.TraceInfo(ToString());
        }

        /// <summary>
        /// Width here is in bytes, treated as one-byte pixels.
        /// </summary>
        public LantavoImageWindowBuffer(int heightInPixel, int widthInBytes) 
            : this(heightInPixel, widthInBytes, 1)
        {
        }

        /// <summary>
        /// Returns the shared _resultData array, which the next call overwrites; bytes past the
        /// copied rows keep older content. Example: with the sizes above after 11 bytes written,
        /// height is 3, size 6, offset 10 - 6 = 4, so _data[4..10] is copied.
        /// </summary>
        public byte[] GetImageArray()
        {
            var size = this.CurrentRelativeHeight*_bytesPerRow;
            var offset = _currentRelativeOffsetInBytes/_bytesPerRow*_bytesPerRow - size;

            Array.Copy(_data, offset, _resultData, 0, size);

            return _resultData;
        }

        public void Write(byte[] buffer, int size)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }

            if (buffer.Length < size)
            {
                throw new ArgumentException("Value must be smaller or equal length of buffer", "size");
            }

            // Capping size at one window means a write can pass the end of the array at most once.
            if (size > _dataSizeInBytes)
            {
                throw new InvalidOperationException("Value of size too high");
            }

            var newRelativeOffset = _currentRelativeOffsetInBytes + size;
            if (newRelativeOffset < _dataSizeInBytes)
            {
                Array.Copy(buffer, 0, _data, _currentRelativeOffsetInBytes, size);
                _currentRelativeOffsetInBytes = newRelativeOffset;
            }
            else if (newRelativeOffset < _dataTotalSizeInBytes)
            {
                Array.Copy(buffer, 0, _data, _currentRelativeOffsetInBytes, size);

                // A write straddling the half boundary also copies the part past the boundary to
                // the array start, e.g. offset 6 plus 4 bytes mirrors the bytes at 8..9 into 0..1.
                if (_currentRelativeOffsetInBytes < _dataSizeInBytes)
                {
                    var overlappedSize = newRelativeOffset - _dataSizeInBytes;
                    var sectionOnePosition = size - overlappedSize;
                    Array.Copy(buffer, sectionOnePosition, _data, 0, overlappedSize);
                }
                else
                {
                    // A write wholly in the second half is copied again one window lower into the
                    // first half.
                    var sectionTwoPosition = _currentRelativeOffsetInBytes - _dataSizeInBytes;
                    Array.Copy(buffer, 0, _data, sectionTwoPosition, size);
                }

                _currentRelativeOffsetInBytes = newRelativeOffset;
            }
            else
            {
                // Past the array end: e.g. offset 14 plus 4 bytes puts 2 bytes at 14..16 and 2 at
                // 0..2, then the whole chunk at 6..10, and the offset becomes 10.
                var sectionOneSize = _dataTotalSizeInBytes - _currentRelativeOffsetInBytes;
                Array.Copy(buffer, 0, _data, _currentRelativeOffsetInBytes, sectionOneSize);
                var sectionTwoSize = size - sectionOneSize;
                var sectionTwoOffset = sectionOneSize;
                Array.Copy(buffer, sectionTwoOffset, _data, 0, sectionTwoSize);

                Array.Copy(buffer, 0, _data, _currentRelativeOffsetInBytes - _dataSizeInBytes, size);

                _currentRelativeOffsetInBytes = newRelativeOffset - _dataSizeInBytes;
            }

            // Counted in full regardless of which branch wrote the bytes.
            _currentAbsoluteOffsetInBytes += size;
        }

        public override string ToString()
        {
            // This text is traced once at construction; the size value shown is the per-pixel byte
            // count.
            return base.ToString() + LantavoTracer.Format(": height={0} px, width={1} px, size={2} bytes", _heightInPixel, _widthInPixel, _pixelInBytes);
        }
    }
}
