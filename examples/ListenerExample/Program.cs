using System;
using System.IO;
using System.Linq;
using AlraRex.CoreLibrary;
using NetworkListener;

namespace ListenerExample
{
    /// <summary>
    /// The host part of the observation tab, run under Mono:
    /// ListenerExample.exe &lt;file.matchinfo&gt; &lt;port&gt; &lt;player name&gt;...
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            MatchInfo matchInfo;
            using (var sr = new StreamReader(args[0]))
            {
                matchInfo = new MatchInfo(sr);
            }
            // Player IDs are made from the names as MatchManagementTab.AddPlayer does.
            var players = args.Skip(2).Select(name => IDField.GetStringHashID(name)).ToList();
            var match = new Match(matchInfo, players);
            players.ForEach(p => Console.WriteLine(p + " " + p.ID));

            match.Start();
            var networkInterface = new NetworkInterface(match, int.Parse(args[1]));

            Console.ReadLine();
            RankData.DecideRank(match).ForEach(r => Console.WriteLine(r.Rank + " " + r));
            File.WriteAllText(match.MatchInfo.Name + ".matchresult", match.ToTextSerialize());
            GC.KeepAlive(networkInterface);
        }
    }
}
