using Microsoft.AspNetCore.Mvc;
using System;

namespace Melsano.Spa.Engine.Services
{
	/// <summary>
	/// Exposes methods to get action result that lets user to download files.
	/// </summary>
	public interface IDownloadLinkProvider
	{
		/// <summary>
		/// Gets an action result which redirects to a download link with given path and validity period.
		/// </summary>
		IActionResult GetDownloadLink(string path, TimeSpan ticketValidityPeriod);

		/// <summary>
		/// Gets an action result which redirects to a download link with given path and default ticket validity period.
		/// </summary>
		IActionResult GetDownloadLink(string path);
	}
}
