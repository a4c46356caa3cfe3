namespace Melsano.Spa.Engine;

/// <summary>
/// Specifies elements related to a custom controller.
/// </summary>
[Obsolete]
public class CustomBusinessControllerAttribute : Attribute
{
    /// <summary>
    /// Specifies if the custom business service element needs to be automatically initialized.
    /// Default is true. Set it to false to make sure your own custom initialization logic gets always run. 
    /// </summary>
    public bool AutoInitialize { get; set; } = true;
}
