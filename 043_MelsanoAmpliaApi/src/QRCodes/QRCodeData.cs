/*
 * Base of parsed QR code results; each subtype reports its type, and all share the endpoint given
 * at construction.
 */
using System;

namespace Melsano.Amplia.Api.QRCodes
{
    public abstract class QRCodeData
    {
        public abstract QRCodeTypes QRCodeType { get; }
        public Uri Endpoint { get; private set; }

        public QRCodeData(Uri apiEndpoint)
        {
            this.Endpoint = apiEndpoint;
        }
    }
}
