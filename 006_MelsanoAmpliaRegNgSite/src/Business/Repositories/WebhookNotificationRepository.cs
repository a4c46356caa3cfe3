/*
 * Reads webhook notifications: a single notification by id, in nullable and required forms, and a
 * paged listing for one application. The required lookup wraps the nullable one and turns a null
 * into an ApiException with WebhookNotificationNotFound. The listing orders, counts and pages the
 * application's notifications, then maps each entity to a summary through the shared
 * ModelConverter.
 */
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.Webhooks;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.Spa.Api;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Entities;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Melsano.AmpliaRegNg.Site.Business.Repositories
{
    public class WebhookNotificationRepository
    {
        private readonly AppDbContext dbContext;
        private readonly ModelConverter mc;
        public WebhookNotificationRepository(AppDbContext dbContext, ModelConverter mc)
        {
            this.dbContext = dbContext;
            this.mc = mc;
        }

        public async Task<WebhookNotification?> SelectByIdAsync(Guid id)
        {
            var entity = await dbContext.WebhookNotifications
                .Include(wn => wn.Application)
                .Where(n => n.Id == id)
                .FirstOrDefaultAsync();

            return entity;
        }

        public async Task<WebhookNotification> SelectRequiredByIdAsync(Guid id)
        {
            var entity = await SelectByIdAsync(id)
                ?? throw new ApiException(ErrorCodes.WebhookNotificationNotFound, $"Webhook notification not found: {id}");
            
            return entity;
        }

        public async Task<PaginatedSearchResponse<WebhookNotificationSummary>> ListPaginatedAsync(Application app, PaginatedSearchParams searchParams)
        {
            var query = dbContext.WebhookNotifications
                .Where(wn => wn.ApplicationId == app.Id);

            // Ordering by emission date in the requested direction comes before Skip and Take, so
            // each page is a slice of that order.
            query = query.OrderBy(wn => wn.DateEmittedUtc, searchParams.Order);

            // The count covers all of the application's notifications, not just the page.
            int count = await query.CountAsync();

            // ToSummary runs in memory after the page has been loaded.
            var models = (await query
                .Skip(searchParams.Offset)
                .Take(searchParams.Limit)
                .ToListAsync()
                ).Select(mc.ToSummary);

            return new PaginatedSearchResponse<WebhookNotificationSummary>(models, count);
        }

    }
}
