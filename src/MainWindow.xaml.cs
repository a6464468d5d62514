/*
 * Keeps a table of display boards (code, name, address, IP) in Data.xml beside the executable, and
 * sends clock time, slogan text or display-mode switches to each board in a chosen code range.
 * Each button handler on the pageTime page first validates the range with CheckPara. It then loops
 * over the codes, finds each board's row in dtBoard, parses its IP and address, calls ChkTime at
 * port 4001 and logs the outcome with Fun_ListMsg. Repeating time sync runs IntervalTime on a
 * background thread for as long as ClaPara.Run is true. Settings are loaded from an INI file in
 * InitPara and saved in Window_Closing, including whether sync was running, so it can restart on
 * the next launch.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.Runtime.InteropServices;
using System.Windows.Interop;

namespace Zenrelor
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// thTime drives the clock label. thChkTime holds the repeating-sync thread and is null
        /// whenever that sync is stopped.
        /// </summary>
        Thread thTime = null;
        Thread thChkTime=null;

        #region 禁止窗口最大化（P/Invoke）
        /// <summary>
        /// Win32 calls used by DisableMaximizeBox to edit the native window style.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetWindowLong")]
        public static extern int GetWindowLong(IntPtr hwnd, int nIndex);

        [DllImport("user32.dll", EntryPoint = "SetWindowLong")]
        public static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        [DllImport("user32.dll", EntryPoint = "SetWindowPos")]
        private static extern int SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, int uFlags);
        #endregion

        /// <summary>
        /// Shared by the board grid, which binds to its DefaultView, and by every send loop.
        /// Handlers index it as "code" and "address", which resolve to the "Code" and "Address"
        /// columns because DataTable column lookup ignores case when the name is unambiguous.
        /// </summary>
        DataTable dtBoard = new DataTable();
        pageAdd padd = new pageAdd();
        pageTime ptime = new pageTime();
        ClaTime ChkTime = new ClaTime();
        public MainWindow()
        {
            InitializeComponent();

            //捕捉未处理异常
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
        }
        #region 异常消息
        /// <summary>
        /// Raised for exceptions on any thread, including the background threads started here. The
        /// message box shows the full exception text, but it does not stop the process from ending.
        /// </summary>
        void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            MessageBox.Show(e.ExceptionObject.ToString());
        }
        #endregion
        #region 禁止窗口最大化
        /// <summary>
        /// Reads the current window style, clears or sets both the maximize and minimize bits, and
        /// writes the style back. The window needs a real handle, which is why this runs from
        /// Window_Loaded. For example, WS_OVERLAPPEDWINDOW (0x00CF0000) with both bits cleared
        /// becomes 0x00CC0000.
        /// </summary>
        private void DisableMaximizeBox(bool isDisable)
        {
            #region const_variables
            const int GWL_STYLE = -16;
            const int WS_MAXIMIZEBOX = 0x00010000;
            const int WS_MINIMIZEBOX = 0x00020000;

            const uint SWP_NOSIZE = 0x0001;
            const uint SWP_NOMOVE = 0x0002;
            const uint SWP_FRAMECHANGED = 0x0020;
            #endregion
            IntPtr myHwnd = (new WindowInteropHelper(this)).Handle;
            int style = GetWindowLong(myHwnd, GWL_STYLE);

            if (isDisable)
            {
                style &= ~WS_MAXIMIZEBOX;//取消最大化按钮
                style &= ~WS_MINIMIZEBOX; //取消最小化按钮
            }
            else
            {
                style |= WS_MAXIMIZEBOX;
                style |= WS_MINIMIZEBOX;
            }
            SetWindowLong(myHwnd, GWL_STYLE, style);

            //引发Frame Change让设置生效
            SetWindowPos(myHwnd, IntPtr.Zero, 0, 0, 0, 0, (int)(SWP_NOMOVE | SWP_NOSIZE | SWP_FRAMECHANGED));
        }
        #endregion
        /// <summary>
        /// InitBoardList must run before InitPara. InitPara may call btntime_Click to resume sync,
        /// and that path reads board rows from dtBoard.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            DisableMaximizeBox(true);     //窗口加载完成，设置样式      
            thTime = new Thread(ListTime);
            thTime.IsBackground = true;
            thTime.Start();
            InitBoardList();
            InitPageTime();
            InitPara();
            frameMain.Navigate(ptime);
        }
        #region 校时
        /// <summary>
        /// Subscribes the pageTime buttons to handlers in this window. Calling it a second time
        /// would make each click run its handler twice.
        /// </summary>
        void InitPageTime()
        {
            ptime.btntime.Click += btntime_Click;   //校时
            ptime.btntitle.Click += btntitle_Click; //发送标语
            ptime.btnListTitle.Click += btnChange_Click; //切换标语
            ptime.btnListTime.Click += btnListTime_Click;//切换时间
        }
        /// <summary>
        /// For each code from start to end inclusive, this looks up the board row. It silently
        /// skips a missing row or a blank or unparsable IP or address, then calls WriteStatus with
        /// true and logs success or failure. It runs on the UI thread, so the window waits for
        /// every send to finish.
        /// </summary>
        private void btnListTime_Click(object sender, RoutedEventArgs e)
        {
            if (!CheckPara()) return;
            IPAddress addr;
            DataRow[] drs;
            int address;
            // CheckPara has already confirmed that both boxes hold positive integers with start ≤
            // end, so int.Parse cannot throw here. For example, codes 3 and 5 give three lookups.
            for (int i = int.Parse(ptime.txtcode1.Text); i <= int.Parse(ptime.txtcode2.Text); i++)
            {
                // The code is compared as text. If several rows share a code, only the first is
                // used.
                drs = dtBoard.Select(string.Format("code='{0}'", i.ToString()));
                if (drs == null || drs.Length == 0)
                {
                    continue;
                }
                if (drs[0]["ipaddress"] == null || string.IsNullOrWhiteSpace(drs[0]["ipaddress"].ToString()))
                {
                    continue;
                }
                if (drs[0]["address"] == null || string.IsNullOrWhiteSpace(drs[0]["address"].ToString()))
                {
                    continue;
                }
                if (!IPAddress.TryParse(drs[0]["ipaddress"].ToString(), out addr))
                {
                    continue;
                }
                if (!int.TryParse(drs[0]["address"].ToString(), out address))
                {
                    continue;
                }
                Fun_ListMsg(string.Format("{0}号切换时间显示{1}！", i, ChkTime.WriteStatus(new IPEndPoint(addr, 4001), address,true) ? "成功" : "失败"));
            }
        }
        /// <summary>
        /// Same loop as btnListTime_Click, but it passes false to WriteStatus, which the log text
        /// reports as switching to slogan display.
        /// </summary>
        private void btnChange_Click(object sender, RoutedEventArgs e)
        {
            if (!CheckPara()) return;
            IPAddress addr;
            DataRow[] drs;
            int address;
            for (int i = int.Parse(ptime.txtcode1.Text); i <= int.Parse(ptime.txtcode2.Text); i++)
            {
                drs = dtBoard.Select(string.Format("code='{0}'", i.ToString()));
                if (drs == null || drs.Length == 0)
                {
                    continue;
                }
                if (drs[0]["ipaddress"] == null || string.IsNullOrWhiteSpace(drs[0]["ipaddress"].ToString()))
                {
                    continue;
                }
                if (drs[0]["address"] == null || string.IsNullOrWhiteSpace(drs[0]["address"].ToString()))
                {
                    continue;
                }
                if (!IPAddress.TryParse(drs[0]["ipaddress"].ToString(), out addr))
                {
                    continue;
                }
                if (!int.TryParse(drs[0]["address"].ToString(), out address))
                {
                    continue;
                }
                Fun_ListMsg(string.Format("{0}号切换标语显示{1}！", i, ChkTime.WriteStatus(new IPEndPoint(addr, 4001), address,false) ? "成功" : "失败"));
            }
        }
        /// <summary>
        /// Same lookup loop as the switch handlers. It sends the current text of txttitle to each
        /// valid board through SendTitle, and the text itself is not checked.
        /// </summary>
        private void btntitle_Click(object sender, RoutedEventArgs e)
        {
            if (!CheckPara()) return;
            IPAddress addr;
            DataRow[] drs;
            int address;
            for (int i = int.Parse(ptime.txtcode1.Text); i <= int.Parse(ptime.txtcode2.Text); i++)
            {
                drs = dtBoard.Select(string.Format("code='{0}'", i.ToString()));
                if (drs == null || drs.Length == 0)
                {
                    continue;
                }
                if (drs[0]["ipaddress"] == null || string.IsNullOrWhiteSpace(drs[0]["ipaddress"].ToString()))
                {
                    continue;
                }
                if (drs[0]["address"] == null || string.IsNullOrWhiteSpace(drs[0]["address"].ToString()))
                {
                    continue;
                }
                if (!IPAddress.TryParse(drs[0]["ipaddress"].ToString(), out addr))
                {
                    continue;
                }
                if (!int.TryParse(drs[0]["address"].ToString(), out address))
                {
                    continue;
                }
                Fun_ListMsg(string.Format("{0}号屏标语发送{1}！", i, ChkTime.SendTitle(new IPEndPoint(addr, 4001), address, ptime.txttitle.Text) ? "成功" : "失败"));
            }
        }
        /// <summary>
        /// The button's caption doubles as state: "停止校时" means repeating sync is running, so a
        /// click takes the stop branch. The start branch either launches IntervalTime or, with the
        /// interval box unchecked, syncs the range once on the UI thread.
        /// </summary>
        private void btntime_Click(object sender, RoutedEventArgs e)
        {
            if (ptime.btntime.Content.ToString() == "停止校时")
            {
                if(thChkTime!=null) thChkTime.Abort();
                thChkTime = null;
                // Clearing Run also ends IntervalTime's while loop, and Window_Closing saves this
                // value, so the next launch will not resume sync.
                ClaPara.Run = false;
                ptime.btntime.Content ="校时";
                ptime.txtcode1.IsEnabled = ptime.txtcode2.IsEnabled = ptime.txtInterval.IsEnabled = ptime.chkInterval.IsEnabled = ptime.btnListTime.IsEnabled = ptime.btnListTitle.IsEnabled = ptime.btntitle.IsEnabled = true;
            }
            else
            {
                if (!CheckPara()) return;
                if (ptime.chkInterval.IsChecked.Value)
                {
                    // Run must be true before the thread starts, otherwise IntervalTime's while
                    // test fails at once and the thread exits.
                    ClaPara.Run = true;
                    ptime.btntime.Content = "停止校时";
                    // The range, interval and mode controls stay disabled while running, because
                    // IntervalTime copies their values once at start and would not see later
                    // edits.
                    ptime.txtcode1.IsEnabled = ptime.txtcode2.IsEnabled = ptime.txtInterval.IsEnabled = ptime.chkInterval.IsEnabled = ptime.btnListTime.IsEnabled = ptime.btnListTitle.IsEnabled = ptime.btntitle.IsEnabled =  false;
                    thChkTime=new Thread(IntervalTime);
                    thChkTime.IsBackground = true;
                    thChkTime.Start();
                }
                else
                {
                    IPAddress addr;
                    DataRow[] drs;
                    int address;
                    DateTime dt;
                    // Unlike the other loops, the one-shot sync logs a reason for every board it
                    // skips.
                    for (int i = int.Parse(ptime.txtcode1.Text); i <= int.Parse(ptime.txtcode2.Text); i++)
                    {
                        drs = dtBoard.Select(string.Format("code='{0}'", i.ToString()));
                        if (drs == null || drs.Length == 0)
                        {
                            Fun_ListMsg(string.Format("{0}号屏未添加！", i));
                            continue;
                        }
                        if (drs[0]["ipaddress"] == null || string.IsNullOrWhiteSpace(drs[0]["ipaddress"].ToString()))
                        {
                            Fun_ListMsg(string.Format("{0}号屏IP地址未录！", i));
                            continue;
                        }
                        if (drs[0]["address"] == null || string.IsNullOrWhiteSpace(drs[0]["address"].ToString()))
                        {
                            Fun_ListMsg(string.Format("{0}号屏地址未录！", i));
                            continue;
                        }
                        if (!IPAddress.TryParse(drs[0]["ipaddress"].ToString(), out addr))
                        {
                            Fun_ListMsg(string.Format("{0}号屏IP地址错误！", i));
                            continue;
                        }
                        if (!int.TryParse(drs[0]["address"].ToString(), out address))
                        {
                            Fun_ListMsg(string.Format("{0}号屏地址错误！", i));
                            continue;
                        }
                        // In local mode, if more than 10 ms have passed since the last whole
                        // second, this sleeps to the next one. For example, at 12:00:05.730 it
                        // sleeps 270 ms and re-reads the time, about 12:00:06.000.
                        dt = DateTime.Now;
                        if (ptime.radlocal.IsChecked.Value)
                        {
                            if (dt.Millisecond > 10)
                            {
                                Thread.Sleep(1000 - dt.Millisecond);
                                dt = DateTime.Now;
                            }
                        }
                        // At the top of an hour (minute 0, second 0) it waits one second and
                        // re-reads the time. This check looks at local time before any server is
                        // asked.
                        if (dt.Minute == 0 && dt.Second == 0)
                        {
                            Thread.Sleep(1000);
                            dt = DateTime.Now;
                        }
                        if (!ptime.radlocal.IsChecked.Value)
                        {
                            // Server name and port come from ClaPara, which InitPara fills from
                            // the INI file when those entries are not blank.
                            SNTPTimeClient sntpClient = new SNTPTimeClient(ClaPara.Ntp, ClaPara.Port.ToString());
                            // A server that does not answer leaves the timestamp at 1900, which the
                            // year check below reports.
                            try { sntpClient.Connect(); } catch (Exception) { }
                            dt = sntpClient.ReceiveTimestamp;
                        }
                        // In NTP mode this year check also runs once per board, so every board in
                        // the range asks the server again and a dead server is reported once per
                        // board.
                        if (dt.Year < 2000)
                        {
                            Fun_ListMsg("校时失败：未获取到服务器时间！");
                            continue;
                        }
                        Fun_ListMsg(string.Format("{0}号屏校时{1}！", i, ChkTime.WriteTime(new IPEndPoint(addr, 4001), address, dt) ? "成功" : "失败"));
                    }
                }
            }
        }
        /// <summary>
        /// Runs on a background thread. It reads the code range, time source and interval from the
        /// UI once through synchronous Dispatcher.Invoke calls and then loops until ClaPara.Run is
        /// false.
        /// </summary>
        void IntervalTime()
        {
            IPAddress addr;
            DataRow[] drs;
            int address;
            DateTime dt;
            int txtcode1 = ptime.txtcode1.Dispatcher.Invoke(new Func<int>(() => { return int.Parse(ptime.txtcode1.Text); }));
            int txtcode2 = ptime.txtcode2.Dispatcher.Invoke(new Func<int>(() => { return int.Parse(ptime.txtcode2.Text); }));
            bool chklocal = ptime.radlocal.Dispatcher.Invoke(new Func<bool>(() => { return ptime.radlocal.IsChecked.Value; })); 
            // CheckPara has confirmed an integer of at least 10 whenever the interval box is
            // checked, so int.Parse succeeds. That covers both a button click and the restart from
            // InitPara, since both go through btntime_Click.
            int interval = ptime.txtInterval.Dispatcher.Invoke(new Func<int>(() => { return int.Parse(ptime.txtInterval.Text); }));
           
            // Seconds to milliseconds: 60 becomes 60000. The real period is this sleep plus
            // however long the pass took.
            interval *= 1000;
            // Run is tested once per pass, so a stop takes effect after the current pass and its
            // sleep.
            while (ClaPara.Run)
            {
                // dtBoard is edited on the UI thread, so each pass reads a copy taken there.
                DataTable dtPass = this.Dispatcher.Invoke(new Func<DataTable>(() => { return dtBoard.Copy(); }));
                for (int i = txtcode1; i <= txtcode2; i++)
                {
                    drs = dtPass.Select("code='" + i.ToString() + "'");
                    if (drs == null || drs.Length == 0)
                    {continue; }
                    if (drs[0]["ipaddress"] == null || string.IsNullOrWhiteSpace(drs[0]["ipaddress"].ToString()))
                    {continue; }
                    if (drs[0]["address"] == null || string.IsNullOrWhiteSpace(drs[0]["address"].ToString()))
                    {continue; }
                    if (!IPAddress.TryParse(drs[0]["ipaddress"].ToString(), out addr))
                    {continue; }
                    if (!int.TryParse(drs[0]["address"].ToString(), out address))
                    {continue; }
                    // Same whole-second, hour-boundary and year rules as the one-shot send in
                    // btntime_Click.
                    dt = DateTime.Now;
                    if (chklocal)
                    {
                        if (dt.Millisecond > 10)
                        {
                            Thread.Sleep(1000 - dt.Millisecond);
                            dt = DateTime.Now;
                        }
                    }
                    if (dt.Minute == 0 && dt.Second == 0)
                    {
                        Thread.Sleep(1000);
                        dt = DateTime.Now;
                    }
                    if (!chklocal)
                    {
                        SNTPTimeClient sntpClient = new SNTPTimeClient(ClaPara.Ntp, ClaPara.Port.ToString());
                        try { sntpClient.Connect(); } catch (Exception) { }
                        dt = sntpClient.ReceiveTimestamp;
                    }
                    if (dt.Year < 2000)
                    {
                        // Fun_ListMsg touches listmsg, which belongs to the UI thread. BeginInvoke
                        // queues the call without making this loop wait.
                        this.Dispatcher.BeginInvoke(new Action<string>((string strmsg) => {
                            Fun_ListMsg(strmsg);
                        }), "校时失败：未获取到服务器时间！");
                        continue;
                    }
                    this.Dispatcher.BeginInvoke(new Action<string>((string strmsg) =>  {
                        Fun_ListMsg(strmsg);
                    }), string.Format("{0}号屏校时{1}！", i, ChkTime.WriteTime(new IPEndPoint(addr, 4001), address, dt) ? "成功" : "失败"));
                    
                    
                }
                Thread.Sleep(interval);
            }
        }
        /// <summary>
        /// Stops at the first bad field. It shows a warning and selects and focuses that box so the
        /// user can retype it. The interval is checked only when repeating sync is enabled.
        /// </summary>
        private bool CheckPara()
        {
            int i;
            if (!int.TryParse(ptime.txtcode1.Text, out i) || i <= 0)
            {
                MessageBox.Show("起始编码错误！", "提示", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                ptime.txtcode1.SelectAll();
                ptime.txtcode1.Focus();
                return false;
            }
            int j;
            if (!int.TryParse(ptime.txtcode2.Text, out j) || j <= 0)
            {
                MessageBox.Show("结束编码错误！", "提示", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                ptime.txtcode2.SelectAll();
                ptime.txtcode2.Focus();
                return false;
            }
            if (i > j)
            {
                MessageBox.Show("起始编码不可大于结束编码！", "提示", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                ptime.txtcode1.SelectAll();
                ptime.txtcode1.Focus();
                return false;
            }
            if (ptime.chkInterval.IsChecked.Value)
            {
                int interval;
                // Accepts 10 and above and rejects anything below 10 or non-numeric.
                if (!int.TryParse(ptime.txtInterval.Text, out interval) || interval < 10)
                {
                    MessageBox.Show("间隔时间错误，值应为大于10的整数！", "提示", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    ptime.txtInterval.SelectAll();
                    ptime.txtInterval.Focus();
                    return false;
                }
            }
            return true;
        }
        #endregion
        #region 显示本地时间
        /// <summary>
        /// The first sleep lines the label up with the next whole second. Later updates are spaced
        /// by Sleep(1000) alone and are not re-aligned. The loop never exits, and the thread ends
        /// with the process because it is a background thread.
        /// </summary>
        void ListTime()
        {
            Thread.Sleep(1000 - DateTime.Now.Millisecond);
            while (true)
            {
                // The Func<bool> result exists just to give BeginInvoke a delegate. The label can
                // only be changed on its own thread.
                lblTime.Dispatcher.BeginInvoke(new Func<bool>(() =>
                {
                    lblTime.Content = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    return true;
                }));
                Thread.Sleep(1000);
            }
        }
        #endregion
        #region 单行编辑
        /// <summary>
        /// Sets the xuan flag on every row, and the grid shows it through the DefaultView binding.
        /// btnDele_Click later removes the rows flagged here.
        /// </summary>
        private void chkall_Checked(object sender, RoutedEventArgs e)
        {
            if (dtBoard.Rows.Count <= 0) return;
            for (int i = 0; i < dtBoard.Rows.Count; i++)
            {
                dtBoard.Rows[i]["xuan"] = true;
            }
        }
        private void chkall_Unchecked(object sender, RoutedEventArgs e)
        {
            if (dtBoard.Rows.Count <= 0) return;
            for (int i = 0; i < dtBoard.Rows.Count; i++)
            {
                dtBoard.Rows[i]["xuan"] = false;
            }
        }
        /// <summary>
        /// Without Data.xml, this builds the five columns. Every column except xuan is added
        /// without a type, so it holds strings. With the file present, ReadXml takes columns and
        /// types from the schema that Window_Closing writes.
        /// </summary>
        void InitBoardList()
        {
            padd.dataMain.SelectedCellsChanged += dataMain_SelectedCellsChanged;
            padd.chkall.Checked += chkall_Checked;
            padd.chkall.Unchecked += chkall_Unchecked;
            padd.btnDele.Click += btnDele_Click;
            dtBoard.TableNewRow += dtBoard_TableNewRow;
            dtBoard.RowDeleted += dtBoard_RowDeleted;
            if (!System.IO.File.Exists(AppDomain.CurrentDomain.BaseDirectory + "Data.xml"))
            {
                dtBoard.Columns.Add(new DataColumn("xuan", typeof(bool)));
                dtBoard.Columns.Add("Code");
                dtBoard.Columns.Add("BoardName");
                dtBoard.Columns.Add("Address");
                dtBoard.Columns.Add("IPAddress");
                dtBoard.TableName = "dtBoard";
            }
            else
            {
                dtBoard.ReadXml(AppDomain.CurrentDomain.BaseDirectory + "Data.xml");
            }
            padd.dataMain.ItemsSource = dtBoard.DefaultView;
        }
        /// <summary>
        /// Walks backwards because RemoveAt shifts later rows down, and a forward walk would skip
        /// the row after each removal. An unset xuan is DBNull, whose ToString is empty, so the
        /// blank test keeps the bool cast from seeing it.
        /// </summary>
        void btnDele_Click(object sender, RoutedEventArgs e)
        {
            for (int i = dtBoard.Rows.Count - 1; i >= 0; i--)
            {
                if (dtBoard.Rows[i]["xuan"] != null && !string.IsNullOrWhiteSpace(dtBoard.Rows[i]["xuan"].ToString()) && (bool)dtBoard.Rows[i]["xuan"])
                {
                    dtBoard.Rows.RemoveAt(i);
                }
            }
        }
        /// <summary>
        /// Renumbers codes 1..n in row order after each removal, so codes stay contiguous. Deleting
        /// code 2 from 1, 2, 3 leaves 1, 2. It runs once per row that btnDele_Click removes.
        /// </summary>
        void dtBoard_RowDeleted(object sender, DataRowChangeEventArgs e)
        {
            if (dtBoard.Rows.Count <= 0) return;
            for (int i = 0; i < dtBoard.Rows.Count; i++)
            {
                dtBoard.Rows[i]["code"] = i + 1;
            }
        }
        void dtBoard_TableNewRow(object sender, DataTableNewRowEventArgs e)
        {
            // The new row is not yet in Rows when this fires, so a table with 3 rows gives the new
            // row code 4.
            e.Row["code"] = e.Row.Table.Rows.Count + 1;
        }
        void dataMain_SelectedCellsChanged(object sender, System.Windows.Controls.SelectedCellsChangedEventArgs e)
        {
            if (dtBoard.Rows.Count <= 0) return;
            if (e.AddedCells.Count <= 0) return;
            // DisplayIndex is the column's on-screen position, so moving grid columns changes
            // which one acts as delete. The row removed is the grid's CurrentItem, and RowDeleted
            // then renumbers the rest.
            if (e.AddedCells[0].Column.DisplayIndex == 5)//选择删除列
            {
                DataRowView drv = padd.dataMain.CurrentItem as DataRowView;
                if (drv == null) return;
                if (MessageBox.Show("删除当前行，确认删除？", "提示", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                {
                    return;
                }
                dtBoard.Rows.Remove(drv.Row);
            }
        }
        #endregion

        private void btnSet_Click(object sender, RoutedEventArgs e)
        {
            // Reuses the single pageAdd instance, so its grid binding and event subscriptions
            // persist between visits.
            frameMain.Navigate(padd);
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // WriteSchema stores column names and types, so InitBoardList can rebuild the table
            // exactly.
            dtBoard.WriteXml(AppDomain.CurrentDomain.BaseDirectory + "Data.xml", XmlWriteMode.WriteSchema);
            ClaFile.WriteIni("FrmData","Code1",ptime.txtcode1.Text,ClaPara.strSetFilePath);
            ClaFile.WriteIni("FrmData","Code2",ptime.txtcode2.Text,ClaPara.strSetFilePath);
            ClaFile.WriteIni("FrmData","Interval",(ptime.chkInterval.IsChecked==true?"1":"0"),ClaPara.strSetFilePath);
            ClaFile.WriteIni("FrmData","IntervalTime",ptime.txtInterval.Text,ClaPara.strSetFilePath);
            ClaFile.WriteIni("FrmData","DateTime",(ptime.radlocal.IsChecked == true ? "1" : "0"),ClaPara.strSetFilePath);
            // A saved "1" makes InitPara call btntime_Click on the next launch to resume repeating
            // sync.
            ClaFile.WriteIni("FrmData", "Run", ClaPara.Run ? "1" : "0", ClaPara.strSetFilePath);
        }

        /// <summary>
        /// Restores page fields from the INI file. When entries are missing, the code boxes are
        /// empty, the interval box is unchecked and the local time source is selected.
        /// </summary>
        void InitPara()
        {
            chkAutoStart.IsChecked = ClaFile.ReadIni("Para","AutoStart","0",ClaPara.strSetFilePath)=="1";
            ptime.txtcode1.Text = ClaFile.ReadIni("FrmData","Code1","",ClaPara.strSetFilePath);
            ptime.txtcode2.Text=ClaFile.ReadIni("FrmData","Code2","",ClaPara.strSetFilePath);
            ptime.chkInterval.IsChecked = ClaFile.ReadIni("FrmData","Interval","0",ClaPara.strSetFilePath)=="1";
            ptime.txtInterval.Text = ClaFile.ReadIni("FrmData","IntervalTime","",ClaPara.strSetFilePath);
            string str = ClaFile.ReadIni("FrmData","DateTime","1",ClaPara.strSetFilePath);
            if (str == "1")
                ptime.radlocal.IsChecked = true;
            else ptime.radntp.IsChecked = true;
            str = ClaFile.ReadIni("TimeServer","IP","",ClaPara.strSetFilePath);
            if (!string.IsNullOrWhiteSpace(str))
            {
                ptime.NtpServerBox.Text = str;
                ClaPara.Ntp = str;
            }
            str = ClaFile.ReadIni("TimeServer","Port","",ClaPara.strSetFilePath);
            if (!string.IsNullOrWhiteSpace(str))
            {
                ptime.txtport.Text = str;
                // int.Parse throws if the stored port text is not numeric.
                ClaPara.Port = int.Parse(str);
            }
            // The chained assignment gives ClaPara.blNtp and the checkbox the same value.
            ptime.NtpCheckBox.IsChecked = ClaPara.blNtp = ClaFile.ReadIni("TimeServer","NTP","0",ClaPara.strSetFilePath)=="1";
            // Called directly, without a click. It takes whichever branch the button's current
            // caption selects, and the start branch still validates the restored values through
            // CheckPara.
            if (ClaFile.ReadIni("FrmData", "Run", "0", ClaPara.strSetFilePath) == "1") btntime_Click(null, new RoutedEventArgs());
        }

        private void btnTime_Click(object sender, RoutedEventArgs e)
        {
            frameMain.Navigate(ptime);
        }

        private void chkAutoStart_Checked(object sender, RoutedEventArgs e)
        {
            Fun_Kaiji(true);
        }

        private void chkAutoStart_Unchecked(object sender, RoutedEventArgs e)
        {
            Fun_Kaiji(false);
        }
        /// <summary>
        /// Adds or removes a value under the machine-wide Run key, named after the executable's
        /// file name with its full path as data. For example, D:\Tools\Board.exe gives the name
        /// "Board.exe". Writing there usually needs administrator rights, and any exception is
        /// shown to the user.
        /// </summary>
        void Fun_Kaiji(bool bl)
        {
            try
            {
                if (bl)
                {
                    string strPath = System.Reflection.Assembly.GetExecutingAssembly().Location;
                    if (!System.IO.File.Exists(strPath)) return;
                    string strafile = strPath.Substring(strPath.LastIndexOf("\\") + 1);
                    Microsoft.Win32.RegistryKey regkey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);
                    if (regkey == null) regkey = Microsoft.Win32.Registry.LocalMachine.CreateSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run");
                    regkey.SetValue(strafile, strPath);
                    regkey.Close();
                }
                else
                {
                    string strPath = System.Reflection.Assembly.GetExecutingAssembly().Location;
                    if (!System.IO.File.Exists(strPath)) return;
                    string strafile = strPath.Substring(strPath.LastIndexOf("\\") + 1);
                    Microsoft.Win32.RegistryKey regkey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);
                    if (regkey == null) regkey = Microsoft.Win32.Registry.LocalMachine.CreateSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run");
                    regkey.DeleteValue(strafile, false);
                    regkey.Close();
                }
                // Inside the try, after the registry calls, so the INI setting changes only when
                // the registry change did not throw.
                ClaFile.WriteIni("Para", "AutoStart", bl ? "1" : "0", ClaPara.strSetFilePath);
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("{0}开机启动失败：{1}",bl?"设置":"取消",ex.Message),"提示",MessageBoxButton.OK,MessageBoxImage.Exclamation);
            }
        }
        /// <summary>
        /// Must run on the UI thread. Trimming to 50 before each add keeps at most 51 lines, and
        /// each message gets a timestamp. The newest line is selected and scrolled into view.
        /// </summary>
        void Fun_ListMsg(string str)
        {
            while (listmsg.Items.Count > 50)
            {
                listmsg.Items.RemoveAt(0);
            }
            listmsg.Items.Add(str + "  " + DateTime.Now.ToString());
            listmsg.SelectedIndex = listmsg.Items.Count - 1;
            listmsg.ScrollIntoView(listmsg.Items[listmsg.Items.Count - 1]);
        }
    }
}
