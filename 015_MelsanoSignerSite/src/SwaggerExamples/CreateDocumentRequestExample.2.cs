/*
 * Supplies the example request body that Swashbuckle shows for creating a document. Files and
 * FlowActions are typed as object, so the example holds anonymous objects with just the fields set
 * here: one PDF file and two user signature steps.
 */
using System;
using Melsano.Signer.Api;
using Swashbuckle.AspNetCore.Filters;
 
namespace Melsano.Signer.Site.SwaggerExamples
{
   public class DocumentSimplifiedRequest
   {
      public object Files { get; set; }
      public object FlowActions { get; set; }
   }
   
   public class CreateDocumentRequestExample : IExamplesProvider<DocumentSimplifiedRequest>
   {
      public DocumentSimplifiedRequest GetExamples()
      {
         var request = new DocumentSimplifiedRequest();
         request.Files = new[] { new { DisplayName = "Contrato Swagger", Id = "0429c723-a66d-4e55-a912-ff636d1b2745", Name = "Contrato.pdf", ContentType = "application/pdf" } };
         // Step 1 disallows electronic signature and step 2 allows it, so the example shows both
         // values of AllowElectronicSignature in sequential steps.
         request.FlowActions = new[]
            {
                new { Type = FlowActionType.UserSignature, Step = 1, AllowElectronicSignature = false, User = new { Name = "John Wick", Identifier = "81976153069", Email = "john.wick@mailinator.com" } },
                new { Type = FlowActionType.UserSignature, Step = 2, AllowElectronicSignature = true, User = new { Name = "Winston Scott", Identifier = "24988301070", Email = "winston.scott@mailinator.com" } }
            };
         return request;
      }
   }
}
