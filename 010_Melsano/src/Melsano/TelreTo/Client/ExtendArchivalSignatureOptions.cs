using System;

namespace Melsano.TelreTo.Client
{
    /// <summary>
    /// Options for extending the validity of an archival signature.
    /// </summary>
    public class ExtendArchivalSignatureOptions
    {
        /// <summary>
        /// The GUID of the security context to be used to validate the signatures. This security context must be among (or be a child of one
        /// of) the security contexts returned by the <c>SecurityContexts</c> property. The default is null, which
        /// means that the security context to be used will be selected according to the standard rules (which will be the 
        /// one returned by the <c>StandardSecurityContexts.PkiBrazil</c> property, unless it was overriden by the 
        /// <c>TelreToOptions.StandardRequestTags</c> property).
        /// </summary>
        public Guid? SecurityContextId { get; set; }

        /// <summary>
        /// Whether the method's result should return an extra field called <c>RenewalTimestampModels</c>. This field contains the updated RenewalTimestampModels that can be used
        /// to extend the archive timestamp chain.
        /// </summary>
        public bool ReturnTimestampModels { get; set; }

        /// <summary>
        /// Default is 60d (60 days).
        /// 
        /// If not extending LTV and the the active timestamp expires in less than this period, the 
        /// <see cref="ExtendArchivalSignatureResponse.Extended"/> property of the response will be
        /// false and a warning message will be in the
        /// <see cref="ExtendArchivalSignatureResponse.ValidationResults"/>.
        /// </summary>
        public int? MinActiveTimestampValidityDays { get; set; }
    }
}
