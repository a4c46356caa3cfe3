/*
 * One user claim: an integer Id plus name, display name and value strings.
 */
namespace Grant.Id.Api.Users
{
    public class UserClaimModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Value { get; set; }
    }
}
