/*
 * Extended session creation input that adds metadata and signature switches and an input mode to
 * the CreateScanSessionRequest fields.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.Scanner.Api.ScanSession;

public class CreateScanSessionRequest2
{
    [MaxLength(4096)]
    public string? ReturnUrl {get;set;}
    public bool Multifile {get;set;}
    public bool MetadataInputEnabled {get;set;}
    public bool SignatureEnabled {get;set;}
    [MaxLength(300)]
    public string? AccessLinkFormat {get;set;}
    public MetadataPresets? MetadataPresets {get;set;}
    /// <summary>
    /// When unset, this holds the zero member, Scan.
    /// </summary>
    public InputTypes InputType {get;set;}
}
