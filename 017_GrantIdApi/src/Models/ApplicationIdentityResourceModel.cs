/*
 * Identifies an identity resource by an integer Id and a name.
 */
namespace Grant.Id.Api.Models
{
    public class ApplicationIdentityResourceModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
