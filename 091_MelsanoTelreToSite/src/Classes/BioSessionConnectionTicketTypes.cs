/*
 * Tells a main connection ticket from an auxiliary one; zero is neither.
 */
namespace Melsano.TelreTo.Site.Classes
{
    public enum BioSessionConnectionTicketTypes
    {
        MainConnectionTicket = 1,
        AuxiliaryConnectionTicket = 2
    }
}
