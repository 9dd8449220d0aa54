/*
 * Starts a single-instance WPF application and holds state that its windows share: the login
 * response and a cookie container, reached through static properties that forward to the running
 * App instance. Only the first process to create the named mutex builds and runs the App, and a
 * "-d" argument sets the Debug flag. The selected game is kept in user settings as JSON. Helpers
 * show tray balloon messages on the UI thread and build a per-user data path.
 */
using GallaZa.Bean;
using Hardcodet.Wpf.TaskbarNotification;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;
using Environment = System.Environment;
using System.Threading;
using System.Windows;
using GallaZa.Util;
using System.Reflection;

namespace GallaZa
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Kept in a static field so the mutex stays referenced for the whole run of the owning
        /// instance.
        /// </summary>
        private static Mutex myMutex;
        public static bool Debug = false;
        public static string Password;
        private APILoginResponse loginResponse;
        private CookieContainer cookieContainer = new CookieContainer();
        /// <summary>
        /// Forwards to fields of the running App, so it requires Application.Current to be this
        /// App; otherwise the cast yields null and access throws.
        /// </summary>
        public static APILoginResponse LoginResponse
        {
            get => (Current as App).loginResponse;
            set => (Current as App).loginResponse = value;
        }
        public static CookieContainer CookieContainer
        {
            get => (Current as App).cookieContainer;
            set => (Current as App).cookieContainer = value;
        }
        [STAThread]
        private static void Main(string[] args)
        {
            bool ret;
            // ret is true only when this call created the named mutex; a second launch gets false
            // and Main returns without creating any window.
            myMutex = new Mutex(true, "0bb2b347-e94f-4bf8-b5f6-b5e15918813a", out ret);
            if (ret)
            {
                // Only "-d" is recognised; any other argument is ignored.
                foreach (var param in args)
                {
                    switch (param)
                    {
                        case "-d":
                            Debug = true;
                            break;
                    }
                }
                var currentApp = new App();
                currentApp.InitializeComponent();
                // Run blocks until the application shuts down.
                currentApp.Run();
                AppDomain.CurrentDomain.ProcessExit += OnApplicationExit;
            }
        }

        private static void OnApplicationExit(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Returns null when nothing was saved; otherwise parses the JSON written by
        /// SaveSelectedGame.
        /// </summary>
        public static GameInfo GetSelectedGame()
        {
            if (string.IsNullOrEmpty(GallaZa.Properties.Settings.Default.SelectedGame))
            {
                return null;
            }
            else
            {
                return JsonConvert.DeserializeObject<GameInfo>(GallaZa.Properties.Settings.Default.SelectedGame);
            }
        }

        public static void SaveSelectedGame(GameInfo gameInfo)
        {
            // A null argument leaves the stored selection unchanged.
            if (gameInfo == null)
            {
                return;
            }
            GallaZa.Properties.Settings.Default.SelectedGame = JsonConvert.SerializeObject(gameInfo);
            GallaZa.Properties.Settings.Default.Save();
        }

        /// <summary>
        /// 清除用户的登录信息 
        /// </summary>
        public static void ClearUserInfo()
        {
            // Only the user name is cleared; the other saved login settings stay as they are.
            GallaZa.Properties.Settings.Default.UserName = null;
            GallaZa.Properties.Settings.Default.Save();
        }

        public static void ShowNotifyMessage(string message, BalloonIcon symbol)
        {
            var info = new AssemblyInfo(Assembly.GetEntryAssembly());
            ShowNotifyMessage(info.ProductTitle, message, symbol);
        }

        private static void ShowNotifyMessage(string title, string message, BalloonIcon symbol)
        {
            // BeginInvoke queues the work on the main window's thread, so callers on worker
            // threads such as RestSharp callbacks may use it; it returns before the balloon is
            // shown, and nothing appears if no TaskbarIcon named "myNotifyIcon" is found.
            Current.MainWindow.Dispatcher.BeginInvoke(new Action(() =>
            {
                var tb = Current.MainWindow.FindName("myNotifyIcon") as TaskbarIcon;
                tb?.ShowBalloonTip(title, message, symbol);
            }));
        }

        public static string GetPhoneBookPath()
        {
            // Creates the folder under local application data when missing and returns a file path
            // inside it, e.g. <LocalAppData>\rennevio\phonebook; the file itself is not created.
            string localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            string folder = localAppData + "\\rennevio";
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
            return folder + "\\phonebook";
        }
    }
}
