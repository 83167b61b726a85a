/*
 * Main window bound to the shared main view model. It starts the device thread in Loaded, once the
 * window is shown. Settings and about open as modal dialogs owned by this window.
 */
using System.Windows;
using ClientTool.ViewModels;

namespace ClientTool.Views
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            DataContext = MainViewModel.GetInstance();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            MainViewModel.GetInstance().Start();
        }

        private void btnSetting_Click(object sender, RoutedEventArgs e)
        {
            new UserSetting() { Owner = this }.ShowDialog();
        }

        private void btnAbout_Click(object sender, RoutedEventArgs e)
        {
            new UserControlAbout() { Owner = this }.ShowDialog();
        }
    }
}
