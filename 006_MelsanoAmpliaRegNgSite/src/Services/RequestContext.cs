/*
 * Resolves, for the current HTTP request, who is calling, which subscription and authority the
 * call targets, its time zone and some client headers. Each value is read through
 * IHttpContextAccessor when asked, so the only state kept per instance is the two Lazy time zones.
 * The Ensure methods throw ApiException with distinct error codes when a request names no
 * subscription, names the root one, or names the wrong kind. Most getters run these guards first,
 * so code after them can rely on a non-root subscription. Subscriptions come from
 * SubscriptionCache, or from EntitiesRepository with eager includes when related authorities must
 * be loaded.
 */
using Microsoft.AspNetCore.Http;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.Spa.Api;
using Melsano.Spa.Engine;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Melsano.AmpliaRegNg.Site.Services
{
    public class RequestContext
    {
        private readonly IHttpContextAccessor httpContextAccessor;
        private readonly SubscriptionCache subscriptionCache;
        private readonly EntitiesRepository entitiesRepository;
        /// <summary>
        /// Computed at most once per instance, and Lazy also caches a null result, so a missing or
        /// unrecognised header is not parsed again.
        /// </summary>
        private readonly Lazy<TimeZoneInfo> requestTimeZone;
        private readonly Lazy<TimeZoneInfo> defaultTimeZone;

        /// <summary>
        /// The request's time zone is read from its X-Time-Zone header once, when first asked; the
        /// default is the site's (General:DefaultTimeZone).
        /// </summary>
        public RequestContext(IHttpContextAccessor httpContextAccessor, SubscriptionCache subscriptionCache, EntitiesRepository entitiesRepository,
            Microsoft.Extensions.Options.IOptions<Melsano.Spa.Engine.Configuration.GeneralConfig> generalConfig)
        {
            this.httpContextAccessor = httpContextAccessor;
            this.subscriptionCache = subscriptionCache;
            this.entitiesRepository = entitiesRepository;
            this.requestTimeZone = new Lazy<TimeZoneInfo>(getRequestTimeZone);
            this.defaultTimeZone = new Lazy<TimeZoneInfo>(() => generalConfig.Value.GetDefaultTimeZoneInfo());
        }

        /// <summary>
        /// The null-conditional makes this null when there is no current HttpContext.
        /// </summary>
        public Agent Agent => this.httpContextAccessor.HttpContext?.GetAgent<Agent>();
        /// <summary>
        /// A nullable struct: null means the request named no subscription, which the Ensure
        /// methods below turn into an ApiException.
        /// </summary>
        public SubscriptionSpecifier? RequestSubscription => this.httpContextAccessor.HttpContext.GetRequestSubscription();

        public TimeZoneInfo TimeZone => this.requestTimeZone.Value;
        /// <summary>
        /// The configured default is used only when the X-Time-Zone header was missing, empty or
        /// not recognised, because TimeZone is null in those cases.
        /// </summary>
        public TimeZoneInfo TimeZoneOrDefault => this.TimeZone ?? this.defaultTimeZone.Value;

        public void EnsureSubscriptionSpecified()
        {
            if (this.RequestSubscription == null)
                throw new ApiException(ErrorCodes.PolicyPrevents, "You must specify a subscription");
        }

        public void EnsureNormalSubscriptionSpecified()
        {
            this.EnsureSubscriptionSpecified();

            // Reading .Value cannot fail here, since the previous call has already thrown when no
            // subscription was given; a root subscription fails with PolicyValidation, not the
            // PolicyPrevents of a missing one.
            if(this.RequestSubscription.Value.IsRoot)
                throw new ApiException(ErrorCodes.PolicyValidation, "You cannot specify the root subscription");
        }

        public async Task<Subscription> GetSubscriptionAsync()
        {
            this.EnsureNormalSubscriptionSpecified();

            return await this.subscriptionCache.GetAsync(this.RequestSubscription.Value.NormalSubscriptionId);
        }

        /// <summary>
        /// The type check guards the downcast, so other agent types get an ApiException with
        /// UserRequired instead of an InvalidCastException.
        /// </summary>
        public User GetUserAgent()
        {
            if (this.Agent.Type != AgentTypes.User)
                throw new ApiException(ErrorCodes.UserRequired, "This operation can only be performed by users");
            return (User)this.Agent;
        }

        public async Task EnsureRegistrationAuthoritySpecifiedAsync()
        {
            // Only the validation is wanted, so the returned authority is discarded; the missing,
            // root and non-RA cases still throw.
            await this.GetRegistrationAuthorityFromRequestAsync();
        }

        public async Task<RegistrationAuthority> GetRegistrationAuthorityFromRequestAsync()
        {
            this.EnsureNormalSubscriptionSpecified();

            var specifier = this.RequestSubscription.Value;

            // If a rEgistration authority's subscription was specified, simply returns it
            var subscription = await this.subscriptionCache.GetAsync(specifier.NormalSubscriptionId);
            // Any other subscription type, such as a service place or a CA, falls through to
            // RaRequired.
            if (subscription is RegistrationAuthority ra)
                return ra;

            throw new ApiException(ErrorCodes.RaRequired, "You must specify a registration authority");
        }


        public async Task EnsureCertificationAuthoritySpecifiedAsync()
        {
            this.EnsureNormalSubscriptionSpecified();

            var specifier = this.RequestSubscription.Value;

            // If a CA's subscription was specified, simply returns
            var subscription = await this.subscriptionCache.GetAsync(specifier.NormalSubscriptionId);
            // Only a CA subscription passes; an RA or service place subscription throws
            // CaRequired.
            if (subscription is CertificationAuthority ce)
                return;

            throw new ApiException(ErrorCodes.CaRequired, "You must specify a certification authority");
        }

        /// <summary>
        /// Returns null when no subscription was given, without the root check. Otherwise it walks
        /// up the hierarchy: a service place resolves through its RA to the CA, an RA resolves to
        /// its CA, and a CA resolves to itself.
        /// </summary>
        public async Task<CertificationAuthority> GetCertificationAuthorityFromRequestIfExistsAsync()
        {
            if (!this.RequestSubscription.HasValue)
                return null;

            // Queries the database instead of the cache so that the Include and ThenInclude chain
            // loads the navigations the switch follows; the casts select navigations of derived
            // types, and a missing row throws InvalidOperationException.
            var subscription = await this.entitiesRepository.Subscriptions
                .Where(s => s.Id == this.RequestSubscription.Value.NormalSubscriptionId)
                .Include(s => ((ServicePlace)s).RegistrationAuthority)
                .ThenInclude(ra => ra.CertificationAuthority)
                .Include(s => ((RegistrationAuthority)s).CertificationAuthority)
                .FirstOrDefaultAsync(s => s.Id == this.RequestSubscription.Value.NormalSubscriptionId)
                ?? throw new InvalidOperationException();

            return subscription switch
            {
                ServicePlace sp => sp.RegistrationAuthority.CertificationAuthority,
                RegistrationAuthority ra => ra.CertificationAuthority,
                CertificationAuthority ce => ce,
                _ => throw new InvalidOperationException()
            };
        }

        public async Task<CertificationAuthority> GetCertificationAuthorityFromRequestAsync()
        {
            this.EnsureNormalSubscriptionSpecified();
            // Because the guard above throws when no subscription is given, the null return for a
            // missing subscription does not occur on this path.
            return await this.GetCertificationAuthorityFromRequestIfExistsAsync();
        }

        public async Task<Authority> GetAuthorityFromRequestAsync() {
            this.EnsureNormalSubscriptionSpecified();
            // Only a service place's RA is included, because the result goes at most one level up:
            // a service place yields its RA, while an RA or a CA yields itself.
            var subscription = await this.entitiesRepository.Subscriptions
                .Where(s => s.Id == this.RequestSubscription.Value.NormalSubscriptionId)
                .Include(s => ((ServicePlace)s).RegistrationAuthority)
                .FirstOrDefaultAsync(s => s.Id == this.RequestSubscription.Value.NormalSubscriptionId)
                ?? throw new InvalidOperationException();

            return subscription switch
            {
                ServicePlace sp => sp.RegistrationAuthority,
                RegistrationAuthority ra => ra,
                CertificationAuthority ca => ca,
                _ => throw new InvalidOperationException()
            };
        }

        public string GetRequiredUserAgentHeader()
        {
            var userAgent = this.GetUserAgentHeader();
            // An empty value counts as missing, so both an absent and a blank header raise
            // UserAgentHeaderRequired.
            if (string.IsNullOrEmpty(userAgent))
                throw new ApiException(ErrorCodes.UserAgentHeaderRequired, "User Agent header is required");
            return userAgent;
        }

        public string GetUserAgentHeader()
        {
            if(!this.httpContextAccessor.HttpContext.Request.Headers.TryGetValue("User-Agent", out var userAgentHeaderValues))
                return null;

            // When the header has several values, only the first is used.
            return userAgentHeaderValues.FirstOrDefault();
        }

        private TimeZoneInfo getRequestTimeZone()
        {
            var requestTimeZoneId = this.httpContextAccessor.HttpContext.Request.Headers.TryGetValue("X-Time-Zone", out var timeZoneValues)
                ? timeZoneValues.FirstOrDefault()
                : null;

            // TZConvert accepts both IANA and Windows time zone ids; an unknown id returns null
            // here instead of throwing.
            if (!string.IsNullOrEmpty(requestTimeZoneId) && TimeZoneConverter.TZConvert.TryGetTimeZoneInfo(requestTimeZoneId, out var timeZone))
                return timeZone;

            return null;
        }

        public string GetIpAddress()
        {
            var context = httpContextAccessor.HttpContext;
            // Null when there is no HttpContext or the connection reports no remote address.
            return context?.Connection.RemoteIpAddress?.ToString();
        }
    }
}
