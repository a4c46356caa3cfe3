/*
 * Streams an exported file to any caller that presents its ticket, with no sign-in required; the
 * file export service resolves the ticket into the stream, content type and file name.
 */
using System.ComponentModel.DataAnnotations;
using Melsano.AmpliaRegNg.Site.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Melsano.AmpliaRegNg.Site.Controllers;

[ApiController]
[AllowAnonymous]
[Route("api/exported-files")]
public class ExportedFilesController : ControllerBase
{
	private readonly FileExportService fileExportService;

	public ExportedFilesController(FileExportService fileExportService)
	{
		this.fileExportService = fileExportService;
	}

	[HttpGet]
	public async Task<IActionResult> Get([Required] string ticket, bool preview = false)
	{
		(Stream stream, string contentType, string fileName) = await fileExportService.GetFileStreamAsync(ticket);

		// Preview defaults to false here, so the file goes out as a named attachment unless inline
		// display is requested.
		if(preview)
		{
			return File(stream, contentType);
		}
		else
		{
			return File(stream, contentType, fileName);
		}
	}
}
