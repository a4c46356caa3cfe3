/*
 * Pairs a URL with a nullable integer Id, null when none is assigned.
 */
using System;

namespace Grant.Id.Api.Applications
{
    public class ApplicationUrlModel
    {
        public Int32? Id { get; set; }
        public string Url { get; set; }
    }
}
