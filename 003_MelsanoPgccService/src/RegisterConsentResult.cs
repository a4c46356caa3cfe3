/*
 * Result of registering a consent, holding the identifier the provider returned.
 */
using System;

namespace Melsano.PgccService
{
	public class RegisterConsentResult
	{
		public RegisterConsentResult(String id)
		{
			this.Id = id;
		}


		public String Id { get; set; }
	}
}
