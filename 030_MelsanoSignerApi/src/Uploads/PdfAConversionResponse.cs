/*
 * Returns the Guid ids of the converted files.
 */
using System;
using System.Collections.Generic;

namespace Melsano.Signer.Api.Uploads
{
    public class PdfAConversionResponse
    {
        public List<Guid> ConvertedFiles { get; set; }
    }
}
