/*
 * One logged document event: who acted, the event type, when, from which IP, and whether details
 * exist.
 */
using Melsano.Spa.Api.Agents;
using System;

namespace Melsano.Signer.Api.Documents
{
    public class DocumentEventModel
    {
        public int Id { get; set; }

        public AgentModel Agent { get; set; }

        public EventTypes Type { get; set; }

        public DateTimeOffset Date { get; set; }

        public string IpAddress { get; set; }

        public bool HasDetails { get; set; }
    }
}
