/*
 * Generic over the order and holder parameter types, which pass straight through to OrderModel. It
 * also returns the state list, the holder type and an API-integration flag.
 */
using Melsano.AmpliaRegNg.Api.Addresses;
using Melsano.AmpliaRegNg.Api.HolderType;
using Melsano.AmpliaRegNg.Api.Orders;
using System.Collections.Generic;

namespace Melsano.AmpliaRegNg.Api
{
    public class IssuerIdentificationResponse<TOrderParams, THolderParams>
    {
        public OrderModel<TOrderParams, THolderParams> Order { get; set; }

        public List<StateModel> States { get; set; }

        public HolderTypeModel HolderType { get; set; }

        public bool UsingApiIntegration { get; set; }
    }
}
