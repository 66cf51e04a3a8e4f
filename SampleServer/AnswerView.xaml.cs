/*
 * Shows one player's work on both games of a match. The match-level UpdateView fills each filter
 * panel with its game's problem, and the answer-level UpdateView then redraws just one panel each
 * time an answer arrives.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using AlraRex.CoreLibrary;

namespace SampleServer
{
    /// <summary>
    /// AnswerView.xaml の相互作用ロジック
    /// </summary>
    public partial class AnswerView : UserControl
    {
        public IDField PlayerID { get; private set; }

        /// <summary>
        /// Holds the two panels in game order, so positions 0 and 1 match the game index used by
        /// both UpdateView overloads.
        /// </summary>
        private VisualControlLibrary.FilterOperationViewControl[] viewControls;

        public AnswerView()
        {
            InitializeComponent();
            this.viewControls = new VisualControlLibrary.FilterOperationViewControl[]
            {
                this.filterOperationView1,
                this.filterOperationView2
            };
        }

        public void UpdateView(MatchInfo mi, IDField playerID)
        {
            PlayerID = playerID;
            for (int i = 0; i < viewControls.Count(); i++)
            {
                // Needs mi.Problems to hold at least two entries, one per panel.
                viewControls[i].UpdateView(mi.Problems[i]);
            }
        }

        public void UpdateView(Answer answer, int gameIndex)
        {
            viewControls[gameIndex].UpdateView(answer);
        }


    }
}
