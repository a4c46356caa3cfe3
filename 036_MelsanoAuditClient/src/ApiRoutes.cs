/*
 * Holds the relative route prefixes that the audit service extends with action segments when it
 * builds request paths.
 */
using System;

namespace Melsano.Audit.Client
{
    internal static class ApiRoutes
    {
        public const String Scans = "api/scans";
        
        public const String Workstations = "api/workstations";
        
        public const String Organizations = "api/organizations";
    }
}
