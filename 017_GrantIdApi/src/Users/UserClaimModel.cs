namespace Grant.Id.Api.Users
{
    public class UserClaimModel
    {

    }
}
