/*
 * Pairs a session code with its URI; both stay settable after construction.
 */
using System;

namespace Melsano.Signer.Integrations.Telrivik.Abstractions.DTOs
{
    public class TelrivikSession
    {
        public TelrivikSession(string code, Uri uri)
        {
            Code = code;
            Uri = uri;
        }
        public string Code { get; set; }
        public Uri Uri { get; set; }
    }
}
