/*
 * Looks up a DocumentGeneration by id through the EF Core context. When no row matches, it throws
 * the error that ExceptionBuilder builds for DocumentGenerationNotFound, passing the missing id as
 * detail.
 */
using Iugu.Net;
using Melsano.Commons.EmailSender;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Api.DocumentTemplates;
using Melsano.Signer.Api.Pagination;
using Melsano.Signer.Site.Business.Util;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Melsano.Spa.Api;
using Melsano.Util;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using System;

namespace Melsano.Signer.Site.Business.Repositories
{
    public class DocumentGenerationRepository
    {
        private readonly AppDbContext dbContext;
        private readonly ExceptionBuilder exception;

        public DocumentGenerationRepository(
            AppDbContext dbContext,
            ExceptionBuilder exception)
        {
            this.dbContext = dbContext;
            this.exception = exception;
        }

        public async Task<DocumentGeneration> SelectByIdAsync(Guid id)
        {
            // FirstOrDefaultAsync yields null when nothing matches, and the null-coalescing throw
            // turns that into the error, so callers never receive null.
            var dg = await dbContext.DocumentGenerations
                .FirstOrDefaultAsync(dg => dg.Id == id) 
                ?? throw exception
                    .Api(ErrorCodes.DocumentGenerationNotFound, new
                    {
                        id = id,
                    });

            return dg;
        }
    }
}
