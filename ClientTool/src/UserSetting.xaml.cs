/*
 * Settings window whose controls read and write two persisted user settings: the EnableUsbLock
 * flag through one checkbox and the Isp string through a pair of radio buttons. Each change is
 * saved at once with Settings.Default.Save, and the Indeterminate handlers copy the stored values
 * back onto the controls.
 */
using ClientTool.Properties;
using System;
using System.Windows;
using System.Windows.Controls;

namespace ClientTool.Views
{
    /// <summary>
    /// UserSetting.xaml 的交互逻辑
    /// </summary>
    public partial class UserSetting : Window
    {
        public UserSetting()
        {
            InitializeComponent();
        }

        private void btnMin_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        public void Dispose()
        {
        }

        private void closeBrowserCB_Checked(object sender, RoutedEventArgs e)
        {
            // Checked and Unchecked share this body; IsChecked.Value is read after the change, so
            // it holds the new state.
            Settings.Default.EnableUsbLock = closeBrowserCB.IsChecked.Value;
            Settings.Default.Save();
        }

        private void closeBrowserCB_Unchecked(object sender, RoutedEventArgs e)
        {
            Settings.Default.EnableUsbLock = closeBrowserCB.IsChecked.Value;
            Settings.Default.Save();
        }

        private void CheckBox_Indeterminate(object sender, RoutedEventArgs e)
        {
            closeBrowserCB.IsChecked = Settings.Default.EnableUsbLock;
        }

        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // Writes and saves only when the stored value differs, so re-checking the button that
            // is already selected does not save again.
            if (!Settings.Default.Isp.Equals("中国移动"))
            {
                Settings.Default.Isp = "中国移动";
                Settings.Default.Save();
            }
        }

        private void RadioButton_Checked_1(object sender, RoutedEventArgs e)
        {
            if (!Settings.Default.Isp.Equals("中国电信"))
            {
                Settings.Default.Isp = "中国电信";
                Settings.Default.Save();
            }
        }

        private void RadioButton_Indeterminate(object sender, RoutedEventArgs e)
        {
            // server_1 is checked for any stored Isp other than the second provider string, so it
            // is the default when the setting holds anything else.
            if (Settings.Default.Isp.Equals("中国电信"))
            {
                this.server_1.IsChecked = false;
            }
            else
            {
                this.server_1.IsChecked = true;
            }
        }

        private void RadioButton_Indeterminate_2(object sender, RoutedEventArgs e)
        {
            if(Settings.Default.Isp.Equals("中国电信"))
            {
                this.server_2.IsChecked = true;
            }
            else
            {
                this.server_2.IsChecked = false;
            }
        }
    }
}
