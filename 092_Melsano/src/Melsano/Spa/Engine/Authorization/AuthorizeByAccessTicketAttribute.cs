/*
 * Empty attribute with no members, so it carries no data and only marks whatever it is applied to.
 */
namespace Melsano.Spa.Engine.Authorization;

public class AuthorizeByAccessTicketAttribute : Attribute {
}
