/*
 * Persisted state of a notification manager: the host printer id, the last printer error, and
 * dictionaries of the last cartridge errors, cartridge warnings, feeder errors and per-key send
 * records. The constructor and the post-deserialization callback both leave all four dictionaries
 * non-null.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using De.DorraRo.Model;

namespace De.Lantavo.Server.Logic
{
	[DataContract]
	public class LantavoNotificationManagerPersistentData
	{
		[DataMember]
		public long HostPrinterId { get; set; }

		[DataMember]
		public LantavoPrinterErrors LastPrinterStateError { get; set; }

		[DataMember]
		public Dictionary<uint, LantavoCartridgeErrors> LastCartridgeErrors { get; private set; }

		[DataMember]
		public Dictionary<uint, LantavoCartridgeWarnings> LastCartridgeWarnings { get; private set; }

		[DataMember]
		public Dictionary<uint, LantavoFeederErrors> LastFeederErrors { get; private set; }

		[DataMember]
		public Dictionary<int, LantavoLastNotificationSendData> LastSendingData { get; private set; }

		/// <summary>
		/// This property has no DataMember, so it is not serialized and holds the enum's default
		/// value after deserialization.
		/// </summary>
		public LantavoCartridgeWarnings LastWebStateWarning { get; set; }

		public LantavoNotificationManagerPersistentData()
		{
			LastCartridgeErrors = new Dictionary<uint, LantavoCartridgeErrors>();
			LastCartridgeWarnings = new Dictionary<uint, LantavoCartridgeWarnings>();
			LastFeederErrors = new Dictionary<uint, LantavoFeederErrors>();
			LastSendingData = new Dictionary<int, LantavoLastNotificationSendData>();
		}

		/// <summary>
		/// Data-contract deserialization skips the constructor, so a dictionary missing from the
		/// stream would stay null; this callback replaces each null one with an empty dictionary.
		/// </summary>
		[OnDeserialized]
		void OnDeserialized(StreamingContext context)
		{
			if (LastCartridgeErrors == null)
			{
				LastCartridgeErrors = new Dictionary<uint, LantavoCartridgeErrors>();
			}
			if (LastCartridgeWarnings == null)
			{
				LastCartridgeWarnings = new Dictionary<uint, LantavoCartridgeWarnings>();
			}
			if (LastFeederErrors == null)
			{
				LastFeederErrors = new Dictionary<uint, LantavoFeederErrors>();
			}
			if (LastSendingData == null)
			{
				LastSendingData = new Dictionary<int, LantavoLastNotificationSendData>();
			}
		}
	}
}
