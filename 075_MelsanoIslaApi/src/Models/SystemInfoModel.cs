/*
 * Describes a named, versioned system together with a timestamp; none of its properties carry
 * validation attributes.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Isla.Api.Models
{
    public class SystemInfoModel
    {
        public string Name { get; set; }
        public string Version { get; set; }
        public DateTimeOffset Timestamp { get; set; }
    }
}
