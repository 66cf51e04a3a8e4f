/*
 * Records one tab-separated line per HTTP request to a log file in a "log" folder beside the entry
 * executable, and echoes the same line to Trace. The constructor makes sure the folder exists and
 * opens the first file. Write starts a new timestamped file whenever the day of the month changes.
 * All of this happens under a lock, so concurrent request callbacks share one writer.
 */
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Diagnostics;


namespace NetworkListener
{
    class AccessLog
    {
        TextWriterTraceListener log;

        string logFilePath;
        DateTime logDate;


        public AccessLog()
        {
            //BaseDir内にある"log"ディレクトリが存在しない場合
            if (!Directory.Exists(LogDirectoryPath))
            {
                Directory.CreateDirectory(LogDirectoryPath);
            }

            OpenLogFile();
        }

        void OpenLogFile()
        {
            logFilePath = Path.Combine(LogDirectoryPath, CreateLogFileName());
            logDate = DateTime.Now;
            //空のログファイルを作成する
            File.WriteAllText(logFilePath, "");
            // Only a rollover finds an old listener to dispose; the first call, from the
            // constructor, has none yet.
            if (log != null)
            {
                log.Dispose();
            }
            log = new TextWriterTraceListener(logFilePath);
            
        }

        public void Write(HttpListenerRequest request)
        {
            lock (this)
            {
                if (logDate.Day != DateTime.Now.Day)
                {
                    OpenLogFile();
                }

                // For example "2024/05/01 12:00:00", client IP, "GET" and the full URL, joined by
                // tabs.
                string msg = 
                    DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + "\t" +
                    request.RemoteEndPoint.Address + "\t" +
                    request.HttpMethod + "\t" +
                    request.Url;

                log.WriteLine(msg);
                Trace.WriteLine(msg);
                log.Flush();
            }
        }

        string CreateLogFileName()
        {
            return DateTime.Now.ToString("yyyyMMddHHmmss") + ".txt";
        }


        string LogDirectoryPath
        {
            get{
                return Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "log");
            }
        }
    }
}
