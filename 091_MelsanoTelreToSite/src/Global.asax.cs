/*
 * Sets up MVC routing, Swagger, HTML template bundling and the Web API pipeline. Templates scans a
 * directory for .htm* files and registers one bundle per file, keyed by the file name without
 * extension. It can also render a JavaScript object literal that maps each template name to its
 * bundle URL. WebApiConfig wires throttling when the policy provider reports it enabled, then
 * CORS, bearer-token-only authentication, the global filters, the exception handler, routes and
 * JSON formatting.
 */
using Melsano.TelreTo.Site.Classes;
using Microsoft.Owin.Security.OAuth;
using Swashbuckle.Application;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http.Formatting;
using System.Text;
using System.Web;
using System.Web.Hosting;
using System.Web.Http;
using System.Web.Http.ExceptionHandling;
using System.Web.Mvc;
using System.Web.Optimization;
using System.Web.Routing;
using WebApiThrottle;

namespace Melsano.TelreTo.Site {

    public class RouteConfig {
        public static void RegisterRoutes(RouteCollection routes) {
            // Keeps handler requests such as WebResource.axd from being matched by the MVC route
            // below.
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");

            routes.MapRoute(
                name: "Default",
                url: "{controller}/{action}/{id}",
                defaults: new { controller = "Home", action = "Index", id = UrlParameter.Optional }
            );
        }
    }

    /// <summary>
    /// Register runs before application start through the WebActivatorEx attribute in
    /// SwaggerConfig.cs, not from Global.asax.
    /// </summary>
    public class SwaggerConfig {
        public static void Register() {
            var thisAssembly = typeof(SwaggerConfig).Assembly;

            GlobalConfiguration.Configuration
                .EnableSwagger(c => {
                    c.SingleApiVersion("v1", "Melsano.TelreTo.Site");
                }).EnableSwaggerUi(c => {
                });
        }
    }

    public static class Templates {

        #region Private classes

        /// <summary>
        /// Holds the three names derived from one template file. All three share the directory
        /// prefix and the file's base name.
        /// </summary>
        private class TemplateEntry {
            public string Name { get; set; }
            public string FileVirtualPath { get; set; }
            public string BundlePath { get; set; }
            public string GetBundleUrl() {
                // Resolves the bundle path to the URL the bundling system serves, so the URL
                // follows the current bundle settings rather than the raw file path.
                return BundleResolver.Current.GetBundleUrl(BundlePath);
            }
        }

        #endregion

        private static List<TemplateEntry> getTemplates(string directoryVirtualPath) {

            var directoryPhysicalPath = HostingEnvironment.MapPath(directoryVirtualPath);
            var directory = new DirectoryInfo(directoryPhysicalPath);
            // The pattern matches both .htm and .html files. Any file whose extension begins with
            // .htm is also included.
            var files = directory.GetFiles("*.htm*");

            var templates = new List<TemplateEntry>();
            foreach (var file in files) {
                // Example: for directory "~/Content/app/views/" and file "login.html", Name is
                // "login", FileVirtualPath is "~/Content/app/views/login.html", and BundlePath is
                // "~/Content/app/views/login". Two files differing only by extension would produce
                // the same bundle path.
                var template = new TemplateEntry {
                    Name = Path.GetFileNameWithoutExtension(file.Name),
                    FileVirtualPath = VirtualPathUtility.Combine(directoryVirtualPath, file.Name),
                    BundlePath = VirtualPathUtility.Combine(directoryVirtualPath, Path.GetFileNameWithoutExtension(file.Name))
                };
                templates.Add(template);
            }

            return templates;
        }

        /// <summary>
        /// Adds a directory containing templates to a bundle collection. The templates will be added as bundles under the directory virtual path.
        /// </summary>
        public static void AddTemplatesDirectory(this BundleCollection bundles, string directoryVirtualPath) {
            if (string.IsNullOrEmpty(directoryVirtualPath)) {
                throw new ArgumentException("directoryVirtualPath");
            }

            // The trailing slash is required because VirtualPathUtility.Combine treats a base
            // without one as a file. Without it, Combine("~/a/views", "x") would give "~/a/x" and
            // drop the directory.
            if (!directoryVirtualPath.EndsWith("/")) {
                directoryVirtualPath += "/";
            }

            var templates = getTemplates(directoryVirtualPath);

            // now the bundles
            foreach (var template in templates) {
                // A plain Bundle has no transforms, so the HTML is served as written rather than
                // minified as script or CSS would be.
                bundles.Add(new Bundle(template.BundlePath).Include(template.FileVirtualPath));
            }
        }

