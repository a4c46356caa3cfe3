/*
 * Holds who scanned a document and when and where; only DateScanned and LocationScanned are
 * non-nullable.
 */
using System;

namespace Melsano.Scanner.Api;

public class AdministrativeMetadata
{
    /// <summary>
    /// Nullable, so unknown is kept apart from false.
    /// </summary>
    public bool? ScannedByDomesticGovernment {get;set;}
    public string? ScanningPersonName {get;set;}
    public string? ScanningPersonCpf {get;set;}
    public string? ScanningPersonEmail {get;set;}
    public string? ScanningEntityName {get;set;}
    public string? ScanningEntityCnpj {get;set;}
    public DateTimeOffset DateScanned {get;set;}
    public string LocationScanned {get;set;} = null!;
}
