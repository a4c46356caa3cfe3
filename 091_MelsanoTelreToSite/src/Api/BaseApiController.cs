using System;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web.Http;
using Melsano.TelreTo.Site.Classes;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.Owin;
using Microsoft.Owin;
using Melsano.TelreTo.Site.Models;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.AspNet.Identity.EntityFramework;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.AuditEvent;
using Melsano.TelreTo.Api.PadesSignature;
using Melsano.TelreTo.Api.XmlSignature;
using Melsano.TelreTo.Api.SignatureValidation;
using Melsano.TelreTo.Api.Authentication;
using Melsano.TelreTo.Api.SignatureStarter;
using Melsano.BStamper.Api;
using Melsano.TelreTo.Api.File;
using Melsano.TelreTo.Api.CertificateSelector;
using Melsano.TelreTo.Api.Log;
using Melsano.TelreTo.Api.TimestampAuthority;
using Melsano.TelreTo.Api.Dtos;

namespace Melsano.TelreTo.Site.Api
{
	public class BaseApiController: ApiController
	{
		/// <summary>
		/// Kept alive for one hour.
		/// </summary>
		protected readonly static TimeSpan SignatureKeepAlive = TimeSpan.FromHours(1);

		private const string ClientLibHeaderName = "X-TelreTo-Client";
		/// <summary>
		/// Splits the header at the last whitespace run. "Lib Name 1.2.3" gives id "Lib Name" and
		/// version "1.2.3". A value with no whitespace does not match.
		/// </summary>
		private static readonly Regex clientLibRegex = new Regex("^(?<id>.*?)\\s+(?<version>\\S+)$", RegexOptions.Compiled);
		private const string ClientLibHeaderPattern = "^(?<id>.*?)\\s+(?<version>\\S+)$";

	    private ApplicationUserManager _userManager;
	    /// <summary>
	    /// Resolved lazily from the OWIN context and cached for the life of this controller
	    /// instance.
	    /// </summary>
	    protected ApplicationUserManager UserManager => _userManager ?? (_userManager = Request.GetOwinContext().GetUserManager<ApplicationUserManager>());


		private ApplicationDbContext _owinDbContext;
		protected ApplicationDbContext OwinDbContext => _owinDbContext ?? (_owinDbContext = Request.GetOwinContext().Get<ApplicationDbContext>());
		

		private AppRequestContext _appRequestContext;
		/// <summary>
		/// Captures UserId and the client header on first use. Later changes to the request are not
		/// seen.
		/// </summary>
		protected AppRequestContext AppRequestContext => _appRequestContext ?? (_appRequestContext = new AppRequestContext(OwinDbContext, UserManager, UserId, ClientLibHeader));

		
	    protected string UserId => User.Identity.GetUserId();

        protected async Task<ApplicationUser> GetApplicationUserAsync()
	    {
	        var user = await UserManager.FindByIdAsync(UserId);
	        if (user == null) throw new Exception("User not found: " + UserId);
            // The token is set only on this in-memory object for this request.
            user.CurrentAccessToken = GetRequesterAccessToken();
	        return user;
        }

	    protected async Task<ApplicationUser> GetApplicationUserAsync(ApplicationDbContext dbContext)
	    {
	        // This overload looks the user up through the given context, so the entity is tracked
	        // there rather than by UserManager.
	        var user = await dbContext.Users.FirstOrDefaultAsync(u => u.Id == UserId);
	        if (user == null) throw new Exception("User not found: " + UserId);
	        user.CurrentAccessToken = GetRequesterAccessToken();
	        return user;
	    }

		/// <summary>
		/// Null when the bearer parameter is blank. Authorization must be present, otherwise
		/// reading it throws.
		/// </summary>
		protected string GetRequesterAccessToken() => string.IsNullOrWhiteSpace(Request.Headers.Authorization.Parameter) ? null : Request.Headers.Authorization.Parameter;

		
		protected async Task<Stream> GetFileStream(FileModel file) => await Util.GetFileStreamAsync(file, OwinDbContext);


