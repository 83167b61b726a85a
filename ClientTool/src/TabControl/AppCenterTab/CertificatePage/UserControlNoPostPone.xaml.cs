/*
 * XAML certificate page with no logic of its own; back handling comes from the base.
 */
namespace ClientTool.Views.TabControl.AppCenterTab.CertificatePage
{
    /// <summary>
    /// UserControlNoPostPone.xaml 的交互逻辑
    /// </summary>
    public partial class UserControlNoPostPone : UserControlBackPage
    {
        public UserControlNoPostPone()
        {
            InitializeComponent();
        }
    }
}
