/*
 * Checks the text formats of match descriptions, fields, games, answers and player IDs by writing
 * them and reading them back, and checks that the readers refuse bad input with the expected
 * exceptions.
 */
using System;
using System.IO;
using System.Linq;
using AlraRex.CoreLibrary;
using Xunit;

namespace AlraRex.Tests
{
    public class TextTests
    {
        [Fact]
        public void MatchInfo_WrittenAndReadBack_IsTheSame()
        {
            var info = TestData.ReadMatchInfo();
            var text = info.ToTextSerialize();
            // Written text uses the platform's line break, while TestData's text uses plain
            // newlines.
            Assert.Equal(TestData.MatchInfoText.Replace("\n", Environment.NewLine), text);

            var back = new MatchInfo(new StringReader(text));
            Assert.Equal("test match", back.Name);
            Assert.Equal(new[] { 600000, 600000 }, back.MilliSecondsOfGames);
            // Problem 0's target is a 4-by-4 field with an on 2-by-2 block in the middle.
            Assert.True(back.Problems[0].FinalField == TestData.Field("0000", "0110", "0110", "0000"));
            Assert.True(back.Problems[0].Filters[1] == TestData.Field("11", "11"));
            Assert.Equal(text, back.ToTextSerialize());
        }

        [Fact]
        public void Readers_RefuseBadFieldsAndFilterCounts()
        {
            // A field gives its width, then its height, then one row per line; a row shorter than
            // the width is refused, as is a digit other than 0 or 1.
            Assert.Throws<FormatException>(() => new BinaryField(new StringReader("3\n2\n101\n01\n")));
            Assert.Throws<FormatException>(() => new BinaryField(new StringReader("2\n1\n12\n")));
            // A 1-by-1 initial field and a 1-by-1 final field, followed below by the filter count.
            var game = "1\n1\n0\n1\n1\n1\n";
            // A count of 129 and a negative count are refused, while 0 gives a game with no
            // filters.
            Assert.Throws<InvalidDataException>(() => new GameInfo(new StringReader(game + "129\n")));
            Assert.Throws<InvalidDataException>(() => new GameInfo(new StringReader(game + "-1\n")));
            Assert.Empty(new GameInfo(new StringReader(game + "0\n")).Filters);
        }

        [Fact]
        public void Answer_ParseAnswer_ReadsCountThenStampLines()
        {
            // Repeated spaces between numbers are accepted.
            var answer = Answer.ParseAnswer("2\n1 -3  4\n0 0 10\n");
            Assert.Equal(new[] { new FilterOperation(1, new Indexer2D(-3, 4)), new FilterOperation(0, new Indexer2D(0, 10)) },
                answer.Records);
            Assert.Empty(Answer.ParseAnswer("0\n").Records);
            // A negative count, a line with two or four numbers, and fewer lines than the count
            // all fail.
            Assert.Throws<FormatException>(() => Answer.ParseAnswer("-1\n"));
            Assert.Throws<FormatException>(() => Answer.ParseAnswer("1\n1 2\n"));
            Assert.Throws<FormatException>(() => Answer.ParseAnswer("1\n1 2 3 4\n"));
            Assert.ThrowsAny<Exception>(() => Answer.ParseAnswer("2\n1 2 3\n"));
        }

        [Fact]
        public void Answer_TextRoundTrip_KeepsTimeAndRecords()
        {
            var answer = new Answer(new DateTime(2026, 12, 14, 10, 20, 30), Answer.ParseAnswer("2\n1 2 3\n0 -4 5\n").Records);
            // Reading the written text back gives the same submit time and records.
            var back = new Answer(new StringReader(answer.ToTextSerialize()));
            Assert.Equal(answer.SubmitTime, back.SubmitTime);
            Assert.Equal(answer.Records, back.Records);
        }

        [Fact]
        public void Answer_IsValid_ChecksStampsPositionsAndStepCount()
        {
            var gi = TestData.ReadMatchInfo().Problems[0];
            // Positions up to 10000 either way pass and 10001 fails; problem 0 has filters 0 and 1
            // only, so 2 and -1 fail.
            Assert.True(Answer.ParseAnswer("2\n1 10000 -10000\n0 -10000 10000\n").IsValid(gi));
            Assert.False(Answer.ParseAnswer("1\n2 0 0\n").IsValid(gi));
            Assert.False(Answer.ParseAnswer("1\n-1 0 0\n").IsValid(gi));
            Assert.False(Answer.ParseAnswer("1\n0 10001 0\n").IsValid(gi));
            Assert.False(Answer.ParseAnswer("1\n0 0 -10001\n").IsValid(gi));

            // For this problem 15 steps pass and 16 fail.
            var steps = Enumerable.Repeat(new FilterOperation(0, new Indexer2D(0, 0)), 16).ToList();
            Assert.False(new Answer(DateTime.Now, steps).IsValid(gi));
            Assert.True(new Answer(DateTime.Now, steps.Skip(1)).IsValid(gi));
        }

        [Fact]
        public void IDField_NamesHashParseAndTryParse()
        {
            // A non-ASCII name hashes to the same ID every time, and ToString gives the name back.
            var id = IDField.GetStringHashID("プレイヤー1");
            Assert.Equal(id.ID, IDField.GetStringHashID("プレイヤー1").ID);
            Assert.NotEqual(id.ID, IDField.GetStringHashID("プレイヤー2").ID);
            Assert.Equal("プレイヤー1", id.ToString());
            Assert.True(IDField.Parse(id.ID.ToString()) == id);

            IDField parsed;
            // 4000000000 is too big for an int but fits an unsigned ID; an ID read from digits
            // prints as its number.
            Assert.True(IDField.TryParse("4000000000", out parsed));
            Assert.Equal(4000000000u, parsed.ID);
            Assert.Equal("4000000000", parsed.ToString());
            Assert.False(IDField.TryParse("-1", out parsed));
            Assert.Throws<FormatException>(() => IDField.Parse("abc"));
        }
    }
}
