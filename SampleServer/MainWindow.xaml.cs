/*
 * Shows the sample server window and, once its grid loads, passes each newly created match to the
 * observation view.
 */
using System.Windows;
using System.Windows.Controls;
using AlraRex.CoreLibrary;

namespace SampleServer
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            // The handler is attached on grid load, so matches created before then are not
            // forwarded.
            matchManagement.MatchCreated += (m) =>
                {
                    matchObservation.Match = m;
                    // The match is assigned before the tab is selected, so the observation tab
                    // opens already showing it.
                    tabControl.SelectedItem = tabItemObservation;
                };
        }
    }
}
