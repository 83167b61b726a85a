/*
 * Code-behind for a test tab that only loads the layout defined in its XAML.
 */
using ClientTool.Data;
using ClientTool.Modules;
using ClientTool.ViewModels;
using System.Windows.Controls;


namespace ClientTool.Views.TabControl
{
    /// <summary>
    /// UserControlTest.xaml 的交互逻辑
    /// </summary>
    public partial class UserControlTest : System.Windows.Controls.UserControl
    {
        public UserControlTest()
        {
            this.InitializeComponent();
        }
    }
}
