/*
 * Order approval input whose only field, Description, is validated to at most 500 characters.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Orders
{
    public class OrderApprovalRequest
    {
        #region appropriate

        [MaxLength(500)]
        public string Description { get; set; }
        #endregion
    }
}
