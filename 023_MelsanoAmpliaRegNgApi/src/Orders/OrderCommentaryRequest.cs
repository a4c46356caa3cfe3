/*
 * Request carrying one Commentary string with no validation attributes.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Orders
{
    public class OrderCommentaryRequest
    {
        public string Commentary { get; set; }
    }
}
