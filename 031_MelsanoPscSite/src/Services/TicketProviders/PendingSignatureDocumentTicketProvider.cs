/*
 * Issues and checks tickets that carry a pending signature id. Their lifetime comes from
 * PendingSignatureDocumentTicket, and their protector purpose is this class's name, so tickets
 * from other providers fail here as invalid.
 */
using Melsano.Psc.Site.Business;
using Melsano.Psc.Site.Configuration;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.Options;

namespace Melsano.Psc.Site.Services.TicketProviders;

public class PendingSignatureDocumentTicketProvider : BaseTicketProvider
{
	private readonly IOptions<LifetimesConfig> lifetimes;

	/// <summary>
	/// The protector is only built when the lazy value is first read.
	/// </summary>
	public PendingSignatureDocumentTicketProvider(
		IOptions<LifetimesConfig> lifetimes,
		ExceptionBuilder exception, IDataProtectionProvider dataProtectionProvider)
		: base(exception, new(() => dataProtectionProvider.CreateProtector(typeof(PendingSignatureDocumentTicketProvider).FullName)))
	{
		this.lifetimes = lifetimes;
	}
	
	public string Create(Guid pendingSignatureId)
	{
		var ticketData = new BaseTicketData<Guid>(pendingSignatureId, lifetimes.Value.PendingSignatureDocumentTicket);
		return CreateTicket(ticketData);
	}
	
	/// <summary>
	/// Returns the id only after the protection and expiry checks pass; otherwise it throws
	/// InvalidTicket or ExpiredTicket.
	/// </summary>
	public Guid Validate(string ticket)
	{
		var ticketData = ValidateTicket<Guid>(ticket);

		return ticketData.Data;
	}
}
