/*
 * About window that shows the path of the local favorites page, which opens through OpenExplore
 * from either the text box or a button. It also launches Chrome, offering the Chrome download page
 * if launching fails, and copies the SaveWebPage.crx extension from the install directory to the
 * desktop.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WPF.DazzleUI2.Controls;
using WebSave.Core.Service.Utility;
using System.IO;
using System.Windows.Media.Animation;

namespace WebSave.Core
{
    /// <summary>
    /// WindowAbout
    /// </summary>
    public partial class WindowAbout : DazzleWindow
    {
        public WindowAbout()
        {
            InitializeComponent();
            this.txtBrowserFavHtml.Text = AppDomain.CurrentDomain.BaseDirectory + @"BrowserFavorites\index.htm";
            // Passing true for handledEventsToo is needed because a TextBox handles
            // MouseLeftButtonDown itself, so an ordinary handler would never run.
            this.txtBrowserFavHtml.AddHandler(TextBox.MouseLeftButtonDownEvent, new MouseButtonEventHandler(txtBrowserFavHtml_MouseLeftButtonDown), true);
        }
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnOpenChrome_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                // Any exception here is treated as Chrome not being installed, and the user can
                // choose OK to open the Chrome download page.
                CommonHelp.OpenChrome();
            }
            catch
            {
                if (MessageBox.Show("启动Chrome浏览器失败，可能是你还未安装。\r\n现在去安装==》", "提示", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    CommonHelp.OpenExplore("https://www.google.com/intl/zh-CN/chrome/browser/?hl=zh-CN&brand=CHMI");
                }
            }
        }

        private void btnCopyExtension_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string dirPath = AppDomain.CurrentDomain.BaseDirectory;

                if (File.Exists(dirPath + @"\SaveWebPage.crx"))
                {
                    string desktopPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);

                    // When the desktop folder does not exist, nothing is copied and no message is
                    // shown.
                    if (Directory.Exists(desktopPath))
                    {
                        // File.Copy without overwrite throws if the desktop already has a
                        // SaveWebPage.crx, which lands in the catch and shows the failure message.
                        System.IO.File.Copy(dirPath + @"\SaveWebPage.crx", desktopPath + @"\SaveWebPage.crx");
                    }
                }
                else
                {
                    MessageBox.Show("安装目录不存在插件文件SaveWebPage.crx");
                }
            }
            catch
            {
                MessageBox.Show("复制插件文件SaveWebPage.crx失败");
            }
        }

        void txtBrowserFavHtml_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking the path box does the same as the open button below.
            CommonHelp.OpenExplore(this.txtBrowserFavHtml.Text);
        }

        private void btnOpenBrowser_Click(object sender, RoutedEventArgs e)
        {
            CommonHelp.OpenExplore(this.txtBrowserFavHtml.Text);
        }
    }
}
