/*
 * Declares the delegate signatures and interfaces that the networking, timer and component code
 * share, and the ProtocolId enum that numbers packet kinds. The delegates carry packets, result
 * codes, timer and event ids, plain parameters, and the connection that a ConnectionProvider
 * supplies. SocketOwner receives socket life-cycle events, and IBaseComponent is attached to an
 * owner and updated with an elapsed time.
 */
using System;
namespace mmo
{
    public delegate int PacketHandler(Packet pk);
    public delegate void PacketPostProcessor(Packet pk, int resCode);


    public interface PacketCreator
    {
        Packet NewPacket();
    }

    public delegate int PacketPreprocessor(Packet pk);
    public delegate void HourChanged();
    public delegate void DelegateObjParam(object param);
    public delegate void DelegateStrParam(string param);
    public delegate void CommCallback1(object param);
    public delegate void CommCallback0();
    public delegate void DelegateIntParam(int param);

    public interface IBaseComponent
    {
        void SetOwner(System.Object obj);
        void OnAttach();
        void OnUpdate(int deltaTime);
    }

    /// <summary>
    /// Every member has an explicit number, so reordering members leaves their values unchanged.
    /// </summary>
    public enum ProtocolId
    {
        Invalid = 0,
        Ping = 1,	//心跳包
        RandomSeed = 2,
        Version = 3,//上报客户端版本号，用于渠道
        Echo = 4,	//测试执行效率用的echo包
        Chat = 5,	//聊天
        PkgContainer = 6,	//多个数据包打为一包的容器

        TokenLogin = 7,	//token方式登录请求
        TokenLoginResult = 8,
        Login = 9,
        LoginResult = 10,
        Register = 11,
        RegisterResult = 12,
        UpdateAccount = 13,
        UpdateAccountResult = 14,
        NeedDataOk = 15,
        SimpleRequest = 16,
        SimpleResponse = 17,
        PkgResp = 18,
        ErrorResult = 19,
        PropertyChanged = 20,
        PropertyDelta = 21,
        PropertiesMgr = 22,
        ShowMsg = 23,
        SvrId = 24,

    }

    public delegate void DelegateNoParam();
    public interface SocketOwner
    {
        void OnSocketReady();
        void OnSocketClose();
        void OnUnregisterPacket();
    }

    public delegate void ErrorLogger(string str); 
    public delegate void InternalEventHandler(int evtId);
    public delegate void TimerDelegate(int timerId);

    public delegate NetConnection ConnectionProvider();


    /// <summary>
    /// Receives one line's index together with the fields already split from it.
    /// </summary>
    public delegate void LineParser(int lineIdx, string[] fields);
}
