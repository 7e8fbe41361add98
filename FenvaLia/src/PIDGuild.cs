/*
 * Guild ids that start at Invalid = 6000 and run contiguously to 6049. The c2s and s2c prefixes
 * split the members into two naming groups that share one sequence of numbers.
 */
namespace FenvaLia
{
	public enum PIDGuild
	{
		Invalid = 6000,
		c2sGuildList, //6001
		s2cGuildList, //6002
		c2sCreate, //6003
		c2sGuildData, //6004
		s2cGuildData, //6005
		c2sRequest, //6006
		s2cGuildInRequest, //6007
		s2cRequestList, //6008
		c2sRequestList,	//6009
		c2sAccept,	//6010
		c2sRefuse,	//6011
		s2cNewMember,	//6012
		c2sRank, //6013
		s2cNewRank, //6014
		c2sChangeMaster, //6015
		c2sQuit,	//6016
		s2cQuit,	//6017
		c2sKick, //6018
		c2sDismiss,	//6019
		s2cDismiss,	//6020
		c2sBuild, //6021
		s2cGuildExp, //6022
		c2sOrz,	//6023
		c2sGetOrzAward, //6024
		s2cGuildLog, //6025
		c2sModifyNotice,	//6026
		c2sModifyDesc, //6027
		c2sModifyOpt, //6028
		c2sModifyLvLimit,	//6029
		c2sModifyIcon, //6030
		c2sGuildShop, //6031
		s2cGuildShop, //6032
		c2sBuy, //6033
		c2sOpenMap, //6034
		c2sPrepareFight, //6035
		c2sWaitItem, //6036
		s2cGuildMapTimes, //6037
		c2sStageDmgList, //6038
		s2cStageDmgList, //6039
		s2cStageDataList, //6040
		s2cStageData,//6041
		c2sStageLootList, //6042
		s2cStageLootList, //6043
		c2sStageLootLog, //6044
		s2cStageLootLog, //6045
		c2sUpgradeSkill, //6046
		s2cSkill, //6047
        c2sSetCurSkill,      //6048
		/// <summary>
		/// The trailing number comments match the positional values. They stay correct only while
		/// no member is inserted or removed above them.
		/// </summary>
		s2cGuildGold //6049
    }
}
