/*
 * Identifies an application claim by a Guid Id and a type string.
 */
namespace Grant.Id.Api.Models
{
    public class ApplicationClaimsModel
    {
        public System.Guid Id { get; set; }
        public string Type { get; set; }
    }
}
