/*
 * XAML certificate page with no logic of its own; back handling comes from the base.
 */
namespace ClientTool.Views.TabControl.AppCenterTab.CertificatePage
{
    /// <summary>
    /// UserControlNoChangeCode.xaml 的交互逻辑
    /// </summary>
    public partial class UserControlNoChangeCode : UserControlBackPage
    {
        public UserControlNoChangeCode()
        {
            InitializeComponent();
        }
    }
}
