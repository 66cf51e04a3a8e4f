/*
 * Holds the answers for one problem, keyed by player, with a per-player count of submissions. Each
 * submission replaces the player's previous answer, raises the count and rebuilds a cached text
 * form, all under a lock on the answer table. ToTextSerialize writes that cached string. The text
 * form is an answer count followed, for each answer, by the player ID line and the answer's own
 * text; the reading constructor rebuilds the answer table from it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace AlraRex.CoreLibrary
{
    public sealed class Game : IToTextSerialize
    {
        public readonly GameInfo GameInfo;
        Dictionary<IDField, Answer> Answers;
        Dictionary<IDField, int> NbSubmission;
        /// <summary>
        /// Cached serialized answers, replaced whenever the answer table changes, so writing out a
        /// game never walks the dictionary.
        /// </summary>
        string AnswersSerializedString;
        /// <summary>
        /// この結果提出にて、成功/失敗を問わずに提出された回数を返します。
        /// </summary>
        /// <param name="playerID">プレイヤー</param>
        /// <returns>提出回数</returns>
        public int GetSubmitCount(IDField playerID)
        {
            int c;
            if (NbSubmission.TryGetValue(playerID, out c) == false)
            {
                c = 0;
            }
            return c;
        }
        /// <summary>
        /// Leaves GameInfo and the cached string unset; the other constructors fill them.
        /// </summary>
        public Game()
        {
            Answers = new Dictionary<IDField, Answer>();
            NbSubmission = new Dictionary<IDField, int>();
        }

        public Game(GameInfo gi)
            : this()
        {
            GameInfo = gi;
            AnswersSerializedString = innerToTextSerialize();
        }

        public Game(TextReader r, GameInfo gi)
            : this()
        {
            GameInfo = gi;
            int countAns = r.ReadInt32();
            for (int i = 0; i < countAns; i++)
            {
                string idString = r.ReadLine();
                // Player IDs are derived from the stored line through GetStringHashID. Submission
                // counts are not part of the text, so a restored game starts every player at zero.
                IDField id = IDField.GetStringHashID(idString);
                Answers.Add(id, new Answer(r));
            }
            AnswersSerializedString = innerToTextSerialize();
        }

        #region IToTextSerialize メンバ

        public void ToTextSerialize(TextWriter w)
        {
            w.Write(AnswersSerializedString);
        }
        string innerToTextSerialize()
        {
            var w = new StringWriter();
            w.WriteLine(Answers.Count);
            Answers.ForEach(i =>
            {
                w.WriteLine(i.Key.ToString());
                i.Value.ToTextSerialize(w);
            });
            return w.ToString();
        }

        #endregion

        /// <summary>
        /// 指定されたプレイヤーの結果を提出します。
        /// すでに結果提出が行われていた場合
        /// 以前のデータを上書きし、
        /// この結果提出以前に結果提出が行われていた回数を返します。
        /// </summary>
        /// <param name="playerID">プレイヤー</param>
        /// <param name="ans">結果リスト</param>
        /// <returns>提出回数</returns>
        public int SubmitAnswer(IDField playerID, Answer ans)
        {
            lock (Answers)
            {
                int nbSubmit;
                if (NbSubmission.TryGetValue(playerID, out nbSubmit) == false)
                {
                    nbSubmit = 0;
                }
                // The count before this submission is returned, so a player's first submission
                // returns 0.
                NbSubmission[playerID] = nbSubmit + 1;
                Answers[playerID] = ans;
                AnswersSerializedString = innerToTextSerialize();
                return nbSubmit;
            }
        }
        /// <summary>
        /// 指定された結果を取得します。
        /// ID情報は結果提出時と同じものに限ります。
        /// 直列化した時と復元した時のインスタンスは区別されることに注意してください。
        /// </summary>
        /// <param name="playerID">プレイヤー</param>
        /// <returns>提出された結果</returns>
        public Answer GetAnswer(IDField playerID)
        {
            if (Answers.ContainsKey(playerID))
            {
                return Answers[playerID];
            }
            return null;
        }
        public IEnumerable<KeyValuePair<IDField, Answer>> GetAnswers()
        {
            // Returns the live dictionary, not a copy.
            return Answers;
        }

    }
}
