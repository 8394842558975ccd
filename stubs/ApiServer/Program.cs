// Stand-in for the app's servers: `dotnet run --project stubs/ApiServer [-- --urls http://127.0.0.1:5080] [--data FILE]`
// starts the stand-in server on 127.0.0.1 (default port 5080) and runs until Ctrl+C.
using ApiServer;

string url = StandInServer.DefaultUrl, data = null;
for (var i = 0; i < args.Length; i++)
{
    var (name, value) = args[i].Split('=', 2) is [var n, var v] ? (n, v) : (args[i], i + 1 < args.Length ? args[++i] : null);
    switch (name)
    {
        case "--urls": url = value; break;
        case "--data": data = value; break;
        default:
            Console.Error.WriteLine($"Unknown option {name}. Options: --urls http://127.0.0.1:PORT, --data FILE");
            return 2;
    }
}

await using var server = await StandInServer.StartAsync(url ?? StandInServer.DefaultUrl, data);
Console.WriteLine($"Stand-in server listening on {server.BaseAddress} (Ctrl+C to stop)");
await server.WaitForShutdownAsync();
return 0;
