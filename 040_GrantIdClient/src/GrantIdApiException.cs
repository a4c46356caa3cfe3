using Grant.Id.Api;
using System;

namespace Grant.Id.Client
{
    /// <summary>
    /// Error answered by the Grant.Id server: its code and description.
    /// </summary>
    public class GrantIdApiException : Exception
    {
        public ErrorCode Code { get; }

        public string Description { get; }

        public GrantIdApiException(ErrorCode code, string description) : base($"Grant ID error {code}: {description}")
        {
            Code = code;
            Description = description;
        }
    }
}
