/*
 * Holds a list of services, each with its info and authentication URL.
 */
using System.Collections.Generic;

namespace Melsano.Cloudhub.Api
{
    public class SessionModel
    {
        public List<TrustServiceAuthParametersModel> Services { get; set; }
    }
}
