using Microsoft.AspNetCore.Mvc.ApiExplorer;
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.Webhooks;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace Melsano.Amplia.Site.Classes;

/// <summary>
/// Forces schema generation for models that appear in no request or response, so clients still get
/// their definitions.
/// </summary>
public class AdditionaModelsFilter : IDocumentFilter
{
	// Bypassing swagger limitation of not producing schemas for not response or request list models
	public void Apply(Microsoft.OpenApi.OpenApiDocument swaggerDoc, DocumentFilterContext context)
	{
		// The error response schema is not always part of some routes' descriptions, so we push it to SwaggerGenerator
		context.SchemaGenerator.GenerateSchema(typeof(ErrorModel), context.SchemaRepository, null);
		// Webhook payloads are sent to clients rather than received by any action, so nothing else
		// would emit this schema.
		context.SchemaGenerator.GenerateSchema(typeof(WebhookEventModel), context.SchemaRepository, null);
	}
}
