/*
 * Thrown by the NTP clock's Now when the options leave no usable offset.
 */
using System;

namespace Melsano.Commons.NtpSync;

public class NtpTimeNotAvailableException : Exception
{
	public NtpTimeNotAvailableException(string message)
		: base(message) { }
}
