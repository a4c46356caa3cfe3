/*
 * Ticket holding only a Location string; TicketFileModel extends it.
 */
namespace Melsano.Signer.Api
{
    public class TicketModel
    {
        public string Location { get; set; }
    }
}
