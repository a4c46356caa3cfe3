/*
 * ResultWrapper carries any result object under one Result property, built either directly or as
 * an already-completed task for async signatures; SignatureReturnData pairs raw content bytes with
 * the FileModel they belong to.
 */
using Melsano.Pki.Stores;
using Melsano.WebPki.CommonApi;
using Newtonsoft.Json;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Melsano.WebPkiCore.Api;

public class ResultWrapper
{
    public static ResultWrapper Create(object result)
    {
        return new ResultWrapper
        {
            Result = result
        };
    }

    public static Task<ResultWrapper> CreateTaskResult(object result)
    {
        return Task.FromResult(new ResultWrapper
        {
            Result = result
        });
    }

    public object Result { get; set; }
}

class SignatureReturnData
{
    public byte[] Content { get; set; }
    public FileModel FileModel { get; set; }
}
