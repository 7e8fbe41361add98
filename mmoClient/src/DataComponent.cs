/*
 * Abstract component that, once attached, registers itself as owner.dataComponent, takes over
 * property, message, error and server-id packets, and starts a one-minute timer for clock
 * rollovers. Property packets update owner.propTable, while message and error packets go straight
 * to the view through NotifyView. Subclasses override the hour, day, month and year hooks and call
 * OnUserDataOK once user data is ready.
 */
using System;

namespace mmo.Client
{
	/////////////////////////////////////////////////////////////////
	// 客户端组件的扩展类

	// data,state,propTable直接相关类
	public abstract class DataComponent : ClientComponent
	{
		DateTime dtLast;
		public override void OnAttach()
		{
			owner.dataComponent = this;
			owner.netConn.AddPacketHandler((int)ProtocolId.PropertyChanged, OnPkgPropChanged);
			owner.netConn.AddPacketHandler((int)ProtocolId.PropertyDelta, OnPkgPropDelta);
			owner.netConn.AddPacketHandler((int)ProtocolId.PropertiesMgr, OnPkgPropMgr);
			owner.netConn.AddPacketHandler((int)ProtocolId.ShowMsg, OnPkgShowMsg);
			owner.netConn.AddPacketHandler((int)ProtocolId.ErrorResult, OnPkgErrResult);
			owner.netConn.AddPacketHandler((int)ProtocolId.SvrId, OnPkgSvrId);

			dtLast = Timer.GameNow();
			owner.timerMgr.AddTimer(1000 * 60, OnMinute);
		}

		/// <summary>
		/// Fields are compared separately against the previous check, so passing midnight fires
		/// OnHourChanged then OnDayChanged, and a year boundary fires all four in that order;
		/// dtLast is updated only after the hooks run.
		/// </summary>
		void OnMinute(int timer)
		{
			DateTime dtNow = Timer.GameNow();
			if (dtNow.Hour != dtLast.Hour)
				OnHourChanged();
			if (dtNow.Day != dtLast.Day)
				OnDayChanged();
			if (dtNow.Month != dtLast.Month)
				OnMonthChanged();
			if (dtNow.Year != dtLast.Year)
				OnYearChanged();
			dtLast = dtNow;
		}

		public virtual void OnHourChanged()
		{
		}

		public virtual void OnDayChanged()
		{
		}

		public virtual void OnMonthChanged()
		{
		}

		public virtual void OnYearChanged()
		{
		}

		/// <summary>
		/// Reports readiness three ways: a DataOK event, the monitor, and the view method
		/// "OnDataOK".
		/// </summary>
		public void OnUserDataOK()
		{
			owner.eventMgr.AddEvent((int)ClientEventId.DataOK);
			if (null != owner.monitor)
				owner.monitor.OnDataOK();
			owner.NotifyView("OnDataOK", null);
		}

		int OnPkgErrResult(Packet pk)
		{
			owner.NotifyView("ShowErrorResult", pk);
			return 0;
		}

		int OnPkgShowMsg(Packet pk)
		{
			owner.NotifyView("ShowMsgFromServer", pk);
			return 0;
		}

		int OnPkgPropDelta(Packet pk)
		{
			PacketProperty propPkg = pk as PacketProperty;
			owner.NotifyView("OnPropDelta", propPkg);
			return 0;
		}

		int OnPkgPropChanged(Packet pk)
		{
			PacketProperty propPkg = pk as PacketProperty;
			PrintLog("PropChanged " + propPkg.tableName + "," + propPkg.propName + "," + propPkg.propValue + ", " + propPkg.reason);
			// Changes for tables not yet in owner.propTable (filled from PropertiesMgr packets by OnPkgPropMgr) are dropped, not buffered.
			if (owner.propTable.ContainsKey(propPkg.tableName))
			{
				owner.propTable[propPkg.tableName].SetProp(propPkg.propName, propPkg.propValue, propPkg.reason);
			}
			return 0;
		}

		/// <summary>
		/// An existing table is refreshed with CopyFrom, so the stored PropMgr instance stays the
		/// same; a new table stores the packet's own PropMgr object.
		/// </summary>
		int OnPkgPropMgr(Packet pk)
		{
			PacketPropMgr propMgrPkg = pk as PacketPropMgr;
			PrintLog("RefreshProperties " + propMgrPkg.propMgr.tableName);
			if (owner.propTable.ContainsKey(propMgrPkg.propMgr.tableName))
			{
				owner.propTable[propMgrPkg.propMgr.tableName].CopyFrom(propMgrPkg.propMgr);
			}
			else
			{
				owner.propTable.Add(propMgrPkg.propMgr.tableName, propMgrPkg.propMgr);
			}
			return 0;
		}

		int OnPkgSvrId(Packet pk)
		{

			PacketSimple p = pk as PacketSimple;
			owner.svrId = p.num;
			return 0;
		}
	}

}
