using System;

namespace Melsano.Spa.Engine.Services
{
	/// <summary>
	/// Exposes methods to issue and validate captcha verification tickets.
	/// </summary>
	public interface ICaptchaTicketProvider
	{
		(string Ticket, DateTimeOffset IssueDate) Issue();
		(string Ticket, DateTimeOffset IssueDate) Issue(TimeSpan validityPeriod);
		/// <summary>
		/// Reports validity as a bool, unlike IAccessTicketProvider.Validate, which throws.
		/// </summary>
		bool Validate(string ticket);
	}
}
