/*
 * Applies a buff's table-defined property changes to the owner's buffProp on add and reverses them
 * on end. Entries with property id 0 are skipped, and the loop index i also selects the matching
 * value from GetPropValue.
 */
using UnityEngine;
using System;

namespace FenvaLia
{
	public class BuffProperty : Buff {
		public override void OnAdd()
		{
			base.OnAdd ();
			bool refreshHp = false;
			for (int i = 0; i < buffBase.propIds.Length; ++i) {
				if (buffBase.propIds[i] == 0) {
					continue;
				}
				PropertyID propId = (PropertyID)buffBase.propIds[i];
				float val = GetPropValue(i);
				owner.buffProp.AddPropValueByID(propId, val);
				
				if (propId == PropertyID.Hp) {	//加地址立刻改变hp
					owner.AddHp(Convert.ToInt32(val));
					refreshHp = true;
				}
			}
			if (refreshHp)
			{
				owner.BuildRefreshPropertyNode();
			}
		}
		
		public override void OnEnd(bool bSendProperty)
		{
			base.OnEnd (bSendProperty);
			bool refreshHp = false;
			for (int i = 0; i < buffBase.propIds.Length; ++i) {
				if (buffBase.propIds[i] == 0) {
					continue;
				}
				PropertyID propId = (PropertyID)buffBase.propIds[i];
				float val = GetPropValue(i);
				owner.buffProp.AddPropValueByID(propId, -val);
				if (propId == PropertyID.Hp) {	//加地址立刻改变hp
					// On end, HP gained on add is not taken back: AddHp gets 0, and a refresh node
					// is sent only when bSendProperty is true.
					owner.AddHp(0);
					refreshHp = true;
				}
			}
			if (bSendProperty && refreshHp)
			{
				owner.BuildRefreshPropertyNode();
			}
		}
	}
	
	
}
