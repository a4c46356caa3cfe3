/*
 * Defines logging EventIds for the SMS code, numbered up from a fixed base and named after their
 * enum members.
 */
using Microsoft.Extensions.Logging;

namespace Melsano.Commons.Sms
{
	public static class SmsEventId
	{
		private const int Offset = 41700;

		/// <summary>
		/// Defines the IDs:
		///     MessageSent
		///     SendError
		///     ErrorResponseDecodeFailed
		/// </summary>
		private enum Events
		{
			MessageSent,
			SendError,
			ErrorResponseDecodeFailed
		}

		private static EventId getEvent(Events e)
		{
			// The id is the base plus the enum position: SendError is the second member, so it
			// becomes 41701 with the name "SendError".
			return new EventId(Offset + (int)e, e.ToString());
		}
		
		public static readonly EventId MessageSent = getEvent(Events.MessageSent);
		public static readonly EventId SendError = getEvent(Events.SendError);
		public static readonly EventId ErrorResponseDecodeFailed = getEvent(Events.ErrorResponseDecodeFailed);
	}
}
