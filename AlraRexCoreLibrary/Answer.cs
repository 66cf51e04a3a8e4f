/*
 * Holds one submitted result: a timestamp plus the ordered list of filter operations, built from
 * arguments, from a text stream or from a bare string. The text form is a time line, a count line
 * and one line per operation, as written by ToTextSerialize and read back by the TextReader
 * constructor. ParseAnswer reads only the count and the operations, and stamps the current time.
 * IsValid checks the list against a GameInfo before a submission is accepted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Collections.ObjectModel;

namespace AlraRex.CoreLibrary
{
    /// <summary>
    /// 結果提出の情報を保持します。
    /// </summary>
    public class Answer : IToTextSerialize
    {
        /// <summary>
        /// 提出時刻
        /// </summary>
        public readonly DateTime SubmitTime;
        /// <summary>
        /// 適用順の FilterOperation
        /// </summary>
        public readonly ReadOnlyCollection<FilterOperation> Records;
        /// <summary>
        /// 結果提出の情報を初期化します。
        /// </summary>
        /// <param name="st">送信時刻</param>
        /// <param name="fo">送信した試行情報</param>
        public Answer(DateTime st, IEnumerable<FilterOperation> fo)
        {
            SubmitTime = st;
            // ToList copies the sequence, so later changes to the caller's collection do not reach
            // Records.
            Records = fo.ToList().AsReadOnly();
        }
        /// <summary>
        /// TextReaderから結果提出の情報を読み込みます。
        /// </summary>
        /// <param name="r">入力ストリーム</param>
        public Answer(TextReader r)
        {
            SubmitTime = r.ReadDateTime();
            Records = ParseFilterOperation(r);
        }
        /// <summary>
        /// スペース区切りで記述された数値から結果提出を作成します。
        /// </summary>
        /// <param name="submitString">数値の羅列</param>
        /// <returns>結果提出リスト</returns>
        public static Answer ParseAnswer(string submitString)
        {
            var now = DateTime.Now;
            StringReader r = new StringReader(submitString);
            return new Answer(now, ParseFilterOperation(r));
        }
        public bool IsValid(GameInfo gi)
        {
            // An answer with as many steps as the board has cells is rejected; for a 10x10 board
            // at most 99 operations pass.
            if (Records.Count() >= gi.InitialField.Width * gi.InitialField.Height)
            {
                return false;
            }
            return Records.All(i => i.IsValid(gi));
        }
        static ReadOnlyCollection<FilterOperation> ParseFilterOperation(TextReader r)
        {
            // A negative count throws FormatException; zero yields an empty list and reads no
            // further lines.
            int countAns = r.ReadInt32();
            if (countAns < 0)
            {
                throw new FormatException("パースが失敗しました");
            }
            var ret = new List<FilterOperation>();
            countAns.TimesRepeat(i =>
                {
                    ret.Add(new FilterOperation(r));
                });
            return ret.AsReadOnly();
        }

        #region IToTextSerialize メンバ

        public void ToTextSerialize(TextWriter w)
        {
            // SubmitTime is written in the current culture's format and read back by
            // DateTime.Parse, so writing and reading need compatible cultures.
            w.WriteLine(SubmitTime);
            w.WriteLine(Records.Count);
            Records.ForEach(i => i.ToTextSerialize(w));
        }

        #endregion
    }
}
