// The stand-in for the game server: the console entry point.
// Usage: dotnet run -- [--port N]   (default 8080; 0 picks a free port)
namespace GameServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = 8080;
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--port")
                {
                    port = int.Parse(args[i + 1]);
                }
            }

            var app = Server.Start(port);
            app.WaitForShutdownAsync().GetAwaiter().GetResult();
        }
    }
}
