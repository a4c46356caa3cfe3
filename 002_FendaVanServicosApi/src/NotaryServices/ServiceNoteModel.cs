/*
 * Stored note with an integer ID, the author agent's ID, a date and the text content.
 */
using System;

namespace FendaVan.Servicos.Api.NotaryServices
{
    public class ServiceNoteModel
    {
        public int Id { get; set; }
        public Guid AgentId { get; set; }
        public DateTimeOffset Date { get; set; }
        public string Content { get; set; }
    }
}
