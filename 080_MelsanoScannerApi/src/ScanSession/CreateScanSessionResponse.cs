/*
 * Returns the new session id and an optional redirect link.
 */
using System;

namespace Melsano.Scanner.Api.ScanSession;

public class CreateScanSessionResponse
{
    public Guid ScanSessionId {get;set;}
    public string? RedirectUrl {get;set;}
}
