/*
 * Declares a callback type that takes a single untyped object parameter.
 */
using UnityEngine;
using mmo;

namespace SelteRenClient
{
	public delegate void MoveTargetReachedCallback(object param);
}
