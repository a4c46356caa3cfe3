using Melsano.DataAnnotations;

namespace Melsano.Psc.Api
{
    /// <summary>
    /// Events of the PSC: the ones the engine records, then the PSC's own.
    /// </summary>
    public enum EventTypes
    {
        [Code("SUB_C")] SubscriptionCreated,
        [Code("SUB_U")] SubscriptionUpdated,
        [Code("SUB_D")] SubscriptionDeleted,
        [Code("APK_C")] ApplicationKeyCreated,
        [Code("APK_D")] ApplicationKeyDeleted,
        [Code("APP_C")] ApplicationCreated,
        [Code("APP_D")] ApplicationDeleted,
        [Code("SUA_U")] SubscriptionAccessUpdated,
        [Code("USR_R")] UserRegistered,
        [Code("INV_C")] InviteCreated,
        [Code("INV_U")] InviteUpdated,
        [Code("INV_D")] InviteDeleted,
        [Code("INV_F")] InviteFulfilled,
        [Code("USR_LCK")] UserLocked,
        [Code("APP_LCK")] ApplicationLocked,
        [Code("USR_UNL")] UserUnlocked,
        [Code("APP_UNL")] ApplicationUnlocked,
        [Code("USR_CRE")] User_Creation,
        // Events the engine records by these names (its CommonEventTypes), with the engine's codes.
        [Code("USR_CRE")] CreateUser = User_Creation,
        [Code("APP_DEL")] AppDeleted,
        [Code("APP_SC")] AppSecretCreated,
        [Code("APP_SD")] AppSecretDeleted,
        [Code("APP_CRE")] CreateApplication,
        [Code("SUB_CRE")] CreateSubscription,
        [Code("ROOT_GRA")] GrantRootAccess,
        [Code("INV_MOD")] InviteModified,
        [Code("ROOT_GG")] RootGrantGranted,
        [Code("SUB_GG")] SubGrantGranted,
        [Code("SUB_UPD")] UpdateSubscription,
    }

    public enum EntityTypes
    {
        [Code("SUB")] Subscription = 1,
        [Code("USR")] User = 2,
        [Code("APP")] Application = 3,
        [Code("INV")] Invite = 4,
        [Code("ORG")] Organization = 5,
        // The engine's entity type (007 CommonEntityTypes, converted by name): the entity lookups' administration.
        [Code("ADM")] Administration = 6,
    }

    public enum Roles
    {
        Admin = 0,
        Manager = 1,
        Monitor = 2,
    }

    public enum RootRoles
    {
        Owner = 0,
        Contributor = 1,
        Reader = 2,
    }

    public enum Permissions
    {
        Read = 1,
        Write = 2,
        ManageUsers = 3,
        AdminRead = 4,
        ApplicationReport = 5,
        SubscriptionReport = 6,
        // The names the engine's routes check (007 CommonPermissions, converted by name; each policy is named after
        // its value's name): values of their own, so no name prints as another.
        ViewApplications = 7, ViewMembers = 8, ManageMembers = 9, FrameworkReadUsers = 10, Update = 11, ManageInvites = 12,
        View = 13, ViewWorkspaceAdministration = 14, Administer = 15, ViewAgentActivity = 16, ManageSubscription = 17,
        ViewAccess = 18, Add = 19, Edit = 20, AccessParentIntegration = 21,
    }

    public enum MobileOS
    {
        Android = 1,
        IOS = 2,
    }

    /// <summary>
    /// How the PSC authenticates to a relying party's API (pending signature conclusion).
    /// </summary>
    public enum ApiAuthenticationTypes
    {
        None = 0,
        Basic = 1,
        BearerToken = 2,
        ApiKey = 3,
    }

    /// <summary>
    /// Which page the app shows for an authorization request.
    /// </summary>
    public enum AuthorizationPages
    {
        Default = 0,
        Simplified = 1,
    }

    /// <summary>
    /// Where the user may keep the PIN/PUK after issue.
    /// </summary>
    public enum PinPukSaveOptions
    {
        Card = 1,
        Email = 2,
        Device = 3,
    }

    public enum DigestAlgorithms
    {
        SHA1 = 1,
        SHA256 = 2,
        SHA384 = 3,
        SHA512 = 4,
        [Code("SHA1")] Sha1 = SHA1,
        [Code("SHA256")] Sha256 = SHA256,
        [Code("SHA384")] Sha384 = SHA384,
        [Code("SHA512")] Sha512 = SHA512,
    }
}

namespace Melsano.Psc.Api
{
    /// <summary>
    /// Kinds of identifier a relying party may look a user or certificate up by. The codes are
    /// stored (authorizations) and travel in the OAuth API.
    /// </summary>
    public enum IdentifierTypes
    {
        [Code("unknown")] Unknown = 0,
        [Code("cpf")] Cpf = 1,
        [Code("cnpj")] Cnpj = 2,
        [Code("email")] Email = 3,
        [Code("phone")] Phone = 4,
        [Code("user_id")] UserId = 5,
        [Code("amplia_id")] AmpliaId = 6,
        [Code("authentication_identifier")] AuthenticationIdentifier = 7,
        [Code("foreigner_identifier")] ForeignerIdentifier = 8,
        [Code("voting_registration_document")] VotingRegistrationDocument = 9,
        [Code("ci")] Ci = 10,
        [Code("cedula_identidad")] CedulaIdentidad = 11,
        [Code("ruc")] Ruc = 12,
        [Code("pass")] Pass = 13,
        [Code("pasaporte_impar")] PasaporteImpar = 14,
        [Code("outra_numeracao")] OutraNumeracao = 15,
    }

    public enum NotificationTypes
    {
        [Code("PUSH")] Push = 1,
        [Code("PPC")] PinPukCard = 2,
    }

    /// <summary>
    /// The site records a notification to its user's e-mail address as PscUser and one to a paired device as
    /// PscMobileDevice (the values stored); its senders take them as Email and Push, the same values.
    /// </summary>
    public enum RecipientTypes
    {
        [Code("EMAIL")] Email = PscUser,
        [Code("PUSH")] Push = PscMobileDevice,
        [Code("USER")] PscUser = 3,
        [Code("DEVICE")] PscMobileDevice = 4,
    }

    /// <summary>
    /// Product variant of the site (selects the flavour service).
    /// </summary>
    public enum Flavours
    {
        Normal = 0,
        DigitalSignature = 1,
    }

    /// <summary>
    /// How the API docs show the user-discovery response.
    /// </summary>
    public enum DocsUserDiscoveryFormat
    {
        Slots = 0,
        Certificates = 1,
    }

    /// <summary>
    /// Result of a relying party's discovery call; sent as its code.
    /// </summary>
    public enum DiscoveryStatus
    {
        [Code("success")] Success = 1,
        [Code("not_found")] NotFound = 2,
    }

    /// <summary>
    /// Which credential a managed-certificate authentication failure concerns.
    /// </summary>
    public enum ManagedCertificateAuthenticationTypes
    {
        Pin = 1,
        Puk = 2,
        Otp = 3,
        SmsConfirm = 4,
    }
}
