/*
 * Operating systems, numbered from one so a default zero matches no member.
 */
namespace Melsano.WebPkiCore {

    public enum Platforms {
        Windows = 1,
        Linux = 2,
        Mac = 3
    }
}
