namespace Melsano.Signer.Site.Services.WorkingFiles;

/// <summary>
/// A file being processed (e.g. an upload going through its transforms), kept in a temporary file
/// that is deleted when the working file is disposed. Written from its callers.
/// </summary>
public sealed class WorkingFile : IDisposable, IAsyncDisposable
{
	private readonly WorkingFileProvider provider;

	internal WorkingFile(WorkingFileProvider provider, string filePath)
	{
		this.provider = provider;
		FilePath = filePath;
	}

	public string FilePath { get; }

	public Stream OpenRead() => new FileStream(FilePath, FileMode.Open, FileAccess.Read, FileShare.Read);

	/// <summary>
	/// Writes a new working file from this one and disposes this one.
	/// </summary>
	public async Task<WorkingFile> TransformAsync(Func<WorkingFile, Stream, Task> transform)
	{
		var result = await provider.CreateForWriteAsync(output => transform(this, output));
		Dispose();
		return result;
	}

	public Task<WorkingFile> TransformAsync(Action<WorkingFile, Stream> transform)
		=> TransformAsync((input, output) => { transform(input, output); return Task.CompletedTask; });

	/// <summary>
	/// A transform that answers false wrote nothing: this working file is kept and returned.
	/// </summary>
	public async Task<WorkingFile> TransformAsync(Func<WorkingFile, Stream, bool> transform)
	{
		var written = false;
		var result = await provider.CreateForWriteAsync(output => { written = transform(this, output); return Task.CompletedTask; });
		if (!written)
		{
			result.Dispose();
			return this;
		}
		Dispose();
		return result;
	}

	public void Dispose()
	{
		try
		{
			File.Delete(FilePath);
		}
		catch (IOException)
		{
			// still open elsewhere; the temporary folder is cleaned by the system
		}
	}

	public ValueTask DisposeAsync()
	{
		Dispose();
		return ValueTask.CompletedTask;
	}
}
