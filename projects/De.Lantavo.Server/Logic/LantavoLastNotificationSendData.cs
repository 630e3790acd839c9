/*
 * Data-contract record that pairs a running send counter with a sending date.
 */
using System;
using System.Runtime.Serialization;

namespace De.Lantavo.Server.Logic
{
	[DataContract]
	public class LantavoLastNotificationSendData
	{
		[DataMember]
		public long TotalCounter { get; set; }

		[DataMember]
		public DateTime SendingDate { get; set; }
	}
}
