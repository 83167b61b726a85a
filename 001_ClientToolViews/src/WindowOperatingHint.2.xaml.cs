using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ClientTool.Views
{
    public partial class WindowOperatingHint : Window
    {
        public WindowOperatingHint()
        {
            InitializeComponent();
            this.txtPin.Focus();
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

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            string retAuthInfo = string.Empty;
            string htmlRet = string.Empty;
            string operatingPin = this.txtPin.Text.Trim();
            JObject jObject = null;
            string realUrl = "http://auth-service.example:10010/yyt/certHelper/selectCodeStatus?authCode=" + operatingPin;
            if (CommonData.testModel)
            {
                realUrl = "http://172.18.20.2:8020/yyt/certHelper/selectCodeStatus?authCode=" + operatingPin;
            }
            else
            {
                realUrl = "http://auth-service.example:10010/yyt/certHelper/selectCodeStatus?authCode=" + operatingPin;
            }
            
            try
            {
                if (string.IsNullOrEmpty(operatingPin))
                {
                    MessageBoxView.Show("提示", "操作码不能为空。", null);
                    this.txtPin.Focus();
                    return;
                }
                htmlRet = Helper.HttpHelper.GetDataGetHtml(realUrl);
                if(htmlRet.Contains("Network error"))
                {
                    MessageBoxView.Show("提示", htmlRet, null);
                    this.txtPin.Focus();
                    return;
                }
                jObject = JObject.Parse(htmlRet);
                if (jObject["code"].ToString() == "1")
                {
                    this.DialogResult = true;
                    this.Close();
                }
                else
                {
                    MessageBoxView.Show("提示", jObject["define"].ToString(), null);
                    this.txtPin.Focus();
                    return;
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(MethodBase.GetCurrentMethod().Name + ",htmlRet = " + htmlRet, ex);
                MessageBoxView.Show("提示", "操作异常。", null);
                return;
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        public string GetAuthCode()
        {
            return txtPin.Text;
        }

        private void btnMin_Click(object sender, RoutedEventArgs e)
        {
            return;
        }
    }
}
