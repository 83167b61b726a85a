/*
 * Provides a tabbed browser of check items plus a search box whose matches appear in a popup list.
 * The tabs bind to the groups in ItemCheckInit.Instance.ItemChecks. Typing discards any previous
 * search worker and starts a BackgroundWorker that refills itemCheckModel.Items with items whose
 * names contain the trimmed text; the popup closes when nothing matches. Picking a match closes
 * the popup, switches to the tab stored in the item's SelTabIndex, and puts its name in the search
 * box and in itemCheckModel.CheckItemName.
 */
using ClientTool.Data;
using ClientTool.Modules;
using ClientTool.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace ClientTool.Views.TabControl
{
    /// <summary>
    /// UserControlItemCheck.xaml 的交互逻辑
    /// </summary>
    public partial class UserControlItemCheck : System.Windows.Controls.UserControl
    {
        public ItemCheckModel itemCheckModel = new ItemCheckModel();

        /// <summary>
        /// Holds at most one worker, the latest search, because the text handler clears it before
        /// adding a new one.
        /// </summary>
        private List<BackgroundWorker> threadPool = new List<BackgroundWorker>();

        public UserControlItemCheck()
        {
            this.InitializeComponent();

            this.tabControl.ItemsSource = ItemCheckInit.Instance.ItemChecks;

            this.listBoxItems.ItemsSource = this.itemCheckModel.Items;
            this.popupContent.IsOpen = false;
        }

        private void TabControl_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            CheckItemGroup item = (sender as System.Windows.Controls.TabControl).SelectedItem as CheckItemGroup;
        }

        private void ListBoxCheckItem_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs args)
        {
            try
            {
                // The cast throws if SelectedValue is not a string; the exception is logged and
                // not rethrown, and a null or empty value leaves CheckItemName unchanged.
                string item = (string)(sender as System.Windows.Controls.ListBox).SelectedValue;
                if (!string.IsNullOrEmpty(item))
                {
                    this.itemCheckModel.CheckItemName = item;
                }
            }
            catch(Exception e)
            {
                // 写入日志
                LogHelper.WriteLog(MethodBase.GetCurrentMethod().Name, e);
            }
            
        }

        /// <summary>
        /// Emptying the results on close means the next search starts from an empty list.
        /// </summary>
        private void popupContent_Closed(object sender, EventArgs e)
        {
            this.itemCheckModel.Items.Clear();
        }

        private void popupContentItem_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // If the chosen name differs from the current search text, setting textBoxSearch.Text
            // below fires textBoxSearch_TextChanged, which reopens the popup and searches for that
            // name.
            this.popupContent.IsOpen = false;

            CheckItem item = (CheckItem)this.listBoxItems.SelectedItem;
            if (item != null)
            {
                this.tabControl.SelectedIndex = item.SelTabIndex;
                this.textBoxSearch.Text = item.ItemName;
                this.itemCheckModel.CheckItemName = item.ItemName;

            }
        }

        private void textBoxSearch_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            try
            {
                this.popupContent.IsOpen = true;

                if (this.threadPool.Count > 0)
                {
                    // CancelAsync only requests cancellation, and DoWork here never reads
                    // CancellationPending, so a search already running finishes on its own.
                    this.threadPool[0].CancelAsync();
                }
                this.threadPool.Clear();

                #region  添加线程处理，使搜索界面处理交互顺畅

                string key = textBoxSearch.Text.Trim();
                if (string.IsNullOrEmpty(key))
                {
                    this.popupContent.IsOpen = false;
                    return;
                }

                BackgroundWorker bk = new BackgroundWorker();
                bk.WorkerReportsProgress = true;
                bk.WorkerSupportsCancellation = true;
                // DoWork hands the whole search to the UI thread through SearchCheckItem, then
                // returns the same Items collection as Result, which RunWorkerCompleted assigns
                // back.
                bk.DoWork += (o, p) =>
                {
                    SearchCheckItem(key);
                    p.Result = this.itemCheckModel.Items;
                };
                bk.RunWorkerCompleted += (o, p) =>
                {
                    this.itemCheckModel.Items = p.Result as ObservableCollection<CheckItem>;
                    if (this.itemCheckModel.Items.Count <= 0)
                    {
                        this.popupContent.IsOpen = false;
                    }
                };
                this.threadPool.Add(bk);

                // 延时执行搜索
                Thread.Sleep(100);

                if (this.threadPool.Count > 0)
                {
                    // Starts the worker just added, the only one left after the Clear above.
                    this.threadPool[0].RunWorkerAsync();
                }
                #endregion
            }
            catch
            {
                this.popupContent.IsOpen = false;
            }
        }

        private void textBoxSearch_LostFocus(object sender, RoutedEventArgs e)
        {
            this.popupContent.IsOpen = false;
        }

        /// <summary>
        /// tabIndex counts groups in enumeration order, so a match in the third group gets
        /// SelTabIndex 2; this equals the tab index only while the tab control shows the groups in
        /// that order. Contains matches a case-sensitive substring, and SelTabIndex is written onto
        /// the shared item itself.
        /// </summary>
        private void SearchCheckItem(string key)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                this.itemCheckModel.Items.Clear();

                int tabIndex = -1;
                foreach (CheckItemGroup item in ItemCheckInit.Instance.ItemChecks)
                {
                    tabIndex++;
                    
                    foreach (CheckItem checkItem in item.CheckItems)
                    {
                        if (checkItem.ItemName.Contains(key))
                        {
                            checkItem.SelTabIndex = tabIndex;
                            this.itemCheckModel.Items.Add(checkItem);
                        }
                    }
                }
            }));
        }
    }
}
