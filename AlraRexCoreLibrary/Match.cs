/*
 * Runs one match: a fixed list of problems played back to back, each in its own time slot, and the
 * set of players allowed to submit. Start records the start time. From then on, every time query
 * compares the elapsed time against running sums of the slot lengths in
 * MatchInfo.MilliSecondsOfGames. SubmitAnswer sends an answer to the problem whose slot is open
 * after checking the player, the bounds and the submission count, and raises AnswerSubmited once
 * the answer is accepted. The text form is the start time, the MatchInfo, the player list and then
 * each game's answers, read back in the same order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Collections.ObjectModel;

namespace AlraRex.CoreLibrary
{
    public class Match : IToTextSerialize
    {
        /// <summary>
        /// 指定したゲームがアクティブであるかどうか調べます。
        /// </summary>
        /// <param name="game">ゲーム情報</param>
        /// <returns>アクティブならtrue</returns>
        public bool IsActiveGame(Game game)
        {
            // A game not in Games gives index -1, which IsActiveGame rejects.
            int index = Games.IndexOf(game);
            return IsActiveGame(index);
        }
        /// <summary>
        /// 今行われているゲームを返します。まだ始まっていなかったならnullを返します。
        /// </summary>
        public Game ActiveGame
        {
            get
            {
                // Slots touch at their boundary, so two games can both count as active at that
                // instant; the earlier one is returned.
                return Games.Where(g => IsActiveGame(g)).FirstOrDefault();
            }
        }
        /// <summary>
        /// 元のゲームが始まってからの時間
        /// </summary>
        public TimeSpan ProgressTime
        {
            get
            {
                if (IsStarted == false)
                {
                    return new TimeSpan();
                }
                // Uses local wall-clock time, matching the DateTime.Now stored by Start.
                return DateTime.Now - TimeOfGameStart.Value;
            }
        }
        /// <summary>
        /// 今のゲームの残り時間を返します。
        /// </summary>
        public TimeSpan ActiveGameRemainTime
        {
            get
            {
                int index = ActiveGameIndex;
                if (index < 0)
                {
                    return TimeSpan.Zero;
                }
                return GetRemainTime(index);
            }
        }
        /// <summary>
        /// 今進行中のゲームのインデックスを返します。
        /// </summary>
        public int ActiveGameIndex
        {
            get
            {
                Game t = ActiveGame;
                if (t == null)
                {
                    return -1;
                }
                return Games.IndexOf(t);
            }
        }
        /// <summary>
        /// ゲームの残りの全体時間
        /// </summary>
        public TimeSpan RemainTime
        {
            get
            {
                // Total remaining time is the sum of all slot lengths minus the elapsed time; it
                // goes negative once the match is over.
                return GetGameTime(MatchInfo.GameCount) - ProgressTime;
            }
        }

        public TimeSpan GetRemainTime(int gameIndex)
        {
            // Game gameIndex ends when the first gameIndex+1 slots have elapsed.
            return GetGameTime(gameIndex + 1) - ProgressTime;
        }
        /// <summary>
        /// 指定した問題数の場合に必要な時間を返します。
        /// </summary>
        /// <param name="gameCount">問題数</param>
        /// <returns>必要な時間</returns>
        TimeSpan GetGameTime(int gameCount)
        {
            // Sums the first gameCount slot lengths in milliseconds; with slots of 60000 and
            // 90000, GetGameTime(2) is 150 seconds.
            return MatchInfo.MilliSecondsOfGames.Take(gameCount).Sum().ToTimeSpan();
        }
        /// <summary>
        /// ゲームのプレーヤーがExist(送信可能か)
        /// </summary>
        /// <param name="playerID">プレイヤーID</param>
        public bool ExistsUser(IDField playerID)
        {
            return Players.Contains(playerID);
        }
        /// <summary>
        /// ゲームの結果情報
        /// </summary>
        public readonly ReadOnlyCollection<Game> Games;
        /// <summary>
        /// この試合の情報
        /// </summary>
        public readonly MatchInfo MatchInfo;
        /// <summary>
        /// formatterでプレイヤーのIDが入ります。
        /// </summary>
        public readonly ReadOnlyCollection<IDField> Players;
        /// <summary>
        /// ゲームが始まっているかどうか
        /// </summary>
        public bool IsStarted
        {
            get
            {
                return TimeOfGameStart != null;
            }
        }
        public Match(MatchInfo info, IEnumerable<IDField> players)
            : this(info, players.Select(p => System.Tuple.Create(p, p.ToString())))
        {

        }

        public Match(MatchInfo info, IEnumerable<Tuple<IDField, string>> players)
        {
            this.MatchInfo = info;
            var glist = new List<Game>(info.Problems.Count);
            // One empty Game is created per problem, in problem order, so game index i matches
            // Problems[i].
            info.Problems.ForEach(i => glist.Add(new Game(i)));
            this.Games = glist.AsReadOnly();
            var plist = new List<IDField>(players.Count());
            // A duplicate ID is kept once; an empty name throws ArgumentException.
            players.ForEach(x => AddPlayer(plist, x.Item1, x.Item2));
            this.Players = plist.AsReadOnly();
        }

        public Match(TextReader r)
        {
            string l = r.ReadLine();
            // The start time comes first in the text, so a serialized match is always a started
            // one.
            TimeOfGameStart = DateTime.Parse(l);
            this.MatchInfo = new MatchInfo(r);
            int countPlayer = r.ReadInt32();
            if (countPlayer < 0)
            {
                throw new FormatException("パースが失敗しました");
            }
            var plist = new List<IDField>();
            countPlayer.TimesRepeat(i =>
            {
                string playerName = r.ReadLine();
                // Player IDs are rebuilt from the name lines through GetStringHashID.
                IDField playerID = IDField.GetStringHashID(playerName);
                AddPlayer(plist, playerID, playerName);
            });
            this.Players = plist.AsReadOnly();
            // One game block follows per problem, read with that problem's GameInfo.
            int countGame = this.MatchInfo.GameCount;
            var glist = new List<Game>(countGame);
            countGame.TimesRepeat(i =>
            {
                glist.Add(new Game(r, this.MatchInfo.Problems[i]));
            });
            this.Games = glist.AsReadOnly();
        }
        /// <summary>
        /// 結果提出を受付可能にします。
        /// </summary>
        public void Start()
        {
            // Calling Start again keeps the first start time.
            if (TimeOfGameStart != null)
            {
                return;
            }
            TimeOfGameStart = DateTime.Now;
        }
        /// <summary>
        /// 指定されたプレイヤーの結果を提出します。
        /// すでに結果提出が行われていた場合
        /// 以前のデータを上書きし、
        /// 受付結果を返します。
        /// </summary>
        /// <param name="playerID">プレイヤーID</param>
        /// <param name="gameIndex">問題番号</param>
        /// <param name="ans">結果データ</param>
        /// <returns>受付結果</returns>
        public SubmitResultEnum SubmitAnswer(IDField playerID, int gameIndex, Answer ans)
        {
            // Checks run in order: open slot, registered player, answer bounds, then the
            // submission limit, so a late answer reports OutOfTime even if it is also malformed.
            if (IsActiveGame(gameIndex) == false)
            {
                return SubmitResultEnum.OutOfTime;
            }
            if (ExistsUser(playerID) == false)
            {
                return SubmitResultEnum.InvalidPlayerID;
            }
            var gi = Games[gameIndex].GameInfo;
            if (ans.IsValid(gi) == false)
            {
                return SubmitResultEnum.ParameterOutOfBounds;
            }
            // Checks the number of previous submissions, so up to 11 are accepted for each player
            // and problem. Invalid or late submissions are rejected before they are counted.
            // The lock keeps the check and the submission together when requests arrive at once.
            lock (Games[gameIndex])
            {
                if (Games[gameIndex].GetSubmitCount(playerID) > ConstValues.MaxCountOfSubmitAnswer)
                {
                    return SubmitResultEnum.ExceededLimitOfSubmittingCount;
                }
                Games[gameIndex].SubmitAnswer(playerID, ans);
            }
            // The event is raised outside the lock, after the answer is stored.
            if (this.AnswerSubmited != null)
            {
                // The event is raised for every accepted submission.
                this.AnswerSubmited(ans, gameIndex, playerID);
            }
            return SubmitResultEnum.Accepted;
        }
        public event Action<Answer, int, IDField> AnswerSubmited;

        public bool IsActiveGame(int gameIndex)
        {
            if (IsStarted == false)
            {
                return false;
            }
            if (gameIndex < 0 || this.Games.Count <= gameIndex)
            {
                return false;
            }
            // The game's slot must not have ended: with slots of 60000 and 90000 ms, game 1 stays
            // open until 150 s have passed.
            if (GetRemainTime(gameIndex) < TimeSpan.Zero)
            {
                return false;
            }
            // The previous slot must be over, so game 1 opens at 60 s; at exactly 60 s both games
            // count as active, since neither check is strict.
            if (gameIndex > 0)
            {
                if (GetRemainTime(gameIndex - 1) > TimeSpan.Zero)
                {
                    return false;
                }
            }
            return true;
        }
        public DateTime? TimeOfGameStart
        {
            get;
            set;
        }

        #region IToTextSerialize メンバ

        public void ToTextSerialize(TextWriter w)
        {
            // TimeOfGameStart.Value throws when the match was never started, so only a started
            // match can be written.
            w.WriteLine(TimeOfGameStart.Value.ToString());
            this.MatchInfo.ToTextSerialize(w);
            w.WriteLine(Players.Count);
            Players.ForEach(x => w.WriteLine(x.ToString()));
            Games.ForEach(x => x.ToTextSerialize(w));
        }

        #endregion
        /// <summary>
        /// PlayerIDを登録します。
        /// </summary>
        static void AddPlayer(List<IDField> playerList, IDField playerID, string name)
        {
            if (String.IsNullOrEmpty(name))
            {
                throw new ArgumentException("そんな名前は不正です");
            }
            // Adding a known ID again is ignored, so the list keeps the order in which IDs first
            // appeared.
            if (playerList.Contains(playerID))
            {
                return;
            }
            playerList.Add(playerID);
        }
        public enum SubmitResultEnum
        {
            OutOfTime, InvalidPlayerID, Accepted, ParameterOutOfBounds, ExceededLimitOfSubmittingCount
        }
    }

}
