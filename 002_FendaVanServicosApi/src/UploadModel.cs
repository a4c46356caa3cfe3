/*
 * Reference to an uploaded file: Guid id, name and content type.
 */
using System;

namespace FendaVan.Servicos.Api
{
    public class UploadModel
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string ContentType { get; set; }
    }
}
