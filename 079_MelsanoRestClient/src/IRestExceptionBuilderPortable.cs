/*
 * Called by RestClientUtil.CheckResponse to build the exception for a 422 response.
 */
using System;
using System.Net.Http;

namespace Melsano.RestClient
{
    public interface IRestExceptionBuilderPortable
    {
        Exception BuildException(System.Net.Http.HttpMethod verb, Uri uri, HttpResponsePortable response);
    }
}
