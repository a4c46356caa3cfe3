using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Melsano.Signer.Api.Attributes
{
    /// <summary>
    /// Valid when the value is null or every item of the list is an e-mail address.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class EmailAddressListAttribute : ValidationAttribute
    {
        private static readonly EmailAddressAttribute email = new EmailAddressAttribute();

        public override bool IsValid(object value)
        {
            return value is not IEnumerable<string> list || list.All(e => !string.IsNullOrWhiteSpace(e) && email.IsValid(e));
        }
    }
}
