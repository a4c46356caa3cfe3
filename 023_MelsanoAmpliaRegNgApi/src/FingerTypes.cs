/*
 * Five fingers numbered one to five; zero names no finger.
 */
using Melsano.DataAnnotations;
using System;

namespace Melsano.AmpliaRegNg.Api 
{
    public enum FingerTypes
    {
        Thumb = 1,
        Index = 2,
        Middle = 3,
        Ring = 4,
        Little = 5
    }
}
