/*
 * Shared enumerations for buildings, chat channels, common ids and buff kinds, plus a delegate
 * type that takes a content name and returns text.
 */
namespace FenvaLia
{
    public enum BuildingId
    {
        Invalid = 0,
        Hotel,
        Hall,
        BlackMarket,
        Altar,
        Shop,
        Arena,
        MailBox,      
        Casino,
        Airport,
        /// <summary>
        /// Max sits after the last real building, so it equals the member count including Invalid:
        /// Invalid is 0, Airport 9, Max 10; keep it last when adding buildings.
        /// </summary>
        Max,
    };

    public enum ChatChannel
    {
        ChatChannelWorld = 0,
        ChatChannelGuild,
        ChatChannelWisper,
        /// <summary>
        /// Max is 3, one past the last channel, so it can bound loops or arrays over channels.
        /// </summary>
        Max,
    };
    public enum CommonID
    {
        OnlineGiftIndex = 1,
        HourGift= 2,
        LevelRushRank= 3,

        /// <summary>
        /// StartHeroID has an explicit value, so a member inserted above it does not shift it.
        /// </summary>
        StartHeroID = 4,
    };
    /// <summary>
    /// Every member after the default has an explicit value and the source order is not numeric
    /// (3008 comes before 3003), so moving lines changes no value, and a new member needs its own
    /// explicit number.
    /// </summary>
    public enum BuffIndex{
		BuffIndex_Default = 0,  		// 默认
		BuffIndex_Stun =3002	,			// 眩晕
		BuffIndex_Dot =3007	,			// dot类
		BuffIndex_JinZhongZhao =3008	,			// 禁魔咒
		BuffIndex_ChunGe =3003	,			// 纯哥
		BuffIndex_Silence =3011	,			// 沉默
		BuffIndex_TuiHua =3012	,			// 蜕化
		BuffIndex_BingDong =3013	,			// 冰冻
		BuffIndex_XingHongFengBao =3014	,			// 腥红风暴
		BuffIndex_TianShenXiaFan =3015	,			// 天神下凡
		BuffIndex_ShiHua =3016	,			// 石化
		BuffIndex_HuoTiZhaDan =3018	,			// 火体炸弹
		BuffIndex_XieEGuangHuan =3019	,			// 邪恶光环
		BuffIndex_ZhenYanShuDun =3022	,			// 真焰守盾
		BuffIndex_LieYanHuaShen =3023	,			// 烈焰化身
		BuffIndex_ChaoFeng =3027	,			// 嘲讽
		BuffIndex_YaoShu = 3028	,			// 药术
		BuffIndex_YaZhi = 3030 	,			// 压制
		BuffIndex_ShouHuZhiHun = 3033	,			// 守护之魂
		BuffIndex_WuDi = 3034	,			// 无敌
		BuffIndex_BaoHuZhiShou = 3035	,			// 保护之手
		BuffIndex_DuSheDingCi = 3036	,			// 毒蛇钉刺
		BuffIndex_MoFaRanShao = 3037	,			// 魔法燃烧
		BuffIndex_BianYang = 3038	,			// 变羊
		BuffIndex_ZhiMingZuZhou = 3040	,			// 致命诅咒
		BuffIndex_ShiLingWenYi = 3042	,			// 时灵紊乱
		BuffIndex_AnYanShuMie = 3043	,			// 暗焰熄灭
		BuffIndex_XiXueGuiYongBao = 3044	,			// 吸血鬼拥抱
		BuffIndex_LiuXue = 3045	,			// 流血
		BuffIndex_ShenShengBiHu = 3047	,			// 神圣庇护
        BuffIndex_MoFaHuDun = 3500,//魔法护盾
        BuffIndex_WuLiHuDun = 3501,//物理护盾
        BuffIndex_XianJi = 3502,//先机
        BuffIndex_HuiChunShu = 3503,//回春术
        BuffIndex_WuLiMianYi = 3505,//物理免疫
        BuffIndex_MoFaMianYi = 3506,//魔法免疫
        BuffIndex_DamageReturn = 3508,//荆棘反射(按损坏返回百分比)
        BuffIndex_MoFaMianYi2 = 3509,//魔法免疫2
        BuffIndex_WuLiMianYi2 = 3510,	// 物理免疫2
        BuffIndex_ManYanZuZhou = 3511,	// 漫延诅咒
        BuffIndex_RongYanFuShi = 3512,	// 熔岩附石
        BuffIndex_ZhuoShao = 3513,	// 灼烧
        BuffIndex_TingHuo = 3514,	// 停火
        BuffIndex_ShiFaRaoLuan = 3519,	// 时法扰乱
        BuffIndex_QiangHuaXieEGuangHuan = 3521,	// 强化邪恶光环
        BuffIndex_FullHpOnEnd = 3522,	// 无论持续时间多长,buff消失时生命直接补充到满
        BuffIndex_AttackFreqToKill = 9999,	// 晕1次出伤害继续,攻击频率控制被杀
	};
    /// <summary>
    /// The argument is a content name and the return value is the text loaded for it.
    /// </summary>
    public delegate string DelegateContentLoader(string contName);
}
