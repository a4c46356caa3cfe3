using Grant.Id.Api.Applications;

namespace Grant.Id.Client
{
    /// <summary>
    /// The outcome of a Grant.Id call that answers instead of throwing: its value, or the server's error
    /// (code and description, as GrantIdApiException carries them).
    /// </summary>
    public class GrantIdResult<T>
    {
        public bool Success => Error == null;

        public T Value { get; set; }

        public GrantIdApiException Error { get; set; }
    }

    public static class GrantIdResult
    {
        public static GrantIdResult<T> Ok<T>(T value) => new GrantIdResult<T> { Value = value };

        public static GrantIdResult<T> Fail<T>(GrantIdApiException error) => new GrantIdResult<T> { Error = error };
    }

    /// <summary>
    /// The user creation's answer as a result: the service throws on a refused creation, so an answer is a
    /// success when it carries the new user's id.
    /// </summary>
    public static class ApplicationCreateUserResponseExtensions
    {
        extension(ApplicationCreateUserResponse response)
        {
            public bool Success => !string.IsNullOrEmpty(response.Id);

            public GrantIdApiException Error => response.Success ? null : new GrantIdApiException(Grant.Id.Api.ErrorCode.Unknown, "Grant ID answered no user id");
        }
    }
}
