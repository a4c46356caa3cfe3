/*
 * Left and right hand, numbered from one; zero names neither.
 */
using Melsano.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api
{
    public enum HandTypes
    {
        Left = 1,

        Right = 2
    }
}