        /// <summary>
        /// Renders an object with the bundle URLs of the templates.
        /// </summary>
        public static IHtmlString Render(string variableName, string directoryVirtualPath) {
            if (string.IsNullOrEmpty(variableName)) {
                throw new ArgumentException("variableName");
            }
            if (string.IsNullOrEmpty(directoryVirtualPath)) {
                throw new ArgumentException("directoryVirtualPath");
            }

            // The slash is normalized here for the same reason as in AddTemplatesDirectory, so
            // both methods derive identical bundle paths.
            if (!directoryVirtualPath.EndsWith("/")) {
                directoryVirtualPath += "/";
            }

            var templates = getTemplates(directoryVirtualPath);
            var script = new StringBuilder();

            // Doubled braces escape the literal "{" in the interpolated string.
            script.AppendLine($"var {variableName} = {{");
            // Entries are joined with a comma and newline, giving for example "var views = {",
            // "'login': '<bundle url>'", "};". With no template files, the object is empty.
            script.AppendLine(string.Join("," + Environment.NewLine,
                templates.Select(e => $"'{e.Name}': '{e.GetBundleUrl()}'")
            ));
            script.AppendLine("};");

            return new HtmlString(script.ToString());
        }

    }

    public static class WebApiConfig {
        public static void Register(HttpConfiguration config) {
            // Limits the noflood endpoint to one request per second under endpoint throttling.
            var throttlePolicyRules = new ThrottlePolicyRule[] {
                new ThrottlePolicyRule {
                    PolicyType = WebApiThrottle.ThrottlePolicyType.EndpointThrottling,
                    Entry = "/api/system/noflood",
                    LimitPerSecond = 1
                }
            };

            // Whitelisted endpoints are exempt from throttling.
            var whiteList = new ThrottlePolicyWhitelist[] {
                new ThrottlePolicyWhitelist {
                    PolicyType = WebApiThrottle.ThrottlePolicyType.EndpointThrottling,
                    Entry = "/api/system/info"
                },
                new ThrottlePolicyWhitelist {
                    PolicyType = WebApiThrottle.ThrottlePolicyType.EndpointThrottling,
                    Entry = "/api/padesvisualpositioningpresets/footnote"
                },
                new ThrottlePolicyWhitelist {
                    PolicyType = WebApiThrottle.ThrottlePolicyType.EndpointThrottling,
                    Entry = "/api/padesvisualpositioningpresets/newpage"
                }
            };

            var throttlePolicyProvider = new CustomThrottlePolicyProvider(throttlePolicyRules, whiteList);

            // The throttling handler is added only when the provider reports throttling enabled;
            // otherwise no throttling handler is registered at all.
            if (throttlePolicyProvider.ReadEnabled()) {
                config.MessageHandlers.Add(new CustomThrottlingHandler {
                    Policy = WebApiThrottle.ThrottlePolicy.FromStore(throttlePolicyProvider),
                    Repository = new WebApiThrottle.CacheRepository()
                });
            }

            config.EnableCors();

            // Web API configuration and services
            // Force all Web API calls to use Bearer token authentication
            // https://www.asp.net/web-api/overview/security/individual-accounts-in-web-api
            // https://msdn.microsoft.com/en-us/library/system.web.http.owin.httpconfigurationextensions.suppressdefaulthostauthentication.aspx
            config.SuppressDefaultHostAuthentication();

            // Default Filters
            config.Filters.Add(new DatabaseCheckFilterAttribute());
            // Web API runs filters by kind, not by registration order. The
            // HostAuthenticationFilter, an authentication filter, runs first and sets the
            // principal from the bearer token. This authorization filter runs next, and
            // DatabaseCheckFilterAttribute, an action filter, runs only after authorization has
            // passed.
            config.Filters.Add(new ApplicationAuthorizeAttribute());
            config.Filters.Add(new HostAuthenticationFilter(OAuthDefaults.AuthenticationType));
            config.Filters.Add(new HandleExceptionsAttribute());
            config.Filters.Add(new Attributes.AppInsightsOperationRewriteAttribute());

            // The replaced service covers exceptions raised outside action exception filters,
            // which HandleExceptionsAttribute cannot see.
            config.Services.Replace(
                typeof(IExceptionHandler),
                new ApplicationExceptionHandler());

            // Web API routes
            config.MapHttpAttributeRoutes();

            // Attribute routes are mapped first. This conventional route then handles
            // api/{controller}/{id} for controllers without attribute routes.
            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/{controller}/{id}",
                defaults: new { id = RouteParameter.Optional }
            );

            // First() throws if no JSON formatter is registered. The default configuration
            // includes one.
            var jsonFormatter = config.Formatters.OfType<JsonMediaTypeFormatter>().First();
            jsonFormatter.SerializerSettings.ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver();
            // Enums are written as their names rather than their numeric values.
            jsonFormatter.SerializerSettings.Converters.Add(new Newtonsoft.Json.Converters.StringEnumConverter());
        }
    }
}
