/*
 * Extension methods that store and read per-request facts on a ClaimsPrincipal as string claims:
 * agent id, parent flag, lock flag and role grants per subscription. Setters add claims to the
 * principal's primary ClaimsIdentity. Getters search every identity and parse the values back,
 * returning null, false or an empty list when a claim is missing or malformed. Role grants use a
 * claim type built from the subscription access prefix plus the subscription specifier, with the
 * role's enum name as the value. SetRole/GetRoles and SetRootRole/GetRootRoles therefore only
 * match through getSubscriptionAccessClaim.
 */
using System.Security.Claims;
using System.Security.Cryptography.X509Certificates;
using Melsano.Spa.Api;
using Melsano.Spa.Engine.Classes;
using Melsano.Spa.Engine.Services;

namespace Melsano.Spa.Engine.Authentication;

public static class ClaimsPrincipalExtensions
{
    public static void SetAgentId(
        this ClaimsPrincipal user,
        Guid agentId)
    {
        getClaimsIdentity(user).AddClaim(new Claim(Claims.AgentId, agentId.ToString()));
    }

    public static void SetIsParent(
        this ClaimsPrincipal user,
        bool isParent)
    {
        getClaimsIdentity(user).AddClaim(new Claim(Claims.IsParent, isParent.ToString()));
    }

    public static Guid? GetAgentId(
        this ClaimsPrincipal user)
    {
        var claim = user.FindFirst(Claims.AgentId);
        // Only the first AgentId claim counts, and a value that is not a GUID yields null instead
        // of throwing.
        return claim != null && Guid.TryParse(claim.Value, out Guid claimValue) ? claimValue : null;
    }

    public static Guid? GetApplicationKeyId(
       this ClaimsPrincipal user)
    {
        var claim = user.FindFirst(Claims.ApplicationKeyId);
        return claim != null && Guid.TryParse(claim.Value, out Guid claimValue) ? claimValue : null;
    }

    public static bool IsParent(
        this ClaimsPrincipal user)
    {
        var claim = user.FindFirst(Claims.IsParent);
        // Reads the "True"/"False" text written by SetIsParent; bool.TryParse ignores case. A
        // missing or unparsable claim counts as false.
        return claim != null && bool.TryParse(claim.Value, out bool claimValue) && claimValue;
    }

    public static void SetRole<TRoles>(
        this ClaimsPrincipal user,
        Guid subscriptionId,
        TRoles role)
    {
        getClaimsIdentity(user).AddClaim(
            new Claim(
                getSubscriptionAccessClaim(new SubscriptionSpecifier(subscriptionId)),
                role.ToString()
                )
            );
    }

    public static void SetRootRole<TRootRoles>(
        this ClaimsPrincipal user,
        TRootRoles role)
    {
        getClaimsIdentity(user).AddClaim(new Claim(getSubscriptionAccessClaim(SubscriptionSpecifier.Root), role.ToString()));
    }

    public static List<TRoles> GetRoles<TRoles>(
        this ClaimsPrincipal user,
        Guid subscriptionId)
    {
        return getRoles<TRoles>(user.FindAll(getSubscriptionAccessClaim(new SubscriptionSpecifier(subscriptionId))));
    }

    public static List<TRootRoles> GetRootRoles<TRootRoles>(
        this ClaimsPrincipal user)
    {
        return getRoles<TRootRoles>(user.FindAll(getSubscriptionAccessClaim(SubscriptionSpecifier.Root)));
    }

    public static bool HasAccessToAnySubscription<TRoles, TRootRoles>(
        this ClaimsPrincipal user)
    {
        // Root grants share the same prefix, so this set holds both subscription and root claims.
        // Each enum parse below then keeps only the values it recognises.
        var claims = user.FindAll(c => c.Type.StartsWith(Claims.SubscriptionAccessPrefix));

        return getRoles<TRoles>(claims).Count() > 0 || getRoles<TRootRoles>(claims).Count() > 0;
	}

	public static void SetIsLocked(
		this ClaimsPrincipal user)
	{
		getClaimsIdentity(user).AddClaim(
			new Claim(
				Claims.IsLocked,
				$"{true}"
				)
			);
	}

	public static bool IsLocked(
		this ClaimsPrincipal user)
	{
		// The claim value must equal the "True" text that SetIsLocked writes.
		return user.HasClaim(Claims.IsLocked, $"{true}");
	}

	private static string getSubscriptionAccessClaim(SubscriptionSpecifier subscriptionSpecifier)
    {
        return $"{Claims.SubscriptionAccessPrefix}:{subscriptionSpecifier.Specifier}";
    }

    private static List<T> getRoles<T>(IEnumerable<Claim> claims)
    {
        var roles = new List<T>();

        foreach (var c in claims)
        {
            try
            {
                // Enum.Parse also accepts numeric text. A value naming no member throws and is
                // caught, so unknown roles drop out of the list.
                var parsedRole = (T)Enum.Parse(typeof(T), c.Value);
                roles.Add(parsedRole);
            }
            catch { }
        }

        return roles;
    }

    private static ClaimsIdentity getClaimsIdentity(ClaimsPrincipal principal)
    {
        // Setters need the primary identity to be a mutable ClaimsIdentity; any other identity
        // type throws.
        return (principal.Identity as ClaimsIdentity) ?? throw new Exception("Identity is not a ClaimsIdentity");
    }
}
