/*
 * Shows a game's initial and final fields as bitmaps and passes the same GameInfo on to the
 * embedded filter view; the filter button only shows a message.
 */
using System.Windows;
using System.Windows.Controls;
using AlraRex.CoreLibrary;

namespace VisualControlLibrary
{
    public partial class GameInfoViewControl : UserControl
    {
        public GameInfoViewControl()
        {
            InitializeComponent();
        }

        private void ViewFilterButton_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("NotImplement");
        }

        GameInfo gameInfo;
        public void UpdateView(GameInfo gi)
        {
            gameInfo = gi;

            InitialImage.Source = gi.InitialField.ConvertToBitmap();
            FinalImage.Source = gi.FinalField.ConvertToBitmap();

            FilterView.UpdateView(gi);
        }
    }
}
