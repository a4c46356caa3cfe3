/*
 * Produces TOTP codes for a stored account: CreateInternal loads the account's secret from the
 * database by its Guid, Base32-decodes it into the HMAC key and builds a PasscodeGenerator with
 * the account's digit count, while the TotpCounter steps by the account's period from the Unix
 * epoch. Both the code and the remaining time read the server-corrected OtpClock.
 */
using System;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Melsano.CrossAuthenticator.Database;
using Melsano.CrossAuthenticator.Models;
using OtpNet;

namespace Melsano.CrossAuthenticator.Otp
{
	public class TotpToken : OtpToken
	{
		readonly PasscodeGenerator passcodeGenerator;
		readonly TotpCounter counter;

		public override OtpTypes Type => OtpTypes.Totp;

		public override AccountModel Account { get; }

		internal static async Task<TotpToken> CreateInternal(AccountModel account)
		{
			string secret = await AccountsDatabase.Instance.GetSecretAsync((account.Id.ToString()));
			var key = Base32Encoding.ToBytes(secret);
			var generator = new PasscodeGenerator(Util.CreateHmac(account.Algorithm, key), account.Digits);

			return new TotpToken(account, generator);
		}

		internal TotpToken(AccountModel account, PasscodeGenerator passcodeGenerator)
		{
			Account = account;
			this.passcodeGenerator = passcodeGenerator;
			this.counter = new TotpCounter(account.Period);
		}

		public override async Task<string> GetNextCodeAsync()
		{
			return await GetNextCodeAsync(null);
		}

		public override async Task<string> GetNextCodeAsync(byte[] challenge)
		{
			long timeIndex = counter.GetValueAtTime(await OtpClock.GetNowAsync());

			return challenge == null ?
				passcodeGenerator.GenerateResponseCode(timeIndex) :
				passcodeGenerator.GenerateResponseCode(timeIndex, challenge);
		}

		public override async Task<TimeSpan> GetRemainingTimeAsync()
		{
			var now = await OtpClock.GetNowAsync();
			// The remaining time runs to the start of the next step, e.g. now at 100.4 s with 30 s
			// steps is index 3, the next step starts at 120 s, leaving 19.6 s.
			long nextIndex = counter.GetValueAtTime(now) + 1;
			var startTime = counter.GetValueStartTime(nextIndex);

			return startTime - now;
		}
	}
}
