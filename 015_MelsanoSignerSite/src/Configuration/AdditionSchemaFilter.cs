/*
 * Swashbuckle filters that shape the generated OpenAPI document, all working through the shared
 * SchemaRepository that backs its components section. AdditionaModelsFilter puts webhook payload,
 * error and invoice-status models into that repository. ExclusionSchemaFilter removes schema
 * properties whose class property carries SwaggerExcludeAttribute. EnumDescriptionSchemaFilter
 * appends an HTML list of member summaries, read from an XML documentation file, to enum schemas
 * from the assembly that file documents. CustomOperationFilter runs five edits on every operation
 * in a fixed order: upload rewrite, 422 response, parameter removal, search parameter
 * descriptions, then the security list.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Api.Attributes;
using Melsano.Signer.Api.Webhooks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerGen;
using System;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using System.Xml.XPath;

namespace Melsano.Signer.Site.Configuration
{
    public class AdditionaModelsFilter : IDocumentFilter
    {
        public void Apply(OpenApiDocument swaggerDoc, DocumentFilterContext context)
        {
            // Each call stores the model's schema in the shared repository; the returned schema is
            // discarded because only the repository entry is wanted.
            context.SchemaGenerator.GenerateSchema(typeof(ErrorModel), context.SchemaRepository);
            context.SchemaGenerator.GenerateSchema(typeof(WebhookModel), context.SchemaRepository);
            context.SchemaGenerator.GenerateSchema(typeof(DocumentConcludedModel), context.SchemaRepository);
            context.SchemaGenerator.GenerateSchema(typeof(DocumentRefusedModel), context.SchemaRepository);
            context.SchemaGenerator.GenerateSchema(typeof(DocumentSignedModel), context.SchemaRepository);
            context.SchemaGenerator.GenerateSchema(typeof(DocumentApprovedModel), context.SchemaRepository);
            context.SchemaGenerator.GenerateSchema(typeof(InvoiceClosedModel), context.SchemaRepository);
            context.SchemaGenerator.GenerateSchema(typeof(DocumentCanceledModel), context.SchemaRepository);
            // Fully qualified because the Invoices namespace is not imported above.
            context.SchemaGenerator.GenerateSchema(typeof(Melsano.Signer.Api.Invoices.UpdateInvoicePaymentStatusRequest), context.SchemaRepository);
            context.SchemaGenerator.GenerateSchema(typeof(DocumentsCreatedModel), context.SchemaRepository);
            context.SchemaGenerator.GenerateSchema(typeof(DocumentExpiredModel), context.SchemaRepository);
            context.SchemaGenerator.GenerateSchema(typeof(DocumentsDeletedModel), context.SchemaRepository);

        }
    }

    public class ExclusionSchemaFilter : ISchemaFilter
    {
        public void Apply(OpenApiSchema schema, SchemaFilterContext context)
        {
            var type = context.Type;
            // Schemas with no property map, or a context with no type, are returned untouched.
            if (schema?.Properties == null || type == null)
            {
                return;
            }

            // Reflection reads the public properties of the CLR type behind the schema and keeps
            // those marked with SwaggerExcludeAttribute.
            var excludedProperties = type.GetProperties().Where(t => t.GetCustomAttribute<SwaggerExcludeAttribute>() != null);

            foreach (var excludedProperty in excludedProperties)
            {
                // The case-insensitive match lets a property such as InternalId find a schema key
                // written internalId; an attribute-marked property with no matching key is
                // skipped.
                var propertyToExclude = schema.Properties.Keys.FirstOrDefault(k => k.Equals(excludedProperty.Name, StringComparison.InvariantCultureIgnoreCase));
                if (propertyToExclude != null)
                {
                    schema.Properties.Remove(propertyToExclude);
                }
            }
        }
    }

    internal class EnumDescriptionSchemaFilter : ISchemaFilter
    {
        /// <summary>
        /// HTML placed before the member items; the closing tag is added after the loop.
        /// </summary>
        private static string prefix { get; set; } = "<p>Members:</p><ul>";
        private readonly XDocument xmlComments;
        /// <summary>
        /// Name read from the XML file's /doc/assembly element, compared against each enum's
        /// assembly.
        /// </summary>
        private readonly string assemblyName;

        public EnumDescriptionSchemaFilter(XDocument xmlComments)
        {
            this.xmlComments = xmlComments;
            this.assemblyName = determineAssembly(xmlComments);
        }

        public void Apply(OpenApiSchema schema, SchemaFilterContext context)
        {
            // Enums from other assemblies are skipped. If the XML file has no assembly element
            // this field is null, so every enum is skipped.
            if (!context.Type.IsEnum || context.Type.Assembly.GetName().Name != assemblyName)
                return;

            // Starts from the existing description, so the member list is appended after it.
            var text = new System.Text.StringBuilder(schema.Description);
            bool hasDoc = false;
            text.AppendLine(EnumDescriptionSchemaFilter.prefix);
            foreach (var enumMember in Enum.GetValues(context.Type))
            {
                // Builds the XML doc ID of an enum field; for a value Red of enum Ns.Color this
                // gives "F:Ns.Color.Red".
                var fullEnumMemberName = $"F:{context.Type.FullName}.{enumMember}";

                // normalize-space collapses whitespace and yields an empty string when no member
                // or summary is found, so the result is always a string.
                var enumMemberComments = (xmlComments.XPathEvaluate(
                    $"normalize-space(string(//member[@name = '{fullEnumMemberName}']/summary))") as string);

                // Members without a summary are left out of the list.
                if (!String.IsNullOrEmpty(enumMemberComments))
                {
                    text.AppendLine($"<li><b>{enumMember}</b>: {enumMemberComments}</li>");
                    hasDoc = true;
                }
            }

            text.AppendLine("</ul>");
            // When no member had a summary, the built text is discarded and the description stays
            // as it was.
            if (hasDoc)
            {
                schema.Description = text.ToString();
            }
        }

        private static string determineAssembly(XDocument doc)
        {
            // XPathEvaluate returns a node set here; the first element's Value is its concatenated
            // text, or null when the element is absent.
            var assembly = (doc.XPathEvaluate("/doc/assembly") as System.Collections.IEnumerable).Cast<XElement>().FirstOrDefault();
            return assembly?.Value;
        }
    }

    public class CustomOperationFilter : IOperationFilter
    {
        /// <summary>
        /// Format value given to the upload's file field.
        /// </summary>
        private const string FormFormat = "form";

        /// <summary>
        /// Each entry is a controller's full type name, the action method names it covers (null
        /// covers every action) and the parameter names to drop. Names are compared
        /// case-sensitively.
        /// </summary>
        private static readonly (string, string[], string[])[] ParameterExclusions = new (string ControllerName, string[] MethodInfoNames, string[] ParametersToRemove)[]
        {
            ( typeof(Melsano.Signer.Site.Controllers.FoldersController).FullName!,
              new string[] { "List" },
              new string[] { "organizationId" }),

            ( typeof(Melsano.Signer.Site.Controllers.FlowsController).FullName!,
              new string[] { "List" },
              new string[] { "organizationId" }),
            
            ( typeof(Melsano.Signer.Site.Controllers.OrganizationContactsController).FullName!,
              null,
              new string[] { "organizationId" }),

            ( typeof(Melsano.Signer.Site.Controllers.DocumentsController).FullName!,
              new string[] { "List" },
              new string[] { nameof(Melsano.Signer.Api.SearchDocumentsQuery.OrganizationId),
                             nameof(Melsano.Signer.Api.SearchDocumentsQuery.OrganizationType),
                             nameof(Melsano.Signer.Api.SearchDocumentsQuery.PendingForMe) })
        };

        private void addUploadApi(OpenApiOperation operation, OperationFilterContext context)
        {
            // Only operations accepted by AppSwaggerConfigurator.IsUploadApi are rewritten; all
            // others pass through unchanged.
            if (AppSwaggerConfigurator.IsUploadApi(context.ApiDescription))
            {
                operation.Summary = "Uploads a file by sending a multipart/form-data request";
                operation.Description = "The id returned by this API should be used as paremeter to other APIs.\r\n" +
                                            "You may also use the location property to display a preview of the uploaded file.";
                // Builds a new parameter list without any parameter named "ticket".
                operation.Parameters = operation.Parameters.Except(operation.Parameters.Where(p => p.Name == "ticket")).ToList();

                // The success body is described with the FileModel schema, itself added to the
                // shared repository.
                var response = new OpenApiResponse
                {
                    Description = "Success",
                    Content = new System.Collections.Generic.Dictionary<string, OpenApiMediaType>
                        {
                            ["application/json"] = new OpenApiMediaType { Schema = context.SchemaGenerator.GenerateSchema(typeof(Melsano.Spa.Api.FileModel), context.SchemaRepository) }
                        }
                };

                var statusCode = Microsoft.AspNetCore.Http.StatusCodes.Status200OK.ToString();

                // Any existing 200 response is replaced, otherwise one is added.
                if (operation.Responses.ContainsKey(statusCode))
                {
                    operation.Responses[statusCode] = response;
                }
                else
                {
                    operation.Responses.Add(statusCode, response);
                }

                // Replaces the request body with a multipart form holding a single "file" field.
                operation.RequestBody = new OpenApiRequestBody
                {
                    Content = new System.Collections.Generic.Dictionary<string, OpenApiMediaType>
                    {
                        ["multipart/form-data"] = new OpenApiMediaType
                        {
                            Schema = new OpenApiSchema
                            {
                                Type = "object",
                                Properties = new System.Collections.Generic.Dictionary<string, OpenApiSchema>
                                {
                                    ["file"] = new OpenApiSchema
                                    {
                                        Description = "File to upload",
                                        Type = "file",
                                        Format = FormFormat
                                    }
                                }
                            }
                        }
                    }
                };

                // Remove "try-it-out" button because upload multipart forms are not supported since swagger's UI v.4.4.0.
                if(operation.Tags.Count > 0)
                {
                    // Only the first tag is swapped, so the operation is listed under "Upload"; an
                    // operation with no tags keeps none.
                    operation.Tags[0] = new OpenApiTag { Name = "Upload" };
                }
            }
        }

        /// <summary>
        /// Every operation, uploads included, gets a 422 response carrying the ErrorModel schema,
        /// replacing any 422 already there.
        /// </summary>
        private void addErrorModel(OpenApiOperation operation, OperationFilterContext context)
        {
            var schema = context.SchemaGenerator.GenerateSchema(typeof(ErrorModel), context.SchemaRepository);

            var statusCode = Microsoft.AspNetCore.Http.StatusCodes.Status422UnprocessableEntity.ToString();
            var response = new OpenApiResponse
            {
                Content = new System.Collections.Generic.Dictionary<string, OpenApiMediaType>
                {
                    ["application/json"] = new OpenApiMediaType { Schema = schema }
                },
                Description = "Semantic error, for instance when a given entity ID is not found"
            };

            if (operation.Responses.ContainsKey(statusCode))
            {
                operation.Responses[statusCode] = response;
            }
            else
            {
                operation.Responses.Add(statusCode, response);
            }
        }

        private void updateSecurityRequirements(OpenApiOperation operation, OperationFilterContext context)
        {
            var attrType = typeof(Microsoft.AspNetCore.Authorization.AllowAnonymousAttribute);

            // AllowAnonymous is looked for on the action method and on its ReflectedType, which
            // for an action is the controller it was read from.
            var attributeAllowAnonymousMethod = context.MethodInfo.GetCustomAttribute(attrType);
            var attributeAllowAnonymousClass = context.MethodInfo.ReflectedType.GetCustomAttribute(attrType);
            var allowAnonymous = attributeAllowAnonymousMethod != null || attributeAllowAnonymousClass != null;

            // Non-anonymous operations with no security list get an empty one; anonymous
            // operations and those with an existing list are left as they are.
            if (!allowAnonymous && operation.Security == null)
            {
                operation.Security = new System.Collections.Generic.List<OpenApiSecurityRequirement>();
            }
        }

        private void addSearchParamsDocumentation(OpenApiOperation operation, OperationFilterContext context)
        {
            if (operation.Parameters != null)
            {
                // Lazy query over the parameter list; each lookup below enumerates it again.
                var queryParams = operation.Parameters.Where(p => p.In == Microsoft.OpenApi.Models.ParameterLocation.Query);
                if (queryParams.Count() > 0)
                {
                    var paramQ = queryParams.FirstOrDefault(p => p.Name == nameof(SearchQuery.Q));
                    var paramLimit = queryParams.FirstOrDefault(p => p.Name == nameof(SearchQuery.Limit));
                    var paramOffset = queryParams.FirstOrDefault(p => p.Name == nameof(SearchQuery.Offset));
                    // Descriptions are set only when Q, Limit and Offset are all present, matched
                    // exactly by property name.
                    if (paramQ != null && paramLimit != null && paramOffset != null)
                    {
                        paramQ.Description = "Query to filter items.";
                        paramLimit.Description = "Number of items to return.";
                        paramOffset.Description = "The offset of the searched page (starting with 0).";
                    }

                    // adjust query params for hidden parameter for offset pagination
                    var paramCursor = queryParams.FirstOrDefault(p => p.Name == nameof(SearchQuery.Cursor));
                    // Cursor is removed whether or not the other three parameters were found.
                    if(paramCursor != null)
                    {
                        operation.Parameters.Remove(paramCursor);
                    }
                }
            }
        }

        private void removeUnnecessaryParameters(OpenApiOperation operation, OperationFilterContext context)
        {
            // Actions not described by a ControllerActionDescriptor are skipped.
            if(!(context.ApiDescription.ActionDescriptor is ControllerActionDescriptor controllerAction))
            {
                return;
            }

            if(operation.Parameters == null || operation.Parameters.Count == 0)
            {
                return;
            }

            // Entries are checked in array order and the first one matching controller and action
            // ends the loop, so a later entry for the same controller would never apply.
            foreach (var (ControllerName, MethodInfoNames, ParametersToRemove) in ParameterExclusions)
            {
                if (controllerAction.ControllerTypeInfo.FullName != ControllerName)
                {
                    continue;
                }

                // A null method list matches every action; for example
                // OrganizationContactsController drops organizationId from all of its actions.
                if (MethodInfoNames != null && !MethodInfoNames.Contains(controllerAction.MethodInfo.Name))
                {
                    continue;
                }

                foreach (var paramName in ParametersToRemove)
                {
                    var param = operation.Parameters.FirstOrDefault(p => p.Name == paramName);
                    if (param != null)
                    {
                        operation.Parameters.Remove(param);
                    }
                }

                break; 
            }
        }

        /// <summary>
        /// Parameter removal runs before the search edits; for DocumentsController.List this drops
        /// OrganizationId, OrganizationType and PendingForMe, then describes Q, Limit and Offset
        /// and removes Cursor.
        /// </summary>
        public void Apply(OpenApiOperation operation, OperationFilterContext context)
        {
            addUploadApi(operation, context);
            addErrorModel(operation, context);
            removeUnnecessaryParameters(operation, context);
            addSearchParamsDocumentation(operation, context);
            updateSecurityRequirements(operation, context);
        }
    }

    
}
