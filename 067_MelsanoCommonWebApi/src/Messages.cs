namespace Melsano.CommonWebApi
{
    /// <summary>
    /// The texts of the error responses (the resource class of this library; its .resx is not in the sources).
    /// Format arguments as the callers pass them.
    /// </summary>
    internal static class Messages
    {
        /// <summary>{0}: resource display name, {1}: resource id</summary>
        public static string ResourceNotFound => "{0} not found: {1}";

        /// <summary>{0}: resource display name, {1}: resource id</summary>
        public static string ForbiddenAccessTo => "Access to {0} {1} is forbidden";

        /// <summary>{0}: resource display name, {1}: resource id, {2}: operation</summary>
        public static string ForbiddenAccessToOperation => "Operation {2} on {0} {1} is forbidden";

        /// <summary>{0}: one "- Field: Error" line per error</summary>
        public static string ValidationErrors => "Validation errors:\r\n{0}";

        /// <summary>{0}: the error</summary>
        public static string ValidationError => "Validation error: {0}";

        public static string UnspecifiedError => "Unspecified error";
    }
}
