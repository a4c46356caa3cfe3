namespace Melsano.AmpliaRegNg.Api
{
    /// <summary>
    /// Permissions named by what they allow, as the site's user endpoints require them.
    /// </summary>
    public static class Allow
    {
        /// <summary>
        /// Viewing the system's users.
        /// </summary>
        public const Permissions DoUsuariosDoSistema = Permissions.ViewUsers;

        /// <summary>
        /// Creating and updating users of the authority.
        /// </summary>
        public const Permissions AC12_CriarUsuarioNaAutoridade = Permissions.EditUsers;
    }
}
