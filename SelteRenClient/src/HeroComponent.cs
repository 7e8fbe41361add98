/*
 * Base for components attached to a ClientHero; SetOwner leaves owner null when given any other
 * object.
 */
using mmo;
using UnityEngine;

namespace SelteRenClient
{
    public abstract class HeroComponent : IBaseComponent
    {
        
        public ClientHero owner;

        public abstract void OnAttach();
       

        public void SetOwner(object obj)
        {
            owner = obj as ClientHero;
        }


        public virtual void OnUpdate(int deltaTime)
        {

        }
    }
}
