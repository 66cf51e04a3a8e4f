/*
 * Returns the whole match in its text-serialized form, ignoring body and query.
 */
using AlraRex.CoreLibrary;


namespace NetworkListener.Handler
{
    class GetMatch : Page
    {
        public override string Handle(AlraRex.CoreLibrary.Match match, string postText, Query queryString)
        {
            return match.ToTextSerialize();
        }

    }
}
