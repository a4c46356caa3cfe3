/*
 * Names the UI theme; Light is 1 and Dark follows as 2, so the value 0 names no theme.
 */
namespace CyvoNex.Cadastro.Api
{
    public enum Themes
    {
        Light = 1,
        Dark
    }
}
