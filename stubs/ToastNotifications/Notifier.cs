// Stand-in for the ToastNotifications library: a small borderless topmost window at the
// bottom right of the work area, closed after a few seconds.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using ToastNotifications.Core;

namespace ToastNotifications.Core
{
    public class MessageOptions
    {
        public double FontSize { get; set; }
    }
}

namespace ToastNotifications
{
    public class Notifier
    {
        public void ShowInformation(string message, MessageOptions options)
        {
            var toast = new Window
            {
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                SizeToContent = SizeToContent.WidthAndHeight,
                ShowInTaskbar = false,
                Topmost = true,
                Content = new TextBlock { Text = message, FontSize = options.FontSize, Margin = new Thickness(16) }
            };
            toast.Loaded += (sender, e) =>
            {
                toast.Left = SystemParameters.WorkArea.Right - toast.ActualWidth;
                toast.Top = SystemParameters.WorkArea.Bottom - toast.ActualHeight;
            };
            var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(5) };
            timer.Tick += (sender, e) =>
            {
                timer.Stop();
                toast.Close();
            };
            toast.Show();
            timer.Start();
        }
    }
}
