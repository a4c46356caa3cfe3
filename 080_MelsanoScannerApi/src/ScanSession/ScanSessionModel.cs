/*
 * Scan session view holding its option flags plus a Result and a document list, both nullable and
 * possibly absent.
 */
using System;
using System.Collections.Generic;
using Melsano.Scanner.Api.Documents;

namespace Melsano.Scanner.Api.ScanSession;

public class ScanSessionModel
{
    public Guid Id {get;set;}
    public bool Multifile {get;set;}
    public bool MetadataInputEnabled {get;set;}
    public bool SignatureEnabled {get;set;}
    public ScanSessionResults? Result {get;set;}
    public List<DocumentModel>? Documents {get;set;}
}
