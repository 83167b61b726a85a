/*
 * Dialog for initialising the key. On load it fills the app name from the key and a default admin
 * PIN chosen by key type. OK checks that all three fields are filled, verifies the user PIN, then
 * initialises the key and closes with true; a wrong PIN shows the retries left. The unblock button
 * uses the admin PIN to reset the user PIN and shows the outcome. Pressing anywhere inside the
 * window drags it.
 */
using System.Linq;
using System.Text;
using System.Windows;

namespace ClientTool.Views
{
    /// <summary>
    /// WindowInitDevice.xaml 的交互逻辑
    /// </summary>
    public partial class WindowInitDevice : Window
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public WindowInitDevice()
        {
            InitializeComponent();
        }

        private void Window_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // The point is relative to the window, so the bounds check limits dragging to presses
            // inside its area.
            Point currentPoint = e.GetPosition(this);

            //实现窗口可拖动（ps:允许在空白处拖动）
            //这句话的含义为：该窗口可以被鼠标左键拖动
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed &&
                currentPoint.X >= 0 && currentPoint.X < this.Width &&
                currentPoint.Y >= 0 && currentPoint.Y < this.Height)
            {
                //通过该方法实现窗口的移动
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
            StringBuilder adminPin = new StringBuilder();
            StringBuilder userPin = new StringBuilder();
            uint retryTimes = 0;
            appName.Append(this.txtAppName.Text);
            adminPin.Append(this.txtAdminPin.Password);
            userPin.Append(this.txtUserPin.Password);

            // Fields are checked in order: app name, admin PIN, user PIN. The first empty one gets
            // a message and focus, and nothing reaches the key.
            if (appName.Length <= 0)
            {
                MessageBoxView.Show("提示", "请输入应用名称。", null, false, "取消", "确定");
                this.txtAppName.Focus();
                return;
            }

            if (adminPin.Length <= 0)
            {
                MessageBoxView.Show("提示", "请输入管理员密码。", null, false, "取消", "确定");
                this.txtAdminPin.Focus();
                return;
            }

            if (userPin.Length <= 0)
            {
                MessageBoxView.Show("提示", "请输入用户密码。", null, false, "取消", "确定");
                this.txtUserPin.Focus();
                return;
            }

            // Passes 1 as the PIN type. retryTimes starts at 0 and is passed by ref, so afterwards
            // it holds whatever VerifyPIN left there.
            if (KeyManager.Instance.VerifyPIN(1, userPin, ref retryTimes))
            {
                //初始化key
                uint ret = KeyManager.Instance.InitDevice(appName, adminPin, userPin);
                // Any nonzero return counts as failure and keeps the window open for another
                // attempt.
                if (ret > 0)
                {
                    MessageBoxView.Show("提示", "初始化失败。", null, false, "取消", "确定");
                    LogHelper.WriteLog("初始化失败, ret = " + ret);
                    return;
                }
                this.DialogResult = true;
                this.Close();
                return;
            }

            // After a failed check, a positive count is shown and the user PIN is cleared; zero is
            // reported as a locked PIN. A failure that leaves retryTimes at its starting 0
            // therefore also reads as locked.
            if (retryTimes > 0)
            {
                this.txtTime.Text = retryTimes.ToString();
                this.txtUserPin.Password = string.Empty;
                MessageBoxView.Show("提示", "用户密码输入错误。", null, false, "取消", "确定");
            }
            else
            {
                MessageBoxView.Show("提示", "PIN码已经锁死。", null, false, "取消", "确定");
            }
        }

        private void btnMin_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btnUnblock_Click(object sender, RoutedEventArgs e)
        {
            StringBuilder appName = new StringBuilder();
            StringBuilder adminPin = new StringBuilder();
            StringBuilder userPin = new StringBuilder();
            uint retryTimes = 0;

            appName.Append(this.txtAppName.Text);
            adminPin.Append(this.txtAdminPin.Password);
            userPin.Append(this.txtUserPin.Password);

            // A nonzero result means the unblock failed, and the returned retry count is shown; on
            // success the counter text is reset to a fixed value.
            if (KeyManager.Instance.UnblockPIN(adminPin, userPin, ref retryTimes) > 0)
            {
                this.txtTime.Text = retryTimes.ToString();
                MessageBoxView.Show("提示", "解锁失败, 请重新输入用户密码。", null, false, "取消", "确定");
            }
            else
            {
                this.txtTime.Text = "10";
                MessageBoxView.Show("提示", "解锁用户口令成功。",null,false,"取消","确定");
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Focus lands on the user PIN field; the app name and admin PIN are filled in below.
            this.txtUserPin.Focus();
            //设置应用名名称
            this.txtAppName.Text = KeyManager.Instance.GetAppName();
            //初始化默认密码
            if (KeyManager.Instance.GetKeyType() == VO.KeyEmum.CfcaKey)
            {
                this.txtAdminPin.Password = "<default-admin-pin>";
            }
            else
            {
                this.txtAdminPin.Password = "123456";
            }
        }
    }
}
