using System.Windows;
using System.Windows.Media;
using ClientTool.ViewModels;

namespace ClientTool.Modules
{
    /// <summary>
    /// 签章页：VisCvs1 显示签章图片，VisCvs2 显示未获取到签章
    /// </summary>
    public class AxTools : ViewModelBase
    {
        private Visibility visCvs1 = Visibility.Hidden;
        private Visibility visCvs2 = Visibility.Visible;
        private ImageSource sealImg;

        public Visibility VisCvs1
        {
            get { return visCvs1; }
            set { visCvs1 = value; OnPropertyChanged("VisCvs1"); }
        }

        public Visibility VisCvs2
        {
            get { return visCvs2; }
            set { visCvs2 = value; OnPropertyChanged("VisCvs2"); }
        }

        /// <summary>
        /// The image is made on the file watcher's thread; frozen, the view's thread can show it.
        /// </summary>
        public ImageSource SealImg
        {
            get { return sealImg; }
            set
            {
                if (value != null && value.CanFreeze)
                {
                    value.Freeze();
                }
                sealImg = value;
                OnPropertyChanged("SealImg");
            }
        }
    }
}
