using System;
using SQLite;

namespace Melsano.CrossAuthenticator.Database
{
	/// <summary>
	/// SQLite row for one account. Enum fields are stored as ints and cast back in ToModel, so
	/// renumbering an enum changes the meaning of stored rows. The secret lives here but is not
	/// copied into AccountModel.
	/// </summary>
	internal class Account
	{
		/// <summary>
		/// Internal row key. Lookup and delete use the Guid string, which is indexed but not marked
		/// unique.
		/// </summary>
		[PrimaryKey, AutoIncrement]
		public int Id { get; set; }

		/// <summary>
		/// Protected identification of every account to allow the server communicate with it
		/// </summary>
		[Indexed]
		public string Guid { get; set; }

		/// <summary>
		/// User of the controlled service, used to differentiate the accounts when generating the One-Time passwords.
		/// </summary>
		public string User { get; set; }

		/// <summary>
		/// Apply the organization of the service, which can be discarded if it's redundant in the Label.
		/// </summary>
		public string Issuer { get; set; }

		/// <summary>
		/// Deciphered secret provided by the service to get a shared way to create One-Time passwords. 
		/// </summary>
		public string Secret { get; set; }

		/// <summary>
		/// Number of digits of the One-time password. Defaults to 6.
		/// </summary>
		public int Digits { get; set; }

		/// <summary>
		/// Only HTOP algorithm. The number to add when calculating the timeout code.
		/// </summary>
		public long Counter { get; set; }

		/// <summary>
		/// Only TOTP algorithm. The number of seconds between generating each One-Time password. Defaults to 30 seconds.
		/// </summary>
		public int Period { get; set; }

		/// <summary>
		/// Hash algorithm used in the HMAC (Hash-based Message Authentication Code):
		/// https://en.wikipedia.org/wiki/HMAC
		/// As default HmacSha1 must be used, but HmacSha256 or HmacSha512 can be provided.
		/// </summary>
		public int Algorithm { get; set; }

		/// <summary>
		/// Generation algorithm to use when generating One-time passwords.
		/// It defaults to TOTP (Check the URI specification at:
		/// https://github.com/google/google-authenticator/wiki/Key-Uri-Format)
		/// </summary>
		public int OtpType { get; set; }

		/// <summary>
		/// Type of account completely unrelated to what is controlled by the One-Time password, but 
		/// as convenience for the server, since it also can decide to generate a rand number
		/// without even calculating an HMAC, so it can be handled differently.
		/// </summary>
		public int AccountType { get; set; }
	}
}
