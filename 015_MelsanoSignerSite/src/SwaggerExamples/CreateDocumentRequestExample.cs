using Melsano.Signer.Api;
using Swashbuckle.AspNetCore.Filters;

namespace Melsano.Signer.Site.SwaggerExamples
{
    /// <summary>
    /// Both properties are object, so the example can hold tuple arrays instead of the full API
    /// request types.
    /// </summary>
    public class DocumentSimplifiedRequest
    {
        public object Files { get; set; }
        public object FlowActions { get; set; }
    }

    public class CreateDocumentRequestExample : IExamplesProvider<DocumentSimplifiedRequest>
    {
        public DocumentSimplifiedRequest GetExamples()
        {
            var request = new DocumentSimplifiedRequest
            {
                Files = new[]
                {
                    ("Contrato Swagger", "0429c723-a66d-4e55-a912-ff636d1b2745", "Contrato.pdf", "application/pdf"),
                },
                FlowActions = new[]
                {
                    (FlowActionType.Signature, 1, false, ("John Wick", "81976153069", "john.wick@mailinator.com")),
                    (FlowActionType.Signature, 2, true,  ("Winston Scott", "24988301070", "winston.scott@mailinator.com"))
                }
            };

            return request;
        }
    }
}
