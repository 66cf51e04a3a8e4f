/*
 * Runs a real HTTP server from NetworkInterface on a loopback port around one started match, and
 * checks each endpoint's reply text and status for good and bad requests, plus the request log.
 * The fixture is shared by every test in ServerTests, so answers accepted by one test stay in the
 * match for the others; the tests therefore submit as different players. Send builds each request,
 * using POST when there is a body, and returns the status code with the reply text even for error
 * statuses.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using AlraRex.CoreLibrary;
using NetworkListener;
using Xunit;

namespace AlraRex.Tests
{
    public class ServerFixture
    {
        public readonly Match Match = TestData.CreateMatch("alice", "bob", "carol");
        public readonly int Port;
        public readonly NetworkInterface Server;

        public ServerFixture()
        {
            // Port 0 makes the system pick a free port; the listener is stopped so the server can
            // bind that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // Starting the match first makes problem 0 the active one when requests arrive.
            Match.Start();
            Server = new NetworkInterface(Match, Port);
        }

        public uint ID(string name)
        {
            // The numeric form the server takes as PlayerID.
            return IDField.GetStringHashID(name).ID;
        }

        /// <summary>
        /// Sends a request to the server on the loopback address; gives the status and the text.
        /// </summary>
        public Tuple<int, string> Send(string pathAndQuery, string body = null)
        {
            var request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + Port + "/" + pathAndQuery);
            // A body turns the request into a POST; without one it stays a GET.
            if (body != null)
            {
                request.Method = "POST";
                var bytes = Encoding.UTF8.GetBytes(body);
                using (var s = request.GetRequestStream())
                {
                    s.Write(bytes, 0, bytes.Length);
                }
            }
            HttpWebResponse response;
            // HttpWebRequest throws WebException for error statuses; the response inside it is
            // used so tests can read codes such as 404 and 400, while failures with no response
            // still propagate.
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex) when (ex.Response != null)
            {
                response = (HttpWebResponse)ex.Response;
            }
            using (response)
            using (var r = new StreamReader(response.GetResponseStream()))
            {
                return Tuple.Create((int)response.StatusCode, r.ReadToEnd());
            }
        }
    }

    public class ServerTests : IClassFixture<ServerFixture>
    {
        readonly ServerFixture server;

        public ServerTests(ServerFixture server)
        {
            this.server = server;
        }

        [Fact]
        public void GetProblem_GivesTheRunningProblemOnly()
        {
            // Only problem 0 is running, so problem 1 is refused.
            Assert.Equal(server.Match.Games[0].GameInfo.ToTextSerialize(), server.Send("GetProblem?ProblemNumber=0").Item2);
            Assert.Equal("ERROR", server.Send("GetProblem?ProblemNumber=1").Item2);
        }

        [Fact]
        public void SubmitAnswer_RepliesForEachResult()
        {
            var alice = "SubmitAnswer?ProblemNumber=0&PlayerID=" + server.ID("alice");
            Assert.Equal("ACCEPTED", server.Send(alice, "1\n1 1 1\n").Item2);
            // The body is not a number, so it fails to parse as an answer.
            Assert.Equal("REJECTED:Bad answer format.", server.Send(alice, "one\n").Item2);
            // Problem 0 has two filters, so filter index 2 is out of range.
            Assert.Equal("REJECTED:Parameter out of bounds.", server.Send(alice, "1\n2 0 0\n").Item2);
            Assert.Equal("REJECTED:Invalid player ID.", server.Send("SubmitAnswer?ProblemNumber=0&PlayerID=1", "0\n").Item2);
            Assert.Equal("REJECTED:Submitting is out of time.",
                server.Send("SubmitAnswer?ProblemNumber=1&PlayerID=" + server.ID("alice"), "0\n").Item2);

            var bob = "SubmitAnswer?ProblemNumber=0&PlayerID=" + server.ID("bob");
            // Bob has not submitted before in this shared match, so exactly eleven are accepted
            // before the limit.
            for (int i = 0; i < 11; i++)
            {
                Assert.Equal("ACCEPTED", server.Send(bob, "0\n").Item2);
            }
            Assert.Equal("REJECTED:Exceeded limit of submitting count.", server.Send(bob, "0\n").Item2);
            // Rejected submissions leave Alice's one-record accepted answer in place.
            Assert.Single(server.Match.Games[0].GetAnswer(IDField.GetStringHashID("alice")).Records);
        }

        [Fact]
        public void CheckParameters_KnowsThePlayers()
        {
            Assert.Equal("OK", server.Send("CheckParameters?PlayerID=" + server.ID("carol")).Item2);
            Assert.Equal("This ID does not exist", server.Send("CheckParameters?PlayerID=12345").Item2);
        }

        [Fact]
        public void GetMatch_GivesTheMatchText()
        {
            var reply = server.Send("GetMatch");
            Assert.Equal(200, reply.Item1);
            Assert.Equal(server.Match.ToTextSerialize(), reply.Item2);
        }

        [Fact]
        public void BadRequests_GetErrorStatuses()
        {
            Assert.Equal(404, server.Send("NoSuchPage").Item1);
            // An unknown path gets 404 and a non-numeric player ID gets 400.
            Assert.Equal(400, server.Send("CheckParameters?PlayerID=abc").Item1);
        }

        [Fact]
        public void EachRequest_IsWrittenToTheLog()
        {
            // The extra query parameter makes this request's log line distinct from the other
            // tests' lines.
            server.Send("GetProblem?ProblemNumber=0&Logged=yes");
            // Logs are in a folder next to the entry assembly; the newest file holds this request.
            var folder = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "log");
            var file = new DirectoryInfo(folder).GetFiles().OrderBy(f => f.LastWriteTime).Last();
            string text;
            // ReadWrite sharing lets the file be read while the server may still hold it open for
            // writing.
            using (var r = new StreamReader(file.Open(FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                text = r.ReadToEnd();
            }
            // Each log line carries the method and the full URL, separated by tabs.
            Assert.Contains("\tGET\thttp://127.0.0.1:" + server.Port + "/GetProblem?ProblemNumber=0&Logged=yes", text);
        }
    }
}
