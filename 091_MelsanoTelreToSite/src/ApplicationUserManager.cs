using Melsano.TelreTo.Site;
using Melsano.TelreTo.Site.Classes;

using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;
using Microsoft.AspNet.Identity.Owin;

namespace Melsano.TelreTo.Site {
	// Configure the application user manager used in this application. UserManager is defined in ASP.NET Identity and is used by the application.
	public class ApplicationUserManager : UserManager<ApplicationUser> {
		public ApplicationUserManager(IUserStore<ApplicationUser> store) : base(store) { }

		public static ApplicationUserManager Create(IdentityFactoryOptions<ApplicationUserManager> options, Microsoft.Owin.IOwinContext context) {
			// The store uses the ApplicationDbContext kept in the OWIN context, so it shares that
			// context's change tracking.
			var manager = new ApplicationUserManager(new UserStore<ApplicationUser>(context.Get<ApplicationDbContext>()));
			// Configure validation logic for usernames
			manager.UserValidator = new UserValidator<ApplicationUser>(manager) {
				AllowOnlyAlphanumericUserNames = false,
				RequireUniqueEmail = false
			};

			// Configure validation logic for passwords
			manager.PasswordValidator = new PasswordValidator {
				RequiredLength = 6,
				RequireNonLetterOrDigit = true,
				RequireDigit = true,
				RequireLowercase = true,
				RequireUppercase = true,
			};

			var provider = options.DataProtectionProvider;
			// With no data protection provider, no token provider is set and UserManager cannot
			// generate tokens.
			if (provider != null) {
				manager.UserTokenProvider = new DataProtectorTokenProvider<ApplicationUser>(provider.Create("ASP.NET Identity"));
			}
			return manager;
		}
	}
}
