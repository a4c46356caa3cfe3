/*
 * Numbers RAS user states from zero: active, inactive, blocked.
 */
namespace Melsano.AmpliaRegNg.Site.Services.Ascertia.Models;

public enum RasUserStatus
{
    Active = 0,
    Inactive = 1,
    Blocked = 2
}
