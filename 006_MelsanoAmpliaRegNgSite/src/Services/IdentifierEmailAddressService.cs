/*
 * Records which identifier owns an email address in the IdentifierEmailAddresses set of
 * AppDbContext. GetAsync finds a row by normalized address, Create adds a row to the context
 * without saving it, and GetEmailMatchesAsync reports whether a primary or alternative address is
 * already held by a different identifier.
 */
using System.Linq;
using System.Threading.Tasks;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.Abstractions;
using Microsoft.EntityFrameworkCore;
using RT.Comb;

namespace Melsano.AmpliaRegNg.Site.Services {
    public class IdentifierEmailAddressService {
        private AppDbContext dbContext;
        private ICombProvider combProvider;
        private ITimeProvider timeProvider;

        public IdentifierEmailAddressService(
            AppDbContext dbContext,
            ICombProvider combProvider,
            ITimeProvider timeProvider
        ) {
            this.dbContext = dbContext;
            this.combProvider = combProvider;
            this.timeProvider = timeProvider;
        }

        /// <summary>
        /// The argument goes through DbNormalizeEmail before comparison, so a stored address
        /// matches only if it is in that normalized form; null is returned when no row matches.
        /// </summary>
        public async Task<IdentifierEmailAddress> GetAsync(string emailAddress) {
            var iea = await dbContext.IdentifierEmailAddresses
                .Where(iea => iea.EmailAddress == emailAddress.DbNormalizeEmail())
                .FirstOrDefaultAsync();
            return iea;
        }

        /// <summary>
        /// The row is only tracked and is written when the caller saves the context; the address is
        /// stored exactly as passed.
        /// </summary>
        public IdentifierEmailAddress Create(string identifier, string emailAddress) {
            var iea = new IdentifierEmailAddress {
                Id = combProvider.Create(),
                CreationDate = timeProvider.Now,
                Identifier = identifier,
                EmailAddress = emailAddress,
            };
            dbContext.IdentifierEmailAddresses.Add(iea);
            return iea;
        }

        public async Task<(bool EmailInUse, bool AlternEmailInUse)> GetEmailMatchesAsync(
            string normalizedEmailAddress,
            string normalizedAlternativeEmailAddress,
            string identifier
        ) {
            // A null address short-circuits to false without a query, and rows owned by the same
            // identifier are excluded, so an identifier reusing its own address is not reported.
            bool emailAddressInUse = (normalizedEmailAddress != null) && await dbContext.IdentifierEmailAddresses
                .AnyAsync(iea => iea.Identifier != identifier && iea.EmailAddress == normalizedEmailAddress);

            bool alternEmailInUse = (normalizedAlternativeEmailAddress != null) && await dbContext.IdentifierEmailAddresses
                .AnyAsync(iea => iea.Identifier != identifier && iea.EmailAddress == normalizedAlternativeEmailAddress);

            return (emailAddressInUse, alternEmailInUse);
        }
    }
}
