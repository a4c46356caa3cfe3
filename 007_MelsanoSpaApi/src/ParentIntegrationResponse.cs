/*
 * Wraps an optional model; Found is computed as Model != null, so it cannot be set directly.
 */
namespace Melsano.Spa.Api
{
    public class ParentIntegrationResponse<T>
    {
        public bool Found => Model != null;
        public T Model { get; set; }
    }
}
