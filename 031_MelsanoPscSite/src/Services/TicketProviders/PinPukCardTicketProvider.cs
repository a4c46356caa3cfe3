/*
 * Issues and checks tickets that carry PinPukCardData. Their lifetime comes from PinPukCardTicket,
 * and their protector purpose is this class's name, so tickets from other providers are rejected
 * here.
 */
using Melsano.Psc.Api.Notifications;
using Melsano.Psc.Site.Business;
using Melsano.Psc.Site.Configuration;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.Options;

namespace Melsano.Psc.Site.Services.TicketProviders;

public class PinPukCardTicketProvider : BaseTicketProvider
{
	private readonly IOptions<LifetimesConfig> lifetimes;

	/// <summary>
	/// The protector is only built when the lazy value is first read.
	/// </summary>
	public PinPukCardTicketProvider(
		IOptions<LifetimesConfig> lifetimes,
		ExceptionBuilder exception, IDataProtectionProvider dataProtectionProvider)
		: base(exception, new(() => dataProtectionProvider.CreateProtector(typeof(PinPukCardTicketProvider).FullName)))
	{
		this.lifetimes = lifetimes;
	}
	
	public string Create(PinPukCardData data)
	{
		var ticketData = new BaseTicketData<PinPukCardData>(data, lifetimes.Value.PinPukCardTicket);
		return CreateTicket(ticketData);
	}
	
	/// <summary>
	/// Returns the data only after the protection and expiry checks pass; otherwise it throws
	/// InvalidTicket or ExpiredTicket.
	/// </summary>
	public PinPukCardData Validate(string ticket)
	{
		var ticketData = ValidateTicket<PinPukCardData>(ticket);

		return ticketData.Data;
	}
}
