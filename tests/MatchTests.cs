/*
 * Exercises a match's life cycle: submitting against timed problems that run back to back,
 * submission limits and rejection codes, ranking players per problem and over a whole match, and
 * writing a match as text and reading it back. Instead of waiting, tests move the clock by setting
 * TimeOfGameStart into the past; in these matches each problem runs ten minutes and the match
 * twenty. Ranks print as the player name, the incorrect cell count, the step count and the seconds
 * taken.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AlraRex.CoreLibrary;
using Xunit;

namespace AlraRex.Tests
{
    public class MatchTests
    {
        /// <summary>
        /// Built from the same names given to CreateMatch, so they equal the IDs of the registered
        /// players.
        /// </summary>
        static readonly IDField Alice = IDField.GetStringHashID("alice");
        static readonly IDField Bob = IDField.GetStringHashID("bob");
        static readonly IDField Carol = IDField.GetStringHashID("carol");
        static readonly IDField Dave = IDField.GetStringHashID("dave");

        /// <summary>
        /// Puts the answer's submit time at a fixed offset from the start, so time tie-breaks in
        /// ranking do not depend on the wall clock.
        /// </summary>
        static Answer At(DateTime start, int seconds, string text)
        {
            return new Answer(start.AddSeconds(seconds), Answer.ParseAnswer(text).Records);
        }

        [Fact]
        public void SubmitAnswer_BeforeStart_IsOutOfTime()
        {
            var match = TestData.CreateMatch("alice");
            // Before Start no problem is active, and the remaining time is still the full twenty
            // minutes.
            Assert.False(match.IsActiveGame(0));
            Assert.Equal(Match.SubmitResultEnum.OutOfTime, match.SubmitAnswer(Alice, 0, Answer.ParseAnswer("0\n")));
            Assert.Equal(TimeSpan.FromMinutes(20), match.RemainTime);
        }

        [Fact]
        public void SubmitAnswer_Accepted_StoresTheAnswerAndRaisesTheEvent()
        {
            var match = TestData.CreateMatch("alice", "bob");
            var raised = new List<Tuple<Answer, int, IDField>>();
            // The handler records the answer, the problem index and the player for each accepted
            // submission.
            match.AnswerSubmited += (a, i, p) => raised.Add(Tuple.Create(a, i, p));
            match.Start();

            var answer = Answer.ParseAnswer("1\n1 1 1\n");
            Assert.Equal(Match.SubmitResultEnum.Accepted, match.SubmitAnswer(Bob, 0, answer));
            // The match keeps the very object that was submitted.
            Assert.Same(answer, match.Games[0].GetAnswer(Bob));
            Assert.Equal(Tuple.Create(answer, 0, Bob), raised.Single());
        }

        [Fact]
        public void SubmitAnswer_CountsOnlyAcceptedSubmissions()
        {
            var match = TestData.CreateMatch("alice");
            match.Start();
            // Filter index 5 does not exist in problem 0.
            var bad = Answer.ParseAnswer("1\n5 0 0\n");
            // Fifteen rejected submissions use up none of the limit, as the count of 0 afterwards
            // shows.
            for (int i = 0; i < 15; i++)
            {
                Assert.Equal(Match.SubmitResultEnum.ParameterOutOfBounds, match.SubmitAnswer(Alice, 0, bad));
            }
            // Bob is not a player in this one-player match.
            Assert.Equal(Match.SubmitResultEnum.InvalidPlayerID, match.SubmitAnswer(Bob, 0, Answer.ParseAnswer("0\n")));
            Assert.Equal(0, match.Games[0].GetSubmitCount(Alice));
            // Eleven accepted submissions are allowed; the twelfth is refused and leaves the count
            // at 11.
            for (int i = 0; i < 11; i++)
            {
                Assert.Equal(Match.SubmitResultEnum.Accepted, match.SubmitAnswer(Alice, 0, Answer.ParseAnswer("0\n")));
            }
            Assert.Equal(Match.SubmitResultEnum.ExceededLimitOfSubmittingCount, match.SubmitAnswer(Alice, 0, Answer.ParseAnswer("0\n")));
            Assert.Equal(11, match.Games[0].GetSubmitCount(Alice));
        }

        [Fact]
        public void Problems_RunOneAfterAnother()
        {
            var match = TestData.CreateMatch("alice");
            match.Start();
            Assert.Equal(0, match.ActiveGameIndex);
            Assert.False(match.IsActiveGame(1));

            // Eleven minutes in, problem 0 (minutes 0 to 10) has ended and problem 1 has just
            // under nine minutes left.
            match.TimeOfGameStart = DateTime.Now.AddMinutes(-11);
            Assert.False(match.IsActiveGame(0));
            Assert.Equal(1, match.ActiveGameIndex);
            Assert.InRange(match.ActiveGameRemainTime, TimeSpan.FromMinutes(8.9), TimeSpan.FromMinutes(9));
            Assert.Equal(Match.SubmitResultEnum.OutOfTime, match.SubmitAnswer(Alice, 0, Answer.ParseAnswer("0\n")));
            Assert.Equal(Match.SubmitResultEnum.Accepted, match.SubmitAnswer(Alice, 1, Answer.ParseAnswer("0\n")));

            // Twenty-one minutes in, both problems are over, so no problem is active and the
            // remaining time is negative.
            match.TimeOfGameStart = DateTime.Now.AddMinutes(-21);
            Assert.Equal(-1, match.ActiveGameIndex);
            Assert.True(match.RemainTime < TimeSpan.Zero);
            Assert.Equal(Match.SubmitResultEnum.OutOfTime, match.SubmitAnswer(Alice, 1, Answer.ParseAnswer("0\n")));
        }

        [Fact]
        public void DecideRank_OneProblem_OrdersByCellsThenStepsThenTime()
        {
            var match = TestData.CreateMatch("alice", "bob", "carol", "dave", "erin");
            match.Start();
            var erin = IDField.GetStringHashID("erin");
            var start = match.TimeOfGameStart.Value;
            // Erin's answer leaves 3 cells wrong, Carol's fixes all cells in 4 steps, and Alice
            // and Bob fix all cells in one step with Bob the faster; Dave submits nothing.
            match.SubmitAnswer(Alice, 0, At(start, 30, "1\n1 1 1\n"));
            match.SubmitAnswer(Bob, 0, At(start, 10, "1\n1 1 1\n"));
            match.SubmitAnswer(Carol, 0, At(start, 5, "4\n0 1 1\n0 2 1\n0 1 2\n0 2 2\n"));
            match.SubmitAnswer(erin, 0, At(start, 1, "1\n0 1 1\n"));

            var rank = RankData.DecideRank(match, 0);

            // Fewer wrong cells win first, then fewer steps, then less time: Carol's 0 cells beat
            // Erin's 3 despite more steps.
            Assert.Equal(new[] { Bob, Alice, Carol, erin, Dave }, rank.Select(r => r.Player));
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, rank.Select(r => r.Rank));
            Assert.Equal("bob 0 1 10", rank[0].ToString());
            Assert.Equal("erin 3 1 1", rank[3].ToString());
            // A player with no answer gets the initial field's 4 wrong cells, 0 steps and 0
            // seconds.
            Assert.Equal("dave 4 0 0", rank[4].ToString());
        }

        [Fact]
        public void DecideRank_BothProblems_AddsUpAndSharesRanks()
        {
            var match = TestData.CreateMatch("alice", "bob", "carol", "dave");
            var start = DateTime.Now.AddMinutes(-11);
            match.Start();
            // Problem 0 is submitted while it is still running; only then is the clock moved back
            // eleven minutes so problem 1 becomes active.
            match.SubmitAnswer(Alice, 0, At(start, 20, "1\n1 1 1\n"));
            match.TimeOfGameStart = start;
            match.SubmitAnswer(Bob, 1, At(start, 700, "3\n0 0 0\n0 2 0\n0 1 1\n"));
            match.SubmitAnswer(Alice, 1, At(start, 610, "1\n0 0 0\n"));

            // Without a problem index the ranking adds up cells, steps and times over all
            // problems.
            var rank = RankData.DecideRank(match);

            Assert.Equal(new[] { Alice, Bob }, rank.Take(2).Select(r => r.Player));
            // Time is counted from each problem's own start: 20 seconds on problem 0 plus 610 -
            // 600 = 10 on problem 1 gives 30.
            Assert.Equal("alice 2 2 30", rank[0].ToString());
            Assert.Equal("bob 4 3 100", rank[1].ToString());
            // The last two players submitted nothing and tie, so they share rank 3.
            Assert.Equal(new[] { 1, 2, 3, 3 }, rank.Select(r => r.Rank));
            // 4 wrong cells on problem 0 plus 3 on problem 1 when nothing is submitted.
            Assert.Equal(7, rank[2].NbTotalIncorrectCell);
        }

        [Fact]
        public void DecideRank_Match_CountsEveryProblem()
        {
            // Match text gives the name, the problem count and each problem's length in
            // milliseconds, then the problems.
            var one = new Match(new MatchInfo(new StringReader("one\n1\n600000\n" + TestData.Problem0)), new[] { Alice, Bob });
            one.Start();
            one.SubmitAnswer(Alice, 0, At(one.TimeOfGameStart.Value, 30, "1\n1 1 1\n"));
            Assert.Equal(new[] { "alice 0 1 30", "bob 4 0 0" }, RankData.DecideRank(one).Select(r => r.ToString()));

            // Twenty-one minutes in, the third problem (minutes 20 to 30) is running, so Bob's
            // answer at 1210 seconds takes 10 seconds.
            var three = new Match(new MatchInfo(new StringReader("three\n3\n600000\n600000\n600000\n" + TestData.Problem0 + TestData.Problem1 + TestData.Problem1)), new[] { Alice, Bob });
            var start = DateTime.Now.AddMinutes(-21);
            three.TimeOfGameStart = start;
            Assert.Equal(Match.SubmitResultEnum.Accepted, three.SubmitAnswer(Bob, 2, At(start, 1210, "3\n0 0 0\n0 2 0\n0 1 1\n")));
            // Bob has 4 + 3 + 0 = 7 wrong cells, Alice 4 + 3 + 3 = 10.
            Assert.Equal(new[] { "bob 7 3 10", "alice 10 0 0" }, RankData.DecideRank(three).Select(r => r.ToString()));
        }

        [Fact]
        public void MatchResult_ReadBack_HasThePlayersAndAnswers()
        {
            var match = TestData.CreateMatch("alice", "bob");
            match.Start();
            match.SubmitAnswer(Bob, 0, At(DateTime.Now, 3, "2\n1 1 1\n0 -1 3\n"));
            var text = match.ToTextSerialize();

            var back = new Match(new StringReader(text));

            Assert.Equal(new[] { Alice, Bob }, back.Players);
            // A player who never submitted reads back with no answer.
            Assert.Null(back.Games[0].GetAnswer(Alice));
            Assert.Equal(match.Games[0].GetAnswer(Bob).Records, back.Games[0].GetAnswer(Bob).Records);
            // Writing the read-back match gives exactly the same text again.
            Assert.Equal(text, back.ToTextSerialize());
        }
    }
}
