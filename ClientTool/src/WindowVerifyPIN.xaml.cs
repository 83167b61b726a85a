/*
 * Dialog that verifies a device PIN before letting the caller continue. The constructor labels the
 * device using the KeyReaderBase passed in, while btnOk_Click works through the KeyManager
 * singleton. It checks that a device is present, rejects an empty PIN, refreshes the label and
 * calls VerifyPIN. Success closes with DialogResult true; the close button returns false.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;

namespace ClientTool.Views
{
    /// <summary>
    /// WindowVerifyPIN.xaml 的交互逻辑
    /// </summary>
    public partial class WindowVerifyPIN : Window, IDisposable
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public WindowVerifyPIN(KeyReaderBase keyReader)
        {
            InitializeComponent();
            this.txtPin.Focus();
            this.labDev.Content = "当前介质:  " + keyReader.GetDeviceName();
        }
        private void Window_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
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

        private void btnMin_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            uint time = 0;
            string strPin = this.txtPin.Password;
            // Device presence is checked before the PIN, so with no device the empty-PIN message
            // is never shown.
            if (!KeyManager.Instance.IsDeviceState())
            {
                this.txtPin.Focus();
                MessageBoxView.Show("提示", "请插入key。", null, false, "取消", "确定");
                return;
            }
            if (string.IsNullOrEmpty(strPin))
            {
                this.txtPin.Focus();
                MessageBoxView.Show("提示", "口令不能为空值。", null, false, "取消", "确定");
                return;
            }
            this.labDev.Content = "当前介质:    " + KeyManager.Instance.GetDeviceName();
            // VerifyPIN takes the PIN in a StringBuilder and reports the remaining retry count
            // through time, which starts at 0.
            StringBuilder pinSb = new StringBuilder();
            pinSb.Append(strPin);

            if (KeyManager.Instance.VerifyPIN(1, pinSb, ref time))
            {
                this.DialogResult = true;
                this.Close();
            }
            else
            {
                // time is the retry count reported by VerifyPIN: for example, 3 shows a wrong-PIN
                // message with 3 tries left, while 0 is reported as a locked PIN.
                if (time > 0)
                {
                    MessageBoxView.Show("提示", "PIN码错误，剩余次数: " + time.ToString() + "。", null, false, "取消", "确定");
                }
                else
                {
                    MessageBoxView.Show("提示", "PIN码已经锁死。", null, false, "取消", "确定");
                }
            }

            // Focus returns to the PIN box after every failed attempt.
            this.txtPin.Focus();
        }

        /// <summary>
        /// 资源释放
        /// </summary>
        public void Dispose()
        {
        }
    }
}
