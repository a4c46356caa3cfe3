/*
 * Describes a stored file by Guid id, name, content type and location string.
 */
using System;

namespace FendaVan.Servicos.Api
{
    public class FileModel
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string ContentType { get; set; }
        public string Location { get; set; }
    }
}
