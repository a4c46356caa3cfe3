namespace Melsano.AmpliaRegNg.Api.FaceTec
{
  /// <summary>
  /// No validation attributes, so State and ErrorCode may be null.
  /// </summary>
  public class VideoconferenceLiveness3dCancellationRequest
  {
    public string State { get; set; }

    public string ErrorCode { get; set; }
  }
}
