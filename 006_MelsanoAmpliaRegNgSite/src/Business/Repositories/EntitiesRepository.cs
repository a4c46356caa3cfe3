/*
 * Extends the engine's entity repository with COMB-based id creation, audit event recording, event
 * lookup and property-level change detection. AddEvent builds an event and optional EventData from
 * the current HTTP request and adds them to the context without saving. The IEntity overload of
 * AddEvent can take its change list from GetEntityChanges. That list compares the change tracker's
 * current and original values, so it must be taken before the context saves and resets the
 * originals. Event reads filter by the encoded entity type code and the entity id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using Melsano.Abstractions;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.Authorization;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.Spa.Api;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Entities;
using RT.Comb;
using Event = Melsano.Spa.Engine.Entities.Event<Melsano.AmpliaRegNg.Site.Entities.Subscription, Melsano.AmpliaRegNg.Site.Entities.Agent, Melsano.AmpliaRegNg.Site.Entities.SubscriptionAccess, Melsano.AmpliaRegNg.Api.EventTypes, Melsano.AmpliaRegNg.Api.EntityTypes, Melsano.AmpliaRegNg.Api.Roles, Melsano.AmpliaRegNg.Api.RootRoles>;

namespace Melsano.AmpliaRegNg.Site.Business.Repositories;

/// <summary>
/// Implementação da camada de repositório.
/// </summary>
public class EntitiesRepository : EngineEntitiesRepository<AppDbContext,
    Subscription, Agent, User, Application, SubscriptionAccess, ApplicationKey,
    AuthorizationData, RootAuthorizationData,
    EventTypes, EntityTypes, Roles, RootRoles>, IEntitiesRepository{

    private readonly IHttpContextAccessor httpContextAccessor;
    private readonly ITimeProvider timeProvider;
    private readonly ICombProvider combProvider;
    /// <summary>
    /// Explicit interface member that exposes the base repository's Context through
    /// IEntitiesRepository.
    /// </summary>
    IAppDbContext IEntitiesRepository.Context => this.Context;

    public EntitiesRepository(
        AppDbContext dbContext,
        IOptions<ParentConfig> parentConfig,
        IHttpContextAccessor httpContextAccessor,
        ITimeProvider timeProvider,
        ICombProvider combProvider) : base(dbContext, parentConfig){

        this.httpContextAccessor = httpContextAccessor;
        this.timeProvider = timeProvider;
        this.combProvider = combProvider;
    }

    /// <summary>
    /// Ids come from the injected COMB provider rather than Guid.NewGuid.
    /// </summary>
    public Guid CreateId(){
        return combProvider.Create();
    }

    public (Event agentEvent, EventData eventData) AddEvent(
        Agent agent, EventTypes type, EntityTypes entityType, Guid entityId, SubscriptionSpecifier subscription,
        string? details = null, EventData? data = null, IEnumerable<EntityChange>? changes = null){

        // details and changes are mutually exclusive. A change list is encoded into details using
        // the 1024 limit passed to Util.EncodeEntityChanges.
        if(changes != null){
            if(!string.IsNullOrEmpty(details)) throw new ArgumentException("Cannot specify both details and changes");
            details = Util.EncodeEntityChanges(changes, 1024);
        }

        // HttpContext is null outside a request, for example in background work. In that case ip
        // and port stay null and no user agent or device is read.
        var httpContext = httpContextAccessor.HttpContext;
        var ip = httpContext?.Connection.RemoteIpAddress?.ToString();
        var port = httpContext?.Connection.RemotePort;
        
        var agentEvent = Event.Create(agent, type, entityType, entityId, subscription, details, remoteIPAddress: ip, remotePort: port);
        // Overrides whatever date Event.Create set, so event times follow the injectable time
        // provider.
        agentEvent.Date = timeProvider.Now;
        AddEntity(agentEvent);

        // Captured before data is replaced below, so EventData passed in by the caller is always
        // added even if it stays empty.
        var recordData = data != null;

        data ??= new EventData();
        data.Event = agentEvent;

        if(httpContext != null){

            // Only the first User-Agent value is kept, cropped to 500 characters.
            if(httpContext.Request.Headers.TryGetValue("User-Agent", out var userAgents))
                data.UserAgent = userAgents.FirstOrDefault()?.Crop(500);

            if(httpContext.User.IsUsingAuthorizedDevice(out var deviceId, out var tokenId)) data.DeviceId = deviceId;
        }

        // A freshly created EventData is only added when it holds a user agent or device id.
        // Otherwise it is returned to the caller but never added to the context.
        if(recordData || !string.IsNullOrEmpty(data.UserAgent) || data.DeviceId != null){
            AddEntity(data);
        }

        return (agentEvent, data);
    }

    public (Event agentEvent, EventData eventData) AddEvent(Agent agent, EventTypes type, IEntity entity, string? details = null,
        EventData? data = null, bool logChanges = false){

        return this.AddEvent(agent, type, entity.EntityType, entity.Id, entity.SubscriptionSpecifier, details, data,
            logChanges ? GetEntityChanges(entity) : null);
    }

    public Task<List<Event>> GetEntityEventsAsync(IEntity entity)
        => getEntityEventsAsync(entity.EntityType, entity.Id);

    /// <summary>
    /// Loads the Event and Device along with the data. Returns null when the event has no EventData
    /// row.
    /// </summary>
    public async Task<EventData?> GetEventDataAsync(int eventId){

        var eventData = await this.DbContext.EventData.Include(ed => ed.Event)
                                  .Include(ed => ed.Device)
                                  .FirstOrDefaultAsync(e => e.EventId == eventId);

        return eventData;
    }

    /// <summary>
    /// The stored column holds the encoded code rather than the enum, so entityType is converted
    /// with EnumEncoding before filtering.
    /// </summary>
    private async Task<List<Event>> getEntityEventsAsync(EntityTypes entityType, Guid id){
        var entityTypeCode = EnumEncoding.GetCode(entityType);
        return await this.Events.Where(e => e.EntityTypeCode == entityTypeCode && e.EntityId == id).ToListAsync();
    }
    public IEnumerable<EntityChange> GetEntityChanges(object entity){

        var changes = new List<EntityChange>();

        var entityEntry = this.DbContext.Entry(entity);

        // Properties where both values are null are skipped. Others are compared with
        // object.Equals, so boxed values compare by value: an original of 3 and a current of 3
        // give no change, while null and 3 give one.
        foreach(var prop in entityEntry.CurrentValues.Properties){
            var currentValue = entityEntry.CurrentValues[prop.Name];
            var originalValue = entityEntry.OriginalValues[prop.Name];
            if(currentValue != null || originalValue != null){
                if(currentValue == null || originalValue == null || !currentValue.Equals(originalValue)){
                    changes.Add(new EntityChange(prop.Name, serializeProperty(prop, originalValue), serializeProperty(prop, currentValue)));
                }
            }
        }

        // remove properties not interesting
        return changes.Where((c) => c.PropertyName != "UpdateDateUtc");
    }

    /// <summary>
    /// Null stays null. An int RoleFlags value is expanded into its Roles names joined by ", ".
    /// Every other value uses ToString.
    /// </summary>
    private string? serializeProperty(Microsoft.EntityFrameworkCore.Metadata.IProperty property, object? value){
        if(value == null) return null;
        if(property.Name == "RoleFlags" && value is int){
            var flags = (int)value;
            return String.Join(", ", EnumFlags.ToList<Roles>(flags));
        } else {
            return value.ToString();
        }
    }
}
