using mmo;
using mmo.Client;
using FenvaLia;


namespace SelteRenClient
{
    /// <summary>
    /// 客户端关卡管理
    /// </summary>
    public class ClientStage
    {
    }
}
