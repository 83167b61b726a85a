/*
 * Shows check failures as a list of name, reason and suggested fix, and lets the user copy an
 * entry's raw text to the clipboard. GetErrorInfo adds rows to the bound ObservableCollection, so
 * they appear in the list as they are added, and it keeps the raw strings in listString.
 * MenuItem_Click then reads listString by the index in the menu item's CommandParameter, so the
 * two collections must stay in step. The window can be dragged from any point inside its bounds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using ClientTool.Modules;

namespace ClientTool.Views
{
    /// <summary>
    /// ErroInfo.xaml 的交互逻辑
    /// </summary>
    public partial class UserControlErroInfo : Window, IDisposable
    {
        /// <summary>
        /// 文件检查 
        /// </summary>
        private ObservableCollection<ErrorInfo> _itemChecks = new ObservableCollection<ErrorInfo>();
        /// <summary>
        /// List 临时存放错误信息，清除数据时使用
        /// </summary>
        private List<string> listString = new List<string>();
        /// <summary>
        /// 构造函数
        /// </summary>
        public UserControlErroInfo()
        {
            InitializeComponent();
            //绑定ListView数据
            listbox.ItemsSource = this._itemChecks;
        }

        /// <summary>
        /// 为错误信息设置解决方案
        /// </summary>
        /// <param name="strKey">传入的错误信息</param>
        public void GetErrorInfo(string strKey)
        {
            //判断是否是使用IE浏览器
            if (strKey.Contains("IE浏览器未启用"))
            {
                // The IE branch builds one fixed entry; its copy text is Name, Info and Solve
                // joined with no separator.
                listString.Clear();
                CheckManager checkManager = CheckManager.GetInstance();
                ErrorInfo model = new ErrorInfo();
                model.Name = strKey;
                model.Info = "未启用相关设置";
                model.Solve = "1、打开IE浏览器选择设置\n2、打开Internet选项\n3、选择【安全】\n4、启用相关设置";
                listString.Add(model.Name + model.Info + model.Solve);

                _itemChecks.Add(model);
            }
            else
            {
                listString.Clear();
                CheckManager checkManager = CheckManager.GetInstance();
                //获得错误文件
                listString = checkManager.GetSoftwareInfoDetails(strKey);

                //按照不同的错误给出不同的解决办法
                for (int i = 0; i < listString.Count; i++)
                {
                    ErrorInfo model = new ErrorInfo();
                    // Each entry is expected as name, then the reason marker, then the reason. The
                    // text before the first marker becomes Name, and the text after it, up to any
                    // second marker, becomes Info.
                    string[] splitString = Regex.Split(listString[i], "原因:");
                    model.Name = splitString[0];
                    model.Info = splitString[1];
                    // The keyword checks run in order and do not stop early, so when several
                    // match, the last one sets Solve; if none match, Solve stays unset.
                    if (model.Info.Contains("不存在"))
                    {
                        model.Solve = "将所需文件补齐";
                    }
                    if (model.Info.Contains("不符合"))
                    {
                        model.Solve = "替换为正确文件";
                    }
                    if (model.Info.Contains("注册表查询为空"))
                    {
                        model.Solve = "补充注册表";
                    }
                    if (model.Info.Contains("注册表查询值为空"))
                    {
                        model.Solve = "补充注册表值";
                    }
                    if (model.Info.Contains("冲突"))
                    {
                        model.Solve = "一键修复，解决冲突\n(若未能修复，请进入目录尝试手动删除。)";
                    }
                    _itemChecks.Add(model); 
                }
                
            }
        }
        
        /// <summary>
        /// 复制所选错误信息到剪贴板
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            { 
                if (sender.GetType().Name == "MenuItem")
                {
                    // The menu item's CommandParameter holds the row index as text. A value that
                    // does not parse throws and is logged by the catch, and an index beyond
                    // listString is ignored.
                    int intKey = int.Parse(((System.Windows.Controls.MenuItem)(sender)).CommandParameter.ToString());
                    if (listString.Count > intKey)
                    {
                        string strKey = listString[intKey];
                        System.Windows.Clipboard.Clear();
                        System.Windows.Clipboard.SetText(strKey);
                    }                    
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }


        public void Dispose()
        {
        }

        private void Window_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // DragMove is called only while the left button is down and the point lies within the
            // window's width and height, since DragMove throws when the button is not pressed.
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

        private void btnMin_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
