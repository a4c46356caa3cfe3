/*
 * One claim as a name, a display name and a value, all strings.
 */
namespace Grant.Id.Api.Models
{
    public class ClaimModel
    {
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Value { get; set; }
    }
}
