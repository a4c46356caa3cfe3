/*
 * Shapes the generated OpenAPI document. It declares an API key sent in the X-Api-Key header and
 * requires it across the document. It adds schemas for two models even when no included endpoint
 * uses them. It lists only endpoints whose action method or declaring class carries
 * DocumentedApiAttribute.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Webhooks;
using Melsano.Spa.Engine.Classes;
using Microsoft.AspNetCore.Mvc.ApiExplorer;
using Microsoft.Extensions.Options;
using Microsoft.OpenApi;
using Swashbuckle.AspNetCore.SwaggerGen;
using System.Collections.Generic;
using System.Reflection;

namespace Melsano.TelreTo.Site.Configuration;

public class AppSwaggerConfigurator :
    IConfigureOptions<SwaggerGenOptions>
{
    public void Configure(SwaggerGenOptions options)
    {
        options.AddSecurityDefinition("ApiKey", new OpenApiSecurityScheme()
        {
            Type = SecuritySchemeType.ApiKey,
            Name = "X-Api-Key",
            In = ParameterLocation.Header,
            Description = "API key authentication",
        });
        options.AddSecurityRequirement(document => new OpenApiSecurityRequirement
        {
            { new OpenApiSecuritySchemeReference("ApiKey", document), new List<string>() },
        });
        options.DocumentFilter<AdditionaModelsFilter>();

        options.DocInclusionPredicate((_, apiDesc) =>
        {
            // A description with no backing method can't be checked for the attribute, so it is
            // left out.
            if (!apiDesc.TryGetMethodInfo(out MethodInfo methodInfo))
            {
                return false;
            }
            // Either place is enough, so marking a controller class publishes every one of its
            // actions.
            return methodInfo.GetCustomAttribute<DocumentedApiAttribute>() != null ||
                methodInfo.DeclaringType!.GetCustomAttribute<DocumentedApiAttribute>() != null;
        });
    }
}

public class AdditionaModelsFilter : IDocumentFilter
{
    public void Apply(OpenApiDocument swaggerDoc, DocumentFilterContext context)
    {
        // Generating into the shared schema repository places these models in the document's
        // components.
        context.SchemaGenerator.GenerateSchema(typeof(ErrorModelV2), context.SchemaRepository);
        context.SchemaGenerator.GenerateSchema(typeof(WebhookEventModel), context.SchemaRepository);
    }
}
