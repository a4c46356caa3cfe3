using System;

namespace Melsano.CrossAuthenticator.Models
{
	/// <summary>
	/// Model used for retrieving the information of an OTP account, used when asking for the list of accounts
	/// until restriction.
	/// This model does not contains  the information about the secret, since it's useless retrieve it to
	/// the client.
	/// Otherwise the secret and the counter is required in HOTP algorithms to generate the password.
	/// </summary>
	public class AccountModel
	{
		#region Constructors and Destructors

		/// <summary>
		/// Internal, so other assemblies receive models from the library instead of building them.
		/// Period arrives as stored seconds converted to a TimeSpan. Counter is long here, while
		/// the QR parser reads an int.
		/// </summary>
		internal AccountModel()
		{
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Protected id of the account provided when added
		/// </summary>
		public Guid Id { get; set; }

		/// <summary>
		/// Issuer of the account provided when added
		/// </summary>
		public string Issuer { get; set; }

		/// <summary>
		/// User of the account provided when added
		/// </summary>
		public string User { get; set; }

		/// <summary>
		/// Number of digits used when generating the password
		/// </summary>
		public int Digits { get; set; }

		/// <summary>
		/// Only for TOTP algorithms.
		/// Period used when generating passwords used in TOTP algorithms
		/// </summary>
		public TimeSpan Period { get; set; }

		/// <summary>
		/// Only for HOTP algorithms.
		/// Counter used when generating passwords
		/// </summary>
		public long Counter { get; set; }

		/// <summary>
		/// Hash algorithm used when generating the HMAC
		/// </summary>
		public Algorithms Algorithm { get; set; }

		/// <summary>
		/// OTP algorithm used when generating the timeout password.
		/// </summary>
		public OtpTypes OtpType { get; set; }

		/// <summary>
		/// Type of account: OneTime or HeadOrTails
		/// </summary>
		public AccountTypes AccountType { get; set; }

		#endregion
	}
}
