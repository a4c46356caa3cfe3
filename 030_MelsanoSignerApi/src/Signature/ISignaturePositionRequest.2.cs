/*
 * Describes where a signing request places signature and initials marks, and which images it uses.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Melsano.Signer.Api.DocumentMark;
namespace Melsano.Signer.Api.Signature
{
	public interface ISignaturePositionRequest
	{
        /// <summary>
        /// Any use of this single position raises a compiler warning pointing to the list.
        /// </summary>
        [System.Obsolete("Use SignaturePositions instead")]
        DocumentMarkPositionModel SignaturePosition { get; set; }
		List< DocumentMarkPositionModel > SignaturePositions { get; set; }
		List<DocumentMarkPositionModel> SignatureInitialsPositions { get; set; }
		SignatureImageUploadModel SignatureImage { get; set; }
		ImageUploadModel InitialsImage { get; set; }
	}
}
