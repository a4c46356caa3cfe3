/*
 * Defines an async factory that supplies the destination stream for a file section.
 */
using System.IO;
using System.Threading.Tasks;

namespace Melsano.Spa.Engine.Classes
{
    public delegate Task<Stream> TargetStreamFactoryAsync(FileSectionInfo section);
}
