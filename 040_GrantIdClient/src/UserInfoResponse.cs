using Grant.Id.Api.Models;
using System.Collections.Generic;

namespace Grant.Id.Client
{
    /// <summary>
    /// User info response.
    /// </summary>
    public class UserInfoResponse
    {
        /// <summary>
        /// Succeeded ?
        /// </summary>
        public bool Succeeded { get; set; }

        /// <summary>
        /// Error.
        /// </summary>
        public string Error { get; set; }

        /// <summary>
        /// All public and non-public claims.
        /// </summary>
        public List<ClaimModel> Claims { get; set; }
    }
}
