/*
 * Records and queries authorization facts as claims on a principal's ClaimsIdentity. Set methods
 * add a claim and the matching Is or Get methods look up the first claim of that type, so if a
 * type is added twice, the earlier value wins. Every method except GetOrderId requires Identity to
 * be a ClaimsIdentity and throws otherwise.
 */
using System;
using System.Linq;
using System.Security.Claims;

namespace Melsano.AmpliaRegNg.Site
{
    public static class AppClaimsPrincipalExtensions
    {
        public const string AuthorizedDeviceClaim = "AuthorizedDevice";
        public const string AuthorizedBiometricsClaim = "AuthorizedBiometricsClaim";
        public const string AuthorizedCertificateClaim = "AuthorizedCertificateClaim";
        public const string CertificationAuthorityConfirmationClaim = "CertificationAuthorityConfirmationClaim";
        public const string FraudPreventionClaim = "FraudPreventionClaim";
        public const string CertThumbClaim = "cert_thumb";

        static ClaimsIdentity getClaimsIdentity(ClaimsPrincipal principal)
        {
            // Throws a plain Exception when the principal's primary identity is missing or is
            // another identity type.
            return principal.Identity as ClaimsIdentity ?? throw new Exception("Identity is not a ClaimsIdentity");
        }


        public static void SetAuthorizedDevice(this ClaimsPrincipal user, Guid deviceId, Guid raId)
        {
            // Stores both ids in one claim value, joined by a colon.
            getClaimsIdentity(user).AddClaim(new Claim(AuthorizedDeviceClaim, formatAuthorizedDeviceClaim(deviceId, raId)));
        }
        public static void SetAuthorizedBiometricsClaim(this ClaimsPrincipal user, Guid registrationAgentId)
        {
            getClaimsIdentity(user).AddClaim(new Claim(AuthorizedBiometricsClaim, registrationAgentId.ToString()));
        }
        public static void SetAuthorizedCertificateClaim(this ClaimsPrincipal user, Guid registrationAgentId)
        {
            getClaimsIdentity(user).AddClaim(new Claim(AuthorizedCertificateClaim, registrationAgentId.ToString()));
        }
        public static void SetCertificationAuthorityConfirmationClaim(this ClaimsPrincipal user, Guid certificationAuthorityId)
        {
            getClaimsIdentity(user).AddClaim(new Claim(CertificationAuthorityConfirmationClaim, certificationAuthorityId.ToString()));
        }

        public static void SetFraudPreventionClaim(this ClaimsPrincipal user)
        {
            // The stored value is "True", which GetFraudPreventionClaim parses back.
            getClaimsIdentity(user).AddClaim(new Claim(FraudPreventionClaim, true.ToString()));
        }

        /// <summary>
        /// Returns false and sets both ids to Guid.Empty when no device claim exists; a malformed
        /// value throws from Guid.Parse.
        /// </summary>
        public static bool IsUsingAuthorizedDevice(this ClaimsPrincipal user, out Guid deviceId, out Guid raId)
        {
            var claim = getClaimsIdentity(user).FindFirst(AuthorizedDeviceClaim);
            if (claim != null)
            {
                (deviceId, raId) = parseAuthorizedDeviceClaim(claim.Value);
                return true;
            }

            raId = deviceId = default;
            return false;
        }

        /// <summary>
        /// Only checks whether the claim exists; the stored agent id is not compared.
        /// </summary>
        public static bool IsBiometricsAuthorized(this ClaimsPrincipal user)
        {
            var claim = getClaimsIdentity(user).FindFirst(AuthorizedBiometricsClaim);
            return claim != null;
        }
        public static bool IsCertificateAuthorized(this ClaimsPrincipal user)
        {
            var claim = getClaimsIdentity(user).FindFirst(AuthorizedCertificateClaim);
            return claim != null;
        }

        public static Guid? GetCertificationAuthorityConfirmationClaim(this ClaimsPrincipal user)
        {
            var claim = getClaimsIdentity(user).FindFirst(CertificationAuthorityConfirmationClaim);
            if (claim == null)
                return null;
            // A present but malformed value throws, unlike GetOrderId, which returns null.
            return Guid.Parse(claim.Value);
        }

        public static bool GetFraudPreventionClaim(this ClaimsPrincipal user)
        {
            var claim = getClaimsIdentity(user).FindFirst(FraudPreventionClaim);
            if (claim == null)
                return false;
            return bool.Parse(claim.Value);
        }

        static string formatAuthorizedDeviceClaim(Guid deviceId, Guid raId)
        {
            return $"{deviceId}:{raId}";
        }
        /// <summary>
        /// The default Guid format has no colons, so splitting "deviceId:raId" yields exactly the
        /// two ids.
        /// </summary>
        static (Guid DeviceId, Guid RaId) parseAuthorizedDeviceClaim(string claim)
        {
            var parts = claim.Split(':');
            var deviceId = Guid.Parse(parts[0]);
            var raId = Guid.Parse(parts[1]);
            return (deviceId, raId);
        }


        public static Guid? GetOrderId(this ClaimsPrincipal user)
        {
            // Searches all of the principal's identities rather than only the primary one, and
            // never throws on a bad value.
            var claim = user.FindFirst(AppClaimTypes.Order);
            if (claim != null && Guid.TryParse(claim.Value, out var orderId))
                return orderId;
            return null;
        }

        public static string GetCertificateThumbprintClaim(this ClaimsPrincipal user)
        {
            var claim = getClaimsIdentity(user).FindFirst(CertThumbClaim);
            // A missing thumbprint claim yields an empty string, not null.
            return claim?.Value ?? string.Empty;
        }
    }
}
