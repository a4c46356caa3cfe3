/*
 * Base for tokens that produce one-time codes for an account; CreateAsync picks the concrete token
 * from the account's OTP type, and only TOTP is handled, with every other type throwing
 * CrossAuthenticatorException.
 */
using System;
using System.Threading.Tasks;
using Melsano.CrossAuthenticator.Models;

namespace Melsano.CrossAuthenticator.Otp
{
	public abstract class OtpToken
	{
		public abstract OtpTypes Type { get; }

		public abstract AccountModel Account { get; }

		public abstract Task<string> GetNextCodeAsync();

		public abstract Task<string> GetNextCodeAsync(byte[] challenge);

		public abstract Task<TimeSpan> GetRemainingTimeAsync();

		public static async Task<OtpToken> CreateAsync(AccountModel account)
		{
			switch (account.OtpType)
			{
				case OtpTypes.Totp:
					return await TotpToken.CreateInternal(account);
				default:
					throw new CrossAuthenticatorException($"The OTP type {account.OtpType} is not supported");
			}
		}
	}
}
