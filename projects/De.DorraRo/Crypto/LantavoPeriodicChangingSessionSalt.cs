using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace De.DorraRo.Crypto
{
    /// <summary>
    /// Session salts that change periodically: a new salt comes first and the one before stays
    /// valid, so tokens made just before a change still check. The salts are kept (protected) in the
    /// data directory, so tokens outlive a restart of the server.
    /// </summary>
    public sealed class LantavoPeriodicChangingSessionSalt : ILantavoChangingSessionSalt, IDisposable
    {
        /// <summary>
        /// The file of the protected session salts in the data directory.
        /// </summary>
        public const string SessionSaltFileName = "LantavoSessionSalts.dat";

        /// <summary>
        /// The change period when none is given.
        /// </summary>
        public static readonly TimeSpan DefaultChangePeriod = TimeSpan.FromDays(1);

        private const int _VALID_SALTS = 2;

        private readonly ILantavoSaltGenerator _saltGenerator;
        private readonly string _filePath;
        private List<byte[]> _sessionSalts;
        private Timer _timer;

        /// <param name="dataDirectory">The directory of the salt file (created if missing).</param>
        /// <param name="changePeriod">The time between two salts; null: <see cref="DefaultChangePeriod"/>.</param>
        /// <param name="saltGenerator">Makes the salts.</param>
        public LantavoPeriodicChangingSessionSalt(string dataDirectory, TimeSpan? changePeriod, ILantavoSaltGenerator saltGenerator)
        {
            if (string.IsNullOrWhiteSpace(dataDirectory))
            {
                throw new ArgumentNullException("dataDirectory");
            }

            _saltGenerator = saltGenerator ?? throw new ArgumentNullException("saltGenerator");
            _filePath = Path.Combine(dataDirectory, SessionSaltFileName);
            _sessionSalts = Load(_filePath);
            if (_sessionSalts.Count == 0)
            {
                ChangeSalt();
            }

            var period = changePeriod ?? DefaultChangePeriod;
            _timer = new Timer(state => OnTimer(), null, period, period);
        }

        public event EventHandler<EventArgs> SessionSaltChanged;

        public object SessionSaltLock { get; } = new object();

        public IEnumerable<byte[]> SessionSalts
        {
            get
            {
                lock (SessionSaltLock)
                {
                    return _sessionSalts.Select(salt => (byte[])salt.Clone()).ToList();
                }
            }
        }

        public byte[] GetActualSalt()
        {
            lock (SessionSaltLock)
            {
                return (byte[])_sessionSalts.FirstOrDefault()?.Clone();
            }
        }

        /// <summary>
        /// Makes a new actual salt; the one before stays valid.
        /// </summary>
        private void ChangeSalt()
        {
            lock (SessionSaltLock)
            {
                _sessionSalts = new[] { _saltGenerator.GetSalt() }.Concat(_sessionSalts).Take(_VALID_SALTS).ToList();
                Save();
            }
        }

        /// <summary>
        /// Stops the changing; the salts stay as they are.
        /// </summary>
        public void FinalSalt()
        {
            Interlocked.Exchange(ref _timer, null)?.Dispose();
        }

        public void Dispose()
        {
            FinalSalt();
        }

        private void OnTimer()
        {
            try
            {
                ChangeSalt();
                SessionSaltChanged?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex, "The session salt could not be changed.");
            }
        }

        private void Save()
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(_filePath));
                LantavoCryptoHelper.ProtectStringToFile(string.Join("|", _sessionSalts.Select(Convert.ToBase64String)), _filePath);
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex, "The session salts could not be stored in '{0}'.", _filePath);
            }
        }

        private static List<byte[]> Load(string filePath)
        {
            if (File.Exists(filePath))
            {
                try
                {
                    return LantavoCryptoHelper.UnprotectStringFromFile(filePath).Split('|').Select(Convert.FromBase64String).Take(_VALID_SALTS).ToList();
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex, "The session salts in '{0}' could not be read. A new one is made.", filePath);
                }
            }

            return new List<byte[]>();
        }
    }
}
