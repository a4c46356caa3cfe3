using Grant.Id.Api.Models;

namespace Grant.Id.Client
{
    /// <summary>
    /// A Grant.Id user, or a pending invitation, found by username: a user is Confirmed, an invitation (sent,
    /// not yet accepted) is not; an invitation's Id is the subject its user will have.
    /// </summary>
    public class UserOrInvitationModel : UserModel
    {
        public bool Confirmed { get; set; }
    }
}
