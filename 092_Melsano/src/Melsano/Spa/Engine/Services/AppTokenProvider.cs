/*
 * Issues and checks application tokens. Issue writes an application id and an expiry as JSON and
 * encrypts it with a protector scoped to this class's full name. Validate decrypts and
 * deserializes the token, then returns the id only while the expiry is still in the future.
 */
using System;
using System.Security.Cryptography;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Melsano.Spa.Engine.Services;

public class AppTokenProvider : IAppTokenProvider
{
	private class AppToken
	{
		public Guid ApplicationId { get; set; }
		public DateTimeOffset ExpiresOn { get; set; }
	}

	private readonly ILogger<AppTokenProvider> logger;
	private readonly IDataProtector dataProtector;
	
	public AppTokenProvider(ILogger<AppTokenProvider> logger, IDataProtectionProvider dataProtectionProvider)
	{
		this.logger = logger;
		this.dataProtector = dataProtectionProvider.CreateProtector(typeof(AppTokenProvider).FullName!);
	}

	public (string Token, DateTimeOffset ExpirationDate) Issue(Guid applicationId)
	{
		var appToken = new AppToken
		{
			ApplicationId = applicationId,
			ExpiresOn = DateTimeOffset.Now + EngineConstants.ValidityForAppToken
		};
		// The returned expiry is the same value sealed inside the token, so callers can report
		// when it lapses.
		var token = dataProtector.Protect(JsonConvert.SerializeObject(appToken));
		return (token, appToken.ExpiresOn);
	}

	public Guid? Validate(string token)
	{
		try
		{
			// A tampered or foreign token makes Unprotect throw CryptographicException, and the
			// method returns null. No other exception type is caught here.
			var appToken = JsonConvert.DeserializeObject<AppToken>(dataProtector.Unprotect(token));
			if (DateTimeOffset.Now > appToken.ExpiresOn)
			{
				logger.LogDebug("Received expired application token for application {ApplicationId}: {AppToken}", appToken.ApplicationId, token);
				return null;
			}
			return appToken.ApplicationId;
		}
		catch (CryptographicException ex)
		{
			logger.LogWarning(ex, "Received invalid application token: {AppToken}", token);
			return null;
		}
	}
}
