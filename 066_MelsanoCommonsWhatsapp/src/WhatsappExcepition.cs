/*
 * Exception hierarchy for Whatsapp failures. WhatsappException prefixes every message with
 * "Whatsapp exception: ", send failures carry the target number, and disabled sending has its own
 * type outside the send branch.
 */
using System;

namespace Melsano.Commons.Whatsapp;

public class WhatsappException : Exception
{
	public WhatsappException(string message) : this(message, null)
	{
	}

	public WhatsappException(string message, Exception? innerException) : base($"Whatsapp exception: {message}", innerException)
	{
	}
}

public class WhatsappSendException : WhatsappException
{
	public string Number { get; private set; }

	public WhatsappSendException(string number) : this(number, null)
	{
	}

	/// <summary>
	/// For example, number "5511" with no inner exception gives the message "Whatsapp exception:
	/// Error sending message to 5511".
	/// </summary>
	public WhatsappSendException(string number, Exception? innerException) : this(number, $"Error sending message to {number}", innerException)
	{
	}

	public WhatsappSendException(string number, string message, Exception? innerException) : base(message, innerException)
	{
		Number = number;
	}
}

public class WhatsappBadNumberException : WhatsappSendException
{
	public WhatsappBadNumberException(string number) : this(number, null)
	{
	}

	public WhatsappBadNumberException(string number, Exception? innerException) : base(number, $"Bad mobile phone number: '{number}'", innerException)
	{
	}
}

/// <summary>
/// Not a WhatsappSendException, so WhatsappSender wraps it in one.
/// </summary>
public class WhatsappDisabledException : WhatsappException
{
	public WhatsappDisabledException() : base("Whatsapp sending is disabled")
	{
	}
}
