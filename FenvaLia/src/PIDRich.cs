/*
 * Ids from 4000 to 4010, each one more than the last, mixing c2s and s2c names.
 */
namespace FenvaLia
{
	public enum PIDRich
	{
		Invalid = 4000,
        c2sBuyTimes, // 4001
        c2sBuyItem,  // 4002
        c2sEnter, // 4003
        s2cEnter, // 4004
        c2sGo, // 4005
        s2cStep, // 4006 
        c2sGetCurPosAward,  // 4007 
        s2cAward, // 4008 
        c2sUncover, // 4009 
        s2cAwardList, // 4010
    }
}
