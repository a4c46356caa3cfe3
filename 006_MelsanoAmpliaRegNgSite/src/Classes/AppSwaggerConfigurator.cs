/*
 * Customizes Swagger generation. Only endpoints whose action method carries DocumentedApiAttribute
 * appear in a document, and the error and webhook event models are always added to the schemas,
 * even when no documented endpoint references them.
 */
using System.Reflection;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.Webhooks;
using Melsano.Spa.Api;
using Melsano.Spa.Engine.Classes;
using Microsoft.AspNetCore.Mvc.ApiExplorer;
using Microsoft.Extensions.Options;
using Microsoft.OpenApi;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace Melsano.AmpliaRegNg.Site.Classes;

/// <summary>
/// Changes Swagger configuration
/// </summary>
public class AppSwaggerConfigurator : IConfigureOptions<SwaggerGenOptions>
{
    /// <inheritdoc />
    public void Configure(SwaggerGenOptions options)
    {
        options.DocumentFilter<AdditionaModelsFilter>();
        // Endpoints whose method info can't be obtained are excluded as well, because the
        // predicate short-circuits to false.
        options.DocInclusionPredicate((docName, apiDesc) =>
            apiDesc.TryGetMethodInfo(out MethodInfo methodInfo) &&
            methodInfo.GetCustomAttribute<DocumentedApiAttribute>() != null);
    }
}

/// <inheritdoc />
public class AdditionaModelsFilter : IDocumentFilter
{
    public void Apply(OpenApiDocument swaggerDoc, DocumentFilterContext context)
    {
        // Generating into the document's schema repository is what registers these types; the
        // returned schema reference is discarded.
        context.SchemaGenerator.GenerateSchema(typeof(ErrorModel), context.SchemaRepository);
        context.SchemaGenerator.GenerateSchema(typeof(WebhookEventModel), context.SchemaRepository);
    }
}
