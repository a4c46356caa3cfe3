namespace Melsano.Signer.Site.Services.WorkingFiles;

/// <summary>
/// Creates working files in the temporary folder.
/// </summary>
public class WorkingFileProvider
{
	/// <summary>
	/// A working file with a copy of the source (read to its end before this returns).
	/// </summary>
	public Task<WorkingFile> CreateAsync(Stream source)
		=> CreateForWriteAsync(output => source.CopyToAsync(output));

	/// <summary>
	/// A working file filled by the callback.
	/// </summary>
	public async Task<WorkingFile> CreateForWriteAsync(Func<Stream, Task> writeCallback)
	{
		var file = new WorkingFile(this, Path.GetTempFileName());
		try
		{
			await using (var output = new FileStream(file.FilePath, FileMode.Create, FileAccess.Write))
			{
				await writeCallback(output);
			}
			return file;
		}
		catch
		{
			file.Dispose();
			throw;
		}
	}
}
