/*
 * Desktop client window that logs a user in, lets them pick a game and one of its server lines,
 * then starts and stops a tunnel through a single NProxy3 engine while charting traffic. Login
 * runs through a modal dialog, which starts a heartbeat timer and an asynchronous fetch of the
 * game's line list into lvNodeList. Connecting makes two blocking HTTP calls on the UI thread for
 * node details and routes, then runs the engine start on the thread pool and marshals the outcome
 * back through the Dispatcher. After DialCompleted, a 5-second timer reads traffic counters from
 * shared memory and turns them into totals and chart rates. The byte counters, CurrentLine,
 * CurrentGame and currentNodeInfo are shared across these handlers, so their order matters.
 */
using GallaZa.Bean;
using GallaZa.Chart;
using GallaZa.Util;
using PeaRoxy.CommonLibrary;
using PeaRoxy.Windows;
using PeaRoxy.Windows.Network;
using RestSharp;
using RestSharp.Authenticators;
using Sparrow.Chart;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO.Pipes;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System.Windows.Threading;
using System.IO.MemoryMappedFiles;
using System.IO;
using System.Data;

namespace GallaZa
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// The init pair is the baseline taken at the first sample after a connect, and totals are
        /// measured from it. The last pair holds the previous sample. A combined last value of zero
        /// means no baseline has been taken yet, and DialCompleted resets both to zero for that
        /// reason.
        /// </summary>
        private long initBytesReceived = 0;
        private long initBytesSent = 0;
        private long lastBytesReceived = 0;
        private long lastBytesSent = 0;

        /// <summary>
        /// vpnStatusChecker samples traffic every 5 seconds and its Interval is also the divisor
        /// for rates. speedDT ticks each second only to redraw the elapsed time kept by
        /// speedStopWatch.
        /// </summary>
        private DispatcherTimer vpnStatusChecker = new DispatcherTimer();
        private DispatcherTimer speedDT = new DispatcherTimer();
        private Stopwatch speedStopWatch = new Stopwatch();

        /// <summary>
        /// Replaced wholesale each time GetNodeListInfo succeeds and bound directly as the list
        /// view's ItemsSource.
        /// </summary>
        ObservableCollection<GameLine> gameLineList;

        internal ObservableCollection<GameLine> GameLineList
        {
            get { return gameLineList; }
            set
            {
                gameLineList = value;
            }
        }

        GameLine gameLine;

        /// <summary>
        /// The only proxy engine instance the window uses; its status callback is attached in the
        /// constructor before any Start call.
        /// </summary>
        NProxy3 nproxy = new NProxy3();

        NProxyStatus3 status;

        /// <summary>
        /// Assigned from the engine's callback, which may run off the UI thread; the setter raises
        /// PropertyChanged for bindings.
        /// </summary>
        public NProxyStatus3 Status
        {
            get { return status; }
            set
            {
                status = value;
                this.OnPropertyChanged("Status");
            }
        }

        private bool startButtonIsEnabled = true;
        /// <summary>
        /// Bound to the start button. It is cleared while ProxyWork runs and set again on a failed
        /// start or on disconnect.
        /// </summary>
        public bool StartButtonIsEnabled
        {
            get { return startButtonIsEnabled; }
            set
            {
                startButtonIsEnabled = value;
                this.OnPropertyChanged("StartButtonIsEnabled");
            }
        }

        /// <summary>
        /// The line chosen at connect time; only btnConnect_Click sets it, and disconnect and dial
        /// completion update its status text.
        /// </summary>
        public GameLine CurrentLine
        {
            get { return gameLine; }
            private set
            {
                gameLine = value;
                OnPropertyChanged("CurrentLine");
            }
        }

        GameInfo currentGame;
        public GameInfo CurrentGame
        {
            get { return currentGame; }
            private set
            {
                currentGame = value;
                this.OnPropertyChanged("CurrentGame");
            }
        }

        /// <summary>
        /// Server address, port and id returned by the connect-preparation request and read later
        /// by ProxyWork on a worker thread.
        /// </summary>
        NodeInfo currentNodeInfo;

        PeaRoxy.Windows.Network.WinAPI.Route[] RouteList;

        /// <summary>
        /// Filled in InitData from the JSON text stored in the LocalGames setting.
        /// </summary>
        Dictionary<string, string> localGames;

        public MainWindow()
        {
            InitializeComponent();
            AssemblyInfo assemblyInfo = new AssemblyInfo(Assembly.GetEntryAssembly());
            // Combines the product title from the entry assembly's attributes with the version
            // constant, for example "Title (12)".
            Title = string.Format("{0} ({1})", assemblyInfo.ProductTitle, Common.Constant.VERSION_CODE);
            TBTitle.Text = Title;

            // Storyboards are looked up by key in each element's own resources; a missing key
            // yields null or a failed cast here.
            MyRocketFlyOffSb = (Storyboard)MyRocket.Resources["MyRocketFlyOffSb"];
            MyRocketNeedleSb = (Storyboard)MyRocketNeedle.Resources["MyRocketNeedleSb"];
            MyRocketFlyOffSbBack = (Storyboard)MyRocket.Resources["MyRocketFlyOffSbBack"];
            MyRocketNeedleSbBack = (Storyboard)MyRocketNeedle.Resources["MyRocketNeedleSbBack"];

            vpnStatusChecker.Tick += vpnStatusChecker_Tick;
            // Five seconds; UpdateTransmitted divides byte deltas by this same value, so rates
            // stay per second only while ticks arrive on schedule.
            vpnStatusChecker.Interval = new TimeSpan(0, 0, 5);
            this.SpeedChart.Visibility = Visibility.Visible;

            speedDT.Tick += speedDTTick;
            speedDT.Interval = new TimeSpan(0, 0, 1);

            // Routes engine status changes into statusEventHandler, which updates the bindable
            // Status property.
            nproxy.StatusEventHandler = statusEventHandler;
        }

        /// <summary>
        /// Runs on whatever thread the engine raises it from; Status is stored there and then
        /// logged through this.Status.
        /// </summary>
        void statusEventHandler(object sender, StatusEventArgs3 e)
        {
            Status = e.Status;
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                switch (e.Status)
                {
                    default:
                        break;
                }
            }), null);
            Output.WriteLine(this.Status.ToString());
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            InitData();
        }

        void InitData()
        {
            // Simulating a click opens the login dialog as soon as the window loads; since
            // ShowDialog blocks, localGames is read only after the dialog closes.
            btnLogin.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            localGames = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(Properties.Settings.Default.LocalGames);
        }

        /// <summary>
        /// 最小化窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MinButton_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// 关闭到托盘
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // mw_Closing cancels the close, so this hides the window to the tray instead of
            // exiting.
            this.Close();
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // Lets a left press anywhere on the window background drag the borderless window.
            this.DragMove();
            base.OnMouseLeftButtonDown(e);
        }

        /// <summary>
        /// Opens a named memory-mapped block written by another process and reads its first 128
        /// bytes as UTF-8 text of the form "a:b". A missing block, a bad split or a parse failure
        /// is swallowed, so that tick is simply skipped.
        /// </summary>
        void vpnStatusChecker_Tick(object sender, EventArgs e)
        {
            // Warn: UpdateTransmitted read transmitted bytes even when no vpn connection exist just to update ui :(
            try
            {
                using (MemoryMappedFile mf = MemoryMappedFile.OpenExisting("rennevio.socksredirector.txrx"))
                {
                    MemoryMappedViewAccessor mm = mf.CreateViewAccessor(0, 128);
                    byte[] data = new byte[128];

                    mm.ReadArray<byte>(0, data,0,128);
                    mm.Dispose();
                    var str = Encoding.UTF8.GetString(data).TrimEnd();
                    var d = str.Split(':');
                    if (d.Length == 2)
                    {
                        // The first field is passed as tx (sent) and the second as rx (received).
                        UpdateTransmitted(long.Parse(d[0]), long.Parse(d[1]));
                        System.Diagnostics.Debug.WriteLine(str);
                    }
                    
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same algorithm as the numeric overload, but it reads the interface's IPv4 statistics
        /// afresh for each value it needs.
        /// </summary>
        private void UpdateTransmitted(NetworkInterface vpnInterface)
        {
            // Warn: UpdateTransmitted read transmitted bytes even when no vpn connection exist just to update ui :(
            if ((lastBytesReceived + lastBytesSent) == 0)
            {
                // First sample after a reset: record the baseline and the previous sample, and
                // draw nothing yet.
                initBytesReceived = vpnInterface.GetIPv4Statistics().BytesReceived;
                initBytesSent = vpnInterface.GetIPv4Statistics().BytesSent;

                lastBytesReceived = vpnInterface.GetIPv4Statistics().BytesReceived;
                lastBytesSent = vpnInterface.GetIPv4Statistics().BytesSent;

                return;
            }

            // Total traffic in both directions since the baseline.
            long bytes = (vpnInterface.GetIPv4Statistics().BytesReceived + vpnInterface.GetIPv4Statistics().BytesSent) - (initBytesReceived + initBytesSent);

            sum_traffic_value.Text = string.Format("{0:N}", bytes / (1024.0 * 1024));
            current_speed_unit.Text = "MB";

            // Get the time difference between the last call
            double timeSpan = vpnStatusChecker.Interval.TotalSeconds;

            DateTime time = DateTime.Now;

            // Compute BPS
            double bpsReceived = Math.Round(((vpnInterface.GetIPv4Statistics().BytesReceived - lastBytesReceived) / timeSpan) / 1024, 2);
            // Rates in KB/s rounded to two places; the byte delta since the last sample is divided
            // by the 5-second interval, then by 1024.
            double bpsSent = Math.Round(((vpnInterface.GetIPv4Statistics().BytesSent - lastBytesSent) / timeSpan) / 1024, 2);


            ChartData.AddDown(new Model(time, bpsReceived));
            ChartData.AddUp(new Model(time, bpsSent));

            lastBytesReceived = vpnInterface.GetIPv4Statistics().BytesReceived;
            lastBytesSent = vpnInterface.GetIPv4Statistics().BytesSent;
        }

        /// <summary>
        /// Numeric overload fed by the shared-memory tick. Example: a first call with rx=5000 only
        /// sets baselines; a next call with rx=107400 gives (102400/5)/1024 = 20 KB/s received.
        /// </summary>
        private void UpdateTransmitted(long tx, long rx)
        {
            // Warn: UpdateTransmitted read transmitted bytes even when no vpn connection exist just to update ui :(
            if ((lastBytesReceived + lastBytesSent) == 0)
            {
                // If both counters really are zero at the first sample, the baseline stays zero
                // and the next call is again treated as the first one.
                initBytesReceived = lastBytesReceived = rx;
                initBytesSent = lastBytesSent = tx;
                return;
            }

            // Bytes moved since the baseline. For example, 3,145,728 bytes is shown below as 3.00
            // in "N" format.
            long bytes = (rx + tx) - (initBytesReceived + initBytesSent);

            sum_traffic_value.Text = string.Format("{0:N}", bytes / (1024.0 * 1024));
            current_speed_unit.Text = "MB";

            // Get the time difference between the last call
            double timeSpan = vpnStatusChecker.Interval.TotalSeconds;

            DateTime time = DateTime.Now;

            // Compute BPS
            double bpsReceived = Math.Round(((rx - lastBytesReceived) / timeSpan) / 1024, 2);
            double bpsSent = Math.Round(((tx - lastBytesSent) / timeSpan) / 1024, 2);


            // Received traffic feeds the down series and sent traffic the up series, each stamped
            // with the local time of this tick.
            ChartData.AddDown(new Model(time, bpsReceived));
            ChartData.AddUp(new Model(time, bpsSent));

            // Saves this sample so the next tick's rate covers only the last interval.
            lastBytesReceived =  rx;
            lastBytesSent =  tx;
        }

        /// <summary>
        /// Shows the stopwatch as hh:mm:ss, for example 1h 2m 3s as "01:02:03". ts.Hours is 0–23,
        /// so past a day the display wraps.
        /// </summary>
        void speedDTTick(object sender, EventArgs e)
        {
            if (speedStopWatch.IsRunning)
            {
                TimeSpan ts = speedStopWatch.Elapsed;
                current_speed_time.Text = String.Format("{0:00}:{1:00}:{2:00}", ts.Hours, ts.Minutes, ts.Seconds);
            }
        }

        /// <summary>
        /// Handler for the line's disconnect event. It switches back to the disconnected canvas,
        /// plays the reverse storyboards and stops the elapsed-time clock; the traffic sampler is
        /// left running.
        /// </summary>
        void currentNode_onDisConnected(GameLine gameLine)
        {
            //回退动画
            CanvasDisConnected.Visibility = Visibility.Visible;
            CanvasConnected.Visibility = Visibility.Collapsed;
            MyRocketFlyOffSbBack.Begin();
            MyRocketNeedleSbBack.Begin();

            //降速
            speedDT.Stop();

            speedStopWatch.Stop();

        }

        /// <summary>
        /// Handler for the line's connect event. The fly-off storyboard's Completed handler starts
        /// the needle storyboard, whose Completed handler swaps in the connected panel. The
        /// stopwatch is reset before starting so each session counts from zero.
        /// </summary>
        void currentNode_onConnected(GameLine gameLine)
        {
            //起飞动画
            MyRocketFlyOffSb.Begin();

            //加速
            sum_traffic_value.Text = String.Format("{0:N}", 0);
            speedStopWatch.Reset();
            speedStopWatch.Start();
            speedDT.Start();
            App.ShowNotifyMessage("启动成功!", Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Info);
        }

        /// <summary>
        /// 登录弹窗
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            // Any exception from the dialog, the user-info refresh (such as an unparsable expiry
            // date) or game lookup is only logged.
            try
            {
                LoginDialog loginDialog = new LoginDialog();
                loginDialog.Owner = this;
                bool? dialogResult = loginDialog.ShowDialog();
                if (dialogResult == true)
                {
                    App.LoginResponse = loginDialog.loginResponse;
                    RefreshUserInfo();
                    // Heartbeat first fires after 20 s and then every 60 s on a thread-pool
                    // thread. Each successful login assigns a new timer to the field, and Logout
                    // stops it through this reference.
                    timer = new System.Threading.Timer(CheckHeart, null, 20000, 60000);
                    // The line list is fetched only when a previously saved game selection exists;
                    // otherwise the user must pick one through the game library.
                    CurrentGame = App.GetSelectedGame();
                    if (CurrentGame!=null)
                    {
                        //更新列表
                        GetNodeListInfo();
                    }
                }
            }
            catch (Exception ex)
            {
                Output.WriteLine(ex.Message);
            }
        }

        System.Threading.Timer timer;

        /// <summary>
        /// Runs on the timer's worker thread. It posts the credentials with a random code from 100
        /// to 999 and a sign that is the MD5 of user name, password, a fixed string and that code.
        /// The response is only written to the console.
        /// </summary>
        private void CheckHeart(object state)
        {
            var client = new RestClient("https://apip.service.example/client/checkheart");
            var request = new RestRequest(Method.POST);
            request.AddParameter("username", Properties.Settings.Default.UserName);
            request.AddParameter("password", App.Password);
            int randcode = new Random().Next(100, 1000);
            request.AddParameter("randcode", randcode);
            string sign = PeaRoxy.CommonLibrary.Common.Md5(Properties.Settings.Default.UserName + App.Password + "SIGN_SALT_PLACEHOLDER" + randcode);
            request.AddParameter("sign", sign);
            IRestResponse response = client.Execute(request);
            Console.WriteLine("line"+response.Content);
        }

        /// <summary>
        /// Without a login it just refreshes the panels. Otherwise it posts the session and game id
        /// asynchronously, and the callback is marshalled to the Dispatcher because it touches
        /// controls.
        /// </summary>
        private void GetNodeListInfo()
        {
            if (App.LoginResponse == null)
            {
                RefreshUserInfo();
                return;
            }
            var client = new RestClient("http://be2.service.example/get_line_list");
            client.CookieContainer = App.CookieContainer;
            var request = new RestRequest(Method.POST);
            request.AddParameter("email", App.LoginResponse.email);
            request.AddParameter("session_id", App.LoginResponse.session_id);
            request.AddParameter("game_id", CurrentGame.Id);
            client.ExecuteAsync(request, response =>
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        // An unparsable body returns silently; an API failure shows the server
                        // message; null data keeps the current list.
                        APIBaseModel<System.Collections.Generic.List<GameLine>> apiResult = Newtonsoft.Json.JsonConvert.DeserializeObject<APIBaseModel<List<GameLine>>>(response.Content);
                        if (apiResult == null)
                        {
                            return;
                        }
                        if (!apiResult.IsSuccessed())
                        {
                            App.ShowNotifyMessage(apiResult.Message, Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Warning);
                            return;
                        }
                        if (apiResult.Data == null)
                        {
                            return;
                        }
                        // A fresh collection replaces the old one, so any previous selection in
                        // lvNodeList is lost.
                        GameLineList = new ObservableCollection<GameLine>(apiResult.Data);
                        this.lvNodeList.ItemsSource = GameLineList;
                    }
                    else
                    {
                        App.ShowNotifyMessage(response.ErrorMessage, Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Warning);
                        Console.WriteLine("StatusCode:" + response.StatusCode);
                    }
                }), null);
            });
        }

        /// <summary>
        /// Toggles the logged-in and logged-out panels. expiration_time is parsed with
        /// DateTime.Parse under the current culture and throws on a format it cannot read.
        /// </summary>
        private void RefreshUserInfo()
        {
            if (App.LoginResponse == null)
            {
                unlogined_panel.Visibility = Visibility.Visible;
                logined_panel.Visibility = Visibility.Hidden;
                return;
            }

            unlogined_panel.Visibility = Visibility.Hidden;
            logined_panel.Visibility = Visibility.Visible;
            user_name.Text = App.LoginResponse.name;

            var time = DateTime.Parse(App.LoginResponse.expiration_time);

            this.user_expiration.Text = time.ToString("yyyy.MM.dd HH:mm");
        }

        /// <summary>
        /// 对节点进行PING 包测试 用来计算延时 和丢包率
        /// </summary>
        private void PingTest()
        {
            // Queues one ping job per line in GameLineList, which must already be set; the jobs
            // write their results back onto each item from worker threads.
            foreach (var node in GameLineList)
            {
                ThreadPool.QueueUserWorkItem(new WaitCallback(PingNode), node);
            }
        }

        /// <summary>
        /// Sends four echoes with a 1000 ms timeout. Delay is the average round trip of the
        /// successful replies, or -1 if none succeed, and Lost is the failed fraction. Example:
        /// replies of 20 ms, 30 ms and two failures give Delay 25 and Lost 0.5.
        /// </summary>
        private void PingNode(object obj)
        {
            NodeInfo nodeInfo = obj as NodeInfo;
            long time = 0;
            int total = 0;
            int lost = 0;
            Ping ping = new Ping();
            for (int i = 0; i < 4; i++)
            {
                try
                {
                    total++;
                    var pingReply = ping.Send(nodeInfo.Server_address, 1000);
                    if (pingReply.Status == IPStatus.Success)
                    {
                        time += pingReply.RoundtripTime;
                    }
                    else
                    {
                        lost++;
                    }
                }
                catch (PingException)
                {
                    lost++;
                    continue;
                }


            }
            nodeInfo.Delay = (total - lost != 0) ? (int)(time / (total - lost)) : -1;
            nodeInfo.Lost = (float)((lost * 1.0) / total);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copies the handler to a local first, so a subscriber removed on another thread between
        /// the check and the call cannot cause a null invoke.
        /// </summary>
        void OnPropertyChanged(string propertyName)
        {
            var eventHandler = PropertyChanged;
            if (eventHandler != null)
            {
                eventHandler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private GameLine getSelectedNode()
        {
            return this.lvNodeList.SelectedItem as GameLine;
        }


        /// <summary>
        /// Connect sequence: pick the line, wire its events, check the game, fetch node details and
        /// routes, then start the engine off the UI thread.
        /// </summary>
        private void btnConnect_Click(object sender, RoutedEventArgs e)
        {
            this.CurrentLine = this.getSelectedNode();
            if (this.CurrentLine == null)
            {
                App.ShowNotifyMessage("线路未选择", Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Warning);
                return;
            }
            // Removing before adding keeps exactly one subscription when the same line is
            // connected again.
            this.CurrentLine.onConnected -= currentNode_onConnected;
            this.CurrentLine.onDisConnected -= currentNode_onDisConnected;
            this.CurrentLine.onConnected += currentNode_onConnected;
            this.CurrentLine.onDisConnected += currentNode_onDisConnected;
            if (CurrentGame==null)
            {
                App.ShowNotifyMessage("游戏未选择", Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Warning);
                return;
            }

            // GetNode and GetProxyIPs make blocking HTTP calls, so the window freezes until each
            // returns.
            currentNodeInfo = GetNode();
            if (currentNodeInfo == null)
            {
                return;
            }

            RouteList = GetProxyIPs();

            // Sampling pauses during the start and is resumed by DialCompleted after the counters
            // are zeroed.
            vpnStatusChecker.Stop();
            StartButtonIsEnabled = false;
            ThreadPool.QueueUserWorkItem(new WaitCallback(ProxyWork));
        }

        /// <summary>
        /// Returns the node's data only for an OK response whose result reports success. Any other
        /// case shows a notification where a message exists and returns null, which stops the
        /// connect.
        /// </summary>
        private NodeInfo GetNode()
        {
            if (App.LoginResponse == null || CurrentGame == null)
            {
                return null;
            }
            var client = new RestClient("http://be2.service.example/ready_to_connect");
            client.CookieContainer = App.CookieContainer;
            var request = new RestRequest(Method.POST);
            request.AddParameter("email", App.LoginResponse.email);
            request.AddParameter("session_id", App.LoginResponse.session_id);
            request.AddParameter("line_id", CurrentLine.Id);
            request.AddParameter("version", Common.Constant.VERSION_CODE);

            IRestResponse response = client.Execute(request);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                APIBaseModel<NodeInfo> apiResult = Newtonsoft.Json.JsonConvert.DeserializeObject<APIBaseModel<NodeInfo>>(response.Content);
                if (apiResult == null)
                {
                    return null;
                }
                if (apiResult.IsSuccessed())
                {
                    return apiResult.Data;
                }
                App.ShowNotifyMessage(apiResult.Message, Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Warning);
            }
            else
            {
                App.ShowNotifyMessage(response.ErrorMessage, Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Warning);
            }
            return null;
        }

        /// <summary>
        /// Runs on the thread pool. The device id comes from a hardware fingerprint with dashes
        /// removed, or falls back to the user name if that throws. The account string joins device
        /// id, node id and addition_ip with dashes, for example "AB12-42-x".
        /// </summary>
        private void ProxyWork(object state)
        {
            string err;
            Output.WriteLine("Start Get DeviceId");
            string deviceId = null;
            try
            {
                deviceId = PeaRoxy.Windows.FingerPrint.Value().Replace("-", string.Empty);
            }
            catch
            {
                deviceId = Properties.Settings.Default.UserName;
            }
            Output.WriteLine("DeviceId:" + deviceId);
            string account = string.Join("-", deviceId, currentNodeInfo.Id.ToString(), App.LoginResponse.addition_ip);
            string errorCode;
            // The engine is given "host:port" of the node plus credentials, account and game id.
            // On failure it reports an error code and text through out parameters.
            if (!nproxy.Start(currentNodeInfo.Server_address + ":" + currentNodeInfo.Server_port,
                Properties.Settings.Default.UserName, App.Password, account, currentGame.Id, out errorCode, out err))
            {
                // UI work after a failed start must go through the Dispatcher. Error text
                // containing "driver" gets a fixed hint about security software, and the start
                // button is always re-enabled.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (!string.IsNullOrEmpty(err))
                    {
                        if (err.Contains("driver"))
                        {
                            App.ShowNotifyMessage("安全软件可能有干扰,请移除阻止操作,并加入信任列表.", Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Warning);
                        }
                        else
                        {
                            App.ShowNotifyMessage(err, Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Warning);
                        }
                        Output.WriteLine(err);
                    }
                    StartButtonIsEnabled = true;
                }), null);
                return;
            }
            // On success the connected state is applied on the UI thread.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                DialCompleted();
            }), null);
        }

        /// <summary>
        /// 获取代理的IP段
        /// </summary>
        /// <returns></returns>
        private PeaRoxy.Windows.Network.WinAPI.Route[] GetProxyIPs()
        {
            // Returns the route array for the current game, or null when not logged in, when no
            // game is chosen, or when the response status is not OK; only the last case shows a
            // notification.
            if (App.LoginResponse == null || CurrentGame == null)
            {
                return null;
            }
            var client = new RestClient("http://be2.service.example/get_game_route");
            client.CookieContainer = App.CookieContainer;
            var request = new RestRequest(Method.POST);
            request.AddParameter("email", App.LoginResponse.email);
            request.AddParameter("session_id", App.LoginResponse.session_id);
            request.AddParameter("game_id", CurrentGame.Id);

            IRestResponse response = client.Execute(request);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                var result = Newtonsoft.Json.JsonConvert.DeserializeObject<APIBaseModel<PeaRoxy.Windows.Network.WinAPI.Route[]>>(response.Content);
                return result?.Data;
            }
            App.ShowNotifyMessage(response.ErrorMessage, Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Warning);
            return null;
        }

        private PeaRoxy.Windows.Network.WinAPI.Route[] GetProxyIPsLocal()
        {
            // Reads the same result envelope as the API from the local route file; a missing file
            // throws here.
            var result = Newtonsoft.Json.JsonConvert.DeserializeObject<APIBaseModel<PeaRoxy.Windows.Network.WinAPI.Route[]>>(System.IO.File.ReadAllText(Common.Constant.LOCAL_ROUTE_FILE));
            return result.Data;
        }

        private void btnDisConnect_Click(object sender, RoutedEventArgs e)
        {
            this.disConnect();
        }

        private void disConnect()
        {
            // Resets the tray icon and the line's status first, re-enables starting, then stops
            // the engine; the traffic sampler keeps running.
            this.myNotifyIcon.IconSource = this.TryFindResource("ic_disconnected") as BitmapImage;

            if (this.CurrentLine != null)
            {
                this.CurrentLine.IsConnected = false;
                this.CurrentLine.Status = "加速准备中";
            }
            StartButtonIsEnabled = true;
            this.nproxy.Stop();
        }

        /// <summary>
        /// 配置结束
        /// </summary>
        private void DialCompleted()
        {
            // Zeroing before the timer starts makes the first tick of this session take a fresh
            // baseline instead of computing a rate against the last session.
            lastBytesReceived = lastBytesSent = 0;
            vpnStatusChecker.Start();
            this.myNotifyIcon.IconSource = this.TryFindResource("ic_connected") as BitmapImage;

            if (this.CurrentLine != null)
            {
                this.CurrentLine.IsConnected = true;
                this.CurrentLine.Status = "节点加速中";
            }
        }

        private void MenuItem_Click_Net_Reset(object sender, RoutedEventArgs e)
        {
        }

        private void MenuItem_Click_Remove_Tap(object sender, RoutedEventArgs e)
        {
            // A running tunnel is torn down first, and then the virtual adapter is removed through
            // the static NProxy helper.
            if (this.nproxy.IsRunning())
            {
                Console.WriteLine("NProxy is Running");
                this.disConnect();
            }
            NProxy.RemoveTap();
            App.ShowNotifyMessage("虚拟网卡卸载成功,请重新加速!", Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Info);
        }

        private void MenuItem_Click_Exit(object sender, RoutedEventArgs e)
        {
            // Application-wide shutdown is the real exit path, since closing the window only hides
            // it.
            System.Windows.Application.Current.Shutdown();
        }

        private void myNotifyIcon_TrayMouseDoubleClick(object sender, RoutedEventArgs e)
        {
            this.Show();
            Activate();
            this.WindowState = WindowState.Normal;
        }

        private void mw_Closing(object sender, CancelEventArgs e)
        {
            // Cancelling keeps the process alive in the tray; myNotifyIcon_TrayMouseDoubleClick
            // shows and restores the window.
            e.Cancel = true;
            this.Hide();
        }



        private void btnRegedit_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo("http://www.service.example/"));
        }

        Storyboard MyRocketFlyOffSb;
        Storyboard MyRocketNeedleSb;
        Storyboard MyRocketFlyOffSbBack;
        Storyboard MyRocketNeedleSbBack;
        //完成起飞动画后
        private void Storyboard_Completed_MyRocketFlyOffSb(object sender, EventArgs e)
        {
            // The needle animation starts only once the fly-off animation has finished, which
            // keeps the two in sequence.
            MyRocketNeedleSb.Begin();
        }

        //完成指针动画后，显示已连接面板
        private void Storyboard_Completed_MyRocketNeedleSb(object sender, EventArgs e)
        {
            CanvasDisConnected.Visibility = Visibility.Collapsed;
            CanvasConnected.Visibility = Visibility.Visible;
        }

        private void Hyperlink_RequestNavigate_Pay(object sender, RequestNavigateEventArgs e)
        {
            // Opens the link in the system's default handler; Handled stops the frame from also
            // navigating.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

        private void btn_logout_Click(object sender, RoutedEventArgs e)
        {
            this.Logout();
        }


        private void Logout()
        {
            // Queued on the Dispatcher. It disconnects, restores all settings to their defaults,
            // stops the heartbeat and reopens the login dialog. timer.Change throws if no login
            // ever created the timer.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.disConnect();
                Properties.Settings.Default.Reset();
                timer.Change(-1,-1);
                btnLogin.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }));
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            GameLibrary gameLibrary = new GameLibrary();
            gameLibrary.Owner = this;
            // Offsets scale from a 650x400 owner size: an owner 650 wide and 400 high places the
            // dialog 250 px right and 55 px down.
            gameLibrary.Left = gameLibrary.Owner.Left + ((gameLibrary.Owner.Width * 250.0) / 650.0);
            gameLibrary.Top = gameLibrary.Owner.Top + ((gameLibrary.Owner.Height * 55) / 400.0);
            bool? dialogResult = gameLibrary.ShowDialog();
            if (dialogResult == true)
            {
                if (gameLibrary.CurrentGame==null)
                {
                    return;
                }
                // The selection is persisted before the line list is refreshed for the new game.
                CurrentGame = gameLibrary.CurrentGame;
                App.SaveSelectedGame(CurrentGame);
                //更新列表
                GetNodeListInfo();
            }
        }
    }
}
