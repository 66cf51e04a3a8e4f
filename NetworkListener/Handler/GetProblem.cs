/*
 * Returns the serialized game info for the query's ProblemNumber when that game is active,
 * otherwise "ERROR".
 */
using AlraRex.CoreLibrary;


namespace NetworkListener.Handler
{
    class GetProblem : Page
    {
        public override string Handle(AlraRex.CoreLibrary.Match match, string postText, Query query)
        {
            if (match.IsActiveGame(query.ProblemNumber))
                return match.Games[query.ProblemNumber].GameInfo.ToTextSerialize();
            else
                return "ERROR";
        }

    }
}
