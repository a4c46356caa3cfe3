using Newtonsoft.Json;
using System.Collections.Generic;

namespace Melsano.Datavalid.Api
{
    /// <summary>
    /// Violation of a Datavalid Rule
    /// </summary>
    public class Violation
    {
        /// <summary>
        /// Violation Code
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// Get Code as Enum type
        /// </summary>
        [JsonIgnore]
        public ViolationCode? CodeEnum
        {
            get
            {
                ViolationCode codeEnum;
                // An empty or null Code gives null before any parse is tried.
                if (string.IsNullOrEmpty(Code))
                    return null;

                // Enum.TryParse matches the member names exactly, so the text must use the same
                // case as ViolationCode.
                if (System.Enum.TryParse<ViolationCode>(Code, out codeEnum))
                {
                    return codeEnum;
                }

                // A code missing from ViolationCode also gives null, so such codes can be read
                // only through Code.
                return null;
            }
        }

        /// <summary>
        /// Property that violated a rule
        /// </summary>
        public string Property { get; set; }

        /// <summary>
        /// Human undersatndable message explaining a problem or violation
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// List of arguments used to explain the problem
        /// </summary>
        public List<string> Args { get; set; }

        /// <summary>
        /// Link for the documentation 
        /// </summary>
        /// <remarks>Will have diferent link depending on violation</remarks>
        public string Link { get; set; }

    }
}
