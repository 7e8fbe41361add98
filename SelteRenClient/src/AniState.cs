/*
 * Defines the animation states and the delegate types used to create and notify a hero's view
 * object.
 */
using UnityEngine;
using mmo;
using mmo.Client;
using FenvaLia;
namespace SelteRenClient
{
	public enum AniState {
        Stand,
        Walk,
        Attack,
        Hurt,
        Die,
        Cheer
	}
	public delegate object DelegateCreateViewObject(ClientHero hero);
	public delegate void DelegateNotifyViewObject(string method, object param, ClientHero hero);
}
