/*
 * Reads the audit events that belong to one user from the database context. One method loads all
 * of them at once. The other builds a filterable query, where each optional filter adds another
 * Where clause, and nothing runs until the caller enumerates the result.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Event;
using Melsano.TelreTo.Site.Classes;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

namespace Melsano.TelreTo.Site.BL
{
    public class EventBL
    {
        public ApplicationDbContext DbContext
        {
            get; private set;
        }

        public EventBL(ApplicationDbContext dbContext)
        {
            DbContext = dbContext;
        }

        public async Task<List<Event>> EventsByUserAsync(string userId)
        {
            var events = await DbContext.Events
                .Where(e => e.UserId == userId)
                .ToListAsync();
            return events;
        }

        /// <summary>
        /// The filters argument must not be null, since it is dereferenced without a check.
        /// </summary>
        public IQueryable<Event> MakeQuery(string userId, EventsRequest filters)
        {
            var query = DbContext.Events
                .Where(e => e.UserId == userId);

            if (filters.StartDate != null)
            {
                // Offsets are normalized to UTC before comparing with DateUtc; 10:00 at +02:00
                // compares as 08:00.
                var utcStart = filters.StartDate.Value.UtcDateTime;
                query = query
                    .Where(e => e.DateUtc >= utcStart);
            }

            if (filters.EndDate != null)
            {
                var utcEnd = filters.EndDate.Value.UtcDateTime;
                query = query
                    .Where(e => e.DateUtc < utcEnd);
            }

            // A null or empty operation list applies no operation filter, rather than matching
            // nothing.
            if (filters.Operations?.Any() == true)
            {
                // Enum values are mapped to their stored codes and materialized, so the Contains
                // call can be translated into an SQL IN list.
                var operationCodes = filters.Operations
                    .Select(t => EnumEncoding.GetCode(t))
                    .ToList();
                query = query
                    .Where(e => operationCodes.Contains(e.OperationCode));
            }

            if (filters.Success != null)
            {
                query = query
                    .Where(e => e.Success == filters.Success);
            }

            return query;
        }
    }
}
