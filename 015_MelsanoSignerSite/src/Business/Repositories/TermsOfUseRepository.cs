/*
 * Reads terms-of-use versions from the database, treats the row with the highest Id as the current
 * one, and converts it to an API model on request.
 */
using Melsano.Signer.Api.TermsOfUse;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Melsano.Spa.Api;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Melsano.Signer.Site.Business.Repositories
{
    public class TermsOfUseRepository
    {
        private readonly AppDbContext _dbContext;
        private readonly ModelConverter _mc;

        public TermsOfUseRepository(AppDbContext dbContext, ModelConverter mc)
        {
            _dbContext = dbContext;
            _mc = mc;
        }

        /// <summary>
        /// Recipera a ultima versão de termos e condições
        /// </summary>
        public async Task<TermsOfUseModel> GetCurrentTermsAsync()
        {
            var terms = await GetCurrentTermsVersionAsync() ;

            // With no stored versions this returns null rather than an error.
            if (terms == null) return null;

            return _mc.ToModel(terms, true);
        }

        /// <summary>
        /// Recipera a ultima versão de termos e condições
        /// </summary>
        public async Task<TermsOfUseVersion> GetCurrentTermsVersionAsync()
        {
            // The current version is picked by largest Id, not by date, so a newer version counts
            // as current only if its Id is larger.
            var terms = await _dbContext.TermsOfUseVersions
                .OrderByDescending(t => t.Id)
                .FirstOrDefaultAsync();

            return terms;
        }

        public async Task<TermsOfUseVersion> SelectVersionByIdAsync(int versionId)
        {
            // Returns null when no version has this id.
            var version = await _dbContext.TermsOfUseVersions
                .FirstOrDefaultAsync(t => t.Id == versionId);
            

            return version;
        }
    }
}
