/*
 * Provider result of a hash request; Id and Hash are set at construction, and ExpiresAt may be set
 * afterwards.
 */
using System;

namespace Melsano.PgccService
{
	public class GetHashResult
	{
		public GetHashResult(string id, string hash)
		{
			Id = id;
			Hash = hash;
		}

		public string Id { get; set; }

		public string Hash { get; set; }

		public DateTimeOffset? ExpiresAt { get; set; }
	}
}
