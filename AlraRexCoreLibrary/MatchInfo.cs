/*
 * A named match made of games, each paired by position with a time limit in milliseconds. Its text
 * form is the name line, the game count, all the time limits, then all the games, and the reading
 * constructor consumes them in that same order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Collections.ObjectModel;

namespace AlraRex.CoreLibrary
{
    public class MatchInfo : IToTextSerialize
    {
        public readonly string Name;
        public readonly ReadOnlyCollection<int> MilliSecondsOfGames;
        public readonly ReadOnlyCollection<GameInfo> Problems;
        public int GameCount { get { return Problems.Count; } }

        public MatchInfo(string name,
            IEnumerable<int> milliSecondsOfGames,
            IEnumerable<GameInfo> problem)
        {
            this.Name = name;
            // The counts must be equal so that each game has exactly one limit at the same
            // position; otherwise ArgumentException is thrown.
            if (milliSecondsOfGames.Count() != problem.Count())
            {
                throw new ArgumentException();
            }
            this.MilliSecondsOfGames = milliSecondsOfGames.ToList().AsReadOnly();
            this.Problems = problem.ToList().AsReadOnly();
        }

        public MatchInfo(TextReader r)
        {
            // The name takes exactly one line, so a name containing a line break would not read
            // back as written.
            this.Name = r.ReadLine();
            var probCount = SerializeHelper.ReadInt32(r);
            if (probCount < 0)
            {
                throw new InvalidDataException();
            }
            var tlist = new List<int>();
            probCount.TimesRepeat(i => tlist.Add(SerializeHelper.ReadInt32(r)));
            var glist = new List<GameInfo>(tlist.Count);
            probCount.TimesRepeat(i => glist.Add(new GameInfo(r)));
            this.Problems = glist.AsReadOnly();
            this.MilliSecondsOfGames = tlist.AsReadOnly();
        }

        public void ToTextSerialize(TextWriter w)
        {
            w.WriteLine(Name);
            w.WriteLine(Problems.Count);
            MilliSecondsOfGames.ForEach(i => w.WriteLine(i));
            Problems.ForEach(i => i.ToTextSerialize(w));
        }

        public MatchInfo Clone()
        {
            // The lists are copied anew, but the name and the GameInfo objects are shared with
            // this instance.
            return new MatchInfo(this.Name, this.MilliSecondsOfGames, this.Problems);
        }
    }
}
