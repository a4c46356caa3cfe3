/*
 * Keeps a random seed in the Secrets table and uses it to verify TOTP mobile diagnostic codes. The
 * seed is protected with ASP.NET Core Data Protection and base64-encoded. The getter reads the
 * seed or lazily creates it, and the initializer forces that creation at startup.
 */
using Melsano.Psc.Api;
using Melsano.Psc.Site.Business;
using Melsano.Psc.Site.Configuration;
using Melsano.Psc.Site.Entities;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using OtpNet;

namespace Melsano.Psc.Site.Services;

public class SecretService
{
	private readonly AppDbContext dbContext;
	private readonly ExceptionBuilder exception;
	private readonly IOptions<MobileDiagnosticsCodeConfig> mobileDiagCodeConfig;
	private readonly IDataProtector dataProtector;

	public SecretService(AppDbContext dbContext, ExceptionBuilder exception,
		IDataProtectionProvider dataProtectionProvider, IOptions<MobileDiagnosticsCodeConfig> mobileDiagCodeConfig)
	{
		this.dbContext = dbContext;
		this.exception = exception;
		this.mobileDiagCodeConfig = mobileDiagCodeConfig;

		// The protector purpose is this class's full name; changing it makes existing stored seeds
		// impossible to unprotect.
		dataProtector = dataProtectionProvider.CreateProtector(typeof(SecretService).FullName);
	}

	/// <summary>
	/// Creates the seed at start if it is not stored yet.
	/// </summary>
	public void InitializeMobileDiagnosticCodeSeedIfNecessary()
	{
		// Blocks on the async getter; the returned seed is discarded, and only the side effect of
		// storing it matters.
		GetMobileDiagnosticCodeSeedAsync().GetAwaiter().GetResult();
	}

	public async Task<byte[]> GetMobileDiagnosticCodeSeedAsync()
	{
		var typeCode = Spa.Engine.EnumEncoding.GetCode(SecretTypes.MobileDiagnosticCodeSeed);
		// SingleOrDefaultAsync throws if more than one row of this type exists.
		var secret = await dbContext.Secrets
			.SingleOrDefaultAsync(s => s.TypeCode == typeCode);
		
		if (secret != null)
			return dataProtector.Unprotect(Convert.FromBase64String(secret.ProtectedValue));
		
		// A new seed is 16 random bytes, stored only on first use.
		var seed = KeyGeneration.GenerateRandomKey(16);
		dbContext.Secrets.Add(new Entities.Secret
		{
			Type = SecretTypes.MobileDiagnosticCodeSeed,
			ProtectedValue = Convert.ToBase64String(dataProtector.Protect(seed))
		});
		await dbContext.SaveChangesAsync();
		return seed;
	}

	public async Task EnsureValidMobileDiagnosticCodeAsync(string code)
	{
		var codeConfig = mobileDiagCodeConfig.Value;

		var seed = await GetMobileDiagnosticCodeSeedAsync();

		// With a 30 s period and a window of 1, a code is accepted for the current step and for
		// one step before or after it, so three 30 s steps in all. A failed check throws
		// MobileDiagnosticCodeInvalid.
		var totp = new Totp(seed, (int)codeConfig.Period.TotalSeconds, codeConfig.HashMode, codeConfig.Length);
		if (!totp.VerifyTotp(code, out _,
				new VerificationWindow(codeConfig.VerificationWindow, codeConfig.VerificationWindow)))
			throw exception.Api(ErrorCodes.MobileDiagnosticCodeInvalid);
	}
}
