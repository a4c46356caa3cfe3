/*
 * Three account deletion modes, numbered implicitly 0, 1 and 2.
 */
namespace Melsano.Psc.Site.Configuration;

public enum AccountDeletionModes {
    Disabled,
    Local,
    Total
}
