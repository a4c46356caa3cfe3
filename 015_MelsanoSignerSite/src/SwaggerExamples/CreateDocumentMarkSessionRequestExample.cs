/*
 * Supplies the example request body that Swashbuckle shows for creating a marks session. The
 * simplified request class types Files and FlowActions as object, so the example holds anonymous
 * objects carrying only the fields chosen here.
 */
using System;
using Melsano.Signer.Api;
using Swashbuckle.AspNetCore.Filters;
 
namespace Melsano.Signer.Site.SwaggerExamples
{
   public class MarksSessionSimplifiedCreateRequest
   {
      public object Files { get; set; }
      public bool IsEnvelope { get; set; }
      public object FlowActions { get; set; }
   }
   
   public class MarksSessionCreateRequestExample : IExamplesProvider<MarksSessionSimplifiedCreateRequest>
   {
      public MarksSessionSimplifiedCreateRequest GetExamples()
      {
         var request = new MarksSessionSimplifiedCreateRequest();
         // One PDF file referenced by a fixed Id.
         request.Files = new[] { new { Id = "0429c723-a66d-4e55-a912-ff636d1b2745", Name = "Contrato.pdf", ContentType = "application/pdf" } };
         request.IsEnvelope = false;
         // The flow has a single step 1 signature by one user, with the normal initials mode.
         request.FlowActions = new[]
         {
            new
            { 
               Type = FlowActionType.UserSignature, 
               Step = 1,
               User = new { Name = "John Wick", Identifier = "81976153069", Email = "john.wick@mailinator.com" },
               SignatureInitialsMode = SignatureInitialsModes.Normal
            }
         };
         return request;
      }
   }
}
