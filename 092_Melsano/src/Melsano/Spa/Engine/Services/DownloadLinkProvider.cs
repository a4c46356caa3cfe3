/*
 * Builds a download URL that carries an access ticket and the current UI language, and returns it
 * as a JSON string result.
 */
using System.Globalization;
using Microsoft.AspNetCore.Mvc;

namespace Melsano.Spa.Engine.Services;

public class DownloadLinkProvider(IAccessTicketProvider accessTicketProvider) : IDownloadLinkProvider
{
    public IActionResult GetDownloadLink(string path, TimeSpan ticketValidityPeriod)
    {
        var ticket = accessTicketProvider.Issue(path, ticketValidityPeriod);
        // The culture uses the two-letter code. For example, a de-DE current culture gives
        // "culture=de".
        var link = $"{path}?access_ticket={ticket}&culture={CultureInfo.CurrentCulture.TwoLetterISOLanguageName}";
        return new JsonResult(link);
    }

    public IActionResult GetDownloadLink(string path)
    {
        // The ticket lifetime falls back to EngineConstants.AccessTicketDefaultValidityPeriod.
        return GetDownloadLink(path, EngineConstants.AccessTicketDefaultValidityPeriod);
    }
}
