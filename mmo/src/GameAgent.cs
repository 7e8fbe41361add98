using System;
using System.Net.Sockets;
using System.Security.Cryptography;

using Zip = ICSharpCode.SharpZipLib.Zip;

namespace mmo
{
	//处理游戏配置文件的传递
	public delegate void TxtTableParser(int lineIdx ,string[] arr,Object param);
}
