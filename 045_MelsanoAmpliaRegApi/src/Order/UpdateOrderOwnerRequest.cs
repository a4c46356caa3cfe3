/*
 * Names the UserId that should become the order's owner.
 */
using System;

namespace Melsano.AmpliaReg.Api.Order
{
    public class UpdateOrderOwnerRequest
    {
        public Guid UserId { get; set; }

    }
}
