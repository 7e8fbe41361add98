/*
 * Keeps the leaderboard. GetTopGroup and GetTopData send simple requests; the group reply is
 * cached in lstGroup and forwarded to the view, while data replies are only forwarded. The static
 * instance points to the component attached most recently.
 */
using System.Collections.Generic;
using mmo;
using mmo.Client;
using FenvaLia;

namespace SelteRenClient
{
    // 排行榜
    public class ClientTopList : ClientComponent
    {
        public static ClientTopList instance;
        private GameData gameData;

        public override void OnAttach()
        {
            instance = this;
            gameData = owner.dataComponent as GameData;
            owner.eventMgr.AddEventHandler((int)ClientEventId.Disconnected, OnDisconnect);
            owner.netConn.AddPacketHandler((int)PIDS2C.TopListGroup, OnPkgTopListGroup);
            owner.netConn.AddPacketHandler((int)PIDS2C.TopListData, OnPkgTopListData);
        }

        private void OnDisconnect(int eventId)
        {
            ClearAll();
        }

        private void ClearAll()
        {
        }

        private int OnPkgTopListGroup(Packet pk)
        {
            PacketTopListGroup pg = (PacketTopListGroup)pk;
            // The packet's list replaces lstGroup outright.
            lstGroup = pg.lst;
            owner.NotifyView("TopListGroup", pg);

            return (int)ErrCode.OK;
        }

        private int OnPkgTopListData(Packet pk)
        {
            PacketTopListData ptl = (PacketTopListData)pk;
            owner.NotifyView("TopListData", ptl);

            return (int)ErrCode.OK;
        }

        public void GetTopGroup()
        {
            // Both extra request arguments are 0 here; GetTopData passes the list type in the
            // first one.
            gameData.SimpleRequest((int)ReqId.GetTopListGroup, 0, 0);
        }

        public void GetTopData(int type)
        {
            gameData.SimpleRequest((int)ReqId.GetTopListData, type, 0);
        }

        public Dictionary<int, List<IntAndString>> lstGroup = new Dictionary<int, List<IntAndString>>();
        public int curType = 0;
    }
}
