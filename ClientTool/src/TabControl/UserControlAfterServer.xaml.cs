/*
 * After-sales panel. SetTabSel switches its inner tabs, and the submit button sends the typed
 * problem to the server as an unrepaired result. The project sent is the one the check manager
 * last used.
 */
using System.Windows;
using System.Windows.Controls;

namespace ClientTool.Views.TabControl
{
    /// <summary>
    /// 售后服务：一键体检、检测修复、测试、问题反馈
    /// </summary>
    public partial class UserControlAfterServer : UserControl
    {
        public UserControlAfterServer()
        {
            InitializeComponent();
        }

        public void SetTabSel(int index)
        {
            tabControl.SelectedIndex = index;
        }

        /// <summary>
        /// 问题反馈：把修复后仍存在的问题提交给服务端
        /// </summary>
        private void btnSubmit_Click(object sender, RoutedEventArgs e)
        {
            string question = txtQuestion.Text.Trim();
            if (string.IsNullOrEmpty(question))
            {
                MessageBoxView.Show("提示", "请填写问题描述。");
                txtQuestion.Focus();
                return;
            }
            // Sends false as the repair state and a fixed submitter label. The call runs on the UI
            // thread, so the panel waits for the HTTP reply.
            if (!QuestionSub.GetInstance().UpdateFixState(false, question, CheckManager.GetInstance().UsedProject, "用户提交"))
            {
                MessageBoxView.Show("提示", "提交失败，请检查网络后重试。");
                return;
            }
            // Text is cleared only after success, so a failed submit keeps it for another try.
            txtQuestion.Text = string.Empty;
            MessageBoxView.Show("提示", "提交成功，感谢您的反馈。");
        }
    }
}
