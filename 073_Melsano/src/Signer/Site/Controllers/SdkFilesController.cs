/*
 * Serves the browser SDK's static files from embedded resources. Each action maps a URL under
 * assets/facetec-sdk/{sdk_version} to a resource path and MIME type and returns the bytes. Access
 * is anonymous, and responses get the browser SDK header policy set and the open CORS policy. Both
 * names are literals that must match the constants used at registration. A request for a file that
 * isn't embedded raises the loader's exception.
 */
using Melsano.Commons.SecurityHeaders;
using Melsano.FaceTec.Engine;
using Melsano.FaceTec.Engine.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Mvc;

namespace Melsano.Signer.Site.Controllers
{
    [AllowAnonymous]
    [HeaderPolicySet("facetec-browser-sdk")]
    [EnableCors("FaceTecStaticFilesPolicy")]
    public class SdkFilesController : ControllerBase
    {
        [HttpGet("assets/facetec-sdk/{sdk_version}/FaceTec_images/{name}.png")]
        public IActionResult GetFaceTecImage(string sdk_version, string name) =>
            getFaceTecSdkResource(
                version: sdk_version,
                path: $"FaceTec_images/{name}.png",
                mimeType: EngineConstants.MimeTypes.Png);

        [HttpGet("assets/facetec-sdk/{sdk_version}/FaceTecSDK.js/{name}.js")]
        public IActionResult GetFaceTecScript(string sdk_version, string name) =>
            getFaceTecSdkResource(
                version: sdk_version,
                path: $"FaceTecSDK.js/{name}.js",
                mimeType: EngineConstants.MimeTypes.Javascript);

        [HttpGet("assets/facetec-sdk/{sdk_version}/FaceTecSDK.js/resources/{name}.data")]
        public IActionResult GetFaceTecResourceData(string sdk_version, string name) =>
            getFaceTecSdkResource(
                version: sdk_version,
                path: $"FaceTecSDK.js/resources/{name}.data",
                mimeType: EngineConstants.MimeTypes.OctetStream);

        [HttpGet("assets/facetec-sdk/{sdk_version}/FaceTecSDK.js/resources/{name}.wasm")]
        public IActionResult GetFaceTecResourceWasm(string sdk_version, string name) =>
            getFaceTecSdkResource(
                version: sdk_version,
                path: $"FaceTecSDK.js/resources/{name}.wasm",
                mimeType: EngineConstants.MimeTypes.Wasm);

        /// <summary>
        /// The plain script route's {name} cannot span a slash, so scripts under resources reach
        /// this action instead.
        /// </summary>
        [HttpGet("assets/facetec-sdk/{sdk_version}/FaceTecSDK.js/resources/{name}.js")]
        public IActionResult GetFaceTecResourceScript(string sdk_version, string name) =>
            getFaceTecSdkResource(
                version: sdk_version,
                path: $"FaceTecSDK.js/resources/{name}.js",
                mimeType: EngineConstants.MimeTypes.Javascript);

        private IActionResult getFaceTecSdkResource(string version, string path, string mimeType)
        {
            // For example, version 1.2 with path FaceTec_images/x.png gives the resource name
            // "{assembly}.Resources.ClientAppResources.facetec_sdk.1._2.FaceTec_images.x.png"
            // after the loader converts dots, slashes and hyphens.
            var resource = ResourceLoader.GetEngineResourceFile($"ClientAppResources/facetec_sdk/{version}/{path}");
            return File(resource, mimeType);
        }
    }
}
