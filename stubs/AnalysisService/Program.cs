// Plain stand-in for the S3D analysis web API: `AnalysisService.exe [port]` serves it on
// http://127.0.0.1:<port>/ until the process is stopped. It does not analyse (see AnalysisServer).
using System;
using System.Threading;

namespace AnalysisService
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8085;
            var server = new AnalysisServer(port);
            server.Start();
            Console.WriteLine("AnalysisService (stand-in, no analysis) listening on " + server.Url);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
