/*
 * Reads and writes event records through the EF Core context. It parses event type names, searches
 * a subscription's events by detail text, lists documents concluded in a period, and filters
 * events by date range with an optional subscription, type and document-name term. It also lists
 * the events of a document or entity and bulk-inserts deletion events with raw SQL. Event types
 * are stored as codes from EnumEncoding.GetCode, so every type filter compares TypeCode with an
 * encoded value. Every read calls IgnoreQueryFilters and AsNoTracking, and every date window is
 * half-open: the start is included and the end is excluded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Melsano.Commons.EmailSender;
using Melsano.PdfService.Api;
using ErrorCodes = Melsano.Signer.Api.ErrorCodes;
using Melsano.Signer.Api;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Entities;
using Melsano.Spa.Api;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Classes;
using System.Threading;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Services;

namespace Melsano.Signer.Site.Business.Repositories;

public partial class EventRepository
{
	private readonly ModelConverter modelConverter;
	private readonly IOptions<TotalsConfig> totalsConfig;
	private readonly IStringLocalizer<BusinessService> businessServiceLocalizer;
	private readonly AppDbContext dbContext;
	private readonly ExceptionBuilder exception;

	public EventRepository( AppDbContext dbContext, ModelConverter modelConverter, IOptions<TotalsConfig> totalsConfig,
		IStringLocalizer<BusinessService> businessServiceLocalizer, ExceptionBuilder exception )
	{
		this.dbContext = dbContext;
		this.modelConverter = modelConverter;
		this.totalsConfig = totalsConfig;
		this.businessServiceLocalizer = businessServiceLocalizer;
		this.exception = exception;
	}

	/// <summary>
	/// A null or empty name returns null, which callers can pass on as "no type filter".
	/// Enum.TryParse also accepts numeric text such as "999", which yields a value with no named
	/// member, so IsDefined is needed to reject it with InvalidEventType.
	/// </summary>
	public EventTypes? ParseOperation( string? operation )
	{
		if ( string.IsNullOrEmpty( operation ) )
			return null;

		if ( !Enum.TryParse<EventTypes>( operation, out var parsed ) || !Enum.IsDefined( typeof( EventTypes ), parsed ) )
			throw exception.Api( ErrorCodes.InvalidEventType, new { EventType = operation } );

		return parsed;
	}

	/// <summary>
	/// Only Q is read from the parameters. The response holds every matching event, ordered by Id,
	/// and its Count is the number of rows loaded.
	/// </summary>
	public async Task<PaginatedSearchResponse<EventModel>> SelectByDocumentNameAsync( PaginatedSearchParams parameters,
		Guid? subscriptionId, EventTypes? operation = null )
	{
		// Details and the term are both lowercased, so the search ignores case.
		var term = parameters.Q?.ToLower();
		var events = dbContext.Events
			.IgnoreQueryFilters()
			.AsNoTracking()
			.Where( e => e.SubscriptionId == subscriptionId && e.Details.ToLower().Contains( term ) );

		// Without an operation, events of all types that match the subscription and the term are
		// returned.
		if ( operation.HasValue )
		{
			var operationCode = EnumEncoding.GetCode( operation.Value );
			events = events.Where( e => e.TypeCode == operationCode );
		}

		// The user agent is worked out inside the query. A blank agent name falls back to the
		// localized PersonalAccount format filled with the subscription owner's name.
		var agentInfo = await events.OrderBy( e => e.Id ).Select( e => new
		{
			Event = e,
			UserAgent = !string.IsNullOrEmpty( e.Agent.Name )
				? e.Agent.Name
				: string.Format( businessServiceLocalizer[ "PersonalAccount" ], e.Subscription.Owner.Name )
		} ).ToListAsync();

		return new PaginatedSearchResponse<EventModel>(
			agentInfo.Select( i => modelConverter.ToModelEvent( i.Event, i.UserAgent ) ), agentInfo.Count );
	}

	/// <summary>
	/// The documents concluded in the period (their DocumentConcluded events), with the conclusion date.
	/// </summary>
	public async Task<List<ConcludedDocumentEventDto>> SelectByConclusionDateAsync( DateTime startDateUtc,
		DateTime endDateUtc )
	{
		// Only DocumentConcluded events in the window count, and each one is joined to the
		// document whose Id equals the event's EntityId.
		var concludedCode = EnumEncoding.GetCode( EventTypes.DocumentConcluded );

		var rows = await dbContext.Events
			.IgnoreQueryFilters()
			.AsNoTracking()
			.Where( ev => ev.DateUtc >= startDateUtc && ev.DateUtc < endDateUtc && ev.TypeCode == concludedCode )
			.Join( dbContext.Documents.IgnoreQueryFilters(), ev => ev.EntityId, d => d.Id, ( ev, d ) => new { ev.DateUtc, Doc = new ConcludedDocumentEventDto
			{
				Id = d.Id,
				Name = d.Name,
				StatusCode = d.StatusCode,
				CreationDateUtc = d.CreationDateUtc,
				UpdateDateUtc = d.UpdateDateUtc,
				CreatedById = d.CreatedById,
				CreatedByName = d.CreatedBy.Name,
				CreatedByUser = d.CreatedBy as User,
				Organization = d.Subscription,
				MimeType = d.MimeType,
				IsDeleted = d.IsDeleted,
				IsEnvelope = d.IsEnvelope,
			} } )
			.ToListAsync();

		// The event's DateUtc becomes the conclusion date with a zero offset. A document with two
		// DocumentConcluded events in the window yields two rows, each carrying its own date.
		rows.ForEach( r => r.Doc.ConclusionDate = new DateTimeOffset( r.DateUtc, TimeSpan.Zero ) );
		return rows.Select( r => r.Doc ).ToList();
	}

	/// <summary>
	/// With no search term, events are filtered by date alone. With a term, only events tied to a
	/// document whose name contains it are kept.
	/// </summary>
	public async Task<IEnumerable<EventDto>> SelectEventsWithFiltersAsync( DateTime startDateUtc, DateTime endDateUtc,
		string? searchTerm = null, Guid? subscriptionId = null, EventTypes? operation = null )
	{
		var query = dbContext.Events.AsQueryable();

		if ( subscriptionId.HasValue )
			query = query.Where( e => e.SubscriptionId == subscriptionId.Value );

		if ( operation.HasValue )
		{
			// A caller can pass an integer cast to EventTypes, so the value is checked again
			// before it is encoded.
			if ( !Enum.IsDefined( typeof( EventTypes ), operation.Value ) )
				throw exception.Api( ErrorCodes.InvalidEventType, new { EventType = operation.Value } );

			var operationCode = EnumEncoding.GetCode( operation.Value );
			query = query.Where( e => e.TypeCode == operationCode );
		}

		return string.IsNullOrEmpty( searchTerm )
			? await searchEventsByDateRangeAsync( query, startDateUtc, endDateUtc )
			: await searchEventsByTermAndDateRangeAsync( query, searchTerm, startDateUtc, endDateUtc );
	}

	/// <summary>
	/// The inner join on EntityId drops every event whose EntityId is not a document Id, even when
	/// its date fits the window.
	/// </summary>
	private async Task<IEnumerable<EventDto>> searchEventsByTermAndDateRangeAsync(
		IQueryable<Event<Subscription, Agent, SubscriptionAccess, EventTypes, EntityTypes, Roles, RootRoles>> query,
		string searchTerm, DateTime startDateUtc, DateTime endDateUtc )
	{
		return await query
			.Join( dbContext.Documents, ev => ev.EntityId, doc => doc.Id, ( ev, doc ) => new { ev, doc } )
			.Where( j => j.ev.DateUtc >= startDateUtc &&
						j.ev.DateUtc < endDateUtc &&
						j.doc.Name.Contains( searchTerm ) )
			.Select( j => new EventDto
			{
				Id = j.ev.Id,
				AgentId = j.ev.AgentId,
				AgentName = j.ev.Agent.Name,
				AgentSocialName = ( ( User ) j.ev.Agent ).SocialName,
				EntityId = j.ev.EntityId,
				EntityType = j.ev.EntityType,
				SubscriptionId = j.ev.SubscriptionId,
				SubscriptionName = !string.IsNullOrEmpty( j.ev.Subscription.Alias )
					? j.ev.Subscription.Alias
					: j.ev.Subscription.Name ?? string.Format( businessServiceLocalizer[ "PersonalAccount" ],
						j.ev.Subscription.Owner.Name ),
				Details = j.ev.Details,
				Date = j.ev.Date,
				Type = j.ev.Type
			} )
			.IgnoreQueryFilters()
			.AsNoTracking()
			.ToListAsync();
	}

	/// <summary>
	/// This builds the same EventDto projection as the term search, but without the document join,
	/// so events of any entity type are kept.
	/// </summary>
	private async Task<IEnumerable<EventDto>> searchEventsByDateRangeAsync(
		IQueryable<Event<Subscription, Agent, SubscriptionAccess, EventTypes, EntityTypes, Roles, RootRoles>> query,
		DateTime startDateUtc, DateTime endDateUtc )
	{
		return await query
			.Where( ev => ev.DateUtc >= startDateUtc && ev.DateUtc < endDateUtc )
			.Select( ev => new EventDto
			{
				Id = ev.Id,
				AgentId = ev.AgentId,
				AgentName = ev.Agent.Name,
				AgentSocialName = ( ( User ) ev.Agent ).SocialName,
				EntityId = ev.EntityId,
				EntityType = ev.EntityType,
				SubscriptionId = ev.SubscriptionId,
				SubscriptionName = !string.IsNullOrEmpty( ev.Subscription.Alias )
					? ev.Subscription.Alias
					: ev.Subscription.Name ?? string.Format( businessServiceLocalizer[ "PersonalAccount" ], ev.Subscription.Owner.Name ),
				Details = ev.Details,
				Date = ev.Date,
				Type = ev.Type
			} )
			.IgnoreQueryFilters()
			.AsNoTracking()
			.ToListAsync();
	}


	/// <summary>
	/// The raw SQL adds one BulkDeleteConcluded event per document of the subscription that has
	/// IsDeleted set and an UpdateDateUtc exactly equal to deletedAtUtc. The deletions must
	/// therefore be stamped with that same value beforehand, or no rows are inserted. The
	/// interpolated values are sent as parameters, and the statement runs at once, outside
	/// SaveChanges.
	/// </summary>
	public async Task InsertDocumentDeletedEventsAsync( Guid subscriptionId, Guid agentId, DateTime deletedAtUtc,
		string details, CancellationToken cancellationToken = default )
	{
		var eventType = EnumEncoding.GetCode( EventTypes.BulkDeleteConcluded );
		var entityType = EnumEncoding.GetCode( EntityTypes.Document );

		await dbContext.Database.ExecuteSqlInterpolatedAsync( $@"
				INSERT INTO Events (SubscriptionId, AgentId, DateUtc, TypeCode, EntityTypeCode, EntityId, Details)
				SELECT {subscriptionId}, {agentId}, {deletedAtUtc}, {eventType}, {entityType}, Id, {details}
				FROM Documents
				WHERE SubscriptionId = {subscriptionId} AND IsDeleted = 1 AND UpdateDateUtc = {deletedAtUtc}",
			cancellationToken );
	}

	public async Task<List<DocumentEventDto>> SelectByDocumentAsync( Guid documentId, int? eventId = null )
	{
		// The document's events with their agents; the event's user agent is the agent's name, or
		// the personal account of the organization's owner.
		var events = await GetQueryByDocument( documentId, eventId )
			.Include( e => e.Subscription ).ThenInclude( s => s.Owner )
			.IgnoreQueryFilters()
			.AsNoTracking()
			.ToListAsync();
		// The agent and owner are read with null-conditional access, so a missing agent or
		// subscription falls back to the PersonalAccount text instead of throwing.
		return events.ConvertAll( ev => new DocumentEventDto( ev,
			!string.IsNullOrEmpty( ev.Agent?.Name ) ? ev.Agent.Name
				: string.Format( businessServiceLocalizer[ "PersonalAccount" ], ev.Subscription?.Owner?.Name ) ) );
	}

	/// <summary>
	/// An empty types collection gives an empty code list, which matches no event, so the result is
	/// an empty list.
	/// </summary>
	public async Task<List<EventDto>> SelectByEntityAsync( EntityTypes entityType, Guid entityId,
		IReadOnlyCollection<EventTypes> types )
	{
		var entityTypeCode = EnumEncoding.GetCode( entityType );
		var typeCodes = types.Select( t => EnumEncoding.GetCode( t ) ).ToList();

		var results = await dbContext.Events
			.IgnoreQueryFilters()
			.AsNoTracking()
			.Where( ev => ev.EntityTypeCode == entityTypeCode &&
						  ev.EntityId == entityId &&
						  typeCodes.Contains( ev.TypeCode ) )
			.OrderBy( e => e.DateUtc )
			.ThenBy( e => e.Id )
			.Select( e => new
			{
				e.Id,
				e.DateUtc,
				e.TypeCode,
				e.Details,
				AgentName = e.Agent.Name
			} )
			.ToListAsync();

		// The type code is turned back into an enum value in memory after the query has run.
		// EntityType and EntityId come from the arguments because every row matched them.
		return results.Select( e => new EventDto
		{
			Id = e.Id,
			Date = new DateTimeOffset( e.DateUtc, TimeSpan.Zero ),
			Type = EnumEncoding.GetValue<EventTypes>( e.TypeCode ),
			Details = e.Details,
			AgentName = e.AgentName,
			EntityType = entityType,
			EntityId = entityId
		} ).ToList();
	}
}
