using System;
using System.IO;
using System.Linq;
using AlraRex.CoreLibrary;

namespace AlraRex.Tests
{
    /// <summary>
    /// A two-problem match as a .matchinfo holds it. Problem 0: a 4x4 empty field whose goal is a
    /// 2x2 block at (1,1), stamps 0 (one cell) and 1 (2x2). Problem 1: 3x2 "101/010" to empty,
    /// stamp 0 (one cell). Ten minutes each.
    /// </summary>
    static class TestData
    {
        public const string Problem0 = "4\n4\n0000\n0000\n0000\n0000\n4\n4\n0000\n0110\n0110\n0000\n2\n1\n1\n1\n2\n2\n11\n11\n";
        public const string Problem1 = "3\n2\n101\n010\n3\n2\n000\n000\n1\n1\n1\n1\n";
        public const string MatchInfoText = "test match\n2\n600000\n600000\n" + Problem0 + Problem1;

        public static MatchInfo ReadMatchInfo()
        {
            return new MatchInfo(new StringReader(MatchInfoText));
        }

        /// <summary>
        /// A match with players made from names, as the management tab does.
        /// </summary>
        public static Match CreateMatch(params string[] names)
        {
            var players = names.Select(n => IDField.GetStringHashID(n));
            return new Match(ReadMatchInfo(), players);
        }

        public static BinaryField Field(params string[] rows)
        {
            return new BinaryField(new StringReader(rows[0].Length + "\n" + rows.Length + "\n" + string.Join("\n", rows) + "\n"));
        }
    }
}
