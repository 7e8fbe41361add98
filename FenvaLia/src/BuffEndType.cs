using mmo;

namespace FenvaLia
{
    /// <summary>
    /// Why a buff ended.
    /// </summary>
    public enum BuffEndType
    {
        Normal = 0,   // 持续时间用尽
        Expired = 1,  // 过期
        Clean = 2,    // 清除
    }
}
