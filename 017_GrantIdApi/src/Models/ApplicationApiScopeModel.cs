/*
 * Identifies an application API scope by an integer Id and a name.
 */
namespace Grant.Id.Api.Models
{
    public class ApplicationApiScopeModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
