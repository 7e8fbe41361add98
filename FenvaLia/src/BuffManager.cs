/*
 * Maps buff ids to factories and builds buffs from them. RegisterBuffs fills a static
 * id-to-creator table, with id 0 as the fallback that builds BuffProperty. CreateById checks the
 * id against BuffInfo.table and picks the registered creator or the fallback. Each
 * TemplateBuffCreator constructs its type and calls Init with the id and level. RegisterBuffs must
 * run before CreateById.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FenvaLia
{
	/// <summary>
	/// Generic factory: the new() constraint lets it build any Buff subclass, and Init runs before
	/// returning, so buffBase and buffLevel are set.
	/// </summary>
	public class TemplateBuffCreator<T> : BuffCreator where T : Buff, new() {
		public Buff NewBuff(int id, int level) {
			
			T b = new T();
			b.Init(id, level);
			return b;
		}
	}
	
	public class BuffMgr
	{
		/// <summary>
		/// Static and shared by all callers; a later RegisterBuff with the same id replaces the
		/// earlier creator.
		/// </summary>
		private static Dictionary<int, BuffCreator> buffMap = new Dictionary<int, BuffCreator>();
		
		public static void RegisterBuff(int id, BuffCreator creator) {
			buffMap[id] = creator;
		}
		
		public static Buff CreateById(int id, int level) {
			try{
				// Ids missing from BuffInfo.table are logged and yield null, even when a creator
				// is registered for them.
				if (!BuffInfo.table.ContainsKey(id)) {
					Console.WriteLine("Create Buff Failed! id={0}", id);
					return null;
				}
				int constId = id;
				// Unregistered ids fall back to creator 0, which builds a BuffProperty with the
				// requested id. For example, an unregistered id such as 3001 becomes a
				// BuffProperty driven by its table data.
				if (buffMap.ContainsKey(constId)) {
					return buffMap[constId].NewBuff(id, level);
				}
				else
					return buffMap[0].NewBuff(id, level);
			}
			catch (Exception e) {
				// Any exception is logged and null is returned. This covers a missing creator 0
				// when RegisterBuffs has not run and a failure inside Init.
				Console.WriteLine("Create Buff Failed! id={0},{1}", id, e.Message);
			}
			return null;
		}
		
		public static void RegisterBuffs() {
			// Entry 0 is the fallback CreateById uses; several ids share one class, such as
			// BuffXuanYun and BuffDot.
			RegisterBuff(0, new TemplateBuffCreator<BuffProperty>());
			RegisterBuff(3002, new TemplateBuffCreator<BuffXuanYun>());
			RegisterBuff(3003, new TemplateBuffCreator<BuffChunGe>());
			RegisterBuff(3007, new TemplateBuffCreator<BuffDot>());
			RegisterBuff(3008, new TemplateBuffCreator<BuffJinZhongZhao>());
			RegisterBuff(3011, new TemplateBuffCreator<BuffSilence>());
			RegisterBuff(3012, new TemplateBuffCreator<BuffTuiHua>());
			RegisterBuff(3013, new TemplateBuffCreator<BuffXuanYun>());
			RegisterBuff(3014, new TemplateBuffCreator<BuffDot>());
			RegisterBuff(3015, new TemplateBuffCreator<BuffImmuneMagic>());
			RegisterBuff(3016, new TemplateBuffCreator<BuffXuanYun>());
			RegisterBuff(3018, new TemplateBuffCreator<BuffHuoTiZhaDan>());
			RegisterBuff(3019, new TemplateBuffCreator<BuffDotArua>());
			RegisterBuff(3023, new TemplateBuffCreator<BuffImmunePhysic>());
			RegisterBuff(3027, new TemplateBuffCreator<BuffChaoFeng>());
			RegisterBuff(3028, new TemplateBuffCreator<BuffXuanYun>());
			RegisterBuff(3030, new TemplateBuffCreator<BuffXuanYun>());
			RegisterBuff(3033, new TemplateBuffCreator<BuffHot>());
			RegisterBuff(3034, new TemplateBuffCreator<BuffImmuneAll>());
			RegisterBuff(3035, new TemplateBuffCreator<BuffWuLiHuDun>());
			RegisterBuff(3036, new TemplateBuffCreator<BuffDotDamageLevelUp>());
			RegisterBuff(3037, new TemplateBuffCreator<BuffDot>());
			RegisterBuff(3038, new TemplateBuffCreator<BuffXuanYun>());
			RegisterBuff(3040, new TemplateBuffCreator<BuffSilence>());
			RegisterBuff(3042, new TemplateBuffCreator<BuffDotAndHeal>());
			RegisterBuff(3043, new TemplateBuffCreator<BuffDot>());
			RegisterBuff(3044, new TemplateBuffCreator<BuffDotAndHeal>());
			RegisterBuff(3045, new TemplateBuffCreator<BuffDot>());
			RegisterBuff(3047, new TemplateBuffCreator<BuffJinZhongZhao>());
			RegisterBuff(3500, new TemplateBuffCreator<BuffMoFaHuDun>());
			RegisterBuff(3501, new TemplateBuffCreator<BuffWuLiHuDun>());
			RegisterBuff(3502, new TemplateBuffCreator<BuffDot>());
			RegisterBuff(3503, new TemplateBuffCreator<BuffHotPercent>());
			RegisterBuff(3505, new TemplateBuffCreator<BuffImmunePhysic>());
			RegisterBuff(3506, new TemplateBuffCreator<BuffImmuneMagic>());
			RegisterBuff(3508, new TemplateBuffCreator<BuffDamageReturn>());
			RegisterBuff(3509, new TemplateBuffCreator<BuffImmuneMagic>());
			RegisterBuff(3510, new TemplateBuffCreator<BuffImmunePhysic>());
			RegisterBuff(3511, new TemplateBuffCreator<BuffManYanZuZhou>());
			RegisterBuff(3512, new TemplateBuffCreator<BuffRongYanFuShi>());
			RegisterBuff(3514, new TemplateBuffCreator<BuffStopAttack>());
			RegisterBuff(3519, new TemplateBuffCreator<BuffTuiHua>());
			RegisterBuff(3521, new TemplateBuffCreator<BuffDotAruaPercent>());
			RegisterBuff(3522, new TemplateBuffCreator<BuffFullHpOnEnd>());
		}
	}
}
