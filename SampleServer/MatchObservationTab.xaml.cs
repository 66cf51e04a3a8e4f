/*
 * Runs and watches a match on the server side. Setting Match subscribes to answer submissions,
 * starts network listening and builds one AnswerView tab per player. StartMatch then starts the
 * match and two UI timers: one refreshes the remaining times every 100 ms, and one recomputes the
 * ranking on a background worker every 10 seconds. Each submission is moved onto the UI thread,
 * added to the log grid and drawn in that player's view. When time runs out, the user can save the
 * result.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using AlraRex.CoreLibrary;

namespace SampleServer
{
    /// <summary>
    /// MatchObservationTab.xaml の相互作用ロジック
    /// </summary>
    public partial class MatchObservationTab : UserControl
    {
        /// <summary>
        /// One view per player, in the order of match.Players; each submission looks up its view by
        /// PlayerID.
        /// </summary>
        private IEnumerable<AnswerView> answerViews;

        private NetworkListener.NetworkInterface networkInterface;

        private class LogEntry
        {
            public LogEntry(Answer answer,IDField playerID)
            {
                // HH gives a 24-hour clock; the step count is the number of records, shown with
                // the 手 suffix.
                TimeStamp = answer.SubmitTime.ToString("HH:mm:ss");
                NbSteps = answer.Records.Count() + "手";
                PlayerID = playerID;
            }

            public string TimeStamp { get; private set; }
            public IDField PlayerID { get; private set; }
            public string NbSteps { get; private set; }
        }

        /// <summary>
        /// Bound to dataGridLog in the constructor, so each added entry shows up in the grid.
        /// </summary>
        private ObservableCollection<LogEntry> logs = new ObservableCollection<LogEntry>();

        private class RankEntry
        {
            public RankEntry(RankData d)
            {
                Rank = d.Rank;
                PlayerID = d.Player;
                Info = "相違セル：" + d.NbTotalIncorrectCell + " , 手数：" + d.NbTotalStep + " , 時間：" + d.TotalSeconds;
            }

            public int Rank { get; private set; }
            public IDField PlayerID { get; private set; }
            public string Info { get; private set; }
        }

        private ObservableCollection<RankEntry> ranks = new ObservableCollection<RankEntry>();

        public MatchObservationTab()
        {
            InitializeComponent();

            this.dataGridLog.ItemsSource = logs;
            this.dataGridRank.ItemsSource = ranks;
        }

        private Match match;

        public Match Match
        {
            get { return match; }

            set
            {
                match = value;
                match.AnswerSubmited += new Action<Answer, int,IDField>(match_AnswerSubmited);

                //ネットワークによる接続の待ち受けを開始する
                try
                {
                    // Listens on port 80 for this match; if that fails, only a message is shown
                    // and the views below are still built.
                    networkInterface = new NetworkListener.NetworkInterface(match, 80);
                }
                catch (Exception) 
                {
                    MessageBox.Show("ポートの待ち受けに失敗しました。すでにほかのサーバーが起動していないか確認してください。");   
                }
                // The views come from match.Players and MatchInfo, so Match must be set before
                // StartMatch runs or any submission is handled.
                answerViews = BuildAnswerView(match);

                this.tabControl.ItemsSource = BuildTabItems(answerViews);
                this.IsEnabled = true;
            }
        }

        private IEnumerable<AnswerView> BuildAnswerView(Match match)
        {
            var answerViews = new List<AnswerView>();

            foreach(var player in match.Players)
            {
                var answerView = new AnswerView();
                answerView.UpdateView(match.MatchInfo, player);
                answerViews.Add(answerView);
            }

            return answerViews;
        }

        private IEnumerable<TabItem> BuildTabItems(IEnumerable<AnswerView> answerViews)
        {
            var tabItems = new List<TabItem>();

            foreach (var view in answerViews)
            {
                var tabItem = new TabItem()
                {
                    Header = view.PlayerID.ToString()
                };
                tabItem.Content = view;

                tabItems.Add(tabItem);
            }

            return tabItems;
        }

        void match_AnswerSubmited(Answer answer,int gameIndex,IDField playerID)
        {
            Action updateView = () =>
            {
                this.logs.Add(new LogEntry(answer,playerID));
                // First throws if no view has this player ID.
                var view = answerViews.Where(a => a.PlayerID == playerID).First();
                view.UpdateView(answer, gameIndex);
            };
            // Invoke runs the update on the UI thread and waits for it to finish, because the log
            // collection and the views belong to that thread.
            this.Dispatcher.Invoke(updateView);
        }

        public void StartMatch()
        {
            Match.Start();

            //試合時間の表示タイマー
            var timer = new DispatcherTimer();
            // 100 ms ticks keep the tenths digit shown by ConvertToText up to date.
            timer.Interval = new TimeSpan(0, 0, 0, 0, 100);
            timer.Tick += new EventHandler(timer_Tick);
            timer.Start();

            //中間順位の表示タイマー
            var rankUpdate = new DispatcherTimer();
            // A new DispatcherTimer starts with a zero interval, so adding 10 seconds gives a
            // 10-second period.
            rankUpdate.Interval += new TimeSpan(0,0,0,10);
            rankUpdate.Tick += new EventHandler(rankUpdate_Tick);
            rankUpdate.Start();
        }

        void rankUpdate_Tick(object sender, EventArgs e)
        {
            // A new worker each tick keeps DecideRank off the UI thread; its completion event
            // comes back on the UI thread, where ranks can be changed.
            var bgw = new System.ComponentModel.BackgroundWorker();
            bgw.DoWork += new System.ComponentModel.DoWorkEventHandler(worker_DoWork);
            bgw.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
            bgw.RunWorkerAsync();
        }

        void worker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            e.Result = RankData.DecideRank(match);
        }

        void worker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // The old entries are cleared before the new ones are added, so the grid shows only
            // the latest ranking.
            this.ranks.Clear();
            IEnumerable<RankData> rank = (IEnumerable<RankData>)e.Result;
            rank.ForEach(x => ranks.Add(new RankEntry(x)));
        }

        void timer_Tick(object sender, EventArgs e)
        {
            if (Match != null)
            {
                // Once the remaining time goes negative, this timer is switched off, so the
                // end-of-match prompt below appears only once.
                if (Match.RemainTime < TimeSpan.Zero)
                {//0以下になったらタイマーストップ
                    (sender as DispatcherTimer).IsEnabled = false;
                    
                    //remaintimeをマイナスにしないため
                    this.labelRemainTime.Content = ConvertToText(TimeSpan.Zero);
                    this.labelCurrentProblemRemainTime.Content = ConvertToText(TimeSpan.Zero);

                    //結果ファイルの保存をしたいか聞く
                    var result = MessageBox.Show("試合が終了しました。結果ファイルを保存しますか？", "情報", MessageBoxButton.YesNo);
                    if (result == MessageBoxResult.Yes)
                    {
                        var sfd = new Microsoft.Win32.SaveFileDialog()
                        {
                            FileName = match.MatchInfo.Name + ".matchresult",
                        };
                        var isSelected = sfd.ShowDialog();//ダイアログで保存先を選んでもらう
                        if (isSelected == true)
                        {
                            // Writes the serialized match result to the chosen file, replacing any
                            // file already there.
                            File.WriteAllText(sfd.FileName, match.ToTextSerialize());
                        }
                    }
                    return;
                }
                //タイマーが終了するまでRemainTimeの表示を更新する
                this.labelRemainTime.Content = ConvertToText(match.RemainTime);
                this.labelCurrentProblemRemainTime.Content = ConvertToText(match.ActiveGameRemainTime);
            }
        }

        private string ConvertToText(TimeSpan ts)
        {
            // Minutes and seconds are padded to two digits, followed by tenths of a second; for
            // example, 4 min 7.38 s gives 04:07.3.
            return ts.Minutes.ToString("D2") + ":" + ts.Seconds.ToString("D2") + "." + ts.Milliseconds / 100;
        }

        private void ButtonStart_Click(object sender, RoutedEventArgs e)
        {
            // The button is disabled right after this call, so the match and its timers are
            // started only once from here.
            StartMatch();
            (sender as Button).IsEnabled = false;
        }

    }


}