		protected ClientLibHeaderInformation ClientLibHeader
		{
			get
			{
                if (Request.Headers != null && Request.Headers.TryGetValues(ClientLibHeaderName, out var values)) {
                    // Only the first header value is parsed. If there are no values, the empty
                    // string fails the match and null is returned.
                    var match = clientLibRegex.Match(values.FirstOrDefault() ?? "");
                    if (match.Success) {
                        return new ClientLibHeaderInformation {
                            Name = match.Groups["id"].Value,
                            Version = match.Groups["version"].Value,
                        };
                    }
                }
			    return null;
			}
		}
        
        /// <summary>
        /// The "IsAdmin" claim must equal exactly "True".
        /// </summary>
        protected bool IsAdmin => User != null && User.Identity != null && (User.Identity as ClaimsIdentity).Claims.Any(c =>
        {
            return c.Type=="IsAdmin" && c.Value==Boolean.TrueString;
        });

        /// <summary>
        /// Builds p =&gt; p.SortField at runtime and calls Queryable.OrderBy or OrderByDescending
        /// on it. Expression.Property throws ArgumentException if T has no property of that name,
        /// which Paginate turns into the invalid sort field error.
        /// </summary>
        private IQueryable<T> orderByField<T>(IQueryable<T> q, PaginatedRequest request)
        {
            var sortAsc = request.SortDirection.Equals(SortDirection.ASC);
            var parameter = Expression.Parameter(typeof(T), "p");
            var property = Expression.Property(parameter, request.SortField);
            var sortExpression = Expression.Lambda(property, parameter);
            var sortMethodName = sortAsc ? "OrderBy" : "OrderByDescending";
            var typeArguments = new Type[] { q.ElementType, sortExpression.Body.Type };
            var exp = Expression.Call(typeof(Queryable), sortMethodName, typeArguments, q.Expression, sortExpression);
            return q.Provider.CreateQuery<T>(exp);
        }

        /// <summary>
        /// Paginate a query according to the given request and convert the entities into DTOs
        /// </summary>
        /// <typeparam name="Q">Type of the entity of the query</typeparam>
        /// <typeparam name="T">Type of the DTO</typeparam>
        /// <param name="request">The paginated request</param>
        /// <param name="query">The query to be paginated</param>
        /// <param name="converter">A function that converts from Q to T</param>
        /// <returns>A paginated list of the query</returns>
	    protected async Task<PaginatedList<T>> Paginate<Q, T>(PaginatedRequest request, IQueryable<Q> query, Converter<Q, T> converter)
        {
            var totalCount = await query.CountAsync();
            int pageSize = 10;
            int firstIndex = 0;

            if (request != null)
            {
                // Page size is clamped to 200. A null, zero or negative size keeps the default of
                // 10.
                if (request.PageSize != null && request.PageSize > 0) pageSize = Math.Min(200, (int)request.PageSize);
                // PageIndex is 1-based, so page 3 with size 20 starts at index 40. Values of 1 or
                // less start at 0.
                if (request.PageIndex != null && request.PageIndex > 0) firstIndex = (int)(request.PageIndex - 1) * pageSize;
            }

            // if the required index exceeds the number of entities, fallback to the first page
            if (firstIndex >= totalCount) firstIndex = 0;

            try
            {
                if (!string.IsNullOrEmpty(request?.SortField)) query = orderByField(query, request);

                // Skip/Take run in the database, and EF requires an ordered query for Skip. A
                // missing sort field throws NotSupportedException here, when the query runs; a
                // sort field that names no property throws ArgumentException when the sort is built.
                var list = await query.Skip(firstIndex).Take(pageSize).ToListAsync();
                return new PaginatedList<T>
                {
                    Entities = list.ConvertAll(converter),
                    FirstIndex = firstIndex + 1,
                    TotalCount = totalCount
                };
            }
            catch (Exception ex) when (ex is NotSupportedException || ex is ArgumentException)
            {
                throw new TelreToException(ErrorCodes.InvalidSortField, "Invalid sort field. The sort field provided could not be found in the query", ex);
            }
        }

        public string IssueDownloadLink(string blobToken, TimeSpan keepAlivePeriod) => Util.IssueDownloadLink(blobToken, keepAlivePeriod);
    }
}
