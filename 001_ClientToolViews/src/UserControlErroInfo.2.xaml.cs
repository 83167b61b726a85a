using ClientTool.Modules;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ClientTool.Views
{
    /// <summary>
    /// UserControlErroInfo.xaml 的交互逻辑
    /// </summary>
    public partial class UserControlErroInfo : Window, IDisposable
    {
        private readonly ObservableCollection<ErrorInfo> _itemChecks = new ObservableCollection<ErrorInfo>();


        private List<string> listString = new List<string>();
        public UserControlErroInfo()
        {
            InitializeComponent();
            this.listbox.ItemsSource = _itemChecks;
          
        }
        #region 获取控件决策数据信息
        public void GetErrorInfo(String strKey)
        {
            ErrorInfo info;

            // 浏览器设置
            if (strKey.Contains("IE浏览器未启用"))
            {
                
                this.listString.Clear();
                CheckManager cachemanger= CheckManager.GetInstance();
                info = new ErrorInfo();
                info.Name = strKey;
                info.Info = "未启用相关设置";
                info.Solve="1、打开IE浏览器选择设置\n2、打开Internet选项\n3、选择【安全】\n4、启用相关设置";
                
                listString.Add(info.Name + info.Info + info.Solve);
                this._itemChecks.Add(info);
            }
            else
            {
                this.listString.Clear();
                CheckManager cachemanger = CheckManager.GetInstance();
                listString = cachemanger.GetSoftwareInfoDetails(strKey);
                for (int i = 0; i < this.listString.Count; i++)
                {
                    info = new ErrorInfo();
                    string[] stringArray = System.Text.RegularExpressions.Regex.Split(this.listString[i],"原因:");
                    info.Name = stringArray[0];
                    info.Info = stringArray[1];
                    if (info.Info.Contains("不存在"))
                    {
                        
                    info.Solve = "将所需文件补齐";
                    }

                    if (info.Info.Contains("不符合"))
                    {

                        info.Solve = "替换为正确文件";
                    }
                    if (info.Info.Contains("注册表查询为空"))
                    {

                        info.Solve = "补充注册表";
                    }
                    if (info.Info.Contains("注册表查询值为空"))
                    {

                        info.Solve = "补充注册表值";
                    }
                    if (info.Info.Contains("冲突"))
                    {

                        info.Solve = "一键修复，解决冲突\n(若未能修复，请进入目录尝试手动删除。)";
                    }

                    this._itemChecks.Add(info);
                }
            }


        }      
        #endregion
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {   
                try
                {
                    if (sender.GetType().Name == "MenuItem")
                    {
                        var id = int.Parse(((MenuItem)sender).CommandParameter.ToString());
                        if (this.listString.Count > id)
                        {
                            string temp = this.listString[id];
                            Clipboard.Clear();
                            Clipboard.SetText(temp);
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.WriteLog(MethodBase.GetCurrentMethod().Name, ex);
                }
        }
        public void Dispose()
        {
            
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

        private void btnMin_Click(object sender, RoutedEventArgs e)
        {

            return;

        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
