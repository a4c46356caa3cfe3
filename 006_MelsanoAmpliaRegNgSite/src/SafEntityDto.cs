/*
 * Pairs an integer code with a name; the constructor sets both and they stay publicly settable.
 */
namespace Melsano.AmpliaRegNg.Site
{
    public class SafEntityDto
    {
        public int Code { get; set; }
        public string Name { get; set; }

        public SafEntityDto(int code, string name)
        {
            Code = code;
            Name = name;
        }
    }
}
