/*
 * One local account from a scan, with its SID, name, description, type and local path, all as
 * text.
 */
using System;

namespace Melsano.Audit.Api.Scans.Datas
{
    public class SystemUserData
    {
        public string? Sid { get; set; }
        public string? Name { get; set; }
        public string? Description { get; set; }
        public string? Type { get; set; }
        public string? LocalPath { get; set; }
    }
}
