/*
 * Serves the FaceTec browser SDK's static files anonymously from embedded resources, with one
 * route per kind of file. Each action maps its URL to a resource sub-path and a MIME type and
 * hands off to getFaceTecSdkResource, which picks the version folder, loads the bytes and returns
 * 404 when no such resource exists.
 */
using Melsano.TelreTo.Site.Authorization;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Configuration;
using Melsano.TelreTo.Site.Views.ViewModels;
using Melsano.Commons.SecurityHeaders;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Mvc;

namespace Melsano.TelreTo.Site.Controllers;

/// <summary>
/// Every route here uses the FaceTecBrowserSdk header policy and the AllowAll CORS policy and needs
/// no login.
/// </summary>
[HeaderPolicySet("FaceTecBrowserSdk")]
[EnableCors("AllowAll")]
[AllowAnonymous]
public class FaceTecSdkFilesController : ControllerBase
{
	private readonly IResourceLoader resourceLoader;

	private readonly ILogger<FaceTecSdkFilesController> logger;

	public FaceTecSdkFilesController(IResourceLoader resourceLoader, ILogger<FaceTecSdkFilesController> logger)
	{
		this.resourceLoader = resourceLoader;
		this.logger = logger;
	}

	[HttpGet("assets/facetec-sdk/{sdk_version}/FaceTec_images/{name}.png")]
	public IActionResult GetFaceTecImage(string sdk_version, string name)
	{
		return getFaceTecSdkResource(sdk_version, "images." + name + ".png", "image/png");
	}

	[HttpGet("assets/facetec-sdk/{sdk_version}/FaceTecSDK.js/{name}.js")]
	public IActionResult GetFaceTecScript(string sdk_version, string name)
	{
		return getFaceTecSdkResource(sdk_version, "sdk." + name + ".js", "text/javascript");
	}

	[HttpGet("assets/facetec-sdk/{sdk_version}/FaceTecSDK.js/resources/{name}.data")]
	public IActionResult GetFaceTecResourceData(string sdk_version, string name)
	{
		return getFaceTecSdkResource(sdk_version, "sdk.resources." + name + ".data", "application/octet-stream");
	}

	[HttpGet("assets/facetec-sdk/{sdk_version}/FaceTecSDK.js/resources/{name}.wasm")]
	public IActionResult GetFaceTecResourceWasm(string sdk_version, string name)
	{
		return getFaceTecSdkResource(sdk_version, "sdk.resources." + name + ".wasm", "application/wasm");
	}

	[HttpGet("assets/facetec-sdk/{sdk_version}/FaceTecSDK.js/resources/{name}.js")]
	public IActionResult GetFaceTecResourceScript(string sdk_version, string name)
	{
		return getFaceTecSdkResource(sdk_version, "sdk.resources." + name + ".js", "text/javascript");
	}

	/// <summary>
	/// Builds the resource name from the version with dots turned into underscores: version "9.6.0"
	/// and path "images.logo.png" look up "ClientAppResources.FaceTec.9_6_0.images.logo.png".
	/// </summary>
	private IActionResult getFaceTecSdkResource(string version, string path, string mimeType)
	{
		byte[] file = resourceLoader.GetFileIfExists("ClientAppResources.FaceTec." + version.Replace(".", "_") + "." + path);
		// A null result means the resource does not exist; the version and path are logged at
		// information level and the client gets 404.
		if (file == null)
		{
			logger.LogInformation("FaceTec SDK file not found -- version: {Version}, path: {Path}", version, path);
			return NotFound();
		}
		return File(file, mimeType);
	}
}
