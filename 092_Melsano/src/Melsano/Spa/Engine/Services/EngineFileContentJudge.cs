/*
 * Checks an uploaded file's leading bytes against known signatures for its declared media type and
 * fails validation when none match. The EnableFileContentJudgement setting gates every step and
 * also sets the head length to 512 bytes or 0. A type with no signature entry passes unless
 * RefuseUnrecognizedFileTypes is set, in which case it fails on the contentType parameter. Several
 * archive-based office formats share the ZIP signatures, so for them only the container is
 * checked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Melsano.Spa.Engine.Classes;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Services;
using Microsoft.Extensions.Options;

namespace Melsano.Spa.Engine.Services;

public class EngineFileContentJudge : IFileContentJudge
{
    /// <summary>
    /// A byte pattern that must sit at a fixed offset or, when Offset is null, anywhere within the
    /// head.
    /// </summary>
    private sealed record Signature(byte[] Bytes, int? Offset)
    {
        internal bool Matches(ReadOnlySpan<byte> head)
        {
            if (Offset is int offset)
            {
                // A head too short to reach offset plus pattern length fails rather than throwing;
                // for example, the 8-byte PNG pattern at offset 0 needs at least 8 head bytes.
                return head.Length >= offset + Bytes.Length
                    && head.Slice(offset, Bytes.Length).SequenceEqual(Bytes);
            }

            return head.IndexOf(Bytes) >= 0;
        }
    }

    private readonly IOptions<UploadConfig> uploadConfig;

    /// <summary>
    /// Any one of these three openings at offset 0 satisfies a ZIP-based type.
    /// </summary>
    private static readonly Signature[] zipArchive = new Signature[]
    {
        at(0, 0x50, 0x4B, 0x03, 0x04),
        at(0, 0x50, 0x4B, 0x05, 0x06),
        at(0, 0x50, 0x4B, 0x07, 0x08),
    };

    /// <summary>
    /// Keyed case-insensitively by normalized media type, and a type passes if any one of its
    /// signatures matches; the PDF marker may appear anywhere in the head rather than only at its
    /// start.
    /// </summary>
    private static readonly Dictionary<string, Signature[]> signatures = new Dictionary<string, Signature[]>(StringComparer.OrdinalIgnoreCase)
    {
        ["application/pdf"] = new[] { anywhere("%PDF-") },
        ["image/png"] = new[] { at(0, 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A) },
        ["image/jpeg"] = new[] { at(0, 0xFF, 0xD8, 0xFF) },
        ["image/gif"] = new[] { opensWith("GIF87a"), opensWith("GIF89a") },
        ["image/bmp"] = new[] { opensWith("BM") },
        ["image/tiff"] = new[] { at(0, 0x49, 0x49, 0x2A, 0x00), at(0, 0x4D, 0x4D, 0x00, 0x2A) },
        ["image/x-icon"] = new[] { at(0, 0x00, 0x00, 0x01, 0x00) },
        ["application/gzip"] = new[] { at(0, 0x1F, 0x8B) },
        ["application/x-7z-compressed"] = new[] { at(0, 0x37, 0x7A, 0xBC, 0xAF, 0x27, 0x1C) },
        ["application/vnd.rar"] = new[] { at(0, 0x52, 0x61, 0x72, 0x21, 0x1A, 0x07) },
        ["application/rtf"] = new[] { opensWith("{\\rtf") },
        ["application/ogg"] = new[] { opensWith("OggS") },
        ["application/zip"] = zipArchive,
        ["application/x-zip-compressed"] = zipArchive,
        ["application/vnd.openxmlformats-officedocument.wordprocessingml.document"] = zipArchive,
        ["application/vnd.openxmlformats-officedocument.spreadsheetml.sheet"] = zipArchive,
        ["application/vnd.openxmlformats-officedocument.presentationml.presentation"] = zipArchive,
        ["application/vnd.oasis.opendocument.text"] = zipArchive,
        ["application/vnd.oasis.opendocument.spreadsheet"] = zipArchive,
        ["application/vnd.oasis.opendocument.presentation"] = zipArchive,
    };

    public virtual int HeadLength
    {
        get
        {
            if (!uploadConfig.Value.EnableFileContentJudgement)
            {
                return 0;
            }

            return 512;
        }
    }

    public EngineFileContentJudge(IOptions<UploadConfig> uploadConfig)
    {
        this.uploadConfig = uploadConfig;
    }

    private static Signature at(int offset, params byte[] bytes)
    {
        return new Signature(bytes, offset);
    }

    private static Signature opensWith(string text)
    {
        return at(0, Encoding.ASCII.GetBytes(text));
    }

    private static Signature anywhere(string text)
    {
        return new Signature(Encoding.ASCII.GetBytes(text), null);
    }

    /// <summary>
    /// True only when judgement is enabled and the normalized type has a signature entry, so
    /// unlisted types report false even though JudgeAsync may still refuse them.
    /// </summary>
    public virtual bool CanJudge(string contentType)
    {
        if (uploadConfig.Value.EnableFileContentJudgement)
        {
            string mediaType = EngineUtil.NormalizeMediaType(contentType);
            if (mediaType != null)
            {
                return signatures.ContainsKey(mediaType);
            }
        }

        return false;
    }

    public virtual Task JudgeAsync(ReadOnlyMemory<byte> head, FileSectionInfo section, CancellationToken cancellationToken = default)
    {
        if (!uploadConfig.Value.EnableFileContentJudgement)
        {
            return Task.CompletedTask;
        }

        string mediaType = EngineUtil.NormalizeMediaType(section.ContentType);
        if (mediaType != null && signatures.TryGetValue(mediaType, out var value))
        {
            // Throws on the file parameter when no signature of the type matches; for example, a
            // declared image/png whose head does not open with its 8-byte pattern fails here.
            if (!value.Any((Signature signature) => signature.Matches(head.Span)))
            {
                throw ModelValidationException.ForParameter("file", "The file's contents do not match the declared content-type '" + mediaType + "'");
            }

            return Task.CompletedTask;
        }

        if (uploadConfig.Value.RefuseUnrecognizedFileTypes)
        {
            // Uses the raw declared type in the message when normalization yields null.
            throw ModelValidationException.ForParameter("contentType", "The content-type '" + (mediaType ?? section.ContentType) + "' carries no signature the contents can be checked against");
        }

        return Task.CompletedTask;
    }
}
