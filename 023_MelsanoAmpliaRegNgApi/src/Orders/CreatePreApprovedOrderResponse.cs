/*
 * Response identical to PreApprovedOrderResponse, adding no members of its own.
 */
namespace Melsano.AmpliaRegNg.Api.Orders {
    public class CreatePreApprovedOrderResponse : PreApprovedOrderResponse {

    }
}
