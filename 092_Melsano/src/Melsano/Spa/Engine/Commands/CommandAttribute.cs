namespace Melsano.Spa.Engine.Commands;

/// <summary>
/// Names a command line tool command and says what it does (shown by "help").
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public class CommandAttribute : Attribute
{
    public string Name { get; }
    public string? Description { get; }

    public CommandAttribute(string name, string? description = null)
    {
        Name = name;
        Description = description;
    }
}
