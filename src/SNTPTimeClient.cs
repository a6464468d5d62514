/*
 * Sends one SNTP client request over UDP and decodes the server's receive timestamp as local time.
 * Connect must run before ReceiveTimestamp is read, since until then the 48-byte buffer is all
 * zero and the property returns 1900-01-01 UTC converted to local time.
 */
using System;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Net.Sockets;

namespace Zenrelor
{
	public enum _LeapIndicator
	{
		NoWarning	=	0,
		LastMinute61 = 1,
		LastMinute59 = 2,
		Alarm         = 3
	}

	public enum _Mode
	{
		SymmetricActive		=	0,
		SymmetricPassive	=	1,
		Client				=	2,
		Server				=	3,
		Broadcast			=	4,
		Unknown				=	5
	}
	public enum _Stratum
	{
		Unspecified		= 0,
		PrimaryReference =1,
		SecondaryReference = 2,
		Reserved = 3
	}

	/// <summary>
	/// SNTP客户端：向时间服务器发送一次请求，取回接收时间戳
	/// </summary>
	public class SNTPTimeClient
	{
		private string TimeServer;
		private string TimePort;
		//服务器应答，未连接时全为0
		private byte[] SNTPData = new byte[48];

		public SNTPTimeClient(string host, string port)
		{
			TimeServer = host;
			TimePort = port;
		}

		//应答第32至39字节：自1900-01-01 UTC起的秒数与二进制小数，转为本地时间
		public DateTime ReceiveTimestamp
		{
			get
			{
				ulong seconds = 0, fraction = 0;
				for (int i = 0; i < 4; i++)
				{
					// Bytes are big-endian: each pass shifts left one byte, so bytes 32 to 35 of
					// 00 00 01 00 give 256 seconds.
					seconds = (seconds << 8) | SNTPData[32 + i];
					fraction = (fraction << 8) | SNTPData[36 + i];
				}
				// The fraction counts units of 1/2^32 second, so a fraction of 0x80000000 adds 500
				// ms.
				double ms = seconds * 1000.0 + fraction * 1000.0 / 0x100000000L;
				return new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(ms).ToLocalTime();
			}
		}

		//发送48字节的客户端请求并等待应答，出错或超时抛出异常
		public void Connect()
		{
			using (UdpClient client = new UdpClient())
			{
				// If no reply arrives within 5000 ms, Receive throws instead of blocking
				// indefinitely.
				client.Client.ReceiveTimeout = 5000;
				client.Connect(TimeServer, int.Parse(TimePort));
				byte[] request = new byte[48];
				request[0] = 0x1B; //LI=0，版本3，模式3（客户端）
				client.Send(request, request.Length);
				IPEndPoint ep = null;
				SNTPData = client.Receive(ref ep);
			}
		}
	}
}
