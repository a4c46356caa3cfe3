/*
 * Minimal customer-account view with id, name and disabled flag, which CustomerAccountModel
 * extends.
 */
using System;

namespace Melsano.AmpliaRegNg.Api.CustomerAccounts
{
    public class CustomerAccountSummary
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public bool IsDisabled { get; set; }
    }
}
