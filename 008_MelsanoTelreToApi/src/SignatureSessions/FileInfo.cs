/*
 * Describes a file by its name, content type and length.
 */
namespace Melsano.TelreTo.Api.SignatureSessions {
  public class FileInfo {
    public string Name { get; set; }
    public string ContentType { get; set; }
    public long Length { get; set; }
  }
}
