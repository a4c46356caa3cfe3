/*
 * Request whose nullable CustomerAccountId lets the body carry no account id.
 */
using System;

namespace Melsano.AmpliaRegNg.Api.Orders
{
    public class EditCustomerAccountRequest
    {
        public Guid? CustomerAccountId { get; set; }
    }
}
