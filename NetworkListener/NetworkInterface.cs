/*
 * Starts an HttpListener on the given port for every host name and serves requests asynchronously
 * from the constructor on. For each accepted context it logs the request if enabled, arms the next
 * accept, and then dispatches the request to Page.HandleRequest against the shared match.
 */
using System;
using System.Diagnostics;
using AlraRex.CoreLibrary;
using System.Net;


namespace NetworkListener
{
    public class NetworkInterface
    {
        /// <summary>
        /// Because this flag is static, changing it affects every instance, and it is read again on
        /// each request.
        /// </summary>
        public static bool IsLogOutput = true;

        public int PortNumber { get; private set; }

        public Match Match { get; private set; }

        AccessLog log = new AccessLog();
        
        /// <summary>
        /// ネットワークリスナーを作成し、特定のポートでの待ち受けを開始する。
        /// </summary>
        /// <param name="portNumber">待ち受けを開始するポート番号</param>
        /// <param name="match">操作するマッチのインスタンス</param>
        public NetworkInterface(Match match, int portNumber)
        {
            this.PortNumber = portNumber;
            this.Match = match;
            Out("HttpListener Support:" + HttpListener.IsSupported);

            //指定したポートで待ち受ける
            string host = "http://*:" + portNumber + "/";

            var httpServer = new HttpListener();
            httpServer.Prefixes.Add(host);

            Out("Setting OK");
            httpServer.Start();

            Out("ポート待ち受け開始");

            // Set to null first so the lambda can refer to itself when it re-arms the accept.
            AsyncCallback getContextCallback = null;
            getContextCallback = resultState =>
            {
                HttpListenerContext context = null;
                try
                {
                    context = httpServer.EndGetContext(resultState);
                }
                catch (HttpListenerException ex)
                {
                    Out("HttpListenerが異常終了しました" + ex.ToString());
                    return;
                }

                if (IsLogOutput)
                {
                    //ログを出力する
                    log.Write(context.Request);
                }

                // Armed before handling so another request can be accepted while this one is still
                // processing, which is why AccessLog.Write locks.
                httpServer.BeginGetContext(getContextCallback, null);

                NetworkListener.Handler.Page.HandleRequest(match, context);

                context.Response.Close();
            };

            Out("Start Listen");
            httpServer.BeginGetContext(getContextCallback, null);
        }

        private void Out(string s)
        {
            Trace.WriteLine(s);
        }
    }
}
