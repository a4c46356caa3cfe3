/*
 * Pairs a requested head length with an async callback that judges a file section from those
 * leading bytes.
 */
using System;
using System.Threading.Tasks;

namespace Melsano.Spa.Engine.Classes;

public sealed record FileSectionGate(int HeadLength, Func<ReadOnlyMemory<byte>, FileSectionInfo, Task> JudgeAsync);
