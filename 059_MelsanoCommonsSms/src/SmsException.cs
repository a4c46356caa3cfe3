using System;

namespace Melsano.Commons.Sms
{
	/// <summary>
	/// General SMS exception.
	/// </summary>
	public class SmsException : Exception
	{
		public SmsException(string message) : this(message, null)
		{
		}

		/// <summary>
		/// Every message gets the prefix, so subclasses passing their own text still read "SMS
		/// exception: ...".
		/// </summary>
		public SmsException(string message, Exception innerException) : base($"SMS exception: {message}", innerException)
		{
		}
	}

	/// <summary>
	/// Exception for sending errors.
	/// </summary>
	public class SmsSendException : SmsException
	{
		/// <summary>
		/// The number that couldn't be delivered to.
		/// </summary>
		public string Number { get; private set; }

		public SmsSendException(string number) : this(number, null)
		{
		}

		public SmsSendException(string number, Exception innerException) : this(number, $"Error sending message to {number}", innerException)
		{
		}

		/// <summary>
		/// Number is kept separately so callers can find the failed recipient without parsing the
		/// message.
		/// </summary>
		public SmsSendException(string number, string message, Exception innerException) : base(message, innerException)
		{
			this.Number = number;
		}
	}

	/// <summary>
	/// Exception for a bad phone number
	/// </summary>
	public class SmsBadNumberException : SmsSendException
	{
		public SmsBadNumberException(string number) : this(number, null)
		{
		}

		/// <summary>
		/// Passes its own wording, so the generic "Error sending message" text is not used.
		/// </summary>
		public SmsBadNumberException(string number, Exception innerException) : base(number, $"Bad mobile phone number: '{number}'", innerException)
		{
		}
	}
	
	/// <summary>
	/// SMS sending is disabled.
	/// </summary>
	public class SmsDisabledException : SmsException
	{
		public SmsDisabledException() :
			base("SMS sending is disabled")
		{
		}
	}
}
