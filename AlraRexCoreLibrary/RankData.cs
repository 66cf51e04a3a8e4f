/*
 * Scores players for ranking. For each problem, it replays the player's answer on the initial
 * board and records how many cells still differ from the final board, the number of steps and the
 * seconds taken within that problem's slot. Per-problem results are combined by summing these
 * totals per player. setRank then sorts them with CompareTo and assigns ranks, with equal scores
 * sharing a rank.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace AlraRex.CoreLibrary
{
    /// <summary>
    /// プレイヤーのランク情報を格納します。
    /// </summary>
    public class RankData : IComparable<RankData>
    {
        /// <summary>
        /// プレイヤーIDを取得します。
        /// </summary>
        public IDField Player
        {
            get;
            private set;
        }
        /// <summary>
        /// 全問題の違反マスの合計を取得します
        /// </summary>
        public int NbTotalIncorrectCell
        {
            get;
            private set;
        }
        /// <summary>
        /// 全問題の提示したステップ数の合計を取得します。
        /// </summary>
        public int NbTotalStep
        {
            get;
            private set;
        }
        /// <summary>
        /// (全問題の提出タイムスタンプ-問題開始タイムスタンプ)の合計を取得します。
        /// </summary>
        public int TotalSeconds
        {
            get;
            private set;
        }
        /// <summary>
        /// 順位を取得します。
        /// </summary>
        public int Rank
        {
            get;
            private set;
        }
        /// <summary>
        /// 違反マスの数、提出したステップ数、タイムスタンプが小さい順に比較します。
        /// 違反マスの数の比較で差が出ればIncorrect&lt;0以外は0を返します。
        /// ステップ数で差が出ればStep&lt;0以外は0
        /// タイムスタンプの比較で差が出ればTotalSeconds&gt;0以外は0
        /// </summary>
        /// <param name="other">其方</param>
        /// <returns>比較結果</returns>
        public int CompareTo(RankData other)
        {
            // Compares lexicographically: fewer wrong cells first, then fewer steps, then less
            // time; the sign of the first nonzero difference decides.
            if (this.NbTotalIncorrectCell - other.NbTotalIncorrectCell != 0)
            {
                return this.NbTotalIncorrectCell - other.NbTotalIncorrectCell;
            }
            if (this.NbTotalStep - other.NbTotalStep != 0)
            {
                return this.NbTotalStep - other.NbTotalStep;
            }
            if (this.TotalSeconds - other.TotalSeconds != 0)
            {
                return this.TotalSeconds - other.TotalSeconds;
            }
            return 0;
        }
        RankData(IDField player)
        {
            this.Player = player;
        }
        RankData(IDField player, int nbTotalIncorrectCell, int nbTotalStep, int totalSeconds)
        {
            this.Player = player;
            this.NbTotalIncorrectCell = nbTotalIncorrectCell;
            this.NbTotalStep = nbTotalStep;
            this.TotalSeconds = totalSeconds;
        }
        /// <summary>
        /// (全問題の提出タイムスタンプ-問題開始タイムスタンプ)の合計
        /// 違反マスの合計
        /// 提示したステップ数の合計
        /// の情報を更新します。
        /// </summary>
        /// <param name="match">試合データ</param>
        /// <param name="index">問題番号</param>
        void SetRankData(Match match, int index)
        {
            int startMilliSeconds = 0;
            // The start offset of this problem's slot is the sum of the earlier slot lengths.
            for (int i = 0; i < index; i++)
            {
                startMilliSeconds += match.MatchInfo.MilliSecondsOfGames[i];
            }
            var g = match.Games[index];
            var a = g.GetAnswer(Player);
            var f = g.GameInfo.InitialField.Clone();
            if (a != null)
            {
                this.NbTotalStep += a.Records.Count;
                // Whole seconds from the slot's start to the submission, truncated: with a first
                // slot of 60000 ms and an answer to problem 1 submitted 75.5 s after the match
                // start, 15500 ms gives 15.
                this.TotalSeconds += (int)(a.SubmitTime - match.TimeOfGameStart.Value - startMilliSeconds.ToTimeSpan()).TotalMilliseconds / 1000;
                // Replays each recorded filter at its position on the copy, in the order it was
                // submitted.
                a.Records.ForEach(y => f.Apply(g.GameInfo.Filters[y.FilterIndex], y.Pos));
            }
            // NbTotalCell minus the agreeing cells is the number of cells that differ from the
            // final board; a player with no answer is scored on the untouched initial board, with
            // no steps or time added.
            this.NbTotalIncorrectCell += f.NbTotalCell - f.CountFalse(g.GameInfo.FinalField);
        }
        /// <summary>
        /// 指定した問題のランキング順のリストを返します
        /// </summary>
        /// <param name="match">試合データ</param>
        /// <param name="index">問題番号</param>
        /// <returns>ランキング順(1位を先頭=[0]とする)のリスト</returns>
        public static IList<RankData> DecideRank(Match match, int index)
        {
            var list = match.Players.Select(x => new RankData(x)).ToList();
            // Each task updates only its own RankData, so the players are scored in parallel.
            Parallel.ForEach(list, i => i.SetRankData(match, index));
            return setRank(list);
        }
        /// <summary>
        /// すべての問題を考慮した場合の調練順のリストを返します。
        /// </summary>
        /// <param name="match">試合データ</param>
        /// <returns>ランキング順(1位を先頭=[0]とする)のリスト</returns>
        public static IList<RankData> DecideRank(Match match)
        {
            // Every problem of the match is added to the ranking in turn.
            var r1 = DecideRank(match, 0);
            for (int i = 1; i < match.Games.Count; i++)
            {
                var r2 = DecideRank(match, i);
                r1 = DecideRank(r1, r2);
            }
            return r1;
        }
        /// <summary>
        /// 指定した2つのランキングデータを合計して扱います。
        /// </summary>
        /// <param name="a">ランキングデータ1</param>
        /// <param name="b">ランキングデータ2</param>
        /// <returns>合計されたランキング順(1位を先頭=[0]とする)のリスト</returns>
        public static IList<RankData> DecideRank(IEnumerable<RankData> a, IEnumerable<RankData> b)
        {
            // Inner join on player: anyone missing from either list is dropped from the combined
            // ranking.
            var join = a.Join(b, i => i.Player, j => j.Player, (aa, bb) => new RankData(aa.Player,
                aa.NbTotalIncorrectCell + bb.NbTotalIncorrectCell,
                aa.NbTotalStep + bb.NbTotalStep,
                aa.TotalSeconds + bb.TotalSeconds));
            return setRank(join);
        }
        static IList<RankData> setRank(IEnumerable<RankData> list)
        {
            var l = list.ToList();
            if (l.Count == 0)
            {
                // An empty list is returned at once, because the code below starts from l[0].
                return l;
            }
            else
            {
                l.Sort();
                // Dense ranking: equal neighbours after the sort share a rank and the next
                // different score takes the following number, so scores 3, 3 and 5 get ranks 1, 1
                // and 2.
                int rank = 1;
                l[0].Rank = rank;
                for (int i = 1; i < l.Count; i++)
                {
                    if (l[i - 1].CompareTo(l[i]) != 0)
                    {
                        rank++;
                    }
                    l[i].Rank = rank;
                }
                return l;
            }
        }

        public override string ToString()
        {
            return string.Format("{0} {1} {2} {3}", Player, NbTotalIncorrectCell, NbTotalStep, TotalSeconds);
        }
    }

}
