/*
 * Response carrying the Guid identifier of a newly created customer account.
 */
using System;

namespace Melsano.AmpliaRegNg.Api.CustomerAccounts
{
    public class CustomerAccountCreateResponse
    {
        public Guid Id { get; set; }
    }
}
