namespace Melsano.FaceTec.Api.Liveness
{
    using System.ComponentModel.DataAnnotations;
    
    /// <summary>
    /// Validation rejects a null image but lets an empty array through.
    /// </summary>
    public class FaceTecLiveness2dRequest
    {
        /// <summary>
		/// This image to perform the 2d liveness check against... 
		/// </summary> 
		[Required]
		public byte[] Image { get; set; }
    }
}
