/*
 * Code-behind for the settings window, which also keeps the program alive in the tray and hosts a
 * local HTTP service. The constructor runs in order: it shows the version, builds the tray icon,
 * and hides the window if started with "minshow". It then subscribes to TaskService save
 * completions, opens the WCF endpoint at ServiceURL, and finally fills the controls through
 * LoadConfig. Settings flow from ConfigService into the controls in LoadConfig, and back into a
 * freshly read ConfigModel in btnSave_Click. Closing or cancelling only hides the window, and the
 * exit menu item ends the process.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using WebSave.Core.Service;
using WebSave.Core.Service.WebPageSave;
using WebSave.Core.Service.Utility;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Channels;
using MessageBox = System.Windows.MessageBox;
using Application = System.Windows.Application;

namespace WebSave.Core
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow
    {
        public MainWindow()
        {
            InitializeComponent(); 

            #region 显示版本信息
            if (!string.IsNullOrEmpty(System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString()))
            {
                var ver=System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString().Split('.');
                if(ver.Length>=2)
                 lbProcessName.Content += "  V" + ver[0] + "." + ver[1];
            }
            #endregion

 

            #region 自定义任务栏右键菜单
            // The tray icon stays visible for the window's lifetime. Double-clicking it brings the
            // hidden window back, and its menu holds a single exit item.
            notifyIcon = new NotifyIcon();
            notifyIcon.Text = "网页保存为PDF运行中……";
            notifyIcon.Icon = System.Drawing.Icon.ExtractAssociatedIcon(System.Windows.Forms.Application.ExecutablePath);
            notifyIcon.Visible = true;
            notifyIcon.DoubleClick += notifyIcon_DoubleClick;
            contextMenu = new ContextMenuStrip();
            ExitItem = new ToolStripMenuItem();
            ExitItem.Click += ExitItem_Click;
            ExitItem.Text = "退出";
            contextMenu.Items.Add(ExitItem);
            notifyIcon.ContextMenuStrip = contextMenu;
            #endregion
             
            #region 读取参数
            // Index 0 is the program path, so the first real argument is at index 1. ToLower makes
            // "minshow" match in any letter case, leaving only the tray icon showing.
            string[] args = Environment.GetCommandLineArgs() ;
            if (args.Length > 1)
            {
                if (args[1].ToLower() == "minshow")
                {
                    //前台不显示
                    this.Hide();
                }
            } 
            #endregion

            #region 订阅保存完成事件
            // The handler marshals onto the UI thread, so it works whichever thread raises the
            // event.
            TaskService.GetInstance().SaveCompleteEvent += MainWindow_SaveCompleteEvent;
            #endregion


            #region 启动WCF服务
                 //启动WCF服务
            SettingWindow = this;
            // SettingWindow is set before the host opens, giving static access to this instance.
            // Any failure while building or opening the host, such as the port already being held
            // by another running copy, shows a message and shuts the application down.
            try
            {
                // The endpoint is added by hand. WebHttpBinding plus WebScriptEnablingBehavior
                // exposes ISaveWCF over plain HTTP with JSON at ServiceURL.
                ServiceHost host = new ServiceHost(typeof(WebSave.Core.WCF.SaveWCF));
                //为ServiceHost添加支持Json序列化的行为
                var behavior = new WebScriptEnablingBehavior();
                var endpoint = new ServiceEndpoint(ContractDescription.GetContract(typeof(WebSave.Core.WCF.ISaveWCF), typeof(WebSave.Core.WCF.SaveWCF)), new WebHttpBinding(), new EndpointAddress(ServiceURL));
                endpoint.Behaviors.Add(behavior);
                host.Description.Endpoints.Add(endpoint);
                host.Open();
            }
            catch
            {
                MessageBox.Show("启动服务失败，已有转换服务程序正在运行中");
                // Shutdown does not leave the constructor, so LoadConfig below still runs.
                Application.Current.Shutdown();
            }
            #endregion


            LoadConfig();
        }

        /// <summary>
        /// 保存完成后，显示桌面酷通知
        /// </summary>
        private void MainWindow_SaveCompleteEvent(object sender, SaveEventArg e)
        {
            // Invoke runs the lambda on the window's dispatcher thread, where WPF windows must be
            // created. Each completion opens its own notice.
            Dispatcher.Invoke(
                      new Action(() =>
                      {
                          SaveNotice wnd = new SaveNotice(e);
                          wnd.Show();
                      })
                  );

        }


        /// <summary>
        /// The host binds to this fixed localhost port, and callers of the service must use the
        /// same address.
        /// </summary>
        public const string ServiceURL = "http://localhost:9240/SaveService";

        /// <summary>
        /// Set to this instance in the constructor.
        /// </summary>
        public static MainWindow SettingWindow;

        private NotifyIcon notifyIcon;
        private ContextMenuStrip contextMenu;
        private ToolStripMenuItem ExitItem;

        /// <summary>
        /// 加载配置信息
        /// </summary>
        public void LoadConfig()
        {
            // Each call rereads the stored configuration, so reopening the window from the tray
            // discards edits that were never saved.
            ConfigModel model = ConfigService.GetConfig();

            #region 加载配置

            txtSavePath.Text = model.SavePath;

            comboPDFConvert.Items.Clear();
            // Items are the enum's member names, and the stored choice is selected by matching its
            // name. A ConvertDLL value that is not a defined member has no name, so nothing gets
            // selected.
            foreach (var item in Enum.GetNames(typeof(PDFConvertDLLEnum)))
            {
                var v = comboPDFConvert.Items.Add(item);
                if (Enum.GetName(typeof(PDFConvertDLLEnum), model.ConvertDLL) == item)
                {
                    comboPDFConvert.SelectedIndex = v;
                }
            }
            // The handler is attached after the items are filled and selected, so the first load
            // does not run it for the initial selection.
            comboPDFConvert.SelectionChanged += comboPDFConvert_SelectionChanged;

            //显示pdfcrowd配置
            if (comboPDFConvert.SelectedItem.ToString() == Enum.GetName(typeof(PDFConvertDLLEnum), PDFConvertDLLEnum.pdfcrowd))
            {
                // The panel is made visible only when pdfcrowd is the stored choice; other choices
                // leave its visibility unchanged here.
                panel_pdfcrowd.Visibility = Visibility.Visible;
            }

            lb_PDFConvertDLLEnumDescribe.Content = ConfigService.GetPDFConvertDLLEnumDescribe(model.ConvertDLL);
            txtPdfcrowd_UserName.Text = model.Pdfcrowd_UserName;
            txtPdfcrowd_APIKEY.Text = model.Pdfcrowd_APIKEY;

            // The save type is matched by name in the same way as the converter list.
            comboSaveType.Items.Clear();
            foreach (var item in Enum.GetNames(typeof(SaveTypeEnum)))
            {
                var v = comboSaveType.Items.Add(item);
                if (Enum.GetName(typeof(SaveTypeEnum), model.SaveType) == item)
                {
                    comboSaveType.SelectedIndex = v;
                } 
            } 
           
            #endregion
        }



        private void ExitItem_Click(object sender, EventArgs e)
        {
            // Cancel is the default result, so dismissing the box keeps the program running.
            MessageBoxResult dr = MessageBox.Show("退出程序后，将无法在浏览器上使用保存网页为PDF功能！\r\n\r\n请确定！", "警告", MessageBoxButton.OKCancel, MessageBoxImage.Warning, MessageBoxResult.Cancel);
            if (dr == MessageBoxResult.OK)
            {
                Close();
                // Environment.Exit ends the whole process, including the WCF host, after Close has
                // raised the Closed handler that disposes the tray icon.
                Environment.Exit(0);
            }
        }

        private void notifyIcon_DoubleClick(object sender, EventArgs e)
        {
            Show();
            Activate();
            // Refreshes the controls from the stored configuration each time the window is shown.
            LoadConfig();
        }

        #region 事件

        private void comboPDFConvert_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Items.Clear in LoadConfig fires this handler with no selection, and this return
            // covers that case.
            if (comboPDFConvert.SelectedItem == null)
            {
                return;
            }
            if (comboPDFConvert.SelectedItem.ToString() == Enum.GetName(typeof(PDFConvertDLLEnum), PDFConvertDLLEnum.pdfcrowd))
            {
                panel_pdfcrowd.Visibility = Visibility.Visible;
            }
            else
            {
                panel_pdfcrowd.Visibility = Visibility.Collapsed;
            }
            // The displayed name is parsed back into the enum to look up its description.
            lb_PDFConvertDLLEnumDescribe.Content = ConfigService.GetPDFConvertDLLEnumDescribe((PDFConvertDLLEnum)Enum.Parse(typeof(PDFConvertDLLEnum), (comboPDFConvert.SelectedItem.ToString()))); 
        }

        private void btnMin_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void btnMax_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Maximized;
            // Max and Restore swap visibility so only one of them shows at a time.
            this.btnMax.Visibility = System.Windows.Visibility.Hidden;
            this.btnRestore.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Close only hides the window, so the service keeps answering requests.
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            notifyIcon.Visible = true;
            Hide();

            notifyIcon.BalloonTipText = "网页保存为PDF已启动……";
            notifyIcon.ShowBalloonTip(2000);

        }

        private void btnRestore_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Normal;
            this.btnMax.Visibility = System.Windows.Visibility.Visible;
            this.btnRestore.Visibility = System.Windows.Visibility.Hidden;
        }

        private void btnSavePath_Click(object sender, RoutedEventArgs e)
        {
            FolderBrowserDialog fbd = new FolderBrowserDialog();
            // The dialog starts at the current path.
            fbd.SelectedPath = txtSavePath.Text;
            if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                txtSavePath.Text = fbd.SelectedPath;
            }
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            ConfigModel config = ConfigService.GetConfig();

            config.SavePath = txtSavePath.Text;
            // Appends a trailing backslash, so "D:\Pages" is stored as "D:\Pages\".
            if (!config.SavePath.EndsWith("\\"))
            {
                config.SavePath += "\\";
            }
             

            // Credentials are checked and written only for pdfcrowd. With any other choice, the
            // stored credentials stay as they were.
            if (comboPDFConvert.SelectedItem.ToString() == Enum.GetName(typeof(PDFConvertDLLEnum), PDFConvertDLLEnum.pdfcrowd))
            {
                #region  pdfcrowd
                if (string.IsNullOrEmpty(txtPdfcrowd_UserName.Text))
                {
                    MessageBox.Show("pdfcrowd的用户名不能为空!");
                    return;
                }
                if (string.IsNullOrEmpty(txtPdfcrowd_APIKEY.Text))
                {
                    MessageBox.Show("pdfcrowd的APIKEY不能为空!");
                    return;
                }

                config.Pdfcrowd_APIKEY = txtPdfcrowd_APIKEY.Text;
                config.Pdfcrowd_UserName = txtPdfcrowd_UserName.Text;
                #endregion
            }


            #region  切换保存方式
            config.ConvertDLL = (PDFConvertDLLEnum)Enum.Parse(typeof(PDFConvertDLLEnum), comboPDFConvert.SelectedItem.ToString());

            #endregion

            #region 保存方式
            config.SaveType = (SaveTypeEnum)Enum.Parse(typeof(SaveTypeEnum), comboSaveType.SelectedItem.ToString());
            #endregion

            // The window hides only when SaveConfig reports success; on failure it stays open with
            // the edits intact.
            if (ConfigService.SaveConfig(config))
            {
                MessageBox.Show("保存成功！"); 
                this.Hide();
            }
            else
            {
                MessageBox.Show("保存失败！");
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel behaves like close: unsaved edits stay in the controls until the next
            // LoadConfig replaces them.
            notifyIcon.Visible = true;
            this.Hide();
            notifyIcon.BalloonTipText = "网页保存为PDF已启动……";
            notifyIcon.ShowBalloonTip(2000);

        }

        #endregion
        private void DazzleWindow_Closed(object sender, EventArgs e)
        {
            // Disposing removes the icon from the tray.
            notifyIcon.Dispose();
        }
        private void btnRegister_pdfcrowd_Click(object sender, RoutedEventArgs e)
        {
            Service.Utility.CommonHelp.OpenExplore("http://pdfcrowd.com/");
        }
        private void btnExpand_Click(object sender, RoutedEventArgs e)
        {
            // The menu opens relative to the expand button, shifted 10 px left and 22 px down.
            this.cmenuExpand.PlacementTarget = this.btnExpand;
            this.cmenuExpand.Placement = System.Windows.Controls.Primitives.PlacementMode.RelativePoint;
            this.cmenuExpand.HorizontalOffset = -10;
            this.cmenuExpand.VerticalOffset = 22;
            this.cmenuExpand.IsOpen = true;
        }
        private void miHelp_Click(object sender, RoutedEventArgs e)
        {
            WindowAbout window = new WindowAbout();
            window.ShowDialog();
        }
        private void DazzleWindow_Loaded(object sender, RoutedEventArgs e)
        {
            //读取参数
            string[] args = Environment.GetCommandLineArgs();
            if (args.Length > 1)
            {
                // An "openabout" first argument, in any letter case, opens the About dialog
                // modally once the window has loaded. The two-second balloon is then shown.
                if (args[1].ToLower() == "openabout")
                {
                    WindowAbout window = new WindowAbout();
                    window.ShowDialog();
                }
            }
            notifyIcon.BalloonTipText = "网页保存为PDF已启动……";
            notifyIcon.ShowBalloonTip(2000);
        }
        private void miCheckVersion_Click(object sender, RoutedEventArgs e)
        {
            Action action = new Action(this.CheckVersion);
            // BeginInvoke runs CheckVersion on a pool thread, so the check does not block the UI.
            action.BeginInvoke(null, null);
        }

        #region 检查版本

        /// <summary>
        /// The check runs off the UI thread, and its result is handled inside Dispatcher.Invoke
        /// because message boxes must run on the UI thread. If the user accepts, RunUpdate runs on
        /// that thread, and a non-empty string it returns is shown.
        /// </summary>
        private void CheckVersion()
        {
            Service.VersionCheck vc = new Service.VersionCheck();

            bool hasnew = vc.HasNewVersion();
            this.Dispatcher.Invoke(
                       new Action(() =>
                       {
                           if (hasnew)
                           {
                               if (MessageBox.Show("有更新的程序版本，是否现在去下载？", "更新提示", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                               {
                                   string s = vc.RunUpdate();
                                   if (!string.IsNullOrEmpty(s))
                                   {
                                       MessageBox.Show(s);
                                   }
                               }

                           }
                           else
                           {
                               MessageBox.Show("已经是最新版程序");
                           }
                       })
                   );

        }
        #endregion

        #region 捐赠
        private void miDonate_Click(object sender, RoutedEventArgs e)
        {
            // Opens an external page through the shared helper.
            Service.Utility.CommonHelp.OpenExplore("http://www.author.example");
        }
        #endregion

        #region 联系方式
        private void miOpenCnblogs_Click(object sender, RoutedEventArgs e)
        {
            Service.Utility.CommonHelp.OpenExplore("http://www.author.example");
        }

        private void miOpenCSDN_Click(object sender, RoutedEventArgs e)
        {
            Service.Utility.CommonHelp.OpenExplore("http://www.author.example");
        }
        #endregion

    }
}
