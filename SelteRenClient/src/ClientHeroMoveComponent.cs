/*
 * A component that, once attached, leaves its hero standing and not moving; its per-frame update
 * does nothing.
 */
namespace SelteRenClient
{
    public class ClientHeroMoveComponent : HeroComponent
    {
        public override void OnAttach()
        {
            owner.bMoving = false;
            owner.aniState = AniState.Stand;
        }
        public override void OnUpdate(int deltaTime)
        {

        }
    }
}
