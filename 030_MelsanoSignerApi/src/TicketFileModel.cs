/*
 * Ticket that adds a Filename to the base Location.
 */
namespace Melsano.Signer.Api
{
    public class TicketFileModel : TicketModel
    {
        public string Filename { get; set; }
    }
}
