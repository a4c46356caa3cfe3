/*
 * Extends the ASP.NET Identity user entity with a token reset count, navigation collections,
 * transaction and blocking flags, region and time preferences, and a customer id. Unmapped
 * properties work out admin status from the user's claims and password presence from the stored
 * hash.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;

using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;

using Melsano.TelreTo.Site.Classes;
using System.Web;

namespace Melsano.TelreTo.Site {
	public class ApplicationUser : IdentityUser {

		[Required]
		[DefaultValue(0)]
		public int TokenResetCount { get; set; }

		public virtual ICollection<Event> Events { get; set; }

		public virtual ICollection<SecurityContext> SecurityContexts { get; set; }

		public virtual ICollection<IntermediateCA> IntermediateCAs { get; set; }

		public bool StoreTransactionDetails { get; set; }

		public bool IsBlocked { get; set; }

		public virtual ICollection<ApiTransaction> Transactions { get; set; }

		public RegionAndTime RegionAndTime { get; set; }

		[MaxLength(100)]
		public string CustomerId { get; set; }

		[NotMapped]
		public bool IsAdmin {
			get {
				// Claim values are strings, so the value must equal true.ToString(), which is
				// "True"; "true" or "1" will not grant admin.
				return this.Claims.Any(c => c.ClaimType == "IsAdmin" && c.ClaimValue == true.ToString());
			}
		}

		[NotMapped]
		public bool HasPassword {
			get { return this.PasswordHash != null; }
		}

		[NotMapped]
		public bool CanDelete {
			get { return false; }
		}

		[NotMapped]
		public string CurrentAccessToken { get; set; }

		public ApplicationUser() {
			// New users store transaction details unless this is changed before saving.
			this.StoreTransactionDetails = true;
		}

		public void InitializeSettings(ApplicationDbContext context) {
			// The constructor leaves RegionAndTime null. This fills it from the context's defaults
			// for new users, so call it before saving a new user.
			this.RegionAndTime = context.GetRegionAndTimePreferencesForNewUsers();
		}

		public async Task<ClaimsIdentity> GenerateUserIdentityAsync(UserManager<ApplicationUser> manager, string authenticationType) {
			var userIdentity = await manager.CreateIdentityAsync(this, authenticationType);
			return userIdentity;
		}
	}
}
