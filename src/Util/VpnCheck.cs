/*
 * Prepares Windows for IPsec VPN connections: it sets the PolicyAgent value
 * AssumeUDPEncapsulationContextOnSendRule, which governs IPsec behind NAT, then starts five system
 * services that are stopped. Caught errors are reported as tray balloons through
 * App.ShowNotifyMessage instead of being thrown.
 */
using Hardcodet.Wpf.TaskbarNotification;
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.ServiceProcess;

namespace GallaZa.Util
{
    class VpnCheck
    {
       public static void IpsecCheck() 
        {

            RegistryKey localKey = null;
            try
            {
                localKey = Registry.LocalMachine;

                // Writing under HKLM needs administrator rights; only ArgumentNullException is
                // caught below, so other errors reach the caller.
                using (RegistryKey strategyKey = localKey.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\PolicyAgent", true))
                {
                    // The string is passed with RegistryValueKind.DWord, so SetValue stores it as
                    // the number 2.
                    strategyKey.SetValue("AssumeUDPEncapsulationContextOnSendRule", "00000002", RegistryValueKind.DWord);

                }


        }
            catch (ArgumentNullException e)
            {

                App.ShowNotifyMessage(e.Message, BalloonIcon.Error);

            }
            finally
            {

                if(localKey!=null)
                localKey.Close(); 
            }
            
          

            //检查状态 
            OpenSystemService("Telephony"); //电话服务

            OpenSystemService("Remote Access Connection Manager");  //远程访问连接管理

            OpenSystemService("Remote Access Auto Connection Manager"); //远程访问自动连接管理器

            OpenSystemService("Remote Procedure Call (RPC) Locator");    //RPC定位

            OpenSystemService("Network Connections");    //网络连接

        }


        private static void OpenSystemService(string serviceName)
        {
            using (ServiceController sc = new ServiceController(serviceName))
            {
                if (sc == null) return;
                // Only stopped services are started, and Start does not wait for the service to
                // reach Running. A missing service and start failures are shown as a tray balloon
                // rather than thrown.
                try
                {
                    if (sc.Status == ServiceControllerStatus.Stopped)
                    {
                        sc.Start();
                    }
                }
                catch (InvalidOperationException e)
                {
                    App.ShowNotifyMessage(e.Message, BalloonIcon.Error);
                }
                catch (Win32Exception e)
                {
                    App.ShowNotifyMessage(e.Message, BalloonIcon.Error);
                }
            }
        }

        /// <summary>
        /// Counterpart of OpenSystemService that stops a service only when it is running; unlike
        /// that method it catches no errors.
        /// </summary>
        private static void StopSystemService(string serviceName)
        {
            using (ServiceController sc = new ServiceController(serviceName))
            {
                if (sc == null) return;
                if (sc.Status == ServiceControllerStatus.Running)
                {
                    sc.Stop();
                }
            }
        }
    }
}
