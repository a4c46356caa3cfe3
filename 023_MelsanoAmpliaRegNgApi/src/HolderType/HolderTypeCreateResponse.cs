/*
 * Holder-type create result that adds a nullable Guid Id to the base failure and conflict fields.
 */
using System;

namespace Melsano.AmpliaRegNg.Api.HolderType
{
    public class HolderTypeCreateResponse : HolderTypeBaseResponse
    {
        public Guid? Id { get; set; }
    }
}
