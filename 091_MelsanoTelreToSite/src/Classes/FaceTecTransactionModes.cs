/*
 * The values are explicitly 0 and 1, so an unset field of this type defaults to SessionBased.
 */
namespace Melsano.TelreTo.Site.Classes;

public enum FaceTecTransactionModes
{
    SessionBased = 0, 
    AttemptBased = 1
}
