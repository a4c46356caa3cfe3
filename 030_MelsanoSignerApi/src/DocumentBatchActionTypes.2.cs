/*
 * Document batch actions, implicitly numbered 0 (Sign) through 4 (Refuse).
 */
namespace Melsano.Signer.Api
{
    public enum DocumentBatchActionTypes
    {
        Sign,
        Approve,
        Move,
        Delete,
        Refuse
    }
}
