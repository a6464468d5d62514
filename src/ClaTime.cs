/*
 * Sends commands to display boards reached over TCP, one connection per command. The public
 * methods only pack their payload and pass it to Send. Send frames and checksums it, connects
 * within two seconds and waits up to two seconds per read for a six-byte reply that echoes address
 * and command with zero length. Every failure, thrown or not, comes back as false.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Zenrelor
{
    /// <summary>
    /// 屏通讯：经串口服务器（TCP）向屏发送时间、显示方式与标语
    /// 帧：0xAA，地址，命令，数据长度（2字节，高字节在前），数据，校验（0xAA之后各字节之和的低字节）
    /// </summary>
    public class ClaTime
    {
        #region 校时
        //命令0x01：年-2000，月，日，时，分，秒，星期（0为星期日）
        public bool WriteTime(IPEndPoint ep, int address, DateTime dt)
        {
            // 2026-12-13 08:15:06, a Sunday, packs as 1A 0C 0D 08 0F 06 00; the byte cast only
            // fits years 2000 to 2255.
            return Send(ep, address, 0x01, new byte[] { (byte)(dt.Year - 2000), (byte)dt.Month, (byte)dt.Day, (byte)dt.Hour, (byte)dt.Minute, (byte)dt.Second, (byte)dt.DayOfWeek });
        }
        #endregion

        #region 切换显示
        //命令0x02：1显示时间，0显示标语
        public bool WriteStatus(IPEndPoint ep, int address, bool clock)
        {
            return Send(ep, address, 0x02, new byte[] { (byte)(clock ? 1 : 0) });
        }
        #endregion

        #region 标语
        //命令0x03：GB2312编码的标语
        public bool SendTitle(IPEndPoint ep, int address, string text)
        {
            try
            {
                return Send(ep, address, 0x03, Encoding.GetEncoding(936).GetBytes(text));
            }
            catch (Exception)
            {
                return false;
            }
        }
        #endregion

        //发送一帧并等待约2秒的应答（同地址、同命令、无数据、校验正确），任何错误返回false
        bool Send(IPEndPoint ep, int address, byte cmd, byte[] data)
        {
            byte[] frame = new byte[data.Length + 6];
            frame[0] = 0xAA;
            frame[1] = (byte)address;
            frame[2] = cmd;
            frame[3] = (byte)(data.Length >> 8);
            frame[4] = (byte)data.Length;
            data.CopyTo(frame, 5);
            // The checksum sums bytes 1 up to the last data byte, wrapping at 256, so
            // WriteStatus(ep, 1, true) sends AA 01 02 00 01 01 05 and expects AA 01 02 00 00 03
            // back.
            for (int i = 1; i < frame.Length - 1; i++) frame[frame.Length - 1] += frame[i];
            try
            {
                using (TcpClient client = new TcpClient())
                {
                    if (!client.ConnectAsync(ep.Address, ep.Port).Wait(2000)) return false;
                    NetworkStream stream = client.GetStream();
                    stream.ReadTimeout = 2000;
                    stream.Write(frame, 0, frame.Length);
                    byte[] ack = new byte[6];
                    // Read may return fewer bytes than asked, so it loops until all six arrive; 0
                    // means the peer closed, and a read past the timeout throws, which is caught
                    // below.
                    for (int n = 0, r; n < ack.Length; n += r)
                    {
                        r = stream.Read(ack, n, ack.Length - n);
                        if (r == 0) return false;
                    }
                    return ack[0] == 0xAA && ack[1] == frame[1] && ack[2] == cmd && ack[3] == 0 && ack[4] == 0 && ack[5] == (byte)(ack[1] + ack[2]);
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
