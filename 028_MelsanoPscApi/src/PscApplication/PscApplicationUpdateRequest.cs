/*
 * Update request: the base fields plus a Secret without validation attributes.
 */
namespace Melsano.Psc.Api.PscApplication
{
    public class PscApplicationUpdateRequest : PscApplicationBaseRequest
    {
        public string Secret { get; set; }

    }
}
