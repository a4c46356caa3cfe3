/*
 * Event entry extended with an untyped details object and the user agent.
 */
namespace Melsano.Signer.Api.Documents
{
    public class DocumentEventDetailsModel : DocumentEventModel
    {
        public object Details { get; set; }
        public string UserAgent { get; set; }
    }
}
