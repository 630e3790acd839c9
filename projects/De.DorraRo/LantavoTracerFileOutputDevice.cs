using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace De.DorraRo
{
    /// <summary>
    /// This is the file output device for the tracer.
    /// </summary>
    [LantavoTracerOutputDevice("File")]
    public class LantavoTracerFileOutputDevice : ILantavoTracerOutputDevice, IDisposable
    {
        private const string _PARAMETER_FILENAME = "FILENAME";
        private const string _PARAMETER_MAX_FILESIZE = "MAXFILESIZE";
        private const string _PARAMETER_HISTORY_FILE_MAX_COUNT = "HISTORYFILEMAXCOUNT";
        private const string _PARAMETER_DELETE_HISTORY_FILES = "DELETEHISTORYFILES";
        /// <summary>
        /// History files carry the last write time of the renamed file, e.g. "2020-01-31-23-59-05";
        /// the search pattern has one '?' for each of those characters.
        /// </summary>
        private const string _historyAppendageFormatOfDateTime = @"yyyy-MM-dd-HH-mm-ss";
        private const string _historyAppendagePatternForSearch = @"????-??-??-??-??-??";

        private string _fileName;
        private int _maxFileSize;
        private bool _deleteHistoryFile;
        private int _historyFileMaxCount;

        private StreamWriter _stream;
        private int _actualFileSize;

        private bool _disposed;

        /// <summary>
        /// The name of the trace device.
        /// </summary>
        public string Name
        {
            get { return "File"; }
        }

        /// <summary>
        /// Open the output device to be ready to write.
        /// </summary>
        public void Open()
        {
            OpenStream(true);
        }

        /// <summary>
        /// Close the output device.
        /// </summary>
        public void Close()
        {
            CloseStream();
        }

        /// <summary>
        /// Returns true if the output device is currently open.
        /// </summary>
        /// <returns></returns>
        public bool IsWritable()
        {
            return _stream != null;
        }

        /// <summary>
        /// Writes a new trace information message.
        /// </summary>
        /// <param name="trace"></param>
        public void WriteTrace(string trace)
        {
            _stream.WriteLine(trace);
            // Counts characters, not encoded bytes, so the size limit is only approximate for
            // non-ASCII text.
            _actualFileSize += (trace + Environment.NewLine).Length;
        }

        /// <summary>
        /// Gets called at the beginning resp. end of a scope.
        /// </summary>
        public void Update()
        {
            // Rollover only happens in Update, so a file can exceed the limit between scope
            // changes; zero or less turns rollover off.
            if (_maxFileSize > 0 && _actualFileSize > _maxFileSize)
            {
                ReOpenStream();
            }
        }

        /// <summary>
        /// Flushes the output device.
        /// </summary>
        public void Flush()
        {
            _stream.Flush();
        }

        /// <summary>
        /// Returns the list of all available parameters (compare Get-/SetParameter methods).
        /// </summary>
        /// <returns></returns>
        public string[] GetAvailableParameters()
        {
            return new[] { _PARAMETER_FILENAME, _PARAMETER_MAX_FILESIZE, _PARAMETER_DELETE_HISTORY_FILES, _PARAMETER_HISTORY_FILE_MAX_COUNT };
        }

        /// <summary>
        /// Sets the value for the specified parameter.
        /// </summary>
        public void SetParameter(string name, object value)
        {
            if (name == null)
            {
                throw new ArgumentNullException(LantavoNewToolsPortable.GetMemberName(() => name));
            }

            // Names are matched without regard to case; unknown names are ignored.
            switch (name.ToUpperInvariant())
            {
                case _PARAMETER_FILENAME:
                    _fileName = Convert.ToString(value, CultureInfo.InvariantCulture);
                    break;

                case _PARAMETER_MAX_FILESIZE:
                    _maxFileSize = Convert.ToInt32(value, CultureInfo.InvariantCulture);
                    break;

                case _PARAMETER_DELETE_HISTORY_FILES:
                    _deleteHistoryFile = Convert.ToBoolean(value, CultureInfo.InvariantCulture);
                    break;

                case _PARAMETER_HISTORY_FILE_MAX_COUNT:
                    _historyFileMaxCount = Convert.ToInt32(value, CultureInfo.InvariantCulture);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Opens the stream for write operations.
        /// </summary>
        /// <param name="initial">If "true" it's the first time the stream will be opened.</param>
        private void OpenStream(bool initial)
        {
            // Without a file name no stream is opened, and WriteTrace and Flush would then hit a
            // null stream.
            if (!string.IsNullOrEmpty(_fileName))
            {
                // The folder may not exist yet (e.g. a program's data folder before its first start).
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_fileName)));
                UpdateHistoryFile(initial);
                _stream = new StreamWriter(_fileName);
            }
        }

        /// <summary>
        /// Flushes and closes the trace stream.
        /// </summary>
        private void CloseStream()
        {
            if (_stream != null)
            {
                try
                {
                    _stream.Close();
                }
                finally
                {
                    _stream = null;
                }
            }
        }

        /// <summary>
        /// Creates a new history file if necessary.
        /// </summary>
        /// <param name="initial">If "true" it's the first time the stream will be opened.</param>
        private void UpdateHistoryFile(bool initial)
        {
            // Old history is pruned on the first open always, and on each rollover only when
            // DELETEHISTORYFILES is set.
            if (initial || _deleteHistoryFile)
            {
                DeleteOldHistoryFile();
            }

            // The current file is moved aside before a new StreamWriter creates an empty one under
            // the same name.
            RenameActualToHistoryFile();

            _actualFileSize = 0;
        }

        /// <summary>
        /// Renames the actual file to a historical one.
        /// </summary>
        private void RenameActualToHistoryFile()
        {
            if (File.Exists(_fileName))
            {
                string historyAppendage = File.GetLastWriteTime(_fileName).ToString(_historyAppendageFormatOfDateTime, CultureInfo.InvariantCulture);
                string historyFileName = LantavoTracer.GetAdjustedFileName(_fileName, historyAppendage);

                LantavoTracer.ExecuteDeviceAction(Name, () => File.Move(_fileName, historyFileName), LantavoTracer.Format("Trying to move: {0} -> {1}", _fileName, historyFileName), "RenameActualToHistoryFile");
            }
        }

        /// <summary>
        /// Deletes the oldest historical file if necessary.
        /// </summary>
        private void DeleteOldHistoryFile()
        {
            // Search, sort and remove all old history files to preserve only the allowed number of newest ones

            string path = Path.GetDirectoryName(_fileName);
            if (string.IsNullOrEmpty(path))
            {
                path = Directory.GetCurrentDirectory();
            }

            string searchPattern = Path.GetFileName(LantavoTracer.GetAdjustedFileName(_fileName, _historyAppendagePatternForSearch));

            List<string> historyFilesFound = System.IO.Directory.EnumerateFiles(path, searchPattern).ToList();

            // Sorted oldest first by last write time, so the newest files are at the end of the
            // list.
            historyFilesFound.Sort((x, y) =>
            {
                DateTime dateTimeX = File.GetLastWriteTime(x);
                DateTime dateTimeY = File.GetLastWriteTime(y);

                return DateTime.Compare(dateTimeX, dateTimeY);
            });

            // Zero or less deletes every history file found.
            if (_historyFileMaxCount > 0)
            {
                if (historyFilesFound.Count > _historyFileMaxCount)
                {
                    // Removes the newest _historyFileMaxCount entries from the list so only older
                    // ones are deleted, e.g. 7 found with max 5 deletes the 2 oldest. The current
                    // file is renamed after this, so up to max + 1 history files can exist.
                    historyFilesFound.RemoveRange(historyFilesFound.Count - _historyFileMaxCount, _historyFileMaxCount); // Remove items from the end (the newest ones, which are kept)
                }
                else
                {
                    historyFilesFound.Clear();
                }
            }

            foreach (var foundHistoryFile in historyFilesFound)
            {
                LantavoTracer.ExecuteDeviceAction(Name, () => File.Delete(foundHistoryFile), LantavoTracer.Format("Trying to delete: {0}", foundHistoryFile), "DeleteOldHistoryFile");
            }
        }

        /// <summary>
        /// Reopens the trace file.
        /// </summary>
        private void ReOpenStream()
        {
            // The stream must be closed before the file can be renamed to history.
            CloseStream();
            OpenStream(false);
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                // If disposing equals true, dispose all managed and unmanaged resources.
                if (disposing)
                {
                    Close();
                }

                _disposed = true;
            }
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        [LantavoTraceEntryExit]
        public void Dispose()
        {
            // Dispose of the resources and suppress finalization.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
