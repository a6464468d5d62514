using System;

namespace Zenrelor
{
    /// <summary>
    /// 运行参数：主窗口与校时页共用
    /// </summary>
    public static class ClaPara
    {
        //间隔校时是否运行
        public static bool Run = false;
        //NTP时间服务器IP
        public static string Ntp = "";
        //NTP时间服务器端口
        public static int Port = 123;
        //NTP服务器是否已验证
        public static bool blNtp = false;
        //设置文件路径
        public static string strSetFilePath = AppDomain.CurrentDomain.BaseDirectory + "Set.ini";
    }
}
