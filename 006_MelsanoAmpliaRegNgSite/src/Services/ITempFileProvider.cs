/*
 * Declares one factory method returning a new TempFileReference.
 */
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Entities;

namespace Melsano.AmpliaRegNg.Site.Services;

public interface ITempFileProvider
{
    TempFileReference Create();
}
