using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text;

namespace ClientTool.Views
{
    public partial class WindowInitDevice : Window
    {
        public WindowInitDevice()
        {
            InitializeComponent();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            Point point = e.GetPosition(this);
            if (e.LeftButton == MouseButtonState.Pressed) {
                if (point.X >= 0 && point.X < this.Width && point.Y >= 0 && point.Y < this.Height)
                this.DragMove();
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            StringBuilder appName = new StringBuilder();
            StringBuilder adminPIN = new StringBuilder();
            StringBuilder userPIN = new StringBuilder();
            UInt32 UintTime = 0;
            appName.Append(txtAppName.Text);
            adminPIN.Append(txtAdminPin.Password);
            userPIN.Append(txtUserPin.Password);
            uint ret = 0;
            if (appName.Length <= 0)
            {
                MessageBoxView.Show("提示", "请输入应用名称。", null);
                this.txtAppName.Focus();
                return;
            }
            if (adminPIN.Length <= 0)
            {
                MessageBoxView.Show("提示", "请输入管理员密码。", null);
                this.txtAppName.Focus();
                return;
            }
            if (userPIN.Length <= 0)
            {
                MessageBoxView.Show("提示", "请输入用户密码。", null);
                this.txtAppName.Focus();
                return;
            }

            if (KeyManager.Instance.VerifyPIN((uint)KEY_USER_TYPE.USER, userPIN, ref UintTime))
            {
                ret = KeyManager.Instance.InitDevice(appName, adminPIN, userPIN);
                if (ret > 0)
                {
                    MessageBoxView.Show("提示", "初始化失败。", null);
                    LogHelper.WriteLog("初始化失败, ret = " + ret);
                    return;
                }
                this.DialogResult = true;
                this.Close();
                return;
            }
            if (UintTime > 0)
            {
                this.txtTime.Text = UintTime.ToString();
                 this.txtUserPin.Password = string.Empty;
                    MessageBoxView.Show("提示", "用户密码输入错误。", null);
                return;
            }
            MessageBoxView.Show("提示", "PIN码已经锁死。", null);

        }

        private void btnMin_Click(object sender, RoutedEventArgs e)
        {

            return;
        }

        private void btnUnblock_Click(object sender, RoutedEventArgs e)
        {
            StringBuilder appName = new StringBuilder();
            StringBuilder adminPIN = new StringBuilder();
            StringBuilder userPIN = new StringBuilder();
            UInt32 UintTime = 0;
            appName.Append(txtAppName.Text);
            adminPIN.Append(txtAdminPin.Password);
            userPIN.Append(txtUserPin.Password);

            if (KeyManager.Instance.UnblockPIN(adminPIN, userPIN, ref UintTime) > 0)
            {
                this.txtTime.Text = UintTime.ToString();
                MessageBoxView.Show("提示", "解锁失败, 请重新输入用户密码。", null);
            }
            else
            {
                this.txtTime.Text = "10";
                MessageBoxView.Show("提示", "解锁用户口令成功。", null);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.txtUserPin.Focus();
            this.txtAppName.Text = KeyManager.Instance.GetAppName();
            if (KeyManager.Instance.GetKeyType() == KEY_MODEL.NORMAL_KEY)
            {
                this.txtAdminPin.Password = "<DEFAULT_ADMIN_PIN>";
            }
            else
            {
                this.txtAdminPin.Password = "123456";
            }
        }

    
    }
}
