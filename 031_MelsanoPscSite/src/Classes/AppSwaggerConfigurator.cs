/*
 * Limits generated Swagger documents to actions whose declaring type's full name starts with the
 * site's own namespace prefix. Actions without method info are always left out.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace Melsano.Psc.Site.Classes;

public class AppSwaggerConfigurator : IConfigureOptions<SwaggerGenOptions>
{
	public void Configure(SwaggerGenOptions options)
	{
		options.DocInclusionPredicate((docName, apiDesc) =>
		{
			if (apiDesc.TryGetMethodInfo(out System.Reflection.MethodInfo methodInfo)) {
				return methodInfo.DeclaringType!.FullName!.StartsWith("Melsano.Psc.Site");
			}

			return false;
		});
	}
}
