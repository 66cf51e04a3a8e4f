/*
 * Shows the game's filters as images. FilterViewControl hands the GameInfo to the
 * ViewerWindowModel in its DataContext, which rebuilds a list of ImageInfo wrappers and raises
 * PropertyChanged so bindings refresh.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using AlraRex.CoreLibrary;

namespace VisualControlLibrary
{
    /// <summary>
    /// FilterViewControl.xaml の相互作用ロジック
    /// </summary>
    public partial class FilterViewControl : UserControl
    {
        public FilterViewControl()
        {
            InitializeComponent();
        }
        GameInfo gameInfo;

        public void UpdateView(GameInfo gi)
        {
            gameInfo = gi;
            // DataContext must already hold a ViewerWindowModel; otherwise wm is null here.
            var wm = DataContext as ViewerWindowModel;
            wm.UpdateVisual(gi);
        }
    }

    public class ViewerWindowModel : INotifyPropertyChanged
    {
        public ViewerWindowModel()
        {
            // An empty handler keeps PropertyChanged non-null, so OnPropertyChanged can invoke it
            // without a check.
            this.PropertyChanged += (sender, e) =>
                {
                };
        }
        IList<ImageInfo> _images;
        public IList<ImageInfo> Images
        {
            get { return _images; }
            set
            {
                _images = value;
                OnPropertyChanged("Images");
            }
        }

        public void UpdateVisual(GameInfo gi)
        {
            // Assigning a new list, rather than editing the old one, is what fires the Images
            // notification.
            Images = gi.Filters.Select(i => new ImageInfo(i)).ToList();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string name)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }


    public class ImageInfo
    {
        public ImageInfo(BinaryField bf)
        {
            BinaryField = bf;
        }

        public BinaryField BinaryField
        {
            get;
            set;
        }

        public ImageSource Image
        {
            get
            {
                // Converted again on every read; nothing is cached.
                return BinaryField.ConvertToBitmap();
            }
        }

    }
}
