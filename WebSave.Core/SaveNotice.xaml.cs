using System;
using System.Windows;
using System.Windows.Controls;

using WPF.DazzleUI2.Controls;
using WebSave.Core.Service.WebPageSave;
using System.Threading;


namespace WebSave.Core
{
    /// <summary>
    /// SaveNotice
    /// </summary>
    public partial class SaveNotice : DazzleWindow
    {        
        /// <summary>
        /// Set by the close button so the fade loop stops calling into a window that is already
        /// closed.
        /// </summary>
        bool isWindowClose = false;
        /// <summary>
        /// A ResultCode of 1 shows the success text; any other value shows the failure text.
        /// </summary>
        public SaveNotice(SaveEventArg eventArg)
        {
            InitializeComponent();
            this.Topmost = true;
            double _WindowWidth = SystemParameters.WorkArea.Width;
            double _WindowHeight = SystemParameters.WorkArea.Height;
            // Aligns the window's right and bottom edges with the work area; e.g. a work area 1920
            // wide and a window 300 wide give Left = 1620.
            this.Left = _WindowWidth - this.Width;
            this.Top = _WindowHeight - this.Height;

            lbURL.Content = eventArg.URL;
            lbResult.Content = eventArg.ResultCode == 1 ? "保存成功" : "保存失败";

            Action action = new Action(HideNoticeThread);
            action.BeginInvoke(null, null);

            Random rd = new Random();
            // Next(1, 1000) yields 1 to 999, and 199 of those are multiples of 5, so the label is
            // visible about 20% of the time.
            if (rd.Next(1, 1000) % 5 == 0)
            {
                this.lbCopyright.Visibility = Visibility.Visible;
            }
            else
            {
                this.lbCopyright.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// This variant is shown when a save starts, before any result is known.
        /// </summary>
        public SaveNotice(string url)
        {
            InitializeComponent();
            this.Topmost = true;
            double _WindowWidth = SystemParameters.WorkArea.Width;
            double _WindowHeight = SystemParameters.WorkArea.Height;
            this.Left = _WindowWidth - this.Width;
            this.Top = _WindowHeight - this.Height;


            lbURL.Content = url;
            lbResult.Content = "开始保存";

            Action action = new Action(HideNoticeThread);
            action.BeginInvoke(null, null);
            Random rd = new Random();
            if (rd.Next(1, 1000) % 5 == 0)
            {
                this.lbCopyright.Visibility = Visibility.Visible;
            }
            else
            {
                this.lbCopyright.Visibility = Visibility.Collapsed;
            }
        }

        public void HideNoticeThread()
        {
            Thread.Sleep(3000);
            // i runs from 1 to 100, so opacity steps from 0.99 down to 0 at 50 ms each, taking
            // about 5 seconds after the 3-second wait.
            for (double i = 1; i <= 100; i++)
            {
                if (this == null || isWindowClose)
                {
                    break;
                }
                // Invoke blocks the worker until the UI thread has applied the value, so the
                // window is only touched on its own thread.
                this.Dispatcher.Invoke(new Action<double>(ChangeWindowOpacity), 1.0 - i / 100);
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// A value of zero or below closes the window, so the final fade step (0) ends the notice.
        /// </summary>
        public void ChangeWindowOpacity(double _Opacity)
        {
            //窗口透明度渐变
            if (_Opacity > 1)
            { this.Opacity = 1; }
            else if (_Opacity <= 0)
            { this.Close(); }
            else
            { this.Opacity = _Opacity; }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // The flag is set before Close so the fade loop breaks at its next check.
            this.isWindowClose = true;
            this.Close();
        }
    }
}
