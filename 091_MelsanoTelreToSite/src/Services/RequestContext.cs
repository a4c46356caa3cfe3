/*
 * Gives each request access to the caller's principal, agent, subscription, Bio API session,
 * connection details and tags, read from the current HttpContext through IHttpContextAccessor.
 * Agent and subscription can be overridden, and an override wins over what the HttpContext
 * carries. The Bio API session is validated once, from a header or a custom state, and cached.
 * LoadBioApiSessionAttributesAsync then copies that session's subscription into the override and
 * attaches its agent to the HttpContext. The Ensure methods throw ApiException when the
 * subscription is missing or is the root one.
 */
using System.Collections.Specialized;
using System.Security.Claims;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Classes.Bio;
using Melsano.TelreTo.Site.Configuration;
using Melsano.TelreTo.Site.Entities;
using Melsano.Spa.Engine;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;

namespace Melsano.TelreTo.Site.Services;

public class RequestContext
{
    public RequestContext(
            IOptions<AppGeneralConfig> generalConfig,
            ILogger<RequestContext> logger,
            IHttpContextAccessor httpContextAccessor,
            SubscriptionCache subscriptionCache,
            ApiSessionProvider apiSessionProvider,
            AppDbContext dbContext)
    {
        this.logger = logger;
        _httpContextAccessor = httpContextAccessor;
        this.subscriptionCache = subscriptionCache;
        this.apiSessionProvider = apiSessionProvider;
        this.dbContext = dbContext;
        // The factory runs on the first read of Tags, not here, so it uses the HttpContext current
        // at that moment. A malformed header is logged and gives null, the same result as a
        // missing header or disabled tags.
        this.lazyTags = new Lazy<Dictionary<string, List<string>>?>(() =>
        {
            if (!generalConfig.Value.EnableRequestTags)
            {
                return null;
            }

            var header = _httpContextAccessor.HttpContext?.Request.Headers["X-Context-Tags"].FirstOrDefault();
            if (string.IsNullOrEmpty(header))
            {
                return null;
            }

            try
            {
                // Expects a JSON object that maps each tag name to a list of values, e.g.
                // {"env":["a","b"]}.
                return JsonConvert.DeserializeObject<Dictionary<string, List<string>>>(header);
            }
            catch (Exception ex)
            {
                logger.LogWarning(ex, "An error occurred while parsing request metadata tags header: '{RequestTags}'", header);
                return null;
            }
        });
    }

    private readonly ILogger<RequestContext> logger;
    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly SubscriptionCache subscriptionCache;
    private readonly ApiSessionProvider apiSessionProvider;
    private readonly AppDbContext dbContext;

    private Agent? explicitAgent;
    private SubscriptionSpecifier? explicitRequestSubscription;
    private BioApiSession? loadedBioApiSession;
    private readonly Lazy<Dictionary<string, List<string>>?> lazyTags;

    public ClaimsPrincipal? User => _httpContextAccessor.HttpContext?.User;

    /// <summary>
    /// A value set by OverrideRequestAgentAsync takes precedence over the agent stored on the
    /// HttpContext.
    /// </summary>
    public Agent? Agent => explicitAgent ?? _httpContextAccessor.HttpContext?.GetAgent<Agent>();

    public SubscriptionSpecifier? RequestSubscription => explicitRequestSubscription ?? _httpContextAccessor.HttpContext.GetRequestSubscription();

    public Guid? RequestSubscriptionDbId => RequestSubscription?.DbSubscriptionId;

    /// <summary>
    /// The null-forgiving access means this may only be read while a request is active.
    /// </summary>
    public string? BioApiSessionStateHeader => _httpContextAccessor.HttpContext!.Request.Headers["X-Bio-Api-Session-State"].FirstOrDefault();

    /// <summary>
    /// Validated on first access and then reused. It shares loadedBioApiSession with
    /// LoadBioApiSessionAttributesAsync, so whichever runs first decides which state string is
    /// used.
    /// </summary>
    public BioApiSession BioApiSession => loadedBioApiSession ??= apiSessionProvider.ValidateAndGetBioApiSession(BioApiSessionStateHeader);

    public string? RemoteIpAddress => _httpContextAccessor.HttpContext?.Connection?.RemoteIpAddress?.ToString();

    /// <summary>
    /// The client header is cropped to Constants.ProductVersionMaxLength before being returned.
    /// </summary>
    public string? ClientVersion => _httpContextAccessor.HttpContext?.Request.Headers["X-TelreTo-Client"].FirstOrDefault()?.Crop(Constants.ProductVersionMaxLength);

    public int? RemotePort => _httpContextAccessor.HttpContext?.Connection.RemotePort;

    /// <summary>
    /// A new case-insensitive collection is built on every read from the cached dictionary. It is
    /// null when tags are disabled, absent or unparseable.
    /// </summary>
    public NameValueCollection? Tags => lazyTags.Value?.ToCaseInsensitiveNameValueCollection();

    public void OverrideRequestSubscription(Guid subId) => OverrideRequestSubscription(new SubscriptionSpecifier(subId));

    public void OverrideRequestSubscription(SubscriptionSpecifier? value) => explicitRequestSubscription = value;

    public async Task OverrideRequestAgentAsync(Guid agentId)
    {
        // FirstAsync throws if no agent has this id, and the existing override is then left
        // unchanged.
        var currAgent = await dbContext.Agents.FirstAsync(a => a.Id == agentId);
        explicitAgent = currAgent;
    }

    public async Task LoadBioApiSessionAttributesAsync(string? customState = null)
    {
        // If a session was already loaded, for example through the BioApiSession property,
        // customState is ignored.
        loadedBioApiSession ??= apiSessionProvider.ValidateAndGetBioApiSession(customState ?? BioApiSessionStateHeader);
        OverrideRequestSubscription(BioApiSession.SubscriptionId);

        // The agent goes onto the HttpContext rather than into explicitAgent, so Agent returns it
        // only when no explicit override exists.
        if (loadedBioApiSession.AgentId != null)
        {
            // Load the agent entity from database
            var agent = await dbContext.Agents.FirstOrDefaultAsync(a => a.Id == loadedBioApiSession.AgentId.Value);
            if (agent != null)
            {
                _httpContextAccessor.HttpContext?.SetAgent(agent);
            }
            else
            {
                logger.LogWarning("Bio session has AgentId but Agent entity not found (possibly deleted). AgentId: {AgentId}, SessionId: {SessionId}",
                    loadedBioApiSession.AgentId, loadedBioApiSession.SessionId);
            }
        }
    }

    public void EnsureSubscriptionSpecified()
    {
        if (RequestSubscription == null)
        {
            throw new ApiException(ErrorCodesV2.MustSpecifySubscription, "You must specify a subscription");
        }
    }

    /// <summary>
    /// Returns false both when no subscription is set and when the root one is set.
    /// </summary>
    public bool HasNormalSubscriptionSpecified() => RequestSubscription is { IsRoot: false };

    public void EnsureNormalSubscriptionSpecified()
    {
        EnsureSubscriptionSpecified();
        if (RequestSubscription!.Value.IsRoot)
        {
            throw new ApiException(ErrorCodesV2.RootSubscriptionNotAllowed, "You cannot specify the root subscription");
        }
    }

    public async Task<Subscription> GetSubscriptionAsync()
    {
        EnsureNormalSubscriptionSpecified();
        // Only reached for a non-root subscription, so NormalSubscriptionId is used as the cache
        // key.
        return await subscriptionCache.GetAsync(RequestSubscription!.Value.NormalSubscriptionId);
    }
}
