/*
 * Parses the POST body as an answer and submits it to the match for the query's player and
 * problem, then maps the result to a one-line ACCEPTED or REJECTED reply.
 */
using System;
using AlraRex.CoreLibrary;


namespace NetworkListener.Handler
{
    class SubmitAnswer : Page
    {
        public override string Handle(AlraRex.CoreLibrary.Match match, string postText, Query query)
        {

            AlraRex.CoreLibrary.Answer answer = null;

            try
            {
                // A parse exception is swallowed, so a thrown error and a null result both end in
                // the same bad-format reply.
                answer = AlraRex.CoreLibrary.Answer.ParseAnswer(postText);
            }
            catch (Exception)
            {
                
            }
            

            // 文章がうまく解釈できなかった場合はnullで返される
            if (answer == null)
                return "REJECTED:Bad answer format.";

            // Player and problem come from the query string, which defaults them to "0" when
            // absent; the match's own checks report bad values as InvalidPlayerID or
            // ParameterOutOfBounds.
            var result = match.SubmitAnswer(query.PlayerID, query.ProblemNumber, answer);

            string resultRes;
            // Any result value not listed below is reported as "ERROR".
            switch (result)
            {
                case Match.SubmitResultEnum.OutOfTime:
                    resultRes = "REJECTED:Submitting is out of time.";
                    break;
                case Match.SubmitResultEnum.InvalidPlayerID:
                    resultRes = "REJECTED:Invalid player ID.";
                    break;
                case Match.SubmitResultEnum.ParameterOutOfBounds:
                    resultRes = "REJECTED:Parameter out of bounds.";
                    break;
                case Match.SubmitResultEnum.ExceededLimitOfSubmittingCount:
                    resultRes = "REJECTED:Exceeded limit of submitting count.";
                    break;
                case Match.SubmitResultEnum.Accepted:
                    resultRes = "ACCEPTED";
                    break;
                default:
                    resultRes = "ERROR";
                    break;
            }

            return resultRes;
        }

    }
}
