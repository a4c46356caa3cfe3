/*
 * Loads notifications together with their order context and stages new order notifications in the
 * EF change tracker. SelectByIdAsync eager-loads the order with its holder, type and active video
 * conference, and throws when the id is unknown. CreateOrderNotification takes its id from the
 * comb provider and its creation date from the time provider and only adds the entity to the
 * context, so the caller must save the context for it to be stored.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Melsano.Abstractions;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services;
using Microsoft.EntityFrameworkCore;
using RT.Comb;

namespace Melsano.AmpliaRegNg.Site.Business.Repositories;

public class NotificationRepository
{
    private readonly AppDbContext dbContext;
    private readonly ICombProvider combProvider;
    private readonly ITimeProvider timeProvider;

    public NotificationRepository(AppDbContext dbContext, ICombProvider combProvider, ITimeProvider timeProvider)
    {
        this.dbContext = dbContext;
        this.combProvider = combProvider;
        this.timeProvider = timeProvider;
    }

    public async Task<Notification> SelectByIdAsync(Guid id)
    {
        // Include(n => n.Order) is repeated because each ThenInclude continues from the preceding
        // Include, so each of the order's three navigations needs its own chain.
        var notification = await dbContext.Notifications
            .Where(n => n.Id == id)
            .Include(n => n.Order)
            .ThenInclude(o => o.Holder)
            .Include(n => n.Order)
            .ThenInclude(o => o.Type)
            .Include(n => n.Order)
            .ThenInclude(o => o.ActiveVideoConference)
                .FirstOrDefaultAsync();

        return notification ?? throw new Exception($"Notification {id} not found");
    }

    /// <summary>
    /// Creates notification to register only (does not save to database)
    /// </summary>
    public Notification CreateOrderNotification(Order order, NotificationTypes type, Agent agent = null)
    {
        var notification = new Notification
        {
            Id = combProvider.Create(),
            CreationDate = timeProvider.Now,
            OrderId = order.Id,
            Type = type,
            AgentId = agent?.Id
        };
        
        // Add only starts tracking the entity; it is written when the context is saved.
        dbContext.Notifications.Add(notification);

        return notification;
    }
}
