/*
 * Logs the user in: the account, the trimmed password and the assembly version are posted to the
 * server. On a successful reply each response cookie is copied into App.CookieContainer, the user
 * name and the remember and auto-login options are saved, the password goes to App.Password, and
 * the reply data is kept in loginResponse before the dialog closes with true. On load, the saved
 * values are restored; if auto-login is on, the confirm click is raised so the login runs without
 * user input.
 */
using GallaZa.Bean;
using System;
using System.Diagnostics;
using System.Net;
using System.Windows;
using System.Windows.Navigation;
using RestSharp;
namespace GallaZa
{
    /// <summary>
    /// LoginDialog.xaml 的交互逻辑
    /// </summary>
    public partial class LoginDialog : Window
    {
        /// <summary>
        /// Set only after a successful login; callers read it once ShowDialog returns true.
        /// </summary>
        public APILoginResponse loginResponse;
        public LoginDialog()
        {
            InitializeComponent();
            btnReg.NavigateUri = new Uri(Common.Constant.REGEDIT_URL);
        }

        /// <summary>
        /// 确定
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnConfirm_Click(object sender, RoutedEventArgs e)
        {                 
            // Both fields are checked after trimming, but the user name is then sent as typed
            // while the password is sent trimmed.
            if (tbUserAccount.Text.Trim().Equals("") || pbUserPassword.Password.Trim().Equals(""))
            {               
                App.ShowNotifyMessage("用户名和密码不能为空", Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Warning);
                return;
            }


            string username = tbUserAccount.Text;
            string userpass = pbUserPassword.Password.Trim();

            var version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            var client = new RestClient("https://be2.vpnservice.example/login");
            var request = new RestRequest(Method.POST);           
            request.AddParameter("email", username);
            request.AddParameter("password", userpass);
            request.AddParameter("version", version);
            // Disabled while the request is pending so it cannot be submitted twice; the callback
            // re-enables it first, whatever the outcome.
            btnConfirm.IsEnabled = false;

            client.ExecuteAsync(request, response => {
                // The RestSharp callback runs off the UI thread, so the controls and settings are
                // updated through the dispatcher.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    btnConfirm.IsEnabled = true;
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        var apiResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<APIBaseModel<APILoginResponse>>(response.Content);
                        if (apiResponse == null)
                        {
                            return;
                        }
                        // Returning here happens before any setting is written, so a rejected
                        // login leaves the saved values untouched.
                        if (!apiResponse.IsSuccessed())
                        {
                            App.ShowNotifyMessage(apiResponse.Message, Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Warning);
                            return;
                        }
                        else
                        {
                            // Only name, value, path and domain are carried over into each
                            // System.Net cookie; these let later requests, such as the game list,
                            // reuse the session.
                            foreach (var cookie in response.Cookies)
                            {                            
                                Cookie loginCookie = new Cookie(cookie.Name, cookie.Value,cookie.Path,cookie.Domain);
                                App.CookieContainer.Add(loginCookie);
                            }
                        }
                        Properties.Settings.Default.UserName = username;
                        // The password is saved only when it is to be remembered; the session
                        // keeps it in App.Password.
                        Properties.Settings.Default.Password = cbRemPSD.IsChecked.Value ? userpass : "";
                        App.Password = userpass;
                        // Saved so that Window_Loaded can restore both check boxes next time.
                        Properties.Settings.Default.RemPassword = cbRemPSD.IsChecked.Value;
                        Properties.Settings.Default.AutoLogin = cbAutoLogin.IsChecked.Value;
                        Properties.Settings.Default.Save();
                        loginResponse = apiResponse.Data;

                        // Setting DialogResult ends ShowDialog with true; Close follows.
                        DialogResult = true;
                        Close();
                    }
                    else {
                        App.ShowNotifyMessage(response.ErrorMessage, Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Warning);
                        // When the dialog is shown with ShowDialog, setting DialogResult also
                        // closes it, so a transport failure ends the dialog with false.
                        DialogResult = false;
                    }
                }));
            });
        }

        /// <summary>
        /// 取消
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The user name is set before the password because tbUserAccount_TextChanged clears
            // the password box; reversing the order would wipe the restored password.
            tbUserAccount.Text = Properties.Settings.Default.UserName;
            cbRemPSD.IsChecked = Properties.Settings.Default.RemPassword;
            cbAutoLogin.IsChecked = Properties.Settings.Default.AutoLogin;
            if (cbRemPSD.IsChecked == true)
            {
                pbUserPassword.Password = Properties.Settings.Default.Password;
            }
            // Raising Click runs btnConfirm_Click with the restored values; if the password was
            // not remembered, the box is empty and only the empty-field warning appears.
            if (cbAutoLogin.IsChecked == true)
            {
                btnConfirm.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Button.ClickEvent));
            }
        }

        private void pbUserPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {

        }

        private void tbUserAccount_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Any change to the account clears the password, so a password is never submitted with
            // a different user name than the one it was entered with.
            pbUserPassword.Clear();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Opens the link with the shell's default handler; Handled stops the hyperlink from
            // navigating on its own.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }
    }
}
