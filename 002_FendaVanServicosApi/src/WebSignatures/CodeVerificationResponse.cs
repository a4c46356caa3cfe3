/*
 * Code check result: a Success flag, a download location string and a list of ValidationResponse
 * entries.
 */
using System.Collections.Generic;

namespace FendaVan.Servicos.Api.WebSignatures
{
    public class CodeVerificationResponse
    {
        public bool Success { get; set; }
        public string DownloadLocation { get; set; }
        public List<ValidationResponse> ValidationResponses { get; set; }
    }
}
