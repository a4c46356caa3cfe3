using System.Diagnostics.CodeAnalysis;
using System.Web.Http;
using Swashbuckle.Application;

[assembly: WebActivatorEx.PreApplicationStartMethod(typeof(Melsano.TelreTo.Site.SwaggerConfig), "Register")]
