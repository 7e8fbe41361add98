/*
 * Factory contract: an implementer builds a Buff for a given id and level.
 */
using mmo;

namespace FenvaLia
{
    public interface BuffCreator
    {
        Buff NewBuff(int id, int level);
    }
}
