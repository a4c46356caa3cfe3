/*
 * Registers a new application user from an API request, using an injected user manager and
 * database context.
 */
using Melsano.TelreTo.Api.User;
using Melsano.TelreTo.Site.Controllers;
using Melsano.TelreTo.Site.Classes;
using Microsoft.AspNet.Identity;
using System;
using System.Security.Claims;
using System.Threading.Tasks;

namespace Melsano.TelreTo.Site.BL
{
    public class ApplicationUserBL
    {
        public ApplicationDbContext DbContext
        {
            get;
            private set;
        }

        public ApplicationUserManager UserManager
        {
            get;
            private set;
        }

        public ApplicationUserBL(
                ApplicationUserManager userManager,
                ApplicationDbContext dbContext)
        {
            this.UserManager = userManager;
            this.DbContext = dbContext;
        }

        /// <summary>
        /// Returns the created user, or null if Identity rejects it; the IdentityResult errors are
        /// discarded.
        /// </summary>
        public async Task<ApplicationUser> Create(UserPostRequest request)
        {
            var user = new ApplicationUser()
            {
                UserName = request.Username
            };

            // Settings are initialized against the shared context before creation, so they are
            // saved together with the user.
            user.InitializeSettings(DbContext);

            IdentityResult createResult;
            // A null or empty password creates an account with no password rather than failing
            // validation.
            if (string.IsNullOrEmpty(request.Password))
            {
                createResult = await UserManager.CreateAsync(user);
            }
            else
            {
                createResult = await UserManager.CreateAsync(user, request.Password);
            }

            if (!createResult.Succeeded)
            {
                return null;
            }

            return user;
        }
    }
}
