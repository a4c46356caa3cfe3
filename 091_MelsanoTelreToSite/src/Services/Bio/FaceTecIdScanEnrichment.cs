/*
 * Holds the expected ID capture parameters and a callback for reporting ID-scan completion; both
 * are optional and can be set after construction.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Bio;
using Melsano.TelreTo.Api.Bio.Sessions;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Classes.Bio;
using Melsano.TelreTo.Site.Configuration;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Services.FaceTec;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;

namespace Melsano.TelreTo.Site.Services.Bio;

public class FaceTecIdScanEnrichment
{
  public IdentificationDocumentParams? ExpectedIdCaptureParams { get; set; }
  /// <summary>
  /// Takes a bool flag; because it is nullable, callers must check it before invoking it.
  /// </summary>
  public Action<bool>? SetIdScanComplete { get; set; }
}
