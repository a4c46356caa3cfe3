/*
 * Turns a non-success HTTP response into the most specific exception its body allows and throws
 * it. The status code chooses the error model the body is read as. The 400, 404 and 403 statuses
 * each have their own model, and 422 is handed to the caller's exception builder. Anything still
 * unresolved is read as a general error with a message. Any failure while reading or building is
 * swallowed, and a bare RestErrorException with no message is the last resort.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;

namespace Melsano.RestClient
{
    public static class RestClientUtil
    {
        /// <summary>
        /// If the response is not success, throws an appropiate exception so you don't have to do all the manual frickin works all the time.
        /// </summary>
        /// <param name="verb"></param>
        /// <param name="uri"></param>
        /// <param name="httpResponse"></param>
        /// <param name="exceptionBuilder"></param>
        public static void CheckResponse(HttpMethod verb, Uri uri, HttpResponsePortable httpResponse, IRestExceptionBuilderPortable exceptionBuilder = null)
        {
            // A status from 200 to 299 returns without reading the body; any other status ends in
            // a throw.
            if (!InternalUtil.IsSuccessStatusCode(httpResponse.StatusCode))
            {
                Exception ex = null;

                // Every body read is inside this try, so malformed or empty content leaves ex null
                // and falls through to the fallback.
                try
                {
                    if (httpResponse.StatusCode == HttpStatusCode.BadRequest)
                    {
                        var error = httpResponse.ReadAs<RestValidationErrorModel>();
                        if (error != null)
                        {
                            // Per-field errors take priority over GeneralError, and GeneralError
                            // over Message; a 400 body with none of them falls to the
                            // general-error read below.
                            if (error.ValidationErrors != null && error.ValidationErrors.Any())
                            {
                                ex = new RestValidationErrorException(verb, uri, error);
                            }
                            else if (!string.IsNullOrEmpty(error.GeneralError))
                            {
                                ex = new RestGeneralValidationErrorException(verb, uri, error.GeneralError);
                            }
                            else if (!string.IsNullOrEmpty(error.Message))
                            {
                                ex = new RestErrorException(verb, uri, httpResponse.StatusCode, error.Message);
                            }
                        }
                    }
                    else if (httpResponse.StatusCode == HttpStatusCode.NotFound)
                    {
                        var error = httpResponse.ReadAs<RestResourceNotFoundModel>();
                        if (error != null)
                        {
                            // A typed not-found exception needs both the resource name and id;
                            // with only one of them, the message is used if present.
                            if (!string.IsNullOrEmpty(error.ResourceName) && !string.IsNullOrEmpty(error.ResourceId))
                            {
                                ex = new RestResourceNotFoundException(verb, uri, error.ResourceName, error.ResourceId);
                            }
                            else if (!string.IsNullOrEmpty(error.Message))
                            {
                                ex = new RestErrorException(verb, uri, httpResponse.StatusCode, error.Message);
                            }
                        }
                    }
                    else if (httpResponse.StatusCode == HttpStatusCode.Forbidden)
                    {
                        var error = httpResponse.ReadAs<RestForbiddenOperationModel>();
                        if (error != null)
                        {
                            if (!string.IsNullOrEmpty(error.ResourceName) && !string.IsNullOrEmpty(error.ResourceId))
                            {
                                ex = new RestForbiddenOperationException(verb, uri, error.ResourceName, error.ResourceId, error.Operation);
                            }
                            else if (!string.IsNullOrEmpty(error.Message))
                            {
                                ex = new RestErrorException(verb, uri, httpResponse.StatusCode, error.Message);
                            }
                        }
                    }
                    //the client code can 'add' handling of status code 422 by providing an IRestExceptionBuilderPortable
                    else if (httpResponse.StatusCode == (HttpStatusCode)422 && exceptionBuilder != null)
                    {
                        // The builder may return null, and then the general-error read below still
                        // runs.
                        ex = exceptionBuilder.BuildException(verb, uri, httpResponse);
                    }

                    // Reached for any status whose specific handling produced nothing, including
                    // 422 when no builder was given.
                    if (ex == null)
                    {
                        var generalError = httpResponse.ReadAs<RestGeneralErrorModel>();
                        if (generalError != null && !string.IsNullOrEmpty(generalError.Message)) { ex = new RestErrorException(verb, uri, httpResponse.StatusCode, generalError.Message); }
                    }
                }
                catch
                {
                }

                // Thrown with a null message when no body could be used, for example an empty body
                // or one that is not JSON.
                if (ex == null)
                {
                    //ultimate fallback
                    ex = new RestErrorException(verb, uri, httpResponse.StatusCode, null);
                }
                throw ex;
            }
        }
    }
}
