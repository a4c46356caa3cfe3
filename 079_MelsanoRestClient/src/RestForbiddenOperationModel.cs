/*
 * Body model read for 403 responses, adding resource and operation fields to the general message.
 */
namespace Melsano.RestClient
{
    public class RestForbiddenOperationModel : RestGeneralErrorModel
    {
        public string ResourceName { get; set; }

        public string ResourceDisplayName { get; set; }
        
        public string ResourceId { get; set; }

        public string Operation { get; set; }
    }
}
