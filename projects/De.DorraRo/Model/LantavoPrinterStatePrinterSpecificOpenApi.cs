namespace De.DorraRo.Model
{
    using System;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Runtime.Serialization;

    /// <summary>
    /// State that only an OpenApi printer reports: status, settings, counters and speeds.
    /// </summary>
    [DataContract]
    public class LantavoPrinterStatePrinterSpecificOpenApi
    {
        [DataMember]
        public LantavoOpenApiStatus Status { get; set; }

        [DataMember]
        public LantavoOpenApiSetting Setting { get; set; }

        [DataMember]
        public LantavoOpenApiCounters Counter { get; set; }

        [DataMember]
        public LantavoOpenApiPrintSpeed Speed { get; set; }

        [DataMember]
        public Collection<long> SupportedScannerIds { get; set; }

        private LantavoOpenApiServerStatus _serverStatus;

        /// <summary>
        /// What the server reports to the printer (made on first use).
        /// </summary>
        [DataMember]
        public LantavoOpenApiServerStatus ServerStatus
        {
            get { return this._serverStatus ?? (this._serverStatus = new LantavoOpenApiServerStatus()); }
            set { this._serverStatus = value; }
        }

        /// <summary>
        /// Builds the 128-bit media guid of an OpenApi printer: the media type number gives the
        /// first eight bytes, the media id the last eight.
        /// </summary>
        public static Guid MediaTypeAndIdToMediaGuid(string mediaType, string mediaId)
        {
            var bytes = new byte[16];
            BitConverter.GetBytes(long.Parse(mediaType, CultureInfo.InvariantCulture)).CopyTo(bytes, 0);
            BitConverter.GetBytes(long.Parse(mediaId, CultureInfo.InvariantCulture)).CopyTo(bytes, 8);
            return new Guid(bytes);
        }
    }
}
