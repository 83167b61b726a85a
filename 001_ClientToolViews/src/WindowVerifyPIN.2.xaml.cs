using System;
using System.Linq;
using System.Text;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ClientTool.Views
{
    /// <summary>
    /// WindowVerifyPIN.xaml 的交互逻辑
    /// </summary>
    public partial class WindowVerifyPIN : Window, IDisposable
    {
        public WindowVerifyPIN(KeyReaderBase keyReader)
        {
            InitializeComponent();
            this.txtPin.Focus();
            this.labDev.Content = "当前介质:  "+ keyReader.GetDeviceName();

        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            Point point = e.GetPosition(this);
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (point.X >= 0 && point.X < this.Width && point.Y >= 0 && point.Y < this.Height)
                    this.DragMove();
            }
        }

        private void btnMin_Click(object sender, RoutedEventArgs e)
        {

            return;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            uint RemainTime = 0;
            String pin = this.txtPin.Password;
            if (!KeyManager.Instance.IsDeviceState())
            {
                this.txtPin.Focus();
                MessageBoxView.Show("提示", "请插入key。", null);
                return;
            }
            if (string.IsNullOrEmpty(pin))
            {
                this.txtPin.Focus();
                MessageBoxView.Show("提示", "口令不能为空值。", null);
                return;
            }
            this.labDev.Content = "当前介质:    " + KeyManager.Instance.GetDeviceName();
            StringBuilder strPin = new StringBuilder();
            strPin.Append(pin);
            if (KeyManager.Instance.VerifyPIN((uint)KEY_USER_TYPE.USER, strPin, ref RemainTime))
            {
                this.DialogResult = true;
                this.Close();
            }
            else
            {
                if (RemainTime > 0)
                {
                    MessageBoxView.Show("提示", "PIN码错误，剩余次数: " + RemainTime + "。", null);
                }
                else
                {
                    MessageBoxView.Show("提示", "PIN码已经锁死。", null);
                }

            }
            this.txtPin.Focus();
        }

        public void Dispose()
        {
        }
    }
}
