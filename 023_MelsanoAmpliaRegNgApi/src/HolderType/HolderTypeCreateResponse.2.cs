/*
 * Create result that adds a nullable Id to the failure data and conflicting-name field of
 * HolderTypeBaseResponse.
 */
using System;

namespace Melsano.AmpliaRegNg.Api.HolderType
{
    public class HolderTypeCreateResponse : HolderTypeBaseResponse
    {
        public Guid? Id { get; set; }
    }
}
