using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Mvc.ApiExplorer;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.Extensions.Options;
using Melsano.Amplia.Api;
using Melsano.Amplia.Site.Configuration;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace Melsano.Amplia.Site.Classes;

/// <summary>
/// Configures Swagger generation so the published document and its grouping follow the certificate
/// formats enabled in configuration.
/// </summary>
public class AppSwaggerConfigurator : IConfigureOptions<SwaggerGenOptions>
{
	private readonly IOptions<AppGeneralConfig> generalConfig;

	public AppSwaggerConfigurator(IOptions<AppGeneralConfig> generalConfig)
	{
		this.generalConfig = generalConfig;
	}

	public void Configure(SwaggerGenOptions options)
	{
		// Read once when options are configured, so a later change to enabled formats is not seen
		// by these predicates.
		var formats = generalConfig.Value.GetEnabledCertificateFormats();

		// Actions that will be ignored for swagger doc
		options.DocInclusionPredicate((docName, apiDesc) =>
		{
			// Descriptions not backed by a reflected method cannot carry the attribute checks
			// below, so they are left out of every document.
			if(!apiDesc.TryGetMethodInfo(out var methodInfo))
				return false;

			// Ignore actions and controllers without (inherited) DocumentedApi attribute.
			if((methodInfo.GetCustomAttribute<Melsano.Spa.Engine.Classes.DocumentedApiAttribute>() == null)
				&& (methodInfo.DeclaringType.GetCustomAttribute<Melsano.Spa.Engine.Classes.DocumentedApiAttribute>() == null))
				return false;

			// Get the CertificateFormat attribute for the containing controller, if any.
			var certificateFormatAttr = (apiDesc.ActionDescriptor as ControllerActionDescriptor)?.ControllerTypeInfo.GetCustomAttribute<CertificateFormatAttribute>();

			// Include if the controller has no CertificateFormat attribute or enabled formats contain the one in the controller's attribute.
			var showApi = certificateFormatAttr == null || formats.Contains(certificateFormatAttr.Format);
			// The predicate ignores docName, so every Swagger document gets the same filtering.
			return showApi;
		});

		// Creating tags dynamically based on certificate format
		options.TagActionsBy(apiDesc =>
		{
			var tags = new List<string>();

			if(!apiDesc.TryGetMethodInfo(out var methodInfo))
				return tags;

			// Get the CertificateFormat attribute for the containing controller, if any.
			var certificateFormatAttr = (apiDesc.ActionDescriptor as ControllerActionDescriptor)?.ControllerTypeInfo.GetCustomAttribute<CertificateFormatAttribute>();

			// Actions of a format-bound controller are grouped under one tag per format, so
			// several controllers of one format share a tag.
			if(certificateFormatAttr != null)
			{
				// Add this controller to the tag for its certificate format.
				tags.Add($"{certificateFormatAttr.Format} orders/certificates/templates");
			}
			else
			{
				// Example: "OrdersController" becomes tag "Orders".
				var match = Regex.Match(methodInfo.DeclaringType.Name, "^(.+)Controller$");
				if(match.Success)
				{
					tags.Add(match.Groups[1].Value);
				}
				else
				{
					// Just add it as-is, without the "Controller" suffix remained.
					tags.Add(methodInfo.DeclaringType.Name);
				}
			}

			return tags;
		});

		// Runs after the actions are collected, adding schemas no action references.
		options.DocumentFilter<AdditionaModelsFilter>();
	}
}
