/*
 * Describes a ticket by its location on the server; the file variant adds a file name.
 */
namespace Melsano.Signer.Api
{

    public class TicketFileModel : TicketModel
    {
        public string Filename { get; set; }
    }

    public class TicketModel
    {
        /// <summary>
        /// Caminho no servidor
        /// </summary>
        public string Location { get; set; }

    }

}
