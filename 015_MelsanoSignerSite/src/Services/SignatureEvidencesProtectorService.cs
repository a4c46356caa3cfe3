/*
 * Turns signature evidences into an opaque, time-limited ticket string and back again. Protect
 * stamps an expiration, serializes the data to JSON, encrypts it with an ASP.NET Core data
 * protector and Base64-encodes the result. Validate reverses those steps and then checks the
 * expiration. Both directions share one protector whose purpose is this class's full name, so
 * tickets made under another purpose fail to unprotect. HashImage separately returns SHA-256
 * digests of image bytes.
 */
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Json;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System.Security.Cryptography;
using System.Text;

namespace Melsano.Signer.Site.Services
{
	public class SignatureEvidencesProtectorService
	{
		private readonly ILogger<SignatureEvidencesProtectorService> logger;
		private readonly ExceptionBuilder exceptionBuilder;
		private readonly IDataProtector dataProtector;
		private readonly TimeSpan defaultValidity = TimeSpan.FromMinutes(30);

		public SignatureEvidencesProtectorService(IDataProtectionProvider dataProtectionProvider, ILogger<SignatureEvidencesProtectorService> logger, ExceptionBuilder exceptionBuilder)
		{
			this.logger = logger;
			this.exceptionBuilder = exceptionBuilder;
			dataProtector = dataProtectionProvider.CreateProtector(typeof(SignatureEvidencesProtectorService).FullName);
		}

		public string Protect(SignatureEvidencesProtectorData data)
		{
			return Protect(data, defaultValidity);
		}

		public string Protect(SignatureEvidencesProtectorData data, TimeSpan validityPeriod)
		{
			// This changes the caller's object; for example, a 30-minute validity at 10:00 gives
			// an Expiration of 10:30.
			data.Expiration = DateTimeOffset.Now + validityPeriod;
			byte[] bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(data));
			byte[] inArray = dataProtector.Protect(bytes);
			return Convert.ToBase64String(inArray);
		}

		public SignatureEvidencesProtectorData Validate(string ticket)
		{
			// Lets the filter below pass the expired-ticket exception through unchanged. Any other
			// failure, such as bad Base64, a failed unprotect, bad JSON or null data, becomes
			// INVALID_SIGNATURE_EVIDENCES.
			var expired = false;
			try
			{
				byte[] inArray = Convert.FromBase64String(ticket);
				var decryptedData = Encoding.UTF8.GetString(dataProtector.Unprotect(inArray));
				var data = JsonConvert.DeserializeObject<SignatureEvidencesProtectorData>(decryptedData);

				if(DateTimeOffset.Now > data!.Expiration)
                {
					logger.LogInformation($"Received expired signature evidences ticket: {ticket}");
					expired = true;
					throw exceptionBuilder.Api(Melsano.Signer.Api.ErrorCodes.EXPIRED_SIGNATURE_EVIDENCES);
				}

				return data;
			}
            catch (Exception ex) when (!expired)
			{
                logger.LogInformation(ex, $"Received invalid signature evidences ticket: {ticket}");
				throw exceptionBuilder.Api(Api.ErrorCodes.INVALID_SIGNATURE_EVIDENCES);
			}
		}

		public static byte[] HashImage(byte[] bytes)
		{
			// Null or empty input yields null rather than the hash of empty data.
			if(bytes.IsNullOrEmpty())
			{
				return null;
			}

			using(var sha256 = SHA256.Create())
			{
				return sha256.ComputeHash(bytes);
			}
		}
	}
}
