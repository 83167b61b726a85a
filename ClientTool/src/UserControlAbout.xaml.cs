/*
 * A window that shows version text from CommonData.VerInfo and lets the user ask UpdateManager for
 * an update, reporting when none is found.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ClientTool.Views
{
    /// <summary>
    /// UserControlAbout.xaml 的交互逻辑
    /// </summary>
    public partial class UserControlAbout : Window, IDisposable
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public UserControlAbout()
        {
            InitializeComponent();
            this.labDev.Content = CommonData.VerInfo;
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // Only a false result from CheckUpdate triggers this window's own no-new-version
            // message; a true result shows nothing here.
            if(!UpdateManager.GetInstance().CheckUpdate(true))
            {
                MessageBoxView.Show("未检测到新的版本", "不需要更新。",null,false,"取消","确定");
            }
        }

        private void btnMin_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        public void Dispose()
        {
        }
    }
}
