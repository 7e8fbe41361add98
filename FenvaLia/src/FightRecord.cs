/*
 * Builds a fight record from a FightData plus attacker and defender UserData, and writes or reads
 * it as one binary stream through Pack and Restore, whose field orders must match. MakeAtkString,
 * MakeDefString and MakeSkillString each encode one part of the record into a fresh MemoryStream
 * and return it as Base64. The two team strings pick a team row from the fight type, then write 20
 * hero slots followed by the icon hero.
 */
namespace FenvaLia
{
	using System;
	using System.IO;
	using System.Collections.Generic;
	
	public class FightRecord
	{		
		public long frSerial;
		public int type;
		public int version;
		public FightData fd;
		public UserData atkUD;
		public UserData defUD;
		public int fightTime;
		public int result;
		public int resultStar;
		public int randSeed;
		public int atkFame;
		public int defFame;
		public int readFlag;
		public int rankchange;
		private MemoryStream memStream;
		public int atkGuildSkill;
		public int defGuildSkill;
		/// <summary>
		/// Init stamps this into version.
		/// </summary>
		public static int curVersion = 3;

		public void Init(long serial, FightData data, UserData atk, UserData def, int fame, int fameLost, int _rankchange)
		{
			this.frSerial = serial;
			this.fd = data;
			// 0 means the attacker won; 1 means it lost.
			this.result = this.fd.finalWin ? 0 : 1;
			this.fightTime = mmo.Timer.TimestampNow();
			this.atkUD = atk;
			this.defUD = def;
			this.type = (int)this.fd.type;
			this.randSeed = this.fd.randomSeed;
			this.resultStar = this.fd.star;
			this.atkFame = fame;
			this.defFame = fameLost;
			this.readFlag = 0;
			this.rankchange = _rankchange;
			this.version = FightRecord.curVersion;
			this.atkGuildSkill = data.atkGuildSkillId;
			this.defGuildSkill = data.defGuildSkillId;
			this.heroskill = fd.listHeroSkill;
		}

		// 序列化为字节流
		public void Pack(BinaryWriter bw)
		{
			bw.Write(frSerial);
			bw.Write(version);
			bw.Write(type);
			bw.Write(fightTime);
			bw.Write(result);
			bw.Write(randSeed);
			atkUD.Pack(bw);
			defUD.Pack(bw);
			bw.Write(readFlag);
			bw.Write(resultStar);
			bw.Write(defFame);
			bw.Write(rankchange);
			bw.Write(atkGuildSkill);
			bw.Write(defGuildSkill);
			bw.Write(this.heroskill.Count);
			foreach(CastLegionSkill skill in this.heroskill)
			{
				 skill.Pack(bw);
			}
		}

		// 从字节流还原
		public void Restore(BinaryReader br)
		{
			this.frSerial = br.ReadInt64();
			this.version = br.ReadInt32();
			this.type = br.ReadInt32();
			this.fightTime = br.ReadInt32();
			this.result = br.ReadInt32();
			this.randSeed = br.ReadInt32();
			this.atkUD = new UserData();
			this.atkUD.Restore(br);
			this.defUD = new UserData();
			this.defUD.Restore(br);
			this.readFlag = br.ReadInt32();
			this.resultStar = br.ReadInt32();
			this.defFame = br.ReadInt32();
			this.rankchange = br.ReadInt32();
			this.atkGuildSkill = br.ReadInt32();
			this.defGuildSkill = br.ReadInt32();
			int __count = br.ReadInt32();
			for(int i = 0 ; i< __count; ++i)
			{
				CastLegionSkill skill = new CastLegionSkill();
				skill.Restore(br);
				this.heroskill.Add(skill);
			}
		}

		// 将攻击者战斗信息序列化为base64
		public string MakeAtkString()
		{
			this.memStream = new MemoryStream();
			BinaryWriter bw = new BinaryWriter(this.memStream);
			int teamIndex;
			// Only ROB, LADDER and RTPVP have a team row here; any other type logs a message and
			// returns an empty string.
			if (this.type == (int)FightType.ROB)
			{
				teamIndex = 1;
			}
			else if (this.type == (int)FightType.LADDER)
			{
				teamIndex = 0;
			}
			else if (this.type == (int)FightType.RTPVP)
			{
				teamIndex = 0;
			}
			else
			{
				System.Console.WriteLine("Not Valid FightType For Record!");
				return "";
			}
			// 计算下三个队伍的ID
			atkUD.CalcHeroTeam();
			// 发送队伍
			for (int i = 0; i < 20; i++)
			{
				HeroData hd = this.atkUD.heroInTeam[teamIndex ,i];
				if (hd != null)
				{
					bw.Write(1);
					hd.Pack(bw);
				}
				else
				{
					bw.Write(0);
				}
			}
			this.atkUD.iconHero.Pack(bw);
			// GetBuffer returns the whole internal buffer, which can be longer than the data
			// written, so only Length bytes are encoded.
			byte[] res = this.memStream.GetBuffer();
			return System.Convert.ToBase64String(res,0,(int)this.memStream.Length);
		}
		
		// 将攻击人防守英雄的信息序列化为base64
		public string MakeDefString()
		{
			this.memStream = new MemoryStream();
			BinaryWriter bw = new BinaryWriter(this.memStream);
			int teamIndex;
			if (this.type == (int)FightType.ROB)
			{
				// The defensive team rows for ROB and LADDER come from StaticData, unlike the
				// fixed rows used for the attacker.
				teamIndex = StaticData.robDefTeamIndex;
			}
			else if (this.type == (int)FightType.LADDER)
			{
				teamIndex = StaticData.ladderDefTeamIndex;
			}
			else if (this.type == (int)FightType.RTPVP)
			{
				teamIndex = 0;
			}
			else
			{
				System.Console.WriteLine("Not Valid FightType For Record!");
				return "";
			}
			// 计算下三个队伍的ID
			defUD.CalcHeroTeam();			
			// 发送队伍
			for (int i = 0; i < 20; i++)
			{
				// 获取防守队伍信息的信息
				HeroData hd = this.defUD.heroInTeam[teamIndex, i];
				if (hd != null)
				{
					bw.Write(1);
					hd.Pack(bw);
				}
				else
				{
					bw.Write(0);
				}
			}
			this.defUD.iconHero.Pack(bw);			
			byte[] res = this.memStream.GetBuffer();
			return System.Convert.ToBase64String(res,0,(int)this.memStream.Length);
		}
		//Guild Skill
		public string MakeSkillString()
		{
			this.memStream = new MemoryStream();
			BinaryWriter bw = new BinaryWriter(this.memStream);
			// The count comes first, then each skill, the same layout as the tail of Pack.
			bw.Write(this.heroskill.Count);
			foreach(CastLegionSkill skill in this.heroskill)
			{
				skill.Pack(bw);
			}
			byte[] res = this.memStream.GetBuffer();
			return System.Convert.ToBase64String(res,0,(int)this.memStream.Length);
		}
		public List<CastLegionSkill> heroskill = new List<CastLegionSkill>();
	}
}
