/*
 * Reply that starts a procedure, repeating the option names of CreateScanSessionRequest2 and
 * adding the subscription id, a thesaurus and custom display values; its reference fields are
 * nullable.
 */
using System;
using System.Collections.Generic;

namespace Melsano.Scanner.Api.ScanProcedure;

public class StartScanProcedureResponse
{
    public Guid SubscriptionId {get;set;}
    public bool Multifile {get;set;}
    public bool MetadataInputEnabled {get;set;}
    public bool SignatureEnabled {get;set;}
    public string? ReturnUrl {get;set;}
    public MetadataPresets? MetadataPresets {get;set;}
    public List<string>? Thesaurus {get;set;}
    public string? CustomTitle {get;set;}
    public string? CustomTheme {get;set;}
    public InputTypes InputType {get;set;}
}
