/*
 * Body model read for 404 responses, adding resource identification to the general message.
 */
namespace Melsano.RestClient
{
    public class RestResourceNotFoundModel : RestGeneralErrorModel
    {
        public string ResourceName { get; set; }

        public string ResourceDisplayName { get; set; }

        public string ResourceId { get; set; }
    }
}
