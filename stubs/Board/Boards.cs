// 模拟程序（stand-in）：代替LED屏及其串口服务器，不是真实设备。
// 只懂Zenrelor使用的三条命令：0x01校时，0x02切换显示，0x03标语。
// 用法：Board.exe [ip] [port] [address ...]，默认 127.0.0.1 4001 1。
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Board
{
    public class Boards
    {
        TcpListener listener;
        List<int> addresses;
        //各地址最后收到的时间、星期、显示方式（true为时间）与标语
        public Dictionary<int, DateTime> Time = new Dictionary<int, DateTime>();
        public Dictionary<int, int> Week = new Dictionary<int, int>();
        public Dictionary<int, bool> Clock = new Dictionary<int, bool>();
        public Dictionary<int, string> Title = new Dictionary<int, string>();

        public Boards(IPAddress ip, int port, IEnumerable<int> addresses)
        {
            listener = new TcpListener(ip, port);
            this.addresses = new List<int>(addresses);
        }

        public int Port
        {
            get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
        }

        public void Start()
        {
            listener.Start();
            Thread th = new Thread(Accept);
            th.IsBackground = true;
            th.Start();
        }

        public void Stop()
        {
            listener.Stop();
        }

        void Accept()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (SocketException)
                {
                    return;
                }
                Thread th = new Thread(() => Serve(client));
                th.IsBackground = true;
                th.Start();
            }
        }

        //读帧：0xAA，地址，命令，长度（高字节在前），数据，校验
        void Serve(TcpClient client)
        {
            try
            {
                using (client)
                {
                    NetworkStream stream = client.GetStream();
                    byte[] head = new byte[4];
                    while (true)
                    {
                        int b = stream.ReadByte();
                        if (b < 0) return;
                        if (b != 0xAA) continue;
                        if (!ReadAll(stream, head)) return;
                        byte[] data = new byte[(head[2] << 8) | head[3]];
                        byte[] sum = new byte[1];
                        if (!ReadAll(stream, data) || !ReadAll(stream, sum)) return;
                        byte chk = (byte)(head[0] + head[1] + head[2] + head[3]);
                        foreach (byte d in data) chk += d;
                        if (chk != sum[0] || !addresses.Contains(head[0])) continue;
                        if (!Handle(head[0], head[1], data)) continue;
                        byte[] ack = { 0xAA, head[0], head[1], 0, 0, (byte)(head[0] + head[1]) };
                        stream.Write(ack, 0, ack.Length);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("连接断开：" + ex.Message);
            }
        }

        static bool ReadAll(NetworkStream stream, byte[] buffer)
        {
            for (int n = 0, r; n < buffer.Length; n += r)
            {
                r = stream.Read(buffer, n, buffer.Length - n);
                if (r == 0) return false;
            }
            return true;
        }

        //记下并打印收到的内容，不认识的命令返回false
        bool Handle(int address, int cmd, byte[] data)
        {
            lock (this)
            {
                if (cmd == 0x01 && data.Length == 7)
                {
                    Time[address] = new DateTime(2000 + data[0], data[1], data[2], data[3], data[4], data[5]);
                    Week[address] = data[6];
                    Console.WriteLine("{0}号屏 校时 {1:yyyy-MM-dd HH:mm:ss} 星期{2}", address, Time[address], data[6]);
                }
                else if (cmd == 0x02 && data.Length == 1)
                {
                    Clock[address] = data[0] == 1;
                    Console.WriteLine("{0}号屏 显示{1}", address, data[0] == 1 ? "时间" : "标语");
                }
                else if (cmd == 0x03)
                {
                    Title[address] = Encoding.GetEncoding(936).GetString(data);
                    Console.WriteLine("{0}号屏 标语 {1}", address, Title[address]);
                }
                else return false;
                return true;
            }
        }

        static void Main(string[] args)
        {
            IPAddress ip = IPAddress.Parse(args.Length > 0 ? args[0] : "127.0.0.1");
            int port = args.Length > 1 ? int.Parse(args[1]) : 4001;
            List<int> list = new List<int>();
            for (int i = 2; i < args.Length; i++) list.Add(int.Parse(args[i]));
            if (list.Count == 0) list.Add(1);
            Boards boards = new Boards(ip, port, list);
            boards.Start();
            Console.WriteLine("模拟屏已启动：{0}:{1}，地址 {2}", ip, boards.Port, string.Join(",", list));
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
