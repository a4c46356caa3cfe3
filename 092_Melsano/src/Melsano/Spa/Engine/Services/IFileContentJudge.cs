/*
 * Contract for judging a file section from its first HeadLength bytes; by default, implementations
 * claim every content type.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Melsano.Spa.Engine.Classes;

namespace Melsano.Spa.Engine.Services;

public interface IFileContentJudge
{
    int HeadLength { get; }

    Task JudgeAsync(ReadOnlyMemory<byte> head, FileSectionInfo section, CancellationToken cancellationToken = default);

    virtual bool CanJudge(string contentType) => true;
}
