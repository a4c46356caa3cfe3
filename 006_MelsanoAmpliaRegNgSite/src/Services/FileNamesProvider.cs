/*
 * Exposes FileNames options two ways. Value and DefaultValue return the unnamed instance through
 * IOptions. RequestValue returns the instance named "Request" through IOptionsSnapshot.
 */
using Microsoft.Extensions.Options;

namespace Melsano.AmpliaRegNg.Site.Services;

public class FileNamesProvider
{
  private readonly IOptions<FileNames> defaultOptions;
  private readonly IOptionsSnapshot<FileNames> optionsSnapshot;

  public FileNamesProvider(IOptions<FileNames> defaultOptions, IOptionsSnapshot<FileNames> optionsSnapshot)
  {
    this.defaultOptions = defaultOptions;
    this.optionsSnapshot = optionsSnapshot;
  }

  public FileNames Value
  {
    get { return DefaultValue; }
  }
  
  public FileNames DefaultValue
  {
    get { return defaultOptions.Value; }
  }

  public FileNames RequestValue
  {
    // IOptionsSnapshot recomputes named options once per scope, so this can reflect configuration
    // changes that DefaultValue does not.
    get { return optionsSnapshot.Get("Request"); }
  }

}
