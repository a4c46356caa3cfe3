namespace Melsano.PgccService
{
    /// <summary>Consent status, common for all the providers</summary>
    /// <remarks>
    /// The provider status names are translated as following (OpenConsent status -> common status):
    /// <list type="bullet">
    ///   <item>"PENDENTE" -> <see cref="Pending"/></item>
    ///   <item>"ATIVO" -> <see cref="Active"/></item>
    ///   <item>"REVOGADO" -> <see cref="Revoked"/></item>
    ///   <item>"NEGADO" -> <see cref="Denied"/></item>
    ///   <item>"EXPIRADO" -> <see cref="Expired"/></item>
    ///   <item>status not informed -> <see cref="None"/></item>
    /// </list>
    /// </remarks>
    public enum ConsentStatus
    {
        /// <summary>No consent or consent not filled by the user</summary>
        None = 1,

        /// <summary>Consent is pending</summary>
        Pending,

        /// <summary>Consent is active</summary>
        Active,

        /// <summary>Consent was revoked</summary>
        Revoked,

        /// <summary>Consent was denied by the user</summary>
        Denied,

        /// <summary>Consent has expired</summary>
        Expired
    }
}
