/*
 * Entity recording one timestamp request with its digest algorithm name and value, UTC date,
 * success flag and requester. Create builds an unsaved record. InsertDirect saves one at once
 * through its own context.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Web;

using Melsano.Pki;

namespace Melsano.TelreTo.Site.Classes {
	public class TimestampRequest {

		[Key]
		public Guid Id { get; set; }
		/// <summary>
		/// Holds the algorithm name only, which must fit in 10 characters.
		/// </summary>
		[MaxLength(10)]
		public string DigestAlgorithmName { get; set; }
		public byte[] DigestValue { get; set; }
		public DateTime DateUtc { get; set; }
		public bool Success { get; set; }
		public virtual TimestampRequester Requester { get; set; }
		[Required]
		public Guid RequesterId { get; set; }

		[NotMapped]
		public DigestAlgorithm DigestAlgorithm {
			get {
				// A null name gives a null algorithm rather than a lookup.
				if (this.DigestAlgorithmName == null) { return null; }
				return DigestAlgorithm.GetInstanceByName(this.DigestAlgorithmName);
			}

			set {
				this.DigestAlgorithmName = value == null ? null : value.Name;
			}
		}

		[NotMapped]
		public DigestAlgorithmAndValue Digest {
			// Built fresh from the two stored columns on each read.
			get { return new DigestAlgorithmAndValue(this.DigestAlgorithm, this.DigestValue); }
			set {
				this.DigestAlgorithm = value.Algorithm;
				this.DigestValue = value.Value;
			}
		}

		[NotMapped]
		public DateTimeOffset Date {
			get { return new DateTimeOffset(DateUtc, TimeSpan.Zero); }
			set { DateUtc = value.UtcDateTime; }
		}

		public static TimestampRequest Create(TimestampRequester requester, DigestAlgorithmAndValue digest, bool successful) {
			return new TimestampRequest {
				Id = Guid.NewGuid(),
				RequesterId = requester.Id,
				DigestAlgorithm = digest.Algorithm,
				DigestValue = digest.Value,
				DateUtc = DateTime.UtcNow,
				Success = successful
			};
		}

		public static Guid InsertDirect(TimestampRequester requester, DigestAlgorithmAndValue digest, bool successful) {
			// Uses a separate context and saves at once, so the record persists whether or not the
			// caller's own context is saved.
			using (var dbContext = new ApplicationDbContext()) {
				var request = dbContext.TimestampRequests.Add(Create(requester, digest, successful));
				dbContext.SaveChanges();
				// The Id was assigned in Create, so it doesn't depend on the database.
				return request.Id;
			}
		}

	}
}
