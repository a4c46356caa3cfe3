using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Melsano.Signer.Api;
using Melsano.Signer.Api.DocumentFlows;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Api.Folders;
using Melsano.Signer.Api.Organizations;
using Melsano.Signer.Api.Organizations.Contacts;
using Melsano.Signer.Site.Classes;
using Melsano.Spa.Api;
using Melsano.Spa.Engine.Configuration;
using Microsoft.AspNetCore.Mvc.ApiExplorer;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.Filters;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace Melsano.Signer.Site.Configuration {
    /// <summary>
    /// Configura opções customizadas de configuração do Swagger para exibir documentação da api em interface gráfica.
    /// Também permite integração com a ferramenta Swashbuckle, exibindo exemplos ao montar a documentação da api
    /// </summary>
    public class AppSwaggerConfigurator : IConfigureOptions<Swashbuckle.AspNetCore.SwaggerGen.SwaggerGenOptions> {
        /// <summary>
        /// Sets up Swagger generation: site title, schema ids, which endpoints are documented, API
        /// key security and XML comments.
        /// </summary>
        private readonly IOptions<GeneralConfig> generalConfig;
        private const string UploadController = "UploadController";
        private const string UploadAction = "Upload";

        public AppSwaggerConfigurator(IOptions<GeneralConfig> generalConfig) {
            this.generalConfig = generalConfig;
        }

        public void Configure(SwaggerGenOptions options) {

            var siteName = generalConfig.Value.SiteName;
            // Renames the "api" document only if a site name is set and that document is
            // registered.
            if (!String.IsNullOrEmpty(siteName) &&
                options.SwaggerGeneratorOptions.SwaggerDocs.TryGetValue("api", out OpenApiInfo apiDocInfo)) {
                apiDocInfo.Title = siteName;
            }

            // Schema ids must be unique across the whole document; see getCustomSchemaId.
            options.CustomSchemaIds(x => {
                return getCustomSchemaId(x);
            });


            //Inclui sempre as chamadas de upload de arquivos (UploadController, ação UploadAction)
            options.DocInclusionPredicate((docName, apiDesc) => {
                // Upload actions are always documented, even without DocumentedApiAttribute.
                if (IsUploadApi(apiDesc)) {
                    return true;
                }
                if (apiDesc.TryGetMethodInfo(out var mi)) {
                    // Only actions marked DocumentedApiAttribute are documented, and any path
                    // containing "/personal", in any case, is left out.
                    var includeApi = mi.GetCustomAttribute<DocumentedApiAttribute>() != null &&
                      !apiDesc.RelativePath.Contains("/personal", System.StringComparison.OrdinalIgnoreCase);
                    return includeApi;
                }
                return false;
            });


            // Every operation is shown as needing the X-Api-Key header. The "ApiKey" id must match
            // the reference below.
            options.AddSecurityDefinition("ApiKey", new OpenApiSecurityScheme {
                Type = SecuritySchemeType.ApiKey,
                Name = "X-Api-Key",
                In = ParameterLocation.Header,
                Description = "API key authentication"
            });
            options.AddSecurityRequirement(new OpenApiSecurityRequirement {
                {
                    new OpenApiSecurityScheme {
                        Reference = new OpenApiReference {
                            Type = ReferenceType.SecurityScheme,
                            Id = "ApiKey"
                        }
                    },
                    new List<string>()
                }
            });

            options.SchemaFilter<ExclusionSchemaFilter>();
            options.OperationFilter<CustomOperationFilter>();
            options.DocumentFilter<AdditionaModelsFilter>();

            //Adição do ExampleFilters que permite a biblioteca de exemplo interagir com esse arquivo de configuração de forma que os exemplos sejam exibidos na interface gráfica
            options.ExampleFilters();

            //Carrega todos os arquivos Xml de comentários de documentação
            var path = AppContext.BaseDirectory;
            var d = new DirectoryInfo(path);

            // Every XML file in the base directory is loaded as documentation. A file that is not
            // well-formed XML makes XDocument.Load throw and stops configuration.
            foreach (var fi in d.EnumerateFiles("*.xml")) {
                var doc = System.Xml.Linq.XDocument.Load(fi.FullName);
                options.IncludeXmlComments(() => { return new System.Xml.XPath.XPathDocument(doc.CreateReader()); }, true);

                //Enum Description Schema Filter to include the description of the enum into the Swagger Documentation
                options.SchemaFilter<EnumDescriptionSchemaFilter>(doc);
            }
        }

        /// <summary>
        /// Matches by name prefix, so any controller named starting with UploadController counts,
        /// but the action must be exactly Upload.
        /// </summary>
        public static bool IsUploadApi(ApiDescription apiDesc) {
            if (apiDesc.ActionDescriptor is ControllerActionDescriptor descriptor &&
                descriptor.ControllerTypeInfo.Name.StartsWith(UploadController) &&
                descriptor.ActionName == UploadAction) {
                return true;
            }
            return false;
        }


        /// <summary>
        /// Generic pages get readable fixed ids, because the default rule below uses FullName,
        /// which for generics includes assembly-qualified type arguments.
        /// </summary>
        private static readonly Dictionary<Type, string> CustomSchemaIds = new Dictionary<Type, string>() {
            { typeof(PaginatedSearchResponse<FolderInfoModel>), "PaginatedSearchResponse[Folders.FolderInfoModel]" },
            { typeof(PaginatedSearchResponse<DocumentListModel>), "PaginatedSearchResponse[Documents.DocumentListModel]" },
            { typeof(PaginatedSearchResponse<DocumentFlowModel>), "PaginatedSearchResponse[DocumentFlows.DocumentFlowModel]" },
            { typeof(PaginatedSearchResponse<OrganizationUserModel>), "PaginatedSearchResponse[Organizations.OrganizationUserModel]" },
            { typeof(PaginatedSearchResponse<ContactModel>), "PaginatedSearchResponse[Organizations.Contacts.ContactModel]" }
        };

        private static string getCustomSchemaId(Type type) {
            if (CustomSchemaIds.TryGetValue(type, out var customId)) {
                return customId;
            }

            // Stripping the namespace prefixes turns Melsano.Signer.Api.Folders.FolderInfoModel
            // into Folders.FolderInfoModel. Types whose short names collide under different
            // prefixes would then share an id.
            return type.FullName.Replace("Melsano.Signer.Api.", "").Replace("Melsano.Spa.Api.", "");
        }
    }
}
