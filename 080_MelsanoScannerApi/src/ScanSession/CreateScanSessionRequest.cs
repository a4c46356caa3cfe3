/*
 * Session creation input that caps ReturnUrl at 4096 characters and AccessLinkFormat at 300, with
 * optional metadata presets.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.Scanner.Api.ScanSession;

public class CreateScanSessionRequest
{
    [MaxLength(4096)]
    public string? ReturnUrl {get;set;}
    public bool Multifile {get;set;}
    [MaxLength(300)]
    public string? AccessLinkFormat {get;set;}
    public MetadataPresets? MetadataPresets {get;set;}
}
