/*
 * Kinds of entity, each with a three-letter CodeAttribute code. Subscription is 1 and the rest
 * count up implicitly, so User is 2 and BioEnrollmentBatch is 14.
 */
using Melsano.DataAnnotations;

namespace Melsano.TelreTo.Api
{
    public enum EntityTypes
    {
        [CodeAttribute("SUB")]
        Subscription = 1,

        [CodeAttribute("USR")]
        User,

        [CodeAttribute("APP")]
        Application,

        [CodeAttribute("INV")]
        Invite,

        [CodeAttribute("SGS")]
        SignatureSession,

        [CodeAttribute("DOC")]
        Document,

        [CodeAttribute("SCX")]
        SecurityContext,

        [CodeAttribute("SCA")]
        SubCA,

        [CodeAttribute("FTA")]
        FaceTecAttempt,

        [CodeAttribute("FFS")]
        FortFaceSession,

        [CodeAttribute("BSO")]
        BioSession,

        [CodeAttribute("BSJ")]
        BioSubject,

        [CodeAttribute("BID")]
        BioIdentificationDocument,
        
        /// <summary>
        /// BioEnrollmentBatch is implicitly 14, so Administration's explicit 15 is the next free
        /// number and its alias takes no number of its own.
        /// </summary>
        [CodeAttribute("BEB")]
        BioEnrollmentBatch,
		// The name the site's batch service uses for BioEnrollmentBatch.
		[CodeAttribute("BEB")]
		EnrollmentBatch = BioEnrollmentBatch,
		// The engine's administration entity (007 CommonEntityTypes, converted by name).
		[CodeAttribute("ADM")]
		Administration = 15,
	}
}
