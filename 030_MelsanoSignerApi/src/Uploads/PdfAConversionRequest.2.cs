/*
 * The request lists the file Guids to convert to PDF/A with an optional profile; the response
 * lists the Guids of the converted files.
 */
using Melsano.Signer.Api.Files;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api.Uploads
{
    public class PdfAConversionRequest
    {
        [Required]
        public List<Guid> Files { get; set; }

        public PdfAProfile? PdfAProfile { get; set; }
    }

    public class PdfAConversionResponse
    {
        public List<Guid> ConvertedFiles { get; set; }

    }
}
