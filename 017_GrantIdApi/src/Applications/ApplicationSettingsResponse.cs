/*
 * Carries one application's settings as a flat property bag with no behavior: token lifetimes and
 * kinds, logout and branding URLs, lists of URL, claim, resource and scope models, and sign-in and
 * sign-up switches.
 */
using Grant.Id.Api.Models;
using System;
using System.Collections.Generic;

namespace Grant.Id.Api.Applications
{
    public class ApplicationSettingsResponse
    {
        public bool AllowAcessTokensViaBrowser { get; set; }

        public bool AllowOfflineAccess { get; set; }

        public bool RequireConsent { get; set; }

        public int AccessTokenLifetime { get; set; }
        /// <summary>
        /// Null lifetimes here and below mean no value was supplied, unlike AccessTokenLifetime,
        /// which always holds a number, 0 when unset.
        /// </summary>
        public int? RefreshTokenLifetime { get; set; }
        public int? SlidingRefreshTokenLifetime { get; set; }
        /// <summary>
        /// Unset enums take their zero member: Jwt, ReUse, Sliding and, for PasswordInputMode,
        /// Normal.
        /// </summary>
        public AccessTokenType AccessTokenType { get; set; }
        public RefreshTokenUsageType RefreshTokenUsageType { get; set; }
        public RefreshTokenExpirationType RefreshTokenExpirationType { get; set; }
        public bool BackChannelLogoutSessionRequired { get; set; }
        public bool FrontChannelLogoutSessionRequired { get; set; }
        public string ApplicationUrl { get; set; }
        public string LogoUrl { get; set; }
        public string BackChannelLogoutUrl { get; set; }
        public string FrontChannelLogoutUrl { get; set; }
        /// <summary>
        /// Lists are not initialized, so each stays null until assigned and callers must check
        /// before iterating.
        /// </summary>
        public List<ApplicationUrlModel> RedirectUrls { get; set; }
        public List<ApplicationUrlModel> PostLogoutUrls { get; set; }
        public List<ApplicationUrlModel> CorsOrigins { get; set; }
        public List<ApplicationClaimsModel> Claims { get; set; }
        public List<ApplicationIdentityResourceModel> IdentityResources { get; set; }
        public List<ApplicationApiScopeModel> ApiScopes { get; set; }
        /// <summary>
        /// Null when no identifier claim is set.
        /// </summary>
        public Guid? IdentifierClaimId { get; set; }
        /// <summary>
        /// Three independent certificate switches; nothing here ties RequireCertificateLogin or
        /// PrioritizeCertificateLogin to EnableCertificateLogin.
        /// </summary>
        public bool EnableCertificateLogin { get; set; }
        public bool RequireCertificateLogin { get; set; }
        public bool PrioritizeCertificateLogin { get; set; }
        public PasswordInputMode PasswordInputMode { get; set; }
        public List<EnabledProvidersModel> EnabledProviders { get; set; }
        public bool EnableExternalFingerprintValidation { get; set; }
        public bool EnableExternalTokenValidation { get; set; }
        public bool LockoutEnabled { get; set; }
        public bool DisableSignUp { get; set; }
        public bool VerifyEmail { get; set; }
        public bool VerifyPhone { get; set; }
        public bool EmailRequired { get; set; }
        public bool PhoneRequired { get; set; }
        public bool ShowOnProfilePage { get; set; }
        public bool RequirePkce { get; set; }
    }
}
