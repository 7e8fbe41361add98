/*
 * Holds a player's summary profile and writes it to or reads it from binary streams in two
 * layouts. Pack and Restore include the strValues list, while PackBrief and RestoreBrief omit it,
 * so each reader must be paired with its own writer. Copy fills the fields from another
 * UserShortData or from a UserData.
 */
namespace FenvaLia
{
	using System;
	using System.IO;
	using System.Collections.Generic;
	
	//用户
	public class UserShortData
	{
		public int serial;			// 流水号
		public string name = "";		// 名称
		public int level;				// 等级
		public int iconHeroId;	// 头像英雄id
		public int last_login_time;	// 上次登录的时间戳
		public int total_charge_gem;	// 总充值钻石
		private int _fame; // 炫耀
		public string signature = "";	// 签名	
		public List<string> strValues = new List<string>(); // 当时点赞类型使用才有用的字符串数组
		public int valueOfList = 0; // 前端排行榜临时使用，排行榜的值。
		public int guildId = 0;
		public string guildName = string.Empty;
		/// <summary>
		/// Builds a new HeroData on each get, with only heroId set from iconHeroId.
		/// </summary>
		public HeroData iconHero
		{
			get
			{
				var hd = new HeroData();
				hd.heroId = this.iconHeroId;
				return hd;
			}
		}
		public int fame
		{
			set
			{
				_fame = value;
			}
			get
			{
				// A negative stored fame reads as 0, so Pack, PackBrief and Copy always emit a
				// value of at least 0.
				if(_fame < 0)
				{
					return 0;
				}
				return _fame;
			}
		}
		#region 批量存取
		public virtual void Pack(BinaryWriter bw)
		{
			bw.Write(name);
			bw.Write(serial);
			bw.Write(level);
			bw.Write(iconHeroId);
			bw.Write(last_login_time);
			bw.Write(fame);
			bw.Write(signature);
			bw.Write(valueOfList);
			bw.Write(total_charge_gem);
			// The count precedes the strings so that Restore knows how many to read.
			bw.Write(strValues.Count);
			foreach (string str in strValues)
			{
				bw.Write(str);
			}
			bw.Write(guildId);
			bw.Write(guildName);
		}
		
		public virtual void Restore(BinaryReader br)
		{
			name = br.ReadString();
			serial = br.ReadInt32();
			level = br.ReadInt32();
			iconHeroId = br.ReadInt32();
			last_login_time = br.ReadInt32();
			fame = br.ReadInt32();
			signature = br.ReadString();
			valueOfList = br.ReadInt32();
			total_charge_gem = br.ReadInt32();
			int count = br.ReadInt32();
			for(int i = 0; i < count; ++i)
			{
				// Appends to the existing list rather than replacing it.
				strValues.Add(br.ReadString());
			}
			guildId = br.ReadInt32();
			guildName = br.ReadString();
		}

		// 简要查看的玩家信息打包
		public virtual void PackBrief(BinaryWriter bw)
		{
			bw.Write(name);
			bw.Write(serial);
			bw.Write(level);
			bw.Write(iconHeroId);
			bw.Write(last_login_time);
			bw.Write(fame);
			bw.Write(signature);
			bw.Write(valueOfList);
			bw.Write(total_charge_gem);
			bw.Write(guildId);
			bw.Write(guildName);
		}
		
		// 打包的信息还原
		public virtual void RestoreBrief(BinaryReader br)
		{
			name = br.ReadString();
			serial = br.ReadInt32();
			level = br.ReadInt32();
			iconHeroId = br.ReadInt32();
			last_login_time = br.ReadInt32();
			fame = br.ReadInt32();
			signature = br.ReadString();
			valueOfList = br.ReadInt32();
			total_charge_gem = br.ReadInt32();
			guildId = br.ReadInt32();
			guildName = br.ReadString();
		}
		#endregion
		#region 拷贝
		/// <summary>
		/// strValues is left unchanged; only the scalar and string fields are copied.
		/// </summary>
		public void Copy(UserShortData data)
		{
			name = data.name;
			serial = data.serial;
			level = data.level;
			iconHeroId = data.iconHeroId;
			last_login_time = data.last_login_time;
			fame = data.fame;
			signature = data.signature;
			valueOfList = data.valueOfList;
			total_charge_gem = data.total_charge_gem;
			guildId = data.guildId;
			guildName = data.guildName;
		}
		public void Copy(UserData data)
		{
			name = data.name;
			serial = data.serial;
			level = data.level;
			iconHeroId = data.iconHeroId;
			last_login_time = data.last_login_time;
			fame = data.fame;
			signature = data.signature;
			total_charge_gem = data.total_charge_gem;
			// UserData names the guild id guild_id; this overload does not touch valueOfList.
			guildId = data.guild_id;
			guildName = data.guildName;
		}
		#endregion
		public string GetSignature()
		{
			// An empty signature returns a fixed placeholder text instead.
			if (this.signature.Length == 0)
			{
				return "这家伙懒的连签名都没写";
			}
			return this.signature;
		}
	}
}
