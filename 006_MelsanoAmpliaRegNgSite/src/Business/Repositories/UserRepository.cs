/*
 * Looks up users either by identifier, returning null when absent, or by id, throwing an
 * ApiException with UserNotFound when absent.
 */
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Threading.Tasks;
using Melsano.Spa.Engine;

namespace Melsano.AmpliaRegNg.Site.Business.Repositories
{
    public class UserRepository
    {
        private readonly AppDbContext dbContext;

        public UserRepository(AppDbContext dbContext)
        {
            this.dbContext = dbContext;
        }

        public async Task<User?> SelectByIdentifierAsync(string identifier)
        {
            // The input is normalized with DbNormalize so it compares against the stored
            // NormalizedIdentifier form.
            identifier = identifier.DbNormalize();

            return await dbContext.Users.Where(u => u.NormalizedIdentifier == identifier).FirstOrDefaultAsync();
        }

        public async Task<User> SelectByIdAsync(Guid id)
        {
            var user = await dbContext.Users.Where(u => u.Id == id).FirstOrDefaultAsync();
            // Unlike the identifier lookup, a missing id is treated as an error and surfaced to
            // callers as UserNotFound.
            if (user == null)
            {
                throw new ApiException(ErrorCodes.UserNotFound, $"User not found: {id}");
            }

            return user;
        }

    }
}
