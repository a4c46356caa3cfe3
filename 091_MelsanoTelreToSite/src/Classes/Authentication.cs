/*
 * Entity for one pending authentication process of a user. It holds a nonce, an optional
 * client-side signature and security context, policy options persisted as JSON, and a start time
 * from which expiry is computed. Insert builds a record and adds it to the context. Remove deletes
 * the record together with its client-side signature.
 */
using Microsoft.AspNet.Identity.Owin;

using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Web;

namespace Melsano.TelreTo.Site.Classes {
	public class Authentication {

		[Key]
		public Guid Id { get; set; }

		[Required]
        [Melsano.CommonEntityFramework.FixedLength(Crypto.BlockSize)]
		[Index]
		public byte[] Nonce { get; set; }

		[Required]
		public string UserId { get; set; }
		public virtual ApplicationUser User { get; set; }

		public Guid? ClientSideSignatureId { get; set; }
		public virtual ClientSideSignature ClientSideSignature { get; set; }

		public Guid? SecurityContextId { get; set; }
		public virtual SecurityContext SecurityContext { get; set; }

		[NotMapped]
		public PolicyOptions PolicyOptions { get; set; }

		/// <summary>
		/// This is the mapped column. The getter serializes PolicyOptions on each read, so later
		/// changes to that object are what get saved.
		/// </summary>
		public string PolicyOptionsJson {
			get {
				return this.PolicyOptions == null ? null : JsonConvert.SerializeObject(this.PolicyOptions);
			}
			set {
				this.PolicyOptions = value == null ? null : JsonConvert.DeserializeObject<PolicyOptions>(value);
			}
		}

		public DateTime StartDateUtc { get; set; }

		[NotMapped]
		public DateTimeOffset StartDate {
			// The stored value is treated as UTC and given a zero offset; the setter converts any
			// offset back to UTC.
			get { return new DateTimeOffset(StartDateUtc, TimeSpan.Zero); }
			set { StartDateUtc = value.UtcDateTime; }
		}

		/// <summary>
		/// Static, so changing it alters expiry for every Authentication, including records already
		/// loaded.
		/// </summary>
		public static TimeSpan TimeToComplete { get; set; } = TimeSpan.FromHours(1);

		[NotMapped]
		public bool IsExpired { get { return DateTimeOffset.Now > StartDate + TimeToComplete; } }

		public static Authentication Insert(ApplicationDbContext dbContext, ApplicationUser user) {
			var simpleSig = create(user);
			// Only adds to the context; the caller must call SaveChanges for the row to persist.
			dbContext.Authentications.Add(simpleSig);
			return simpleSig;
		}

		[Obsolete]
		public static Authentication Create(ApplicationUser user) {
			return create(user);
		}

		private static Authentication create(ApplicationUser user) {
			return new Authentication {
				Id = Guid.NewGuid(),
				User = user,
				StartDate = DateTimeOffset.Now
			};
		}

		public static void Remove(ApplicationDbContext dbContext, Authentication authProcess) {
			// The client-side signature is kept from the record before removal so it can be
			// deleted as well when present.
			var sideSig = authProcess.ClientSideSignature;

			dbContext.Authentications.Remove(authProcess);
			if (sideSig != null) {
				dbContext.ClientSideSignatures.Remove(sideSig);
			}
		}

	}
}
