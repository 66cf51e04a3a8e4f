/*
 * Routes each HTTP request to a handler chosen by the text after the URL's first slash. The static
 * constructor builds one instance of every concrete Page subclass in the assembly, keyed by class
 * name, so adding a subclass adds a route. The chosen handler reads the body, parses the query
 * string into Query and calls the string-returning overload that subclasses override. It then
 * writes that text back with status 200. Unknown routes get 404, and any exception thrown while
 * handling becomes 400.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using AlraRex.CoreLibrary;


namespace NetworkListener.Handler
{
    abstract class Page
    {
        /// <summary>
        /// Each instance is reused for every request to its route, possibly from several threads at
        /// once.
        /// </summary>
        static Dictionary<String, Page> pageDic;


        /// <summary>
        /// NetworkListener.Handler.Pageを継承するすべての型に対して、対応するPageを生成し、
        /// 利用可能なページ一覧を生成する。
        /// </summary>
        static Page()
        {
            pageDic = new Dictionary<string, Page>();

            var pageType = typeof(Page);
            var asm = Assembly.GetAssembly(pageType);
            var types = asm.GetTypes()
                        .Where(x => !x.IsAbstract
                            && x.IsSubclassOf(pageType)
                        )
                        .ToArray();

            // Keys are simple type names, so two subclasses with the same name in different
            // namespaces collide and the later one overwrites the earlier.
            types.ForEach(x =>
                {
                    var key = x.Name;
                    var page = Activator.CreateInstance(x) as Page;
                    pageDic[key] = page;
                });

        }


        /// <summary>
        /// Request
        /// </summary>
        public static void HandleRequest(AlraRex.CoreLibrary.Match match, HttpListenerContext context)
        {
            var request = context.Request; //リクエスト全体
            // Takes everything after the first slash up to any '?': "/GetProblem?ProblemNumber=2"
            // yields "GetProblem", while "/a/GetMatch" yields "a/GetMatch" and is not found.
            var uriPath = Regex.Match(request.RawUrl, @"/([^?]+)").Groups[1].Value; //要素部分(パラメータ部分を含む)

            var response = context.Response;

            if (pageDic.ContainsKey(uriPath))
            {
                try
                {
                    var page = pageDic[uriPath];
                    page.Handle(match, context);
                    return;
                }
                catch(Exception)
                {
                    // Reached when the handler or query parsing throws, for example when
                    // Int32.Parse rejects a non-numeric ProblemNumber.
                    response.StatusCode = (int)HttpStatusCode.BadRequest;
                }
            }
            else
            {
                response.StatusCode = (int)HttpStatusCode.NotFound;
            }
            response.Close();
        }


        /// <summary>
        /// The body is read fully before the handler runs. Disposing the writer before Close
        /// flushes the buffered reply into the output stream.
        /// </summary>
        public virtual void Handle(AlraRex.CoreLibrary.Match match, HttpListenerContext context)
        {
            var request = context.Request;
            var postText = string.Empty;
            using (var reader = new StreamReader(request.InputStream))
            {
                postText = reader.ReadToEnd();
            }

            var response = context.Response;

            response.StatusCode = (int)HttpStatusCode.OK;
            // Query is built here, so malformed query values throw out to HandleRequest and become
            // 400.
            var writeText = Handle(match, postText, new Query(request.QueryString));
            using (var writer = new StreamWriter(response.OutputStream))
            {
                writer.Write(writeText);
            }
            response.Close();
        }

        /// <summary>
        /// The default reply is an empty body; subclasses override this to produce their text.
        /// </summary>
        public virtual string Handle(AlraRex.CoreLibrary.Match match, string postText, Query query)
        {
            return String.Empty;
        }


        /// <summary>
        /// URLに付けられるクエリ文字列を解釈したもの
        /// </summary>
        public class Query
        {
            /// <summary>
            /// マッチの識別ID
            /// </summary>
            public readonly IDField MatchID;

            /// <summary>
            /// プレイヤーの識別ID
            /// </summary>
            public readonly IDField PlayerID;

            /// <summary>
            /// 取得/送信したい問題番号
            /// </summary>
            public readonly int ProblemNumber;


            public Query(IDField matchID, IDField playerID, int problemNumber)
            {
                this.MatchID = matchID;
                this.PlayerID = playerID;
                this.ProblemNumber = problemNumber;
            }

            /// <summary>
            /// Absent or empty parameters fall back to "0": with only "?ProblemNumber=3", MatchID
            /// and PlayerID parse from "0" and ProblemNumber is 3.
            /// </summary>
            public Query (System.Collections.Specialized.NameValueCollection queryString)
            {
                MatchID = IDField.Parse(ValueOrDefaultString(queryString["MatchID"], "0"));
                PlayerID = IDField.Parse(ValueOrDefaultString(queryString["PlayerID"], "0"));
                ProblemNumber = Int32.Parse(ValueOrDefaultString(queryString["ProblemNumber"], "0"));
            }


            private static string ValueOrDefaultString(string s, string def)
            {
                if (!string.IsNullOrEmpty(s))
                    return s;
                else
                    return def;
            }
        }
    }
}
