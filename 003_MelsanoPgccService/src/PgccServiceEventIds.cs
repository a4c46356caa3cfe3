/*
 * Event ids for every log entry PgccService writes: a start, a success and a failure id for each
 * of its three operations.
 */
using Microsoft.Extensions.Logging;

namespace Melsano.PgccService
{
	public static class PgccServiceEventIds
	{
		/// <summary>
		/// Each id is PgccServiceConstants.EventIdOffset plus a local number, named with a
		/// PgccService prefix; SendingGetHashRequest is the offset plus 1, named
		/// PgccServiceSendingGetHashRequest. Local numbers must stay distinct to keep ids unique.
		/// </summary>
		private static EventId createEventId(int localNumber, string suffix) => new(PgccServiceConstants.EventIdOffset + localNumber, "PgccService" + suffix);

		public static readonly EventId SendingGetHashRequest = createEventId(1, "SendingGetHashRequest");
		public static readonly EventId GetHashRequestSent = createEventId(2, "GetHashRequestSent");
		public static readonly EventId SendingRegisterConsentRequest = createEventId(3, "SendingRegisterConsentRequest");
		public static readonly EventId RegisterConsentRequestSent = createEventId(4, "RegisterConsentRequestSent");
		public static readonly EventId SendingGetConsentStatusRequest = createEventId(5, "SendingGetConsentStatusRequest");
		public static readonly EventId GetConsentStatusRequestSent = createEventId(6, "GetConsentStatusRequestSent");
		public static readonly EventId GetHashRequestFailed = createEventId(7, "GetHashRequestFailed");
		public static readonly EventId RegisterConsentRequestFailed = createEventId(8, "RegisterConsentRequestFailed");
		public static readonly EventId GetConsentStatusRequestFailed = createEventId(9, "GetConsentStatusRequestFailed");
	}
}
