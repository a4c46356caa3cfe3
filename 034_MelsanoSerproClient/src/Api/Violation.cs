/*
 * Error detail that SerproUtil decodes from a 422 response body: a code, argument strings and a
 * link.
 */
using System.Collections.Generic;

namespace Melsano.SerproClient.Api
{
    public class Violation
    {
        public ViolationCode Code { get; set; }
        public List<string> Args { get; set; }
        public string Link { get; set; }
    }
}
