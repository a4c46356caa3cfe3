/*
 * Response carrying a list of Guid identifiers for holder files.
 */
using System;
using System.Collections.Generic;

namespace Melsano.AmpliaRegNg.Api.Orders {
    public class AddHolderFilesResponse {
        public List<Guid> HolderFileIds { get; set; }
    }
}
