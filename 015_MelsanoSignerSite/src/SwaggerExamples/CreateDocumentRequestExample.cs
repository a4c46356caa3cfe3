/*
 * Builds the sample request body that the Swagger page shows for creating a document. The sample
 * has one PDF file and two signature actions, at steps 1 and 2, and only the second allows
 * electronic signature.
 */
using Melsano.Signer.Api;
using Swashbuckle.AspNetCore.Filters;

namespace Melsano.Signer.Site.SwaggerExamples
{
    /// <summary>
    /// Both properties are object, so the example can hold anonymous objects instead of the full
    /// API request types.
    /// </summary>
    public class DocumentSimplifiedRequest
    {
        public object Files { get; set; }
        public object FlowActions { get; set; }
    }

    /// <summary>
    /// The type argument ties this example to DocumentSimplifiedRequest, so the example shows only
    /// Files and FlowActions.
    /// </summary>
    public class CreateDocumentRequestExample : IExamplesProvider<DocumentSimplifiedRequest>
    {
        public DocumentSimplifiedRequest GetExamples()
        {
            // The example's JSON keys come from these anonymous property names, under the
            // serializer's naming policy, so renaming one changes the documented body.
            var request = new DocumentSimplifiedRequest
            {
                Files = new[]
                {
                    new { DisplayName = "Contrato Swagger", Id = "0429c723-a66d-4e55-a912-ff636d1b2745", Name = "Contrato.pdf", ContentType = "application/pdf" },
                },
                FlowActions = new[]
                {
                    new { Type = FlowActionType.Signature, Step = 1, AllowElectronicSignature = false, User = new { Name = "John Wick", Identifier = "81976153069", Email = "john.wick@mailinator.com" } },
                    new { Type = FlowActionType.Signature, Step = 2, AllowElectronicSignature = true,  User = new { Name = "Winston Scott", Identifier = "24988301070", Email = "winston.scott@mailinator.com" } }
                }
            };

            return request;
        }
    }
}
