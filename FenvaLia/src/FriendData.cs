/*
 * Holds a friend entry: the friend's short profile, one showcased hero, strength-exchange counters
 * and a map of heroes keyed by heroId. GetHeroList and CopyHeroData share a fallback. When no
 * heroes are selected, they take the heroes named by StaticData constants (first_summon_hero,
 * second_summon_hero, third_hero, second_hero_1..3, third_hero_1..3), if owned. Pack and Restore
 * use the same field order.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace FenvaLia
{
	// 友情
	public class FriendData
	{
		public UserShortData friend = new UserShortData();
		public HeroData friendHero = new HeroData();//好友的一个英雄
		public int strength = 0;
		public int send_str_time = 0;
		public int get_str_time = 0;
		public Dictionary<int, HeroData> roles = new Dictionary<int, HeroData>();
		
		/// <summary>
		/// Gets the hero list.
		/// </summary>
		/// <returns>
		/// The hero list.
		/// </returns>
		public List<HeroData> GetHeroList()
		{
			List<HeroData> list = new List<HeroData>();
			foreach(HeroData hero in roles.Values)
			{
				// Only heroes with a positive pos[3] are listed; when none are, the constant-based
				// fallback fills the list.
				if(hero.pos[3] > 0)
					list.Add(hero);
			}
			
			if(list.Count <= 0)
			{
				int first = StaticData.GetConstVal("first_summon_hero");
				int second = StaticData.GetConstVal("second_summon_hero");
				int third = StaticData.GetConstVal("third_hero");
				if(roles.ContainsKey(first))
					list.Add(roles[first]);
				if(roles.ContainsKey(second))
					list.Add(roles[second]);
				if(roles.ContainsKey(third))
					list.Add(roles[third]);
				// i runs 1..3, so after first, second and third the ids alternate second_hero_i
				// then third_hero_i.
				for(int i = 1; i < 4; ++i)
				{
					int secondHeroId = StaticData.GetConstVal("second_hero_"+i);
					int thirdHeroId = StaticData.GetConstVal("third_hero_"+i);
					if(roles.ContainsKey(secondHeroId))
						list.Add(roles[secondHeroId]);
					if(roles.ContainsKey(thirdHeroId))
						list.Add(roles[thirdHeroId]);
				}
			}
			return list;
		}
		
		public void CopyHeroData(UserData ud)
		{
			// Starts from the user's attack team; when it is empty, the fallback adds into that
			// same list object.
			List<HeroData> list = ud.GetTeam((int)TeamIdx.Attack);
			if(list.Count <= 0)
			{
				int first = StaticData.GetConstVal("first_summon_hero");
				int second = StaticData.GetConstVal("second_summon_hero");
				int third = StaticData.GetConstVal("third_hero");
				if(ud.roles.ContainsKey(first))
					list.Add(ud.roles[first]);
				if(ud.roles.ContainsKey(second))
					list.Add(ud.roles[second]);
				if(ud.roles.ContainsKey(third))
					list.Add(ud.roles[third]);
				for(int i = 1; i < 4; ++i)
				{
					int secondHeroId = StaticData.GetConstVal("second_hero_"+i);
					int thirdHeroId = StaticData.GetConstVal("third_hero_"+i);
					if(ud.roles.ContainsKey(secondHeroId))
						list.Add(ud.roles[secondHeroId]);
					if(ud.roles.ContainsKey(thirdHeroId))
						list.Add(ud.roles[thirdHeroId]);
				}
			}
			foreach(HeroData h in list)
			{
				// Add throws if a hero id is already in roles or repeats in the list, so this
				// expects an empty roles map.
				roles.Add(h.heroId, h);
			}
		}
		
		public void Pack(BinaryWriter bw)
		{
			friend.Pack(bw);
            friendHero.Pack(bw);
			bw.Write(strength);
			bw.Write(send_str_time);
			bw.Write(get_str_time);
			bw.Write(roles.Count);
			// Writes the count then each hero; Restore re-keys them by heroId.
			foreach(HeroData data in roles.Values)
			{
				data.Pack(bw);
			}
		}
		
		public void Restore(BinaryReader br)
		{
			friend.Restore(br);
            friendHero.Restore(br);
			strength = br.ReadInt32();
			send_str_time = br.ReadInt32();
			get_str_time = br.ReadInt32();
			int cnt = br.ReadInt32();
			for(int i = 0; i < cnt; ++i)
			{
				HeroData hero = new HeroData();
				hero.Restore(br);
				roles.Add(hero.heroId, hero);
			}
		}
	}
}
