/*
 * Shows a fixed menu of six certificate operations and reports each pick to the host through
 * CertificateSelChanged, passing the item's display name as the title. The list is built once in
 * the constructor and bound as ItemsSource. The selection is cleared right after each pick, so the
 * list behaves like a set of buttons.
 */
namespace ClientTool.Views.TabControl.AppCenterTab.CertificatePage
{
	using ClientTool.Helper;
	using ClientTool.ViewModels;
	using System.Collections.ObjectModel;
	using System.CodeDom.Compiler;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Markup;
	
	/// <summary>
	/// Handlers receive the ItemName of the chosen entry, so they must match on those exact
	/// strings.
	/// </summary>
	public delegate void CertificateSelEventHandler(string title);
	
	/// <summary>
	/// UserControlCertificateList.xaml 的交互逻辑
	/// </summary>
	public partial class UserControlCertificateList : UserControl, IComponentConnector
	{
		public event CertificateSelEventHandler CertificateSelChanged;
		
		public ObservableCollection<CertificateItem> certificateItems = new ObservableCollection<CertificateItem>();
		
		public UserControlCertificateList()
		{
			this.InitializeComponent();
			this. certificateItems.Add(new CertificateItem
			{
				ImagePath = CommonHelper.UrlToImage("pack://application:,,,/Images/AppCenter/PostPone.png"),
				ItemName = "证书延期"
			});
			this.certificateItems.Add(new CertificateItem
			{
				ImagePath = CommonHelper.UrlToImage("pack://application:,,,/Images/AppCenter/NewOffice.png"),
				ItemName = "证书新办"
			});
			this.certificateItems.Add(new CertificateItem
			{
				ImagePath = CommonHelper.UrlToImage("pack://application:,,,/Images/AppCenter/Change.png"),
				ItemName = "证书变更"
			});
			this.certificateItems.Add(new CertificateItem
			{
				ImagePath = CommonHelper.UrlToImage("pack://application:,,,/Images/AppCenter/MakeUp.png"),
				ItemName = "证书补办"
			});
			this.certificateItems.Add(new CertificateItem
			{
				ImagePath = CommonHelper.UrlToImage("pack://application:,,,/Images/AppCenter/Unlock.png"),
				ItemName = "证书解锁"
			});
			this.certificateItems.Add(new CertificateItem
			{
				ImagePath = CommonHelper.UrlToImage("pack://application:,,,/Images/AppCenter/fz.png"),
				ItemName = "两码发证"
			});
			// Because the source is an ObservableCollection, items added later also appear in the
			// list.
			this.certificateOperateListBox.ItemsSource = this.certificateItems;
		}
		
		private void certificateOperateListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CertificateItem certificateItem = (CertificateItem)certificateOperateListBox.SelectedValue;
            if (certificateItem != null)
            {
                CertificateSelChanged.Invoke(certificateItem.ItemName);
            }
            // Resetting to -1 lets the same entry be picked twice in a row. The reset itself
            // raises SelectionChanged again with a null SelectedValue, which the null check skips,
            // so no second event fires.
            certificateOperateListBox.SelectedIndex = -1; 
		}
		
		public void ClearCache()
		{
			this.certificateOperateListBox.SelectedIndex = -1;
		}
	}
	
	public class CertificateItem : ViewModelBase
	{
		/// <summary>
		/// Each item shows the generic item image until ImagePath is set, and each setter raises
		/// PropertyChanged so bound views refresh.
		/// </summary>
		private System.Windows.Media.ImageSource _imagePath = CommonHelper.GetImgSource(ImageType.ItemImg);
		public System.Windows.Media.ImageSource ImagePath
		{
			get { return this._imagePath; }
			set
			{
				this._imagePath = value;
				base.OnPropertyChanged("ImagePath");
			}
		}
		
		private string _itemName;
		public string ItemName
		{
			get { return this._itemName; }
			set
			{
				this._itemName = value;
				base.OnPropertyChanged("ItemName");
			}
		}
	}
}
