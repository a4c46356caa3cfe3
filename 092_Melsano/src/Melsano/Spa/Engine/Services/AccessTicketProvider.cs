using System;
using System.Linq;
using System.Text;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Logging;

namespace Melsano.Spa.Engine.Services;

/// <summary>
/// This service allows one to issue access tickets for given paths and validate them afterwards.
/// The service generates a data protected payload containing an expiration timestamp (UTC ticks) and the path and query string of the ticket while ensuring that
/// only our infrastructure can produce and validate data protected payload bytes. The storage overhead for the validity expiration time is 8 bytes.
/// </summary>
/// <remarks>
/// To align the date time comparison, this service uses UTC ticks.
/// </remarks>
/// <seealso cref="IAccessTicketProvider"/>
public class AccessTicketProvider : IAccessTicketProvider
{
	public static readonly TimeSpan DefaultValidityPeriod = EngineConstants.AccessTicketDefaultValidityPeriod;

	private readonly ILogger<AccessTicketProvider> logger;
	private IDataProtector dataProtector;

	public AccessTicketProvider(IDataProtectionProvider dataProtectionProvider, ILogger<AccessTicketProvider> logger)
	{
		// The purpose string isolates these tickets from other protectors, so renaming the type
		// invalidates every outstanding ticket.
		this.dataProtector = dataProtectionProvider.CreateProtector(typeof(AccessTicketProvider).FullName!);
		this.logger = logger;
	}

	public string Issue(string path)
	{
		return Issue(path, DefaultValidityPeriod);
	}

	public string Issue(string path, TimeSpan validityPeriod)
	{
		return Issue(path, null, validityPeriod);
	}

	public string Issue(string path, QueryString query)
	{
		return Issue(path, query, DefaultValidityPeriod);
	}

	/// <summary>
	/// The validity period is added to the current time, so a zero or negative period yields a
	/// ticket that is already expired or expires at once.
	/// </summary>
	public string Issue(string path, QueryString? query, TimeSpan validityPeriod)
	{
		// Appends the query with its leading "?", so "/files/a" with "?id=3" is protected as
		// "/files/a?id=3".
		if (query != null) path += query.Value.ToUriComponent();

		var expiresOn = DateTimeOffset.Now + validityPeriod;
		var pathBytes = Encoding.UTF8.GetBytes(path);
		// Payload layout: 8 bytes of expiry UTC ticks (platform byte order from BitConverter),
		// then the UTF-8 path and query; Validate reads the same layout back.
		var dataToProtect = BitConverter.GetBytes(expiresOn.UtcTicks).Concat(pathBytes).ToArray();
		return dataProtector.Protect(dataToProtect).ConvertToBase64UrlString();
	}

	/// <summary>
	/// Returns a null path for expired, tampered or malformed tickets; the query collection is then
	/// null too, so callers must check the path first.
	/// </summary>
	public (string? Path, IQueryCollection Query) Validate(string ticket)
	{
		try
		{
			var protectedBytes = ticket.ConvertFromBase64UrlString();
			var unprotectedBytes = dataProtector.Unprotect(protectedBytes);
			// Throws on payloads shorter than 8 bytes; the catch below then treats the ticket as
			// invalid.
			var expiresOnTicks = BitConverter.ToInt64(unprotectedBytes, 0);
			var expiresOn = new DateTimeOffset(expiresOnTicks, TimeSpan.Zero);

			// check expiry
			if (DateTimeOffset.Now > expiresOn)
			{
				logger.LogInformation($"Received expired download ticket: {ticket}");
				return (null, null!);
			}

			// validate path correctness
			var pathString = Encoding.UTF8.GetString(unprotectedBytes.Skip(8).ToArray());
			// Resolving against a fixed base only serves to split path from query; the host is
			// discarded and only AbsolutePath and Query are returned.
			var pathAndQuery = new Uri(new Uri("https://contoso.com"), pathString);
			return (pathAndQuery.AbsolutePath, new QueryCollection(QueryHelpers.ParseQuery(pathAndQuery.Query)));
		}
		catch (Exception ex)
		{
			logger.LogInformation(ex, $"Received invalid download ticket: {ticket}");
			return (null, null!);
		}
	}
}
