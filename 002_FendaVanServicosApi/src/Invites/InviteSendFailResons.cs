/*
 * Reasons an invite send may fail; InternalServerError is value 0.
 */
using FendaVan.Servicos.Api.Invites;

namespace FendaVan.Servicos.Api.Invites
{
    public enum InviteSendFailResons
    {
        InternalServerError,
        EmailDisabled
    }
}
