/*
 * Fills the name label and two game views from a MatchInfo; MilliSecondsOfGames and Problems must
 * each have at least two entries.
 */
using System.Windows;
using System.Windows.Controls;
using AlraRex.CoreLibrary;

namespace VisualControlLibrary
{
    public partial class MatchInfoViewControl : UserControl
    {
        public MatchInfoViewControl()
        {
            InitializeComponent();
        }

        MatchInfo matchInfo;
        public void UpdateView(MatchInfo mi)
        {
            matchInfo = mi;
            MatchNameLabel.Content = mi.Name;
            // Milliseconds divided by 1000, so the label shows seconds, e.g. 90000 becomes 90.
            Game0MinutesOfGameLabel.Content = mi.MilliSecondsOfGames[0] / 1000;
            Game1MinutesOfGameLabel.Content = mi.MilliSecondsOfGames[1] / 1000;
            Game0GameInfoView.UpdateView(mi.Problems[0]);
            Game1GameInfoView.UpdateView(mi.Problems[1]);
        }
    }
}
