using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Melsano.CrossAuthenticator.Database;
using Melsano.CrossAuthenticator.Models;
using Melsano.CrossAuthenticator.QRCode;

namespace Melsano.CrossAuthenticator
{
	/// <summary>
	/// Service for managing the accounts database
	/// </summary>
	public static class AccountService
	{
		#region Private properties

		/// <summary>
		/// Reads AccountsDatabase.Instance on every access; no reference to it is kept in this
		/// class.
		/// </summary>
		private static AccountsDatabase database
		{
			get { return AccountsDatabase.Instance; }
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Creates and adds an instance into the database of an OTP account using the information parsed from an URI that was
		/// usually obtained from a QR code extracted.
		/// The URI follows the specifications defined at the Android core library called "Google Authenticator":
		/// https://github.com/google/google-authenticator/wiki/Key-Uri-Format
		/// Password lengths and period values are not validated for supported values. Any problem will be thrown
		/// when trying to generate the password using an instance of this data got from the database.
		/// </summary>
		/// <param name="otpQRCode">Information of the account parsed from the format specified in the Android core library Google Authenticator.
		/// https://github.com/google/google-authenticator/wiki/Key-Uri-Format</param>
		public static async Task AddAccountAsync(OtpQRCode otpQRCode)
		{
			// Missing QR values fall back to SHA1, counter 0, 6 digits and a 30-second period.
			// Only Totp and Hotp map to OneTimePass; any other type is stored as HeadOrTailsPass.
			// An unknown algorithm name throws inside the initializer, before anything is written.
			await database.InsertOrUpdateAsync(new Database.Account
			{
				AccountType = otpQRCode.Type == OtpTypes.Totp || otpQRCode.Type == OtpTypes.Hotp ? (int)AccountTypes.OneTimePass : (int)AccountTypes.HeadOrTailsPass,
				Algorithm = (int)Util.ResolveAlgorithm(otpQRCode.Algorithm ?? "SHA1"),
				OtpType = (int)otpQRCode.Type,
				Counter = otpQRCode.Counter ?? 0,
				Digits = otpQRCode.Digits ?? 6,
				Period = otpQRCode.Period ?? 30,
				Issuer = otpQRCode.Issuer,
				Secret = otpQRCode.Secret,
				User = otpQRCode.User
			});
		}
		/// <summary>
		/// Gets a specific account stored in database
		/// </summary>
		/// <returns>The account with the format in an 'AccountModel' model</returns>
		public static async Task<AccountModel> GetAccountAsync(Guid accountId)
		{
			// Accounts are keyed by the string form of their Guid, not by the integer row Id.
			Database.Account account = await database.GetAccountAsync(accountId.ToString());
			return Util.ToModel(account);
		}

		/// <summary>
		/// Gets all the accounts stored in database
		/// </summary>
		/// <returns>The list of accounts with the format in an 'AccountModel' model</returns>
		public static async Task<List<AccountModel>> GetAccountsAsync()
		{
			List<Database.Account> account = await database.GetAccountsAsync();
			// Each row goes through ToModel, which does not copy the secret, so the returned
			// models never carry it.
			return account.ConvertAll(a => Util.ToModel(a));
		}

		/// <summary>
		/// Removes an specific account account from the database.
		/// The identification is the Guid generated when the account was added.
		/// </summary>
		/// <param name="accountId">Guid used as identification of an account</param>
		public static async Task RemoveAccountAsync(Guid accountId)
		{
			// Deletes by the Guid string. The row's integer Id is not used.
			await database.DeleteAsync(accountId.ToString());
		}

		#endregion
	}
}
