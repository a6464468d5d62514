/*
 * Handles the time-server settings page. One button checks an entered NTP address and port by
 * making a live SNTP request and, on success, stores them in the shared ClaPara fields and in the
 * TimeServer section of the settings file. The other button clears both. The in-memory fields and
 * the file keys IP, Port and NTP are always written together so they stay consistent.
 */
using System;
using System.Net;
using System.Windows;
using System.Windows.Controls;
namespace Zenrelor
{
	/// <summary>
	/// Interaction logic for pageTime.xaml
	/// </summary>
	public partial class pageTime : Page
	{
		public pageTime()
		{
			this.InitializeComponent();
		}
		#region
		//验证NTP时间服务器
		private void btnchk_Click(object sender, RoutedEventArgs e)
		{
            IPAddress ip;
			// Only IPv4 or IPv6 literals pass, so a host name is rejected here before any network
			// access.
			if (!IPAddress.TryParse(NtpServerBox.Text, out ip))
			{
				MessageBox.Show("NTP时间服务器地址错误，请重新输入！", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
				NtpServerBox.SelectAll();
				NtpServerBox.Focus();
			}
			else
			{
                int port = 0;
                // Trim tolerates surrounding spaces, and zero or negative values are refused. A
                // value above 65535 passes here but fails later inside Connect, where the catch
                // below reports it.
                if (!int.TryParse(txtport.Text.Trim(), out port) || !(port > 0))
                {
                    MessageBox.Show("输入的端口号错误，请重新输入！", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                    txtport.SelectAll();
                    txtport.Focus();
                }
                else
                {
                    try
                    {
                        SNTPTimeClient objSock = new SNTPTimeClient(ip.ToString(), port.ToString());
                        // Settings are saved only after the server answers; any exception skips
                        // every write below, so a failed check leaves the old values in memory and
                        // in the file.
                        objSock.Connect();
                        ClaPara.Ntp = ip.ToString();
                        ClaPara.Port = port;
                        ClaPara.blNtp = true;
                        //保存设置文件
                        ClaFile.WriteIni("TimeServer", "IP", ip.ToString(), ClaPara.strSetFilePath);
                        ClaFile.WriteIni("TimeServer", "Port", port.ToString(), ClaPara.strSetFilePath);
                        ClaFile.WriteIni("TimeServer", "NTP", ClaPara.blNtp ? "1" : "0", ClaPara.strSetFilePath);
                        MessageBox.Show("验证成功！", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("验证失败：" + ex.Message, "提示", MessageBoxButton.OK, MessageBoxImage.Warning);                        
                    }
				}
            }
		}
		#endregion

		#region
		//重置
		private void btnreset_Click(object sender, RoutedEventArgs e)
		{
            // Reset is blocked only while the NTP option is selected and ClaPara.Run is true; in
            // every other state it proceeds.
            if (radntp.IsChecked.Value == true && ClaPara.Run == true)
            {
                MessageBox.Show("正在使用NTP时间服务器校时，不可重置NTP服务器设置！", "提示", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                NtpServerBox.Text = txtport.Text = "";
                ClaPara.Ntp = "";
                ClaPara.Port = 0;
                ClaPara.blNtp = false;
                //保存设置文件
                ClaFile.WriteIni("TimeServer", "IP", "", ClaPara.strSetFilePath);
                ClaFile.WriteIni("TimeServer", "Port", "0", ClaPara.strSetFilePath);
                ClaFile.WriteIni("TimeServer", "NTP", "0", ClaPara.strSetFilePath);
                NtpServerBox.Focus();
            }
		}
		#endregion
	}		
}
