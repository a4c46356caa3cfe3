/*
 * Turns typed data into protected string tickets and back. BaseTicketData wraps the data with an
 * expiry, serialised as JSON under the keys "exp" and "data". The JSON is then protected by a
 * purpose-specific protector supplied lazily by each subclass. Validation unprotects, deserialises
 * and rejects expired tickets.
 */
using Melsano.Psc.Api;
using Melsano.Psc.Site.Business;
using Melsano.Psc.Site.Classes;
using Microsoft.AspNetCore.DataProtection;
using Newtonsoft.Json;

namespace Melsano.Psc.Site.Services.TicketProviders;

public abstract class BaseTicketProvider
{
	private readonly ExceptionBuilder exception;
	/// <summary>
	/// Lazy, so the protector is created on the first Create or Validate call rather than at
	/// construction.
	/// </summary>
	private readonly Lazy<IDataProtector> dataProtector;

	public BaseTicketProvider(ExceptionBuilder exception, Lazy<IDataProtector> dataProtector)
	{
		this.exception = exception;
		this.dataProtector = dataProtector;
	}

	protected string CreateTicket<T>(BaseTicketData<T> ticketData)
	{
		return dataProtector.Value.Protect(ticketData.Serialize());
	}


	protected BaseTicketData<T> ValidateTicket<T>(string ticket)
	{
		// A ticket that fails to unprotect, because it was altered or made under another purpose,
		// becomes an InvalidTicket API error.
		var ticketData = BaseTicketData<T>.Deserialize(dataProtector.Value.UnprotectExternal(ticket, ex =>
		{
			return exception.Api(ex, ErrorCodes.InvalidTicket);
		}));

		// For example, a ticket with a 5-minute lifetime created at 10:00 is rejected with
		// ExpiredTicket from just after 10:05.
		if (DateTimeOffset.Now > ticketData.Expiration)
			throw exception.Api(ErrorCodes.ExpiredTicket);
		
		return ticketData;
	}
}

public class BaseTicketData<T>
{
	[JsonProperty("exp")] public DateTimeOffset Expiration { get; set; }

	[JsonProperty("data")] public T Data { get; set; }

	public string Serialize()
	{
		return JsonConvert.SerializeObject(this);
	}

	public static BaseTicketData<T> Deserialize(string s)
	{
		return JsonConvert.DeserializeObject<BaseTicketData<T>>(s);
	}
	
	public BaseTicketData(T data, TimeSpan ticketLifetime)
	{
		Data = data;
		// Expiry is fixed at creation: the current time plus the lifetime.
		Expiration = DateTimeOffset.Now + ticketLifetime;
	}
}
