// Stand-in for the Hardcodet WPF tray icon library (not served by any package registry here):
// only the members the client calls, working through Windows Forms' NotifyIcon.
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Forms = System.Windows.Forms;

[assembly: XmlnsDefinition("http://www.hardcodet.net/taskbar", "Hardcodet.Wpf.TaskbarNotification")]

namespace Hardcodet.Wpf.TaskbarNotification
{
    public enum BalloonIcon
    {
        None,
        Info,
        Warning,
        Error
    }

    /// <summary>
    /// A tray icon declared in XAML: shown from its creation until the application exits.
    /// </summary>
    public class TaskbarIcon : FrameworkElement, IDisposable
    {
        public static readonly DependencyProperty ToolTipTextProperty = DependencyProperty.Register(
            "ToolTipText", typeof(string), typeof(TaskbarIcon),
            new PropertyMetadata(null, (d, e) => ((TaskbarIcon)d).notifyIcon.Text = (string)e.NewValue));

        public static readonly RoutedEvent TrayMouseDoubleClickEvent = EventManager.RegisterRoutedEvent(
            "TrayMouseDoubleClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TaskbarIcon));

        private readonly Forms.NotifyIcon notifyIcon = new Forms.NotifyIcon();
        private ImageSource iconSource;

        public TaskbarIcon()
        {
            // The element is collapsed here while the tray icon stays shown, unlike Hardcodet,
            // where a Visibility other than Visible removes the tray icon.
            Visibility = Visibility.Collapsed;
            var entry = Assembly.GetEntryAssembly();
            if (entry != null)
            {
                notifyIcon.Icon = System.Drawing.Icon.ExtractAssociatedIcon(entry.Location);
            }
            notifyIcon.MouseDoubleClick += (s, e) => RaiseEvent(new RoutedEventArgs(TrayMouseDoubleClickEvent, this));
            notifyIcon.MouseUp += (s, e) =>
            {
                if (e.Button == Forms.MouseButtons.Right && ContextMenu != null)
                {
                    ContextMenu.Placement = PlacementMode.MousePoint;
                    ContextMenu.IsOpen = true;
                }
            };
            notifyIcon.Visible = true;
            if (Application.Current != null)
            {
                Application.Current.Exit += (s, e) => Dispose();
            }
        }

        public string ToolTipText
        {
            get { return (string)GetValue(ToolTipTextProperty); }
            set { SetValue(ToolTipTextProperty, value); }
        }

        /// <summary>
        /// The image shown in the tray; null keeps the current icon.
        /// </summary>
        public ImageSource IconSource
        {
            get { return iconSource; }
            set
            {
                iconSource = value;
                var bitmap = value as BitmapSource;
                if (bitmap == null)
                {
                    return;
                }
                var encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(bitmap));
                using (var stream = new MemoryStream())
                {
                    encoder.Save(stream);
                    using (var image = new System.Drawing.Bitmap(stream))
                    {
                        notifyIcon.Icon = System.Drawing.Icon.FromHandle(image.GetHicon());
                    }
                }
            }
        }

        public event RoutedEventHandler TrayMouseDoubleClick
        {
            add { AddHandler(TrayMouseDoubleClickEvent, value); }
            remove { RemoveHandler(TrayMouseDoubleClickEvent, value); }
        }

        public void ShowBalloonTip(string title, string message, BalloonIcon symbol)
        {
            notifyIcon.ShowBalloonTip(5000, title ?? string.Empty, string.IsNullOrEmpty(message) ? " " : message, (Forms.ToolTipIcon)symbol);
        }

        public void Dispose()
        {
            notifyIcon.Visible = false;
            notifyIcon.Dispose();
        }
    }
}
