/*
 * Helpers that convert stored account rows to AccountModel, build the HMAC for a hash algorithm,
 * map algorithm names to the enum, and run a task without the caller awaiting it.
 */
using System;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Account = Melsano.CrossAuthenticator.Database.Account;
using AccountModel = Melsano.CrossAuthenticator.Models.AccountModel;
using BaseDigitAlgorithm = Melsano.CrossAuthenticator.Models.Algorithms;

namespace Melsano.CrossAuthenticator
{
	internal static class Util
	{
		#region Internal Methods

		internal static AccountModel ToModel(this Account account)
		{
			// Stored integers are cast straight to the enums, the Guid string is parsed, and the
			// period in seconds becomes a TimeSpan, e.g. 30 becomes 00:00:30.
			return new AccountModel
			{
				AccountType = (Models.AccountTypes)account.AccountType,
				Algorithm = (Models.Algorithms)account.Algorithm,
				Counter = account.Counter,
				Digits = account.Digits,
				Id = new Guid(account.Guid),
				Issuer = account.Issuer,
				OtpType = (Models.OtpTypes)account.OtpType,
				Period = TimeSpan.FromSeconds(account.Period),
				User = account.User
			};
		}

		internal static HMAC CreateHmac(BaseDigitAlgorithm algorithm, byte[] key)
		{
			switch (algorithm)
			{
				case BaseDigitAlgorithm.Sha1:
					return new HMACSHA1(key);
				case BaseDigitAlgorithm.Sha256:
					return new HMACSHA256(key);
				case BaseDigitAlgorithm.Sha512:
					return new HMACSHA512(key);
				default:
					throw new CrossAuthenticatorException($"HMAC Algorithm not supported: {algorithm}");
			}
		}

		internal static Models.Algorithms ResolveAlgorithm(string algorithm)
		{
			// Normalises the name before matching enum names case-insensitively, e.g. "SHA-256"
			// becomes "sha256" and matches Sha256; a name with no match throws
			// CrossAuthenticatorException.
			algorithm = algorithm.ToLower().Trim().Replace(" ", string.Empty).Replace("-", string.Empty);

			var names = Enum.GetNames(typeof(Melsano.CrossAuthenticator.Models.Algorithms));
			foreach (var name in names)
			{
				if (name.Equals(algorithm, StringComparison.OrdinalIgnoreCase))
					return (Melsano.CrossAuthenticator.Models.Algorithms)Enum.Parse(typeof(Melsano.CrossAuthenticator.Models.Algorithms), name);
			}

			throw new CrossAuthenticatorException("Unknown or not supported algorithm: " + algorithm);
		}

		/// <summary>
		/// Awaits the task inside an async void method; an exception is caught only when
		/// onException is given, and otherwise escapes this method.
		/// </summary>
		internal static async void SafeFireAndForget(this Task task,
				  bool returnToCallingContext,
				  Action<Exception> onException = null)
		{
			try { await task.ConfigureAwait(returnToCallingContext); }

			// if the provided action is not null, catch and
			// pass the thrown exception
			catch (Exception ex) when (onException != null)
			{ onException?.Invoke(ex); }
		}


		#endregion
	}
}
