/*
 * Replies "OK" when the query's PlayerID is among the match's players, otherwise an error text; a
 * missing PlayerID parses from "0".
 */
using System;
using System.Linq;
using AlraRex.CoreLibrary;


namespace NetworkListener.Handler
{
    /// <summary>
    /// プレイヤーIDが存在するか否かを確認する
    /// </summary>
    class CheckParameters : Page
    {
        public override string Handle(AlraRex.CoreLibrary.Match match, string postText, Query queryString)
        {
            if (match.Players.Contains(queryString.PlayerID))
                return "OK";
            else
                return "This ID does not exist";
        }
    }
}
