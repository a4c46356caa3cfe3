/*
 * Two separate flags, so an id can be valid yet unavailable.
 */
namespace Grant.Id.Api.Applications
{
    public class ValidateAppIdModel
    {
        public bool Valid { get; set; }
        public bool Available { get; set; }
    }
}
