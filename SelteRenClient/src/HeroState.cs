/*
 * Empty state types; new heroes start with HeroStateIdle.
 */
namespace SelteRenClient
{
    public class HeroState 
    {
    }

    class HeroStateIdle : HeroState
    {
    }
}
