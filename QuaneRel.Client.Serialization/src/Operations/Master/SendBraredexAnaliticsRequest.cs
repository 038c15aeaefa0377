/*
 * Analytics request carrying six device and client strings: platform version, device name,
 * advertising id, user agent, referrer and locale, under codes 0 to 5.
 */
using QuaneRel.Events;
namespace QuaneRel.Operations.Master
{
	public class SendBraredexAnaliticsRequest : Operation
	{

		public SendBraredexAnaliticsRequest() {
		}

		[DataMember(Code = 0)]
		public string PlatformVersion { get; set; }
		[DataMember(Code = 1)]
		public string DeviceName { get; set; }
		[DataMember(Code = 2)]
		public string DeviceAdvertisingId { get; set; }
		[DataMember(Code = 3)]
		public string UserAgent { get; set; }
		[DataMember(Code = 4)]
		public string Referrer { get; set; }
		[DataMember(Code = 5)]
		public string Locale { get; set; }

		/// <summary>
		/// Fills every field, in the same order as their codes.
		/// </summary>
		public SendBraredexAnaliticsRequest(string platformVersion, string deviceName, string deviceAdvertisingId, string userAgent, string referrer, string locale) {
			PlatformVersion = platformVersion;
			DeviceName = deviceName;
			DeviceAdvertisingId = deviceAdvertisingId;
			UserAgent = userAgent;
			Referrer = referrer;
			Locale = locale;
		}
	}
}
