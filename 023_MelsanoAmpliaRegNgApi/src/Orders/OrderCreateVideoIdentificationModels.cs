namespace Melsano.AmpliaRegNg.Api.Orders
{
    /// <summary>
    /// Video identification choices of a new order: whether the holder is identified through the
    /// caller's own integration.
    /// </summary>
    public class OrderCreateVideoIdentificationRequest
    {
        public bool? UseApiIntegration { get; set; }
    }

    /// <summary>
    /// The pre-authorized link the holder opens for a video identification through the caller's
    /// integration.
    /// </summary>
    public class OrderCreateVideoIdentificationResponse
    {
        public string VideoIdentificationHolderPreAuthorizedUrl { get; set; }
    }
}
