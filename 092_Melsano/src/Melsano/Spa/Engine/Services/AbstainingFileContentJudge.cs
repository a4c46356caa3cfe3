/*
 * A content judge that never inspects anything: it asks for no head bytes, claims no content type
 * and accepts every section it is handed.
 */
using System;
using System.Threading.Tasks;
using Melsano.Spa.Engine.Classes;

namespace Melsano.Spa.Engine.Services;

internal sealed class AbstainingFileContentJudge : IFileContentJudge
{
    internal static readonly IFileContentJudge Instance = new AbstainingFileContentJudge();

    public int HeadLength => 0;

    public bool CanJudge(string contentType)
    {
        return false;
    }

    public Task JudgeAsync(ReadOnlyMemory<byte> head, FileSectionInfo section, System.Threading.CancellationToken cancellationToken = default)
    {
        return Task.CompletedTask;
    }
}
