/*
 * Declares an enum with three members: Signer, Approver and Observer.
 */
namespace Melsano.Signer.Api
{
    public enum FlowActionNotificationType
    {
        /// <summary>
        /// Unassigned members get implicit int values: Signer 0, Approver 1, Observer 2.
        /// </summary>
        Signer,

        Approver,

        Observer
    }
}
