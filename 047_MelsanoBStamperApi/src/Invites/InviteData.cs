namespace Melsano.BStamper.Api.Invites
{
    /// <summary>
    /// Represents the additional data that has to be provided when inviting a new user. This data will be applicable when creating the Melsano.User item that
    /// corresponds to the new user once they claim their access.
    /// </summary>
    public class InviteData
    {
        public InviteRoles InviteRoles { get; set; }
    }
}
