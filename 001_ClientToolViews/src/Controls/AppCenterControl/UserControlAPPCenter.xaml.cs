using System.Windows.Controls;
using ClientTool.ViewModels;

namespace ClientTool.Controls.AppCenterControl
{
    /// <summary>
    /// UserControlAPPCenter.xaml 的交互逻辑：APP中心的证书、签章、移动、智慧终端、自助服务页面
    /// </summary>
    public partial class UserControlAPPCenter : UserControl
    {
        public UserControlAPPCenter()
        {
            InitializeComponent();
            DataContext = APPCenterModel.GetInstance();
        }

        /// <summary>
        /// 切换到第 index 个页面（3 为智慧终端）
        /// </summary>
        public void SetTabSel(int index)
        {
            tabControl.SelectedIndex = index;
        }
    }
}
