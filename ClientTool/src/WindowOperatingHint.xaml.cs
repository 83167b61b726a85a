/*
 * Dialog that asks for an operation code and accepts it only after a remote service confirms its
 * status. btnOk_Click trims the input, queries the service over HTTP and parses the JSON reply,
 * closing with DialogResult true when the reply's code is 1. Failures show a message and return
 * focus to the text box. Callers read the entered code back through GetAuthCode.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Windows;
using Newtonsoft.Json.Linq;
using System.Reflection;
using ClientTool.Helper;

namespace ClientTool.Views
{
    /// <summary>
    /// WindowOperatingHint.xaml 的交互逻辑
    /// </summary>
    public partial class WindowOperatingHint : Window
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public WindowOperatingHint()
        {
            InitializeComponent();
            this.txtPin.Focus();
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

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            string htmlRet = string.Empty;
            string authCode = this.txtPin.Text.Trim();
            JObject obj = null;
            string url = @"http://cert-service.example:10010/yyt/certHelper/selectCodeStatus?authCode=" + authCode;
            // CommonData.testModel picks the test host; otherwise the default host is used. In
            // both cases the trimmed code is appended to the query string.
            if (CommonData.testModel)
            {
                url = @"http://172.18.20.2:8020/yyt/certHelper/selectCodeStatus?authCode=" + authCode;
            }
            else
            {
                url = @"http://cert-service.example:10010/yyt/certHelper/selectCodeStatus?authCode=" + authCode;
            }
            try
            {
                //是否输入操作码
                if (string.IsNullOrEmpty(authCode))
                {
                    // The empty check runs before any request, so a blank or whitespace-only entry
                    // never reaches the service.
                    MessageBoxView.Show("提示", "操作码不能为空。", null, false, "取消", "确定");
                    this.txtPin.Focus();
                    return;
                }
                //查询操作码是否可以操作
                htmlRet = HttpHelper.GetDataGetHtml(url);
                // HttpHelper's result counts as an error when it contains the Network error text,
                // and that text is shown to the user unchanged.
                if (htmlRet.Contains("Network error"))
                {
                    MessageBoxView.Show("提示", htmlRet, null, false, "取消", "确定");
                    this.txtPin.Focus();
                    return;
                }
                obj = JObject.Parse(htmlRet);
                // Only a code of 1 is accepted; any other code shows the reply's define field. A
                // reply that is not JSON, or that lacks these fields, throws and lands in the
                // catch, which logs the raw response.
                if (obj["code"].ToString() == "1")
                {
                    // Setting DialogResult requires the window to have been opened with
                    // ShowDialog.
                    this.DialogResult = true;
                    this.Close();
                }
                else
                {
                    MessageBoxView.Show("提示", obj["define"].ToString(), null, false, "取消", "确定");
                    this.txtPin.Focus();
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(MethodBase.GetCurrentMethod().Name + ",htmlRet = " + htmlRet, ex);
                MessageBoxView.Show("提示", "操作异常。", null, false, "取消", "确定");
            }

        }


        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        /// <summary>
        /// 获取操作码
        /// </summary>
        /// <returns></returns>
        public string GetAuthCode()
        {
            // Returns the box's text untrimmed, unlike the value sent to the service.
            return this.txtPin.Text;
        }

        private void btnMin_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
