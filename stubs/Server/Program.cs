// Stand-in for the tours content service: dotnet run --project stubs/Server -- DATA_FOLDER PORT
using System;
using System.Threading;

namespace Server
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2 || !int.TryParse(args[1], out var port))
            {
                Console.Error.WriteLine("usage: Server DATA_FOLDER PORT");
                return 2;
            }
            using var service = new ContentService(args[0], port);
            service.Start();
            Console.WriteLine($"Serving {args[0]} at {service.AppDomain} (API at {service.ApiDomain}); Ctrl+C stops.");
            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (_, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };
            stop.Wait();
            return 0;
        }
    }
}
