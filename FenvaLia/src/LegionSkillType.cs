/*
 * Legion and spirit skill ids with explicit values. 1202 to 1219 run in sequence, and the spirit
 * skills start at 1250 with gaps.
 */
namespace FenvaLia
{
	public enum LegionSkillType
	{
		AOE = 1202,
		HEDAN = 1203,
		HEAL = 1204,
		PHDMGREDUCE = 1205,
		MGDMGREDUCE = 1206,
		HEROSKILL = 1207,
		SILENCE = 1208,
		TUIHUA = 1209,
		SHANBENG = 1210,
		KUAISUFANZHI = 1211,
		TINGHUO = 1212,
		JIECHUZUZHOU = 1213,
		JIAOMIE = 1214,
		JIECHUXUANYUN = 1215,
		JIECHUBINGDONG = 1216,
		YAZHI = 1217,
		TUANDUIZHILIAO = 1218,
		JIZHONGHUOLI = 1219,
        /// <summary>
        /// Values 1251 and 1253 are skipped, so these ids cannot be walked as one contiguous range.
        /// </summary>
        SPIRIT_SELF_SINGLE_HP = 1250,  //自己全体治疗
        SPIRIT_ENEMY_SINGLE_HP = 1252,  //敌方全体伤害
        SPIRIT_ENEMY_SINGLE_FROZEN = 1254,  //敌方全体冰冻
        SPIRIT_ENEMY_SINGLE_STUN = 1255,  //敌方全体晕眩
        SPIRIT_SELF_SINGLE_HEAL = 1256,  //自己单体治疗
        SPIRIT_DROP_ITEM = 1257 //随机掉落
    }
}
