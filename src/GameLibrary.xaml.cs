/*
 * Shows the games available for the logged-in user and lets one be picked. On load it posts the
 * session from App.LoginResponse, with App's shared cookies, to the server. It then fills the list
 * view from the JSON reply on the UI thread. A double-click stores the chosen item in CurrentGame
 * and closes with DialogResult true; the close button returns false. A second loader builds the
 * same list from a local file.
 */
using GallaZa.Bean;
using Hardcodet.Wpf.TaskbarNotification;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Input;

namespace GallaZa
{
    /// <summary>
    /// GameLibrary.xaml 的交互逻辑
    /// </summary>
    public partial class GameLibrary : Window
    {
        /// <summary>
        /// Replaced as a whole on each successful load, which is why ItemsSource is reassigned
        /// instead of relying on change notification from this property.
        /// </summary>
        private ObservableCollection<GameInfo> gameList;

        /// <summary>
        /// 游戏列表
        /// </summary>
        internal ObservableCollection<GameInfo> GameList
        {
            get { return gameList; }
            set { gameList = value; }
        }

        /// <summary>
        /// 已选择的游戏
        /// </summary>
        internal GameInfo CurrentGame
        {
            // Set only by a double-click; stays null when the dialog is closed with the button.
            get;
            private set;
        }

        public GameLibrary()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            getSupportGameList();
        }

        /// <summary>
        /// 获取已支持的加速游戏列表
        /// </summary>
        private void getSupportGameList()
        {
            // Without a login response no request is sent and the list stays empty.
            var loginResponse = App.LoginResponse;
            if (loginResponse==null)
            {
                return;
            }
            var client = new RestClient("http://be2.vpnservice.example/get_game_list");
            // Sharing App's container sends the cookies that LoginDialog copied in after a
            // successful login.
            client.CookieContainer = App.CookieContainer;
            var request = new RestRequest(Method.POST);
            request.AddParameter("email", loginResponse.email);
            request.AddParameter("session_id", loginResponse.session_id);

            // The callback runs off the UI thread, so all handling is moved to this window's
            // dispatcher before lvGameList is touched.
            client.ExecuteAsync(request, response => {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Outcomes: non-200 shows the transport error; an API failure shows the server
                    // message; a null body or null Data leaves the list unchanged without any
                    // message; only a successful reply with data rebinds the list.
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        var apiResponse = JsonConvert.DeserializeObject<APIBaseModel<List<GameInfo>>>(response.Content);
                        if (apiResponse == null)
                        {
                            return;
                        }
                        if (!apiResponse.IsSuccessed())
                        {                            
                            App.ShowNotifyMessage(apiResponse.Message, BalloonIcon.Warning);
                            return;
                        }
                        if (apiResponse.Data == null)
                        {
                            return;
                        }
                        GameList = new ObservableCollection<GameInfo>(apiResponse.Data);
                        lvGameList.ItemsSource = GameList;
                    }
                    else
                    {
                        App.ShowNotifyMessage(response.ErrorMessage, BalloonIcon.Warning);                      
                        Console.WriteLine("StatusCode:" + response.StatusCode);
                    }
                }));
            });
        }

        /// <summary>
        /// 获取本地游戏列表
        /// </summary>
        private void getSupportGameListLocal()
        {
            // Parses the same reply envelope as the server call, reading the file at
            // LOCAL_GAME_FILE with the system's default encoding; file errors propagate to the
            // caller because nothing catches them.
            var apiResponse = JsonConvert.DeserializeObject<APIBaseModel<List<GameInfo>>>(File.ReadAllText(Common.Constant.LOCAL_GAME_FILE, Encoding.Default));
            if (apiResponse == null)
            {
                return;
            }
            if (!apiResponse.IsSuccessed())
            {
                App.ShowNotifyMessage(apiResponse.Message, BalloonIcon.Warning);
                return;
            }
            if (apiResponse.Data == null)
            {
                return;
            }
            GameList = new ObservableCollection<GameInfo>(apiResponse.Data);
            lvGameList.ItemsSource = GameList;
        }

        /// <summary>
        /// 关闭窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Gives ShowDialog a false result so the caller knows no game was chosen.
            DialogResult = false;
            Close();
        }

        private void lvGameList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // SelectedItem may be null if nothing is selected, yet DialogResult is still true, so
            // callers should check CurrentGame for null.
            CurrentGame = lvGameList.SelectedItem as GameInfo;
            DialogResult = true;
            Close();
        }
    }
}
